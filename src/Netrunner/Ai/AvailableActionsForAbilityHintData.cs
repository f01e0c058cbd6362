/*
 * Attaches an ability invocation to a list of already-resolved action pairs. The pairs go to the
 * base unchanged and are not resolved again.
 */
using System.Collections.Generic;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai {
    public class AvailableActionsForAbilityHintData : AvailableActionsHintData, IAbilityHintData {
        public AbilityInvocationData AbilityInvocationData { get; }

        public AvailableActionsForAbilityHintData(CGameState gameState,
            List<(AvailableActionModel, AvailableAction)> availableActionTuples,
            AbilityInvocationData abilityInvocationData) : base(gameState, availableActionTuples) {
            AbilityInvocationData = abilityInvocationData;
        }
    }
}
