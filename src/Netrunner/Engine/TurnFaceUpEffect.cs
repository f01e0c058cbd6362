/*
 * Turns cards face up and reports each one to the AI knowledge stream as seen in its current zone,
 * server and position.
 */
using System.Collections.Generic;

namespace Netrunner.Engine
{
    public class TurnFaceUpEffect : RulesEffect
    {
        private List<CardInstance> mCardsToTurnFaceUp;

        public TurnFaceUpEffect(CardInstance card)
        {
            mCardsToTurnFaceUp = new List<CardInstance>() { card };
        }

        public TurnFaceUpEffect(List<CardInstance> cards)
        {
            // The list is stored without copying, so later changes to it by the caller change
            // which cards are turned.
            mCardsToTurnFaceUp = cards;
        }

        public override void OnActivate()
        {
            foreach (CardInstance card in mCardsToTurnFaceUp)
            {
                // Outside archives, only cards that are not rezzable may be flipped.
                Asserts.True(card.Zone == CardInstanceZoneType.Archives || !card.IsRezzableType,
                  "Don't turn rezzable cards face up or face down unless they are in archives");

                card.SetCardState(CardState.FaceUp);

                mGameSession.AIKnowledgeEventStream?.CardSeen(card, card.Zone, card.Server, card.GetIndexInZone());
            }
        }
    }
}
