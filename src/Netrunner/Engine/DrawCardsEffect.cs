/*
 * Draws cards for one player, capping the amount by any per-turn draw limit the game state
 * reports.
 */
using System;

namespace Netrunner.Engine
{
    public class DrawCardsEffect : RulesEffect
    {
        public int mDrawAmount;
        public PlayerSide mPlayer;

        public DrawCardsEffect(PlayerSide player, int drawAmount)
        {
            mDrawAmount = drawAmount;
            mPlayer = player;
        }

        public override void OnActivate()
        {
            mGameSession.RulesInterface.DrawCards(mPlayer, CalculateRemainingDraws(), this);
        }

        /// <summary>
        /// With a limit, subtracts the draw records already in this turn's history. Limit 2, one
        /// record and amount 3 give Math.Min(3, 1) = 1. The result can be zero or negative once the
        /// limit is used up.
        /// </summary>
        private int CalculateRemainingDraws()
        {
            int? cardDrawLimit = mGameSession.GameState.GetDrawLimitThisTurn(mPlayer);
            if (cardDrawLimit.HasValue)
            {
                int cardsDrawnThisTurn = mGameSession.GameState.TurnHistory.CountWhere<CardDrawRecord>();
                int remainingDraws = cardDrawLimit.Value - cardsDrawnThisTurn;
                return Math.Min(mDrawAmount, remainingDraws);
            }
            else
            {
                return mDrawAmount;
            }
        }

        /// <summary>
        /// Reports no change when the limit leaves nothing to draw, or when the Runner's draw pile
        /// is empty.
        /// </summary>
        public override bool WillChangeGameState()
        {
            if (CalculateRemainingDraws() <= 0)
            {
                return false;
            }

            if (mPlayer == PlayerSide.Corporation) //corp can always draw, albeit negative cards
            {
                return true;
            }
            else
            {
                return mGameSession.GameState.GetDrawPile(mPlayer).Count > 0; //runner needs cards in deck
            }
        }
    }
}
