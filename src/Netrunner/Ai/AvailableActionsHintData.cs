using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai {
    /// <summary>
    /// Hint input holding candidate actions, each model paired with its AvailableAction.
    /// </summary>
    public class AvailableActionsHintData : CardStrategyHintData, IAvailableActionsHintData {
        public List<(AvailableActionModel, AvailableAction)> AvailableActionTuples { get; }

        /// <summary>
        /// Builds a new list on every read, so cache it inside loops; order matches
        /// AvailableActionTuples.
        /// </summary>
        public List<AvailableAction> AvailableActions =>
            AvailableActionTuples.Select(pair => pair.Item2).ToList();

        public List<AvailableActionModel> AvailableActionModels =>
            AvailableActionTuples.Select(pair => pair.Item1).ToList();

        /// <summary>
        /// Pairs each model with an action resolved against this game state.
        /// </summary>
        public AvailableActionsHintData(CGameState gameState,
            List<AvailableActionModel> relevantActions) : base(gameState) {
            AvailableActionTuples = CardStrategyHints.GenerateAvailableActionTuplesForState(gameState, relevantActions);
        }

        /// <summary>
        /// Takes already built pairs as they are, without resolving them again.
        /// </summary>
        public AvailableActionsHintData(CGameState gameState,
            List<(AvailableActionModel, AvailableAction)> availableActionTuples) : base(gameState) {
            AvailableActionTuples = availableActionTuples;
        }
    }
}
