/*
 * Turns cards face down and tells the AI knowledge stream that each card is hidden.
 */
using System.Collections.Generic;

namespace Netrunner.Engine
{
    public class TurnFaceDownEffect : RulesEffect
    {
      private List<CardInstance> mCardsToTurnFaceDown;

      public TurnFaceDownEffect(CardInstance card)
      {
        mCardsToTurnFaceDown = new List<CardInstance>() { card };
      }

      public TurnFaceDownEffect(List<CardInstance> cards)
      {
        // The list is stored without copying, so later changes to it by the caller change which
        // cards are turned.
        mCardsToTurnFaceDown = cards;
      }

      public override void OnActivate()
      {
        foreach (CardInstance card in mCardsToTurnFaceDown)
        {
          // Rezzable cards may be turned face down only while in archives.
          Asserts.True(card.Zone == CardInstanceZoneType.Archives || !card.IsRezzableType, "Don't turn rezzable cards face up or face down unless they are in archives");

          card.SetCardState(CardState.FaceDown);
                mGameSession.AIKnowledgeEventStream?.CardHidden(card);
            }
      }
    }
}
