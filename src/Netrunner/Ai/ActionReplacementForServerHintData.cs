/*
 * Holds a server together with a replacement action. The action model is resolved into a
 * model/action pair against the supplied state when the object is constructed.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai {
    public class ActionReplacementForServerHintData : ServerHintData, IActionReplacementHintData {
        public (AvailableActionModel, AvailableAction) NewActionTuple { get; }
        /// <summary>
        /// Exposes only the resolved action half of the pair; the model stays reachable through
        /// NewActionTuple.
        /// </summary>
        public AvailableAction NewAction => NewActionTuple.Item2;
        public HintCard ActionCardHint => new HintCard(GameState, NewAction.Card1);

        public ActionReplacementForServerHintData(CGameState gameState,
            AvailableActionModel newAvailableActionModel, Server server) : base(gameState,
            server) {
            NewActionTuple = CardStrategyHints.GenerateAvailableActionTupleForState(gameState,
                newAvailableActionModel);
        }
    }
}
