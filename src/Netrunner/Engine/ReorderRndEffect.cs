/*
 * Rearranges the top cards of R&D into a given order, after asserting that every card in that
 * order is among the top cards.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public class ReorderRnDEffect : RulesEffect
    {
        private List<CardInstance> mNewOrder;

        public ReorderRnDEffect(List<CardInstance> newOrder)
        {
            mNewOrder = newOrder;
        }

        public override void OnActivate()
        {
            Asserts.True(mNewOrder.Count <= mGameSession.GameState.RnD.Deck.Count, "Tried to reorder more cards than the cards remaining in R&D");

            //Get a copy of the top N cards in R&D to make sure we don't reorder things that don't exist.
            List<CardInstance> rndDeckSubSet = mGameSession.GameState.RnD.Deck.GetRange(0, mNewOrder.Count);
            Asserts.True(mNewOrder.All(rndDeckSubSet.Contains), "Tried to reorder cards with cards that ain't there");

            // Moves cards back to front, clearing both visibility overrides on each. If each move
            // lands on top of R&D, mNewOrder[0] ends up as the top card.
            for (int i = mNewOrder.Count - 1; i >= 0; i--)
            {
                mNewOrder[i].RunnerVisibilityOverride = false;
                mNewOrder[i].CorpVisibilityOverride = false;
                mGameSession.RulesInterface.MOVE_CARD_INTERNAL(mNewOrder[i], CardInstanceZoneType.RnD, null, 0, null, true);
            }
        }
    }
}
