/*
 * Ties one resolved action to a hint purpose and exposes the card that action works on, so
 * card-specific hints can read it through ICardSpecificHintData.
 */
using System;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai {
    public class ActionSpecificForPurposeHintData: ForPurposeHintData, IAvailableActionHintData, ICardSpecificHintData {
        public (AvailableActionModel, AvailableAction) AvailableActionTuple { get; }
        public AvailableAction AvailableAction => AvailableActionTuple.Item2;

        public CardInstance ThisCard
        {
            get
            {
                // Throws instead of returning null when the action did not resolve or has no first
                // card, so card-specific code never receives a null card.
                if (AvailableAction != null && AvailableAction.Card1 != null)
                    return AvailableAction.Card1;
                throw new Exception("Specific card instance was expected but not passed to strategy hint data");
            }
        }

        public ActionSpecificForPurposeHintData(CGameState gameState,
            AvailableActionModel availableActionModel,
            CardStrategyHints.For forPurpose) : base(gameState, forPurpose) {
            AvailableActionTuple = CardStrategyHints.GenerateAvailableActionTupleForState(gameState,
                availableActionModel);
        }
    }
}
