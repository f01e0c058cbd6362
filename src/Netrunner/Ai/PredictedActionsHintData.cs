/*
 * Resolves predicted action models against the state through the base constructor, then tags the
 * data with the given purpose.
 */
using System.Collections.Generic;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai {
    public class PredictedActionsHintData : AvailableActionsHintData {
        public PredictedActionsHintData(CGameState gameState, List<AvailableActionModel> predictedActions,
            CardStrategyHints.For forPurpose) : base(gameState, predictedActions) {
            ForPurpose = forPurpose;
        }
    }
}
