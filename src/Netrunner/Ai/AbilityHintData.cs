/*
 * Carries one ability invocation alongside the game state, so a strategy hint can judge that
 * specific use of an ability.
 */
using Netrunner.Engine;

namespace Netrunner.Ai {
    public class AbilityHintData : CardStrategyHintData{
        public AbilityInvocationData AbilityInvocationData { get; }

        public AbilityHintData(CGameState gameState, AbilityInvocationData abilityInvocationData) : base(gameState)
        {
            AbilityInvocationData = abilityInvocationData;
        }
    }
}
