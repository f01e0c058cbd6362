/*
 * Splits a card list, HQ by default, into ICE the Corp can or cannot rez after reserving credits
 * for a target server. The reserve is one credit per ICE already on that server plus the rez cost
 * of its unrezzed ICE. Each ICE's rez cost is then checked against the Corp's base credit pool.
 */
using System.Collections.Generic;
using Netrunner.Engine;
using System.Linq;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        public static List<CardInstance> GetIceInCardsCommon(CGameState gameState, Server serverToInstallTo, bool affordable, List<CardInstance> cards = null)
        {
            if (cards == null)
            {
                cards = new List<CardInstance>();
                cards.AddRange(gameState.HQ.Hand);
            }

            // Example: a server with 2 ICE, one of them unrezzed with a rez cost of 3, gives a
            // reserve of 5. With a pool of 8, a card rezzing for 3 is affordable and one rezzing
            // for 4 is not. A null server reserves nothing.
            int desiredCredits = 0;

            if (serverToInstallTo != null)
            {
                desiredCredits += serverToInstallTo.Ice.Count;
                List<CardInstance> unrezzedIce = GetUnrezzedIce(serverToInstallTo);
                desiredCredits += unrezzedIce.Sum((card) => { return gameState.GetRezCost(card).Credits; });
            }

            List<CardInstance> returnIce = new List<CardInstance>();
            int remainingCredits = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);

            foreach (CardInstance instance in cards)
            {
                // If the reserve already uses the whole pool (pool 5, reserve 5), each ICE is left
                // out of both the affordable and the not-affordable lists.
                if (instance.IsIce && desiredCredits < remainingCredits)
                {
                    bool expectAffordable = gameState.GetRezCost(instance).Credits + desiredCredits <= remainingCredits;

                    if (affordable == expectAffordable)
                    {
                        returnIce.Add(instance);
                    }
                }
            }

            return returnIce;
        }

        public static List<CardInstance> GetAffordableIce(CGameState gameState, Server serverToInstallTo = null, List<CardInstance> cards = null)
        {
            if (cards == null)
            {
                cards = new List<CardInstance>();
                cards.AddRange(gameState.HQ.Hand);
            }

            return GetIceInCardsCommon(gameState, serverToInstallTo, true, cards);
        }

        public static List<CardInstance> GetNotAffordableIce(CGameState gameState, Server serverToInstallTo = null, List<CardInstance> cards = null)
        {
            if (cards == null)
            {
                cards = new List<CardInstance>();
                cards.AddRange(gameState.HQ.Hand);
            }

            return GetIceInCardsCommon(gameState, serverToInstallTo, false, cards);
        }
    }
}
