/*
 * Picks which Corp cards go back to R&D, from Archives or from HQ, and ranks non-agenda cards by
 * how much the Corp wants to keep them. The single-card Archives chooser returns the first agenda,
 * and otherwise defers to GetBestNonAgendaCardToMoveToHQOrNull. The multi-card Archives chooser
 * calls it repeatedly on a shrinking copy of the options. The HQ version works the other way
 * round: it first moves agendas, then repeatedly asks the same ranker which card to keep and
 * removes that card, sending whatever is left. No method here edits the caller's list.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// An empty input returns null only when allowNull is set, and throws otherwise. With
        /// onlyTheBest the delegate can still return null for a non-empty list, even when allowNull
        /// is false.
        /// </summary>
        public CardInstance GetBestCardToMoveFromArchivesToRnD(CGameState gameState, List<CardInstance> cardsToChooseFrom, bool allowNull = false, bool onlyTheBest = false)
        {
            if (cardsToChooseFrom.Count < 1)
            {
                if (!allowNull)
                {
                    throw new System.Exception("GetBestCardToMoveFromArchivesToRnD called with empty list and allowNull=false?");
                }

                return null;
            }

            // An agenda always wins over any other card, and among several agendas the first in
            // list order is taken.
            CardInstance agenda = cardsToChooseFrom.FirstOrDefault((c) => { return c.Info.Type == CardType.Agenda; });

            if (agenda != null)
            {
                return agenda;
            }

            return GetBestNonAgendaCardToMoveToHQOrNull(gameState, cardsToChooseFrom, onlyTheBest);
        }

        public CardInstance GetBestCardToMoveFromArchivesToRnDOrNull(CGameState gameState, List<CardInstance> cardsToChooseFrom, bool onlyTheBest = false)
        {
            return GetBestCardToMoveFromArchivesToRnD(gameState, cardsToChooseFrom, true, onlyTheBest);
        }

        public List<CardInstance> GetBestCardsToMoveFromArchivesToRnD(CGameState gameState, List<CardInstance> cardsToChooseFrom, int minCardsToMove, int maxCardsToMove = -1, bool onlyTheBest = false)
        {
            // A negative max means exactly minCardsToMove cards; for example, min 2 with max -1
            // becomes max 2.
            if (maxCardsToMove < 0)
            {
                maxCardsToMove = minCardsToMove;
            }

            if (maxCardsToMove < minCardsToMove)
            {
                throw new System.Exception("maxCardsToMove cannot be less than minCardsToMove");
            }

            if (cardsToChooseFrom.Count < minCardsToMove)
            {
                throw new System.Exception("cardsToChooseFrom must contain at least minCardsToMove");
            }

            // When max is zero (min 0, max 0), an empty list is returned before any choice is
            // made. The checks above already guarantee enough options for the minimum.
            if (maxCardsToMove < 1)
            {
                return new List<CardInstance>();
            }

            // Works on a copy, so the removals between picks never touch the caller's list.
            List<CardInstance> candidateHand = cardsToChooseFrom.ToList();
            List<CardInstance> returnList = new List<CardInstance>();

            CardInstance best;

            // The mandatory picks pass allowNull false and onlyTheBest false, so each round must
            // produce a card. The count check above ensures the copy cannot run empty first.
            while (returnList.Count < minCardsToMove)
            {
                best = GetBestCardToMoveFromArchivesToRnD(gameState, candidateHand, false, false);
                returnList.Add(best);
                candidateHand.Remove(best);
            }

            // onlyTheBest gates only the first optional pick. If that pick is null, no extras are
            // added. Once one is accepted, the following picks use the unrestricted chooser until
            // max is reached or the copy is empty.
            best = GetBestCardToMoveFromArchivesToRnDOrNull(gameState, candidateHand, onlyTheBest);

            while (best != null && returnList.Count < maxCardsToMove)
            {
                returnList.Add(best);
                candidateHand.Remove(best);
                best = GetBestCardToMoveFromArchivesToRnDOrNull(gameState, candidateHand, false);
            }

            return returnList;
        }

        public List<CardInstance> GetBestCardsToMoveFromHQToRnD(CGameState gameState, List<CardInstance> cardsToChooseFrom, int minCardsToMove, int maxCardsToMove = -1)
        {
            if (maxCardsToMove < 0)
            {
                maxCardsToMove = minCardsToMove;
            }

            if (maxCardsToMove < minCardsToMove)
            {
                throw new System.Exception("maxCardsToMove cannot be less than minCardsToMove");
            }

            if (cardsToChooseFrom.Count < minCardsToMove)
            {
                throw new System.Exception("cardsToChooseFrom must contain at least minCardsToMove");
            }

            if (maxCardsToMove < 1)
            {
                return new List<CardInstance>();
            }

            // candidateHand ends up holding the cards sent to R&D. Cards removed from it without
            // being added to returnList stay in HQ.
            List<CardInstance> candidateHand = cardsToChooseFrom.ToList();
            List<CardInstance> returnList = new List<CardInstance>();

            // Agendas move while more than one remains, or while any remains and HQ is the server
            // to protect. Outside that case, one agenda is left for the second phase. This loop is
            // the only place where maxCardsToMove limits the result.
            while (returnList.Count < maxCardsToMove && (candidateHand.Count((c) => { return c.Info.Type == CardType.Agenda; }) > 1 || (candidateHand.Any((c) => { return c.Info.Type == CardType.Agenda; }) && GetServerToProtect(gameState) is HQ)))
            {
                CardInstance agenda = candidateHand.First((c) => { return c.Info.Type == CardType.Agenda; });

                candidateHand.Remove(agenda);
                returnList.Add(agenda);
            }

            CardInstance next = GetBestNonAgendaCardToMoveToHQOrNull(gameState, candidateHand);

            // Each round drops the card the ranker most wants kept, until the total to send
            // reaches minCardsToMove or the ranker returns null. Example: 5 cards with 2 agendas,
            // HQ not protected, min 2. One agenda moves, then three kept cards are removed (1+4,
            // 1+3 and 1+2 are all above 2), leaving one card, so 2 cards go.
            while (returnList.Count + candidateHand.Count > minCardsToMove && next != null)
            {
                candidateHand.Remove(next);
                next = GetBestNonAgendaCardToMoveToHQOrNull(gameState, candidateHand);
            }

            returnList.AddRange(candidateHand);

            return returnList;
        }

        public CardInstance GetBestNonAgendaCardToMoveToHQOrNull(CGameState gameState, List<CardInstance> cardsToChooseFrom, bool onlyTheBest = false)
        {
            // An empty list yields null whatever onlyTheBest is set to.
            if (cardsToChooseFrom.Count == 0)
            {
                return null;
            }

            // Keeps only the first card of each title, so duplicates are evaluated once and the
            // earliest copy is the one that can be returned.
            List<CardInstance> performCandidates = new List<CardInstance>();

            foreach (CardInstance card in cardsToChooseFrom)
            {
                if (!performCandidates.Any((c) => { return c.Info.Title == card.Info.Title; }))
                {
                    performCandidates.Add(card);
                }
            }

            // The usefulness categories are tried in a fixed order: fast advance now, then tag
            // punishment (only when gameState.Tags is above zero), then damage operations, then
            // fast advance later. Within a category, the first matching card in list order wins.
            foreach (CardInstance c in performCandidates)
            {
                if (IsCardUsefulFor(gameState, c, CardStrategyHints.For.FastAdvanceNow))
                {
                    return c;
                }
            }

            if (gameState.Tags > 0)
            {
                foreach (CardInstance c in performCandidates)
                {
                    if (IsCardUsefulFor(gameState, c, CardStrategyHints.For.TagPunishment))
                    {
                        return c;
                    }
                }
            }

            foreach (CardInstance c in performCandidates)
            {
                if (IsCardUsefulFor(gameState, c, CardStrategyHints.For.DamageOperation))
                {
                    return c;
                }
            }

            foreach (CardInstance c in performCandidates)
            {
                if (IsCardUsefulFor(gameState, c, CardStrategyHints.For.FastAdvanceLater))
                {
                    return c;
                }
            }

            // Everything below is a fallback choice, which onlyTheBest refuses.
            if (onlyTheBest)
            {
                return null;
            }

            // Events become play actions and every other card type becomes an install action, so
            // the action-scoring helpers can rank the cards.
            List<AvailableActionModel> performEvents = performCandidates.Select
            (
                c => new AvailableActionModel
                {
                    Type = (c.Info.Type == CardType.Event) ? PlayerActionType.PlayEventOrOp : PlayerActionType.InstallCorp,
                    Card1Id = c.InstanceID
                }
            ).ToList();

            // When the economy is judged insufficient, a credit-gaining card is chosen ahead of
            // everything else in the fallback.
            if (!IsSufficientEconomy(gameState, PlayerSide.Corporation, true))
            {
                AvailableActionModel creditAction = GetBestCreditEconomyActionOrNull(gameState, performEvents);

                if (creditAction != null)
                {
                    return gameState.GetInstanceFromId(creditAction.Card1Id);
                }
            }

            AvailableActionModel performEvent = GetBestActions(gameState, performEvents.Where((aam) => { return aam.Type == PlayerActionType.PlayEventOrOp; }).ToList()).FirstOrDefault();

            if (performEvent != null)
            {
                return gameState.GetInstanceFromId(performEvent.Card1Id);
            }

            // Only when no ICE in HQ is affordable is the first affordable ICE among the
            // candidates kept.
            if (GetAffordableIce(gameState).Count < 1)
            {
                List<CardInstance> restrictedAffordableIce = GetAffordableIce(gameState, null, performCandidates);

                if (restrictedAffordableIce.Count > 0)
                {
                    return restrictedAffordableIce[0];
                }
            }

            // The last resort is the first card of the input, which is also the first deduplicated
            // candidate.
            return cardsToChooseFrom[0];
        }
    }
}
