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
        /// The side whose resources AvailableCards reports. When unset, it is the side of the
        /// single action's card, or of the first action with a card, or the active player.
        /// </summary>
        public PlayerSide? Player { get; set; }

        public HintAvailableCards AvailableCards => new HintAvailableCards(GameState,
            Player ?? (this as IAvailableActionHintData)?.AvailableAction?.Card1?.Info.Side ??
            AvailableActions.Select(action => action?.Card1).FirstOrDefault(card => card != null)?.Info.Side ??
            GameState.GetActivePlayer());

        public AvailableActionModel RandomActionOfType(ActionType type)
        {
            var models = AvailableActionTuples.Where(pair => HintFacts.IsOfType(pair.Item1, pair.Item2, type))
                .Select(pair => pair.Item1).ToList();
            return models.Count == 0 ? null : models.RandomEntry();
        }

        /// <summary>
        /// The first action of the kind that still resolves to an action in this state.
        /// </summary>
        public AvailableActionModel FirstEnabledActionOfType(ActionType type)
        {
            return AvailableActionTuples.FirstOrDefault(pair => pair.Item2 != null && HintFacts.IsOfType(pair.Item1, pair.Item2, type)).Item1;
        }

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
