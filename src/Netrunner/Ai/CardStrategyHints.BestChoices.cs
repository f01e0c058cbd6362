/*
 * Chooses what the AI does when it must pick among legal actions, cards, servers or values. Most
 * methods wrap the game state and candidates in a hint-data object and pass it to GetHintResults
 * with a For purpose. They then either filter candidates by exclusion hints, take the top hint by
 * primary, secondary and tertiary score, or read one typed value with a fallback. Trash selection
 * applies fixed side-specific rules rather than hints, and the multi-card trash methods build on
 * the single-card one by calling it repeatedly over a shrinking copy of the options.
 */
using Netrunner.Cards;
using Netrunner.Engine;
using Netrunner.Protocol;
using ShapesRuntime;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// Walks the cards from highest to lowest priority and returns the first action for the
        /// highest-priority card that has any action surviving both filters. If no card yields one,
        /// it returns the PassPriority action, or null when the list has none.
        /// </summary>
        public AvailableActionModel GetBestAvailableActionModelUsingCardPriorities(
            CGameState gameState,
            List<AvailableActionModel> actions,
            List<CardInstance> cardPrioritiesDescending)
        {
            foreach (var card in cardPrioritiesDescending)
            {
                // The full set of install actions for both sides is passed to the wasteful-install
                // check so that it can compare against every install option, not only this card's.
                var installActions = actions.Where(aam =>
                    aam.Type == PlayerActionType.InstallCorp
                    || aam.Type == PlayerActionType.InstallRunner)
                    .ToList();
                // Only actions whose Card1Id is this card are kept. Runner installs must also pass
                // IsBasicWastefulInstallCheckPassed, while every other action type skips that
                // check.
                var relevantActions = actions.Where(aam =>
                    aam.Card1Id == card.InstanceID
                    && (aam.Type != PlayerActionType.InstallRunner
                        || IsBasicWastefulInstallCheckPassed(gameState, card, installActions, aam))).ToList();
                // Exclusion hints are applied per card, so a card whose actions are all excluded
                // is skipped and the next-priority card is tried.
                var bestActionsForThisCard = GetBestActions(gameState, relevantActions);
                if (bestActionsForThisCard.Count > 0)
                {
                    // Surviving actions keep their input order, so the earliest listed action for
                    // the card wins.
                    return bestActionsForThisCard[0];
                }
            }
            return actions.FirstOrDefault(aam => aam.Type == PlayerActionType.PassPriority);
        }

        /// <summary>
        /// Returns the candidates minus any action that an Exclude hint names. The order of the
        /// remaining actions is preserved, and the result is empty if every action is excluded.
        /// </summary>
        public List<AvailableActionModel> GetBestActions(CGameState gameState,
            List<AvailableActionModel> relevantActions)
        {
            AvailableActionsHintData data = new AvailableActionsHintData(gameState, relevantActions);
            var exclusionList = GetHintResults(data, CardStrategyHints.For.Exclude);
            // An action is dropped when any exclusion result's AvailableActionModel matches it by
            // ==.
            return relevantActions.Where(shr => !exclusionList.Exists(ehr => ehr.AvailableActionModel == shr)).ToList();
        }

        /// <summary>
        /// Like GetBestActions, but it tests a single action and passes that action inside the hint
        /// data, so hints can judge it in the context of the other candidates.
        /// </summary>
        public bool IsActionExcluded(CGameState gameState, List<AvailableActionModel> relevantActions, AvailableActionModel action)
        {
            AvailableActionsActionHintData data = new AvailableActionsActionHintData(gameState, relevantActions, action);
            var exclusionList = GetHintResults(data, CardStrategyHints.For.Exclude);
            return exclusionList.Exists(ehr => ehr.AvailableActionModel == action);
        }

        /// <summary>
        /// Returns the card set from the top-scoring CardsChoice hint, or null when no hint
        /// applies. Ties on all three scores go to the earliest result, because LINQ ordering is
        /// stable.
        /// </summary>
        public List<CardInstance> GetBestCardInstancesOrNull(CardStrategyHintData cardStrategyHintData)
        {
            var hintResults = GetHintResults(cardStrategyHintData, CardStrategyHints.For.CardsChoice);
            if (hintResults.Count == 0)
            {
                return null;
            }
            return hintResults.OrderByDescending(adviceResult => adviceResult.PrimaryScore)
                    .ThenByDescending(adviceResult => adviceResult.SecondaryScore)
                    .ThenByDescending(adviceResult => adviceResult.TertiaryScore)
                    .First().CardInstances;
        }

        /// <summary>
        /// Same ranking as GetBestCardInstancesOrNull, but it returns the winner's SimpleIndex. -1
        /// signals that no SimpleChoice hint applied.
        /// </summary>
        public int GetBestSimpleIndex(CardStrategyHintData cardStrategyHintData)
        {
            var hintResults = GetHintResults(cardStrategyHintData, CardStrategyHints.For.SimpleChoice);
            if (hintResults.Count == 0)
            {
                return -1;
            }
            return hintResults.OrderByDescending(adviceResult => adviceResult.PrimaryScore)
                    .ThenByDescending(adviceResult => adviceResult.SecondaryScore)
                    .ThenByDescending(adviceResult => adviceResult.TertiaryScore)
                    .First().SimpleIndex;
        }

        /// <summary>
        /// Same ranking again, returning the winning ServerChoice hint's Server, or null when none
        /// applied.
        /// </summary>
        public Server GetBestServer(CardStrategyHintData cardStrategyHintData)
        {
            var hintResults = GetHintResults(cardStrategyHintData, CardStrategyHints.For.ServerChoice);
            if (hintResults.Count == 0)
            {
                return null;
            }
            return hintResults.OrderByDescending(adviceResult => adviceResult.PrimaryScore)
                    .ThenByDescending(adviceResult => adviceResult.SecondaryScore)
                    .ThenByDescending(adviceResult => adviceResult.TertiaryScore)
                    .First().Server;
        }

        /// <summary>
        /// Reads one integer from the hints for forPurpose. The fallback is used when no hint
        /// applies, and more than one hint result throws NotImplementedException instead of
        /// choosing between them.
        /// </summary>
        public int GetSingleIntValue(CardStrategyHintData cardStrategyHintData,
            CardStrategyHints.For forPurpose, int fallback)
        {
            var hintResults = GetHintResults(cardStrategyHintData, forPurpose);
            if (hintResults.Count == 0)
            {
                return fallback;
            }
            if (hintResults.Count > 1)
            {
                throw new NotImplementedException("No way to handle multiple hints when single value expected");
            }
            return hintResults[0].IntValue;
        }

        /// <summary>
        /// Boolean counterpart of GetSingleIntValue, with the same fallback and the same throw on
        /// multiple results.
        /// </summary>
        public bool GetSingleBoolValue(CardStrategyHintData cardStrategyHintData,
            CardStrategyHints.For forPurpose, bool fallback)
        {
            var hintResults = GetHintResults(cardStrategyHintData, forPurpose);
            if (hintResults.Count == 0)
            {
                return fallback;
            }
            if (hintResults.Count > 1)
            {
                throw new NotImplementedException("No way to handle multiple hints when single value expected");
            }
            return hintResults[0].BooleanValue;
        }

        /// <summary>
        /// Double counterpart of GetSingleIntValue, with the same fallback and the same throw on
        /// multiple results.
        /// </summary>
        public double GetSingleDoubleValue(CardStrategyHintData cardStrategyHintData,
            CardStrategyHints.For forPurpose, double fallback)
        {
            var hintResults = GetHintResults(cardStrategyHintData, forPurpose);
            if (hintResults.Count == 0)
            {
                return fallback;
            }
            if (hintResults.Count > 1)
            {
                throw new NotImplementedException("No way to handle multiple hints when single value expected");
            }
            return hintResults[0].DoubleValue;
        }

        /// <summary>
        /// Picks which ICE to rez when rezzing ignores all costs. It returns null when nothing
        /// qualifies, which the asserts only accept for predicted-action data.
        /// </summary>
        private AvailableActionModel GetBestICEToRez(AvailableActionsHintData data)
        {
            // Predicted-action data may legitimately produce no choice. Any other data is asserted
            // to always produce one.
            Null notNull = data is PredictedActionsHintData ? Null.Include : Null.Exclude;
            bool haveIgnoreCost = false;
            List<CardInstance> icesAllowedToRez = new List<CardInstance>();
            // Each distinct ICE card with a Rez action is collected once, and the loop also
            // records whether any of those actions ignore all costs.
            foreach (AvailableAction action in data.AvailableActions)
            {
                if (action.Type == PlayerActionType.Rez)
                {
                    var card = action.Card1;
                    Asserts.True(card != null, "Why is there an action to rez no card?");
                    if (card.Info.Type == CardType.ICE)
                    {
                        if (!icesAllowedToRez.Contains(card))
                        {
                            icesAllowedToRez.Add(card);
                        }
                        if (action.IgnoreAllCosts)
                        {
                            haveIgnoreCost = true;
                        }
                        else
                        {
                            // A cost-paying ICE rez seen after a cost-ignoring one is asserted
                            // against. This covers only that order of actions.
                            Asserts.True(!haveIgnoreCost, "Inconsistent IgnoreAllCosts");
                        }
                    }
                }
            }
            if (icesAllowedToRez.Count == 0)
            {
                Asserts.True(notNull != Null.Exclude, "No non-null value exists");
                return null;
            }
            if (haveIgnoreCost)
            {
                // We need to decide whether to rez something and, if so, which thing to rez
                // We're going to use a couple of metrics to do that
                // 1) Rez cost is permanent, but short-lived. The damage we take from that we'll want to discount based on how long we're going to be in the game
                // 2) The armor is temporary but longer-lived. We'll want to count that a reasonable amount.
                double damageDiscountFactor = .5;
                // Holds the ICE with the best thandoExpectation score so far. It stays null if no
                // ICE passes the threshold.
                CardInstance mostExpensiveChoice = null;
                double maxProtectionValue = double.NegativeInfinity;
                
                foreach (var ice in icesAllowedToRez)
                {
                    // Each candidate is tested against the Corporation's base credit pool, which
                    // is read fresh for every ICE.
                    double rezCostCredits = data.GameState.GetRezCost(ice).Credits;
                    double creditPool = data.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
                    // We'll say 30% for now
                    if (rezCostCredits >= .3 * (creditPool + 1)
                        && !IsCardKnownToRunner(data.GameState, ice))
                    {
                        var server = data.GameState.GetServerByCardInstance(ice);
                        var serverProtectionValue = GetServerProtectionValue(data.GameState, server, new CorpStrategy.ServerProtectionFlags());
                        // The score is the rez cost less half the server's protection value. A
                        // cost of 4 with protection 2 scores 3. The comparison is strict, so on a
                        // tie the first ICE keeps its place.
                        double thandoExpectation = rezCostCredits - damageDiscountFactor * serverProtectionValue;
                        if (thandoExpectation > maxProtectionValue)
                        {
                            maxProtectionValue = thandoExpectation;
                            mostExpensiveChoice = ice;
                        }
                    }
                }
                if (mostExpensiveChoice != null)
                {
                    // Returns the first action model for the chosen card. The card came from a Rez
                    // action, so at least one model is expected to match.
                    return data.AvailableActionModels.First(aam => aam.Card1Id == mostExpensiveChoice.InstanceID);
                }
            }
            else
            {
                // Rez choices that require paying costs are not scored here and always throw.
                throw new NotImplementedException("Only implemented for ignore all costs");
            }
            Asserts.True(notNull != Null.Exclude, "No non-null value returned");
            return null;
        }

        /// <summary>
        /// Picks one card to trash according to mPlayerSide. An empty list returns null when
        /// allowNull is set and throws otherwise. When allowNull is false and the rules pick
        /// nothing, the first input card is used.
        /// </summary>
        public CardInstance GetBestTrashChoice(CGameState gameState, List<CardInstance> cardInstances, bool allowNull = false, ChooseCardsRequestReason reason = ChooseCardsRequestReason.None)
        {
            // Works on a copy so the Runner branch can remove kept cards without changing the
            // caller's list.
            List<CardInstance> cardsCopy = cardInstances.ToList();
            if (cardsCopy.Count == 0)
            {
                if (allowNull)
                {
                    return null;
                }
                throw new Exception("GetBestTrashChoice called with empty card instance list?");
            }
            CardInstance bestCard = null;
            if (mPlayerSide == PlayerSide.Corporation)
            {
                // Preferentially trash stolen agendas
                if (cardsCopy[0].Info.Side == PlayerSide.Runner)
                {
                    // Only the first card's side is checked. If it is a Runner card, the highest
                    // Info.Cost wins, with ties broken by power counters, then virus counters,
                    // then credits.
                    bestCard = cardsCopy.OrderByDescending(c => c.Info.Cost).ThenByDescending(c => c.PowerCounters).ThenByDescending(c => c.VirusCounters).ThenByDescending(c => c.Credits).First();
                }
                else if (reason == ChooseCardsRequestReason.InstallTrash)
                {
                    // For install trashes, an obsolete card is preferred. The cheapest-card
                    // fallbacks below run only when a choice is mandatory, so with allowNull set
                    // this branch can return null even though cards remain.
                    bestCard = cardsCopy.FirstOrDefault(c => IsCardObsolete(gameState, c));
                    if (bestCard == null && !allowNull)
                    {
                        // Unrezzed cards are tried before rezzed ones, each group ordered by
                        // lowest Info.Cost.
                        bestCard = cardsCopy.Where(card => !card.IsRezzed).OrderBy(card => card.Info.Cost).FirstOrDefault();
                    }
                    if (bestCard == null && !allowNull)
                    {
                        bestCard = cardsCopy.OrderBy(card => card.Info.Cost).FirstOrDefault();
                    }
                }
                // Otherwise, don't trash agendas
                else
                {
                    // Outside install trashes, the Corporation picks the first non-agenda card. If
                    // every card is an agenda it picks none, and the final fallback may then take
                    // cardInstances[0].
                    bestCard = cardsCopy.FirstOrDefault(c => c.Info.Type != CardType.Agenda);
                }
            }
            else if (mPlayerSide == PlayerSide.Runner)
            {
                // Preferentially trash cards unless we will need to play them next turn
                // Preferentially trash those we don't consider worth keeping
                foreach (CardInstance c in RunnerCachedCardsInHandWorthKeeping)
                {
                    // Cards that RunnerCachedCardsInHandWorthKeeping lists are removed from
                    // consideration. The first remaining card in input order is then chosen.
                    if (cardsCopy.Contains(c))
                    {
                        cardsCopy.Remove(c);
                    }
                }
                // if we run out of cards (because all we have left we want to keep), just trash the first available card
                if (cardsCopy.Count > 0)
                {
                    bestCard = cardsCopy[0];
                }
            }
            else
            {
                throw new Exception($"mPlayerSide should never be {mPlayerSide}");
            }

            if (bestCard == null && !allowNull)
            {
                // Uses the original list, because the Runner copy may have been emptied of kept
                // cards.
                return bestCard = cardInstances[0];
            }
            // Sometimes just return null as a hack (when we have no target to discard but rules still need to allow the discard)
            return bestCard;
        }

        /// <summary>
        /// Optional form of GetBestTrashChoice. It returns null whenever the rules find no card
        /// they want to trash.
        /// </summary>
        public CardInstance GetBestTrashChoiceOrNull(CGameState gameState, List<CardInstance> cardInstances,
            ChooseCardsRequestReason reason = ChooseCardsRequestReason.None)
        {
            return GetBestTrashChoice(gameState, cardInstances, true, reason);
        }

        /// <summary>
        /// Chooses between min and max cards to trash. A negative max means exactly min, max below
        /// min throws, and min below 1 returns an empty list whatever max is.
        /// </summary>
        public List<CardInstance> GetBestTrashChoices(CGameState gameState,
            List<CardInstance> cardInstances, int min, int max = -1, ChooseCardsRequestReason reason = ChooseCardsRequestReason.None)
        {
            if (max < 0)
            {
                max = min;
            }
            if (max < min)
            {
                throw new Exception("GetBestTrashChoices requires max be equal to or greater than min");
            }
            List<CardInstance> bestCards = new List<CardInstance>();
            if (min < 1)
            {
                return bestCards;
            }

            List<CardInstance> cardsCopy = cardInstances.ToList();
            // Fewer options than min throws before any selection happens.
            if (cardsCopy.Count < min)
            {
                throw new Exception("GetBestTrashChoices called with insufficient card instance list?");
            }
            CardInstance bestCard;
            // The mandatory picks come first. Each pick is removed from the copy so that the next
            // call ranks only the cards that remain.
            while (bestCards.Count < min)
            {
                bestCard = GetBestTrashChoice(gameState, cardsCopy, false /* allowNull */, reason);
                cardsCopy.Remove(bestCard);
                bestCards.Add(bestCard);
            }
            // Optional picks continue until max is reached or the optional chooser declines. For
            // example, with min 1 and max 3 on the Runner side, picking stops once only cards
            // worth keeping remain.
            bestCard = GetBestTrashChoiceOrNull(gameState, cardsCopy, reason);
            while (bestCard != null && bestCards.Count < max)
            {
                cardsCopy.Remove(bestCard);
                bestCards.Add(bestCard);
                bestCard = GetBestTrashChoiceOrNull(gameState, cardsCopy, reason);
            }
            return bestCards;
        }

        /// <summary>
        /// Handles a ChooseCardsRequest. Requests that are not install trashes, or that have no
        /// constraints, go to the min/max overload. Otherwise only a single "Free up memory"
        /// constraint without duplicates is supported.
        /// </summary>
        public List<CardInstance> GetBestTrashChoices(CGameState gameState, ChooseCardsRequest chooseCardsRequest)
        {
            if (chooseCardsRequest.Reason != ChooseCardsRequestReason.InstallTrash
                    || chooseCardsRequest.Constraints == null || chooseCardsRequest.Constraints.Count == 0)
            {
                return GetBestTrashChoices(gameState, gameState.GetInstanceListFromIds(chooseCardsRequest.OptionIds),
                    chooseCardsRequest.MinToChoose, chooseCardsRequest.MaxToChoose, chooseCardsRequest.Reason);
            }
            if (chooseCardsRequest.Constraints.Count > 1
                        || chooseCardsRequest.AllowDuplicates
                        || chooseCardsRequest.Constraints[0].Category != "Free up memory")
            {
                throw new NotImplementedException("Need to handle " + chooseCardsRequest.Constraints[0].Category);
            }

            // Free up memory corp install trash (e.g. The Twinning, or Restructured Datapool)
            // Try to trash as little as possible
            // First, sum up the value of trashing all the obsolete cards
            WeightedConstraint weightedConstraint = chooseCardsRequest.Constraints[0];
            // MinimumSum is the total weight that the chosen cards must reach. Weights[i] is the
            // weight of the i-th option.
            int muToFree = chooseCardsRequest.Constraints[0].MinimumSum;
            var optionCardsListNotObsolete = new (int InstanceID, int MuCost, int Weight)[0];
            var optionCardsListObsolete = new (int InstanceID, int MuCost, int Weight)[0];
            // Tuple Item2 holds the card's Info.Cost and Item3 holds its constraint weight.
            for (int i = 0; i < chooseCardsRequest.OptionIds.Count; i++)
            {
                var card = gameState.GetInstanceFromId(chooseCardsRequest.OptionIds[i]);
                int muCost = weightedConstraint.Weights[i];
                var option = (card.InstanceID, card.Info.Cost, muCost);
                // Obsolete cards are taken greedily while weight is still needed. For example,
                // with 2 needed and obsolete cards weighing 1 and 2, both are taken and the need
                // drops to -1. Any later obsolete card is then treated as non-obsolete.
                if (muToFree >= 1 && IsCardObsolete(gameState, card))
                {
                    muToFree -= muCost;
                    optionCardsListObsolete = optionCardsListObsolete.Append(option).ToArray();
                    continue;
                }
                optionCardsListNotObsolete = optionCardsListNotObsolete.Append(option).ToArray();
            }

            // If the obsolete cards did not cover the need, the cheapest subset of the other cards
            // reaching the remaining weight is added. With 3 needed and (cost, weight) options of
            // (2,2), (1,1) and (3,3), both {first, second} and {third} cost 3, and the fewer-cards
            // rule picks {third}.
            if (muToFree > 0)
            {
                optionCardsListObsolete = optionCardsListObsolete.Concat(
                        Utilities.GetPowerSet(optionCardsListNotObsolete).Select(combination => combination.ToList())
                        .Where(combination => combination.Sum(card => card.Item3) >= muToFree)
                        .OrderBy(combination => combination.Sum(card => card.Item2)).ThenBy(combination => combination.Count)
                        .ThenByDescending(combination => combination.Sum(card => card.Item3))
                    .FirstOrDefault().ToArray()).ToArray();
            }
            // Maps the chosen tuples back to card instances through their ids.
            return optionCardsListObsolete.Select(c => gameState.GetInstanceFromId(c.Item1)).ToList();
        }

        /// <summary>
        /// Chooses cards for an ability or an engine request. The corp discard-and-checkpoint turn
        /// state takes precedence and forces exactly one trash. InstallTrash then allows zero or
        /// one. Otherwise the CardsChoice hints are used only when a source card is known.
        /// </summary>
        public List<CardInstance> GetBestCardsChoiceOrNull(CGameState gameState, List<CardInstance> cards,
            AbilityInvocationData abilityInvocationData, ChooseCardsRequestReason reason = ChooseCardsRequestReason.None)
        {
            CardInstance cardSource = null;
            if (abilityInvocationData != null)
            {
                cardSource = abilityInvocationData.SourceCard;
            }
            // The hint data is built before the early returns, but only the final hint lookup uses
            // it.
            CardChoiceForAbilityHintData data = new CardChoiceForAbilityHintData(gameState, cards, abilityInvocationData);

            if (gameState.TurnState == TurnState.CorpDiscardAndCheckpoint)
            {
                return new List<CardInstance>() { GetBestTrashChoice(gameState, cards, allowNull: false, reason) };
            }

            if (reason == ChooseCardsRequestReason.InstallTrash)
            {
                var trashChoice = GetBestTrashChoice(gameState, cards, allowNull: true, reason);
                if (trashChoice != null)
                {
                    return new List<CardInstance> { trashChoice };
                }
                return new List<CardInstance>();
            }

            if (cardSource == null)
            {
                // Without an ability source card, no hint lookup is made and the caller gets null.
                return null;
            }
            return GetBestCardInstancesOrNull(data);
        }

        /// <summary>
        /// Defensive value of the card on the given server, defaulting to 0.0 when no hint applies.
        /// </summary>
        public double GetDefensiveUpgradeValue(CGameState gameState, CardInstance card, Server server)
        {
            CardSpecificServerHintData data = new CardSpecificServerHintData(gameState, card, server);
            return GetSingleDoubleValue(data, CardStrategyHints.For.DefensiveValue, 0.0);
        }

        /// <summary>
        /// Value of using the card's ability for the given server, defaulting to 0.0 when no hint
        /// applies.
        /// </summary>
        public double GetAbilityUseValue(CGameState gameState, CardInstance card, Server server)
        {
            CardSpecificServerHintData data = new CardSpecificServerHintData(gameState, card, server);
            return GetSingleDoubleValue(data, CardStrategyHints.For.AbilityUseValue, 0.0);
        }

        /// <summary>
        /// Credit economy value of the card. It is 0 when no hint applies, and more than one hint
        /// throws.
        /// </summary>
        public int GetCreditEconomyValue(CGameState gameState, CardInstance card)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, CardStrategyHints.For.CreditEconomyValue, 0);
        }

        /// <summary>
        /// Credits hosted on the card initially, as given by hints, or 0 by default.
        /// </summary>
        public int GetInitialHostedCreditsValue(CGameState gameState, CardInstance card)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, CardStrategyHints.For.InitialHostedCredits, 0);
        }

        /// <summary>
        /// Card-draw economy value from hints, or 0 by default.
        /// </summary>
        public int GetCardEconomyValue(CGameState gameState, CardInstance card)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, CardStrategyHints.For.CardEconomyValue, 0);
        }

        /// <summary>
        /// Maximum hand size increase given by hints, or 0 by default.
        /// </summary>
        public int GetMaxHandSizeIncrease(CGameState gameState, CardInstance card)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, CardStrategyHints.For.MaxHandSize, 0);
        }

        /// <summary>
        /// Whether hints mark the card useful for forPurpose. It is false when no hint applies.
        /// </summary>
        public bool IsCardUsefulFor(CGameState gameState, CardInstance card, CardStrategyHints.For forPurpose)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleBoolValue(data, forPurpose, false);
        }

        /// <summary>
        /// The advancement limit defaults to the card's final advancement cost when it can be
        /// advanced, and to 0 otherwise. A single AdvancementLimit hint overrides that default.
        /// </summary>
        public int GetAdvancementLimit(CGameState gameState, CardInstance card)
        {
            int defaultValue = 0;
            if (card.GetFinalCanBeAdvanced())
            {
                defaultValue = card.GetFinalAdvancementCost();
            }
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, For.AdvancementLimit, defaultValue);
        }

        /// <summary>
        /// The remaining selectors pass legal options to GetBestAvailableActionModelOrNull under a
        /// specific purpose. This one uses ActivateAbility.
        /// </summary>
        public AvailableActionModel GetBestActivateAction(CGameState gameState, List<AvailableActionModel> legalOptions)
        {
            AvailableActionsHintData data = new AvailableActionsHintData(gameState, legalOptions);
            return GetBestAvailableActionModelOrNull(data, For.ActivateAbility);
        }

        /// <summary>
        /// Chooses among triggers using the SelectTrigger purpose.
        /// </summary>
        public AvailableActionModel GetBestTriggerAction(CGameState gameState, List<AvailableActionModel> legalOptions)
        {
            AvailableActionsHintData data = new AvailableActionsHintData(gameState, legalOptions);
            return GetBestAvailableActionModelOrNull(data, For.SelectTrigger);
        }

        /// <summary>
        /// Chooses a defensive action using the DefensiveAction purpose.
        /// </summary>
        public AvailableActionModel GetBestUpgradeAction(CGameState gameState, List<AvailableActionModel> legalOptions)
        {
            AvailableActionsHintData data = new AvailableActionsHintData(gameState, legalOptions);
            return GetBestAvailableActionModelOrNull(data, For.DefensiveAction);
        }

        /// <summary>
        /// These server variants also pass the target server so that hints can judge the options
        /// against it. This one uses AdditionalAccessAction.
        /// </summary>
        public AvailableActionModel GetBestAdditionalAccessAction(
            CGameState gameState, List<AvailableActionModel> legalOptions, Server server)
        {
            AvailableActionsServerHintData data = new AvailableActionsServerHintData(gameState, legalOptions, server);
            return GetBestAvailableActionModelOrNull(data, For.AdditionalAccessAction);
        }
        /// <summary>
        /// Chooses an action that helps a run on serverToRun, using the RunAssistance purpose.
        /// </summary>
        public AvailableActionModel GetBestRunAssistanceAction(
            CGameState gameState, List<AvailableActionModel> legalOptions, Server serverToRun)
        {
            AvailableActionsServerHintData data = new AvailableActionsServerHintData(gameState, legalOptions, serverToRun);
            return GetBestAvailableActionModelOrNull(data, For.RunAssistance);
        }
        /// <summary>
        /// Uses the AdditionalRunPotentialAction purpose for serverToRun.
        /// </summary>
        public AvailableActionModel GetBestAdditionalRunPotentialAction(
            CGameState gameState, List<AvailableActionModel> legalOptions, Server serverToRun)
        {
            AvailableActionsServerHintData data = new AvailableActionsServerHintData(gameState, legalOptions, serverToRun);
            return GetBestAvailableActionModelOrNull(data, For.AdditionalRunPotentialAction);
        }

        /// <summary>
        /// Chooses an action to take in place of running serverToRun, using the ActionInsteadOfRun
        /// purpose.
        /// </summary>
        public AvailableActionModel GetBestActionInsteadOfRun(
            CGameState gameState, List<AvailableActionModel> legalOptions, Server serverToRun)
        {
            AvailableActionsServerHintData data = new AvailableActionsServerHintData(gameState, legalOptions, serverToRun);
            return GetBestAvailableActionModelOrNull(data, For.ActionInsteadOfRun);
        }
    }
}
