/*
 * Moves cards to the back of a zone one at a time, then shuffles that zone once, so where each
 * card was placed does not matter.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public class ShuffleCardsIntoZoneEffect : RulesEffect
    {
        List<CardInstance> mCardsToMove;
        CardInstanceZoneType mTargetZone;

        public ShuffleCardsIntoZoneEffect(List<CardInstance> cards, CardInstanceZoneType target)
        {
            mCardsToMove = cards.ToList(); //Copy list so we aren't modifying it.
            mTargetZone = target;
        }

        public ShuffleCardsIntoZoneEffect(CardInstance card, CardInstanceZoneType target)
        {
            mCardsToMove = new List<CardInstance>() { card };
            mTargetZone = target;
        }

        public override void OnActivate()
        {
            foreach (CardInstance card in mCardsToMove)
            {
                mGameSession.RulesInterface.MoveCardInstanceToZoneBack(card.InstanceID, mTargetZone);
            }

            // The shuffle runs even when there were no cards to move.
            mGameSession.RulesInterface.Shuffle(mTargetZone);
        }
    }
}
