/*
 * Hint data that only fixes the purpose at construction, replacing the NotSpecified default.
 */
using Netrunner.Engine;

namespace Netrunner.Ai {
    public class ForPurposeHintData: CardStrategyHintData {
        public ForPurposeHintData(CGameState gameState, CardStrategyHints.For forPurpose) : base(gameState) {
            ForPurpose = forPurpose;
        }
    }
}
