/*
 * Pairs the card being replaced with the action offered in its place. The new action model is
 * resolved against the given state once, at construction.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai {
    public class ActionReplacementForCardHintData : CardStrategyHintData, IActionReplacementHintData {
        public CardInstance OldCard { get; }
        public (AvailableActionModel, AvailableAction) NewActionTuple { get; }
        public AvailableAction NewAction => NewActionTuple.Item2;
        /// <summary>
        /// A new wrapper is built on each read, around the first card of the resolved action.
        /// </summary>
        public HintCard ActionCardHint => new HintCard(GameState, NewAction.Card1);

        public ActionReplacementForCardHintData(CGameState gameState,
            AvailableActionModel newAvailableActionModel, CardInstance oldCard) :
            base(gameState) {
            OldCard = oldCard;
            NewActionTuple = CardStrategyHints.GenerateAvailableActionTupleForState(gameState,
                newAvailableActionModel);
        }
    }
}
