/*
 * Answers game decision requests with a random choice inside each request's options, dispatching
 * on the request's runtime type and building the matching response. Most branches pick through
 * CapriceRandomExtensions and its shared Random. Card choices with weight sums, credit payment and
 * subroutine breaking apply extra rules so the answer stays within the request's limits. The card
 * database is read only to list card names. A request type with no branch throws.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;
using System;
using UnityEngine;

public class CapriceStrategy : IStrategy
{
    private CardDatabase mCardDatabase;

    public CapriceStrategy(CardDatabase db)
    {
        mCardDatabase = db;
    }

    public DecisionResponse GetResponse(DecisionRequest req)
    {
        if (req is AvailableActionsRequest)
        {
            var request = (AvailableActionsRequest)req;
            // Wish actions are never chosen; if only Wish actions are offered, the pick is from an
            // empty list and throws.
            return new AvailableActionsResponse
            {
                ChosenAction = request.Actions.Where(aa => aa.Type != PlayerActionType.Wish).ToList().RandomEntry()
            };
        }

        if (req is SelectSimpleOptionRequest scor)
        {
            // Collects only the indices of enabled options: EnabledOptions [true,false,true] gives
            // {0,2}, and one of them is returned.
            var validIndices = new List<int>();
            for (var i = 0; i < scor.Options.Count; i++)
            {
                if (scor.EnabledOptions[i])
                {
                    validIndices.Add(i);
                }
            }

            return new SelectSimpleOptionResponse
            {
                ChosenIndices = new List<int>
                {
                    validIndices.RandomEntry()
                }
            };
        }

        if (req is ChooseCardsRequest ccr)
        {
            // With no constraints, a count is drawn in [MinToChoose, MaxToChoose] and ids are
            // taken with or without repeats, as AllowDuplicates says.
            if (ccr.Constraints == null || ccr.Constraints.Count == 0)
            {
                if (ccr.AllowDuplicates)
                {
                    return new ChooseCardsResponse
                    {
                        ChosenCards = ccr.OptionIds.RandomNonUniqueList(ccr.MinToChoose, ccr.MaxToChoose)
                    };
                }
                return new ChooseCardsResponse
                {
                    ChosenCards = ccr.OptionIds.RandomUniqueList(ccr.MinToChoose, ccr.MaxToChoose)
                };
            }
            else
            {
                // Only the first constraint is used. Its Weights run parallel to OptionIds, and
                // the loop adds random options until the weight sum reaches the minimum, so a
                // finished pick's sum lies in [min, max].
                int min = ccr.Constraints[0].MinimumSum;
                int max = ccr.Constraints[0].MaximumSum;
                int currentSum = 0;

                List<int> availableIndices = Enumerable.Range(0, ccr.Constraints[0].Weights.Count)
                    .ToList();
                
                var response = new ChooseCardsResponse
                {
                    ChosenCards = new List<int>()
                };
                // Trace with min 3, max 4 and weights [2,3,5]: draw 2 (sum 2), draw 5 (7 > 4,
                // dropped), draw 3 (5 > 4, dropped), nothing left, so the fallback is taken. A
                // minimum of zero or less returns an empty pick.
                while (currentSum < min)
                {
                    // Every option drawn and none left: take one of the selections that do fit.
                    if (availableIndices.Count == 0) return new ChooseCardsResponse { ChosenCards = WeightAlgorithms.MinimalCombinations(min, max, ccr.OptionIds, ccr.Constraints[0].Weights).RandomEntry() };
                    int index = availableIndices.RandomEntry();
                    availableIndices.Remove(index);
                    int weight = ccr.Constraints[0].Weights[index];
                    // An option whose weight would pass the maximum is dropped, not retried.
                    if (currentSum + weight <= max)
                    {
                        currentSum += weight;
                        // The chosen list holds option ids, not the drawn indices.
                        response.ChosenCards.Add(ccr.OptionIds[index]);
                    }
                }
                return response;
            }
        }

        if (req is JackOutOrContinueDecisionRequest)
        {
            // Jack out or continue with even odds.
            return new JackOutOrContinueDecisionResponse
            {
                Choice = CapriceRandomExtensions.mRng.Next(2) == 0 ? JackOutDecision.JackOut : JackOutDecision.Continue
            };
        }

        if (req is NumericDecisionRequest ndr)
        {
            // Maximum + 1 makes the upper bound inclusive.
            return new NumericDecisionResponse
            {
                Value = CapriceRandomExtensions.mRng.Next(ndr.Minimum, ndr.Maximum + 1)
            };
        }

        if (req is SelectServerRequest ssr)
        {
            return new SelectServerResponse
            {
                Choice = ssr.OptionIds.RandomEntry()
            };
        }

        if (req is ChooseNextAccessRequest cnar)
        {
            NextAccessChoiceType choiceType = cnar.AvailableTypes.RandomEntry();
            // -1 is sent unless a known card is chosen.
            int knownCardId = -1;
            if (choiceType == NextAccessChoiceType.KnownCard)
            {
                knownCardId = cnar.KnownCardIds.RandomEntry();
            }

            return new ChooseNextAccessResponse
            {
                ChoiceType = choiceType,
                KnownCardId = knownCardId
            };
        }

        if (req is SelectCreditSourcesRequest scsr)
        {
            SelectCreditSourcesResponse resp = new SelectCreditSourcesResponse
            {
                ChosenSources = new List<CreditSource>()
            };
            // Pays from cards first, using each card at most once and for no more than it holds,
            // then covers the rest from the pool. Example: owing 5 with cards of 2 and 4, the
            // first gives 2, the second gives 3, and the pool is untouched.
            int remainingToPay = scsr.AmountToPay;
            while (remainingToPay > 0)
            {
                // A card already in ChosenSources is skipped by matching CardId, which keeps the
                // loop from using it twice.
                CreditSource cardSrc = scsr.LegalSources.FirstOrDefault(src => src.Type == CreditSourceType.Card && src.Amount > 0 && !resp.ChosenSources.Any(chosen => chosen.CardId == src.CardId));
                if (cardSrc != null)
                {
                    int addAmount = Math.Min(remainingToPay, cardSrc.Amount);
                    CreditSource src = new CreditSource
                    {
                        Amount = addAmount,
                        CardId = cardSrc.CardId,
                        Type = cardSrc.Type
                    };
                    resp.ChosenSources.Add(src);
                    remainingToPay -= addAmount;
                }
                else
                {
                    CreditSource poolSrc = scsr.LegalSources.FirstOrDefault(src => src.Type == CreditSourceType.Pool);
                    // The pool pays the whole remainder in one step, and the assertion checks that
                    // nothing is left.
                    int addAmount = Math.Min(remainingToPay, poolSrc.Amount);
                    CreditSource src = new CreditSource
                    {
                        Amount = addAmount,
                        Type = CreditSourceType.Pool
                    };
                    resp.ChosenSources.Add(src);
                    remainingToPay -= addAmount;
                    Asserts.True(remainingToPay==0, "");
                }
            }
            return resp;
        }

        if (req is SelectSubroutinesRequest ssr2)
        {
            // With a MaxBreakSet, at most MaxBreaksFromSet of the set's subroutines may be broken,
            // and the card's other subroutines are free to break.
            if (ssr2.MaxBreakSet != null)
            {
                Asserts.True(ssr2.Cards.Count == 1, "We don't have support for max break sets spread over multiple cards. I doubt this will ever happen");
                List<int> mustBreak = ssr2.MaxBreakSet.ToList();
                List<int> mayBreak = ssr2.OptionsPerCard.Single().Except(mustBreak).ToList();
                List<int> allowed = ssr2.OptionsPerCard.Single().ToList();
                int maySet = ssr2.MaxBreaksFromSet;
                // Upper bound: all free subroutines plus the set allowance.
                int total = mayBreak.Count + ssr2.MaxBreaksFromSet;
                int breakAmount = CapriceRandomExtensions.RandomInclusive(ssr2.Minimum, total);
                List<int> chosenValues = new List<int>();
                while (breakAmount > 0 && (mayBreak.Any() || maySet > 0))
                {
                    // While set allowance remains, any unbroken subroutine may be drawn; after
                    // that only free ones. Example: options {1,2,3,4}, set {1,2}, allowance 1,
                    // amount 2: drawing 1 uses up the allowance, then 3 or 4 follows.
                    int adder = (maySet > 0 ? allowed : mayBreak).RandomEntry();
                    allowed.Remove(adder);
                    if (mustBreak.Contains(adder))
                    {
                        maySet--;
                    }
                    mustBreak.Remove(adder);
                    mayBreak.Remove(adder);
                    breakAmount--;
                    chosenValues.Add(adder);
                }

                return SelectSubroutinesResponse.FromRequestAndSubList(ssr2, chosenValues);
            }
            else
            {
                // Without a set, the single card's options are picked without repeats, in a count
                // within [Minimum, Maximum].
                var simpleMax = ssr2.OptionsPerCard.Single();
                var chosenValues = simpleMax.RandomUniqueList(ssr2.Minimum, ssr2.Maximum);
                return SelectSubroutinesResponse.FromRequestAndSubList(ssr2, chosenValues);
            }
        }
        
        if (req is SelectCardNameRequest scnr)
        {
            // Titles of supported cards of the required type (None allows any type), minus
            // prohibited titles, with duplicates removed.
            List<string> cardNames = mCardDatabase.GetSupportedCards()
                .Where(ci => scnr.CardTypeRestriction == CardType.None || scnr.CardTypeRestriction == ci.Type)
                .Where(ci => scnr.ProhibitedCardNames == null || !scnr.ProhibitedCardNames.Contains(ci.Title))
                .Select(ci => ci.Title)
                .Distinct()
                .ToList();
            return new SelectCardNameResponse {Name = cardNames.RandomEntry()};
        }

        throw new Exception("Didn't handle " + req);
    }
}
