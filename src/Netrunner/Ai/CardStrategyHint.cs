/*
 * Builds, through chained calls, the per-card strategy hints the AI consults. Each method wraps a
 * rule about one card title in a closure and registers it with the shared CardStrategyHints under
 * a For category. Action-style closures take a list of available actions and keep those whose
 * first card has this title. They return HintResult entries that hold the action and primary,
 * secondary and sometimes tertiary scores. Value-style closures take data about one card and
 * return an int, double or boolean only when that card's title matches, while choice closures
 * answer ability prompts with a card, list, server, index or action. The constructor must resolve
 * the title first, because the install filters depend on the side it records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    /// <summary>
    /// Fluent builder bound to one card title. Every method registers closures on the shared
    /// CardStrategyHints and returns this same instance, so declarations can chain, for example
    /// ProvidesCreditEconomy(...).OnlyInstallOneCopy(). Each call adds new closures; nothing here
    /// removes or replaces a closure registered earlier.
    /// </summary>
    public class CardStrategyHint
    {
        /// <summary>
        /// Compared with Info.Title of card instances. Matching is by title, so every copy of the
        /// card in play shares the same hints.
        /// </summary>
        private readonly string mCardName;
        /// <summary>
        /// Shared registry that receives every closure. It also supplies the card database, action
        /// costs and the wasteful-install check used by the scoring closures.
        /// </summary>
        private readonly CardStrategyHints mCardStrategyHints;
        /// <summary>
        /// Side read from the card database at construction. Only OnlyInstallIf reads it, to choose
        /// between the corporation and the runner install action type.
        /// </summary>
        private readonly PlayerSide mPlayerSide;

        /// <summary>
        /// Resolves the title against the card database before any hint is added. A misspelled or
        /// unimplemented title therefore fails when the hint is declared, with
        /// NotImplementedException, instead of the first time the AI queries it.
        /// </summary>
        public CardStrategyHint(CardStrategyHints cardStrategyHints, string cardName)
        {
            mCardStrategyHints = cardStrategyHints;
            mCardName = cardName;
            var cardInfo = cardStrategyHints.GetCardDatabase().GetCardInfoFromName(cardName) ??
                           throw new NotImplementedException("No card with has been implemented with name: \"" +
                                                             cardName + "\"");
            mPlayerSide = cardInfo.Side;
        }

        /// <summary>
        /// Registers an AdvancementLimit value hint. For a card with this title, the result carries
        /// valueFunc's integer in IntValue, computed from the queried card each time. Any other
        /// title yields an empty list, so this hint adds nothing for that card.
        /// </summary>
        public CardStrategyHint LimitAdvancementTo(Func<CardSpecificHintData, int> valueFunc)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.AdvancementLimit, data =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardData)
                {
                    if (cardData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            IntValue = valueFunc(cardData)
                        });
                    }
                }
                else
                {
                    // Reached when AdvancementLimit is queried with data that is not
                    // CardSpecificHintData. Every closure in this class makes the same runtime
                    // type check and throws NotImplementedException on a mismatch, naming the data
                    // type in the message.
                    throw new NotImplementedException(data.GetType() + " was hinted For.AdvancementLimit?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Uses the same value-hint pattern as LimitAdvancementTo, with a fixed integer for
        /// MaxHandSize. The number is captured when the hint is declared and does not vary between
        /// queries.
        /// </summary>
        public CardStrategyHint IncreasesMaxHandSize(int value)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.MaxHandSize, data =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardData)
                {
                    if (cardData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            IntValue = value
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.MaxHandSize?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers two hints that share valueFunc. DefensiveAction scores the available actions
        /// on this card. DefensiveValue reports the raw double for one card on one server.
        /// </summary>
        public CardStrategyHint ProvidesDefence(Func<CardSpecificServerHintData, double> valueFunc)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.DefensiveAction, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    // Keeps only the options whose Card1Id resolves to an instance with this
                    // title. If the lookup returns null, the null-conditional yields null, the
                    // comparison fails and the option is dropped.
                    var availableActionModels = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title ==
                        mCardName).ToList();
                    foreach (var option in availableActionModels)
                    {
                        // Rebuilds the data for each option, so valueFunc sees the specific card
                        // instance and the server named by that option's ServerId rather than one
                        // fixed server.
                        var dataRepurposed = new CardSpecificServerHintData(availableActionHintData.GameState,
                            availableActionHintData.GameState.GetInstanceFromId(option.Card1Id),
                            availableActionHintData.GameState.GetServerByID(option.ServerId));
                        // Written as a negated comparison, so zero, negative and NaN values all
                        // skip the option.
                        if (!(valueFunc(dataRepurposed) > 0)) continue;
                        var score = 0;
                        // Installing scores 2 and rezzing scores 1; any other action type keeps 0
                        // and is not reported. Example: valueFunc returns 0.5 for an InstallCorp
                        // option, giving PrimaryScore 2 and SecondaryScore 0. The same value for a
                        // Rez option gives PrimaryScore 1.
                        if (option.Type == PlayerActionType.InstallCorp)
                        {
                            score = 2;
                        }
                        else if (option.Type == PlayerActionType.Rez)
                        {
                            score = 1;
                        }

                        if (score > 0)
                        {
                            results.Add(new HintResult
                            {
                                AvailableActionModel = option,
                                PrimaryScore = score,
                                SecondaryScore = 0
                            });
                        }
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.DefensiveAction?");
                }

                return results;
            });
            // Value side of the defensive hint: returns valueFunc's double for the queried card
            // when its title matches, using the server carried in the data.
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.DefensiveValue, data =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificServerHintData cardData)
                {
                    if (cardData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            DoubleValue = valueFunc(cardData)
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.DefensiveValue?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers a fixed double under AbilityUseValue, reported only for this title and only
        /// for CardSpecificServerHintData. The server in the data does not affect the value.
        /// </summary>
        public CardStrategyHint ProvidesAbilityUseValue(double value)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.AbilityUseValue, data =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificServerHintData cardData)
                {
                    if (cardData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            DoubleValue = value
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.AbilityUseValue?");
                }

                return results;
            });
            return this;
        }


        /// <summary>
        /// Registers an ActionInsteadOfInstall hint. For each available action on this card,
        /// valueFunc decides whether the action is reported. Reported options carry PrimaryScore
        /// and SecondaryScore 0, so this hint does not rank them against each other.
        /// </summary>
        public CardStrategyHint IsBetterActionThanInstallIf(Func<ActionReplacementForCardHintData, bool> valueFunc)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.ActionInsteadOfInstall, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsCardHintData availableActionsCardHintData)
                {
                    var availableActionModels = availableActionsCardHintData.AvailableActionModels.Where(option =>
                        availableActionsCardHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title ==
                        mCardName).ToList();
                    foreach (var option in availableActionModels)
                    {
                        // valueFunc receives the game state, the candidate action and the card
                        // instance carried by the incoming data, which need not be this card.
                        var dataRepurposed = new ActionReplacementForCardHintData(
                            availableActionsCardHintData.GameState,
                            option, availableActionsCardHintData.CardInstance);
                        if (!valueFunc(dataRepurposed))
                        {
                            continue;
                        }

                        results.Add(new HintResult
                        {
                            AvailableActionModel = option,
                            PrimaryScore = 0,
                            SecondaryScore = 0
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.IsBetterActionThanInstallIf?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Run counterpart of IsBetterActionThanInstallIf, with the same title filter and
        /// zero-scored results. Here valueFunc receives the server from the incoming data instead
        /// of a card.
        /// </summary>
        public CardStrategyHint IsBetterActionThanRunIf(Func<ActionReplacementForServerHintData, bool> valueFunc)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.ActionInsteadOfRun, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsServerHintData availableActionsServerHintData)
                {
                    var availableActionModels =
                        availableActionsServerHintData.AvailableActionModels.Where(option =>
                            availableActionsServerHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info
                                .Title ==
                            mCardName).ToList();
                    foreach (var option in availableActionModels)
                    {
                        var dataRepurposed = new ActionReplacementForServerHintData(
                            availableActionsServerHintData.GameState,
                            option, availableActionsServerHintData.Server);
                        if (!valueFunc(dataRepurposed))
                        {
                            continue;
                        }

                        results.Add(new HintResult
                        {
                            AvailableActionModel = option,
                            PrimaryScore = 0,
                            SecondaryScore = 0
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.IsBetterActionThanRunIf?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers a RunAssistance action hint. valueFunc gates each option on this card, and the
        /// declared timing decides which action type earns the higher score.
        /// </summary>
        public CardStrategyHint ProvidesRunAssistance(Func<CardSpecificHintData, bool> valueFunc,
            CardStrategyHints.Timing timing)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.RunAssistance, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    var availableActionModels = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title ==
                        mCardName).ToList();
                    foreach (var option in availableActionModels)
                    {
                        var dataRepurposed =
                            new CardSpecificHintData(availableActionHintData.GameState,
                                availableActionHintData.GameState.GetInstanceFromId(option.Card1Id));
                        if (!valueFunc(dataRepurposed)) continue;
                        var score = 0;
                        // Activate scores 4 only when the hint was declared with ClickAbility
                        // timing, and PlayEventOrOp scores 2 only with PlayEventOrOp timing. A
                        // runner install scores 1 whatever the timing. Example: an Activate option
                        // declared with PlayEventOrOp timing misses every branch, stays at 0 and
                        // is dropped.
                        if (option.Type == PlayerActionType.Activate && timing == CardStrategyHints.Timing.ClickAbility)
                        {
                            score = 4;
                        }
                        else if (option.Type == PlayerActionType.PlayEventOrOp &&
                                 timing == CardStrategyHints.Timing.PlayEventOrOp)
                        {
                            score = 2;
                        }
                        else if (option.Type == PlayerActionType.InstallRunner)
                        {
                            score = 1;
                        }

                        if (score > 0)
                        {
                            results.Add(new HintResult
                            {
                                AvailableActionModel = option,
                                PrimaryScore = score,
                                SecondaryScore = 0
                            });
                        }
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.RunAssistance?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers up to two hints. Unless timing is Passive, an AdditionalRunPotentialAction
        /// hint scores actions against the server in the data. A value hint is always added, under
        /// the passive or the action value category depending on timing.
        /// </summary>
        public CardStrategyHint ProvidesAdditionalRunPotential(Func<CardSpecificServerHintData, double> valueFunc,
            CardStrategyHints.Timing timing)
        {
            // A Passive card gets no action-scoring closure, only the value hint registered below.
            if (timing != CardStrategyHints.Timing.Passive)
            {
                mCardStrategyHints.AddHintFunction(CardStrategyHints.For.AdditionalRunPotentialAction, data =>
                {
                    var results = new List<HintResult>();
                    if (data is AvailableActionsServerHintData availableActionServerHintData)
                    {
                        var availableActionModels = availableActionServerHintData.AvailableActionModels
                            .Where(option => availableActionServerHintData.GameState
                                                 .GetInstanceFromId(option.Card1Id)?.Info.Title == mCardName)
                            .ToList();
                        foreach (var option in availableActionModels)
                        {
                            var dataRepurposed = new CardSpecificServerHintData(
                                availableActionServerHintData.GameState,
                                availableActionServerHintData.GameState.GetInstanceFromId(option.Card1Id),
                                availableActionServerHintData.Server);
                            // valueFunc is evaluated once per option, and that one value serves
                            // both as the gate and as the basis of the primary score.
                            var value = valueFunc(dataRepurposed);
                            if (!(value > 0)) continue;
                            var score = 0;
                            // Uses the same timing-to-score table as ProvidesRunAssistance: 4 for
                            // a click ability, 2 for an event or operation and 1 for a runner
                            // install. Here that score is only the secondary score.
                            if (option.Type == PlayerActionType.Activate && timing ==
                                CardStrategyHints.Timing
                                    .ClickAbility)
                            {
                                score = 4;
                            }
                            else if (option.Type == PlayerActionType.PlayEventOrOp && timing ==
                                     CardStrategyHints.Timing
                                         .PlayEventOrOp)
                            {
                                score = 2;
                            }
                            else if (option.Type == PlayerActionType.InstallRunner)
                            {
                                score = 1;
                            }

                            if (score > 0)
                            {
                                // PrimaryScore is the value scaled by 10 and truncated toward
                                // zero, and the timing score acts as the tie-breaker. Example:
                                // value 0.37 on an Activate option with ClickAbility timing gives
                                // PrimaryScore 3 and SecondaryScore 4. A value of 0.05 passes the
                                // gate but gives PrimaryScore 0.
                                results.Add(new HintResult
                                {
                                    AvailableActionModel = option,
                                    PrimaryScore = (int) (10 * value),
                                    SecondaryScore = score
                                });
                            }
                        }
                    }
                    else
                    {
                        throw new NotImplementedException(data.GetType() +
                                                          " was hinted For.AdditionalRunPotentialAction?");
                    }

                    return results;
                });
            }

            // The category is chosen by timing: a passive card reports under
            // AdditionalRunPotentialPassiveValue and any other under
            // AdditionalRunPotentialActionValue. The closure body is the same in both cases.
            mCardStrategyHints.AddHintFunction(
                timing == CardStrategyHints.Timing.Passive
                    ? CardStrategyHints.For.AdditionalRunPotentialPassiveValue
                    : CardStrategyHints.For.AdditionalRunPotentialActionValue,
                data =>
                {
                    var results = new List<HintResult>();
                    if (data is CardSpecificServerHintData cardData)
                    {
                        if (cardData.ThisCard.Info.Title == mCardName)
                        {
                            results.Add(new HintResult
                            {
                                DoubleValue = valueFunc(cardData)
                            });
                        }
                    }
                    else
                    {
                        throw new NotImplementedException(data.GetType() +
                                                          " was hinted For.AdditionalRunPotentialValue?");
                    }

                    return results;
                });
            return this;
        }

        /// <summary>
        /// Registers an AdditionalAccessAction hint, which scores actions on this card for the
        /// server in the data. It also registers an AdditionalAccessValue hint, which returns the
        /// integer extra-access value for one card.
        /// </summary>
        public CardStrategyHint ProvidesAdditionalAccess(Func<CardSpecificServerHintData, int> valueFunc,
            CardStrategyHints.Timing timing)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.AdditionalAccessAction, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsServerHintData availableActionServerHintData)
                {
                    var currentOptions = availableActionServerHintData.AvailableActionModels.Where(option =>
                        availableActionServerHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title ==
                        mCardName).ToList();
                    // This card's install options are collected before scoring and passed, with
                    // each candidate, to the wasteful-install check.
                    var installOptions = currentOptions.Where(aam =>
                        aam.Type == PlayerActionType.InstallCorp || aam.Type == PlayerActionType.InstallRunner)
                        .ToList();
                    foreach (var option in currentOptions)
                    {
                        // data and availableActionServerHintData are the same object, so both
                        // GameState references reach the same state.
                        var dataRepurposed = new CardSpecificServerHintData(availableActionServerHintData.GameState,
                            data.GameState.GetInstanceFromId(option.Card1Id),
                            availableActionServerHintData.Server);
                        var value = valueFunc(dataRepurposed);
                        if (!(value > 0)) continue;
                        var score = 0;
                        // A passive runner install scores 4 only when
                        // IsBasicWastefulInstallCheckPassed returns true; otherwise it stays at 0
                        // and is dropped. Unlike the other action hints, any option with a
                        // positive value that matches none of the three combinations throws
                        // instead of scoring 0. The declared timing therefore has to fit every
                        // action type this card offers.
                        if (option.Type == PlayerActionType.InstallRunner && timing == CardStrategyHints.Timing.Passive)
                        {
                            if (mCardStrategyHints.IsBasicWastefulInstallCheckPassed(data.GameState,
                                    data.GameState.GetInstanceFromId(option.Card1Id), installOptions,
                                    option)
                            )
                            {
                                score = 4;
                            }
                        }
                        else if (option.Type == PlayerActionType.Activate && timing ==
                                 CardStrategyHints.Timing
                                     .ClickAbility)
                        {
                            score = 3;
                        }
                        else if (option.Type == PlayerActionType.PlayEventOrOp && timing ==
                                 CardStrategyHints.Timing
                                     .PlayEventOrOp)
                        {
                            score = 2;
                        }
                        else
                        {
                            throw new NotImplementedException("Unknown AdditionalAccessAction combination (" +
                                                              "PlayerActionType." + option.Type + " + " +
                                                              "Timing." + timing + ")"
                            );
                        }

                        if (score > 0)
                        {
                            // PrimaryScore is the integer access count itself, and the timing
                            // score is secondary. Example: valueFunc returns 2 for an Activate
                            // option with ClickAbility timing, giving PrimaryScore 2 and
                            // SecondaryScore 3.
                            results.Add(new HintResult
                            {
                                AvailableActionModel = option,
                                PrimaryScore = value,
                                SecondaryScore = score
                            });
                        }
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.AdditionalAccessAction?");
                }

                return results;
            });
            // Value side: reports valueFunc's integer for a matching card on the server given in
            // the data.
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.AdditionalAccessValue, data =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificServerHintData cardData)
                {
                    if (cardData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            IntValue = valueFunc(cardData)
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.AdditionalAccessAction?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Convenience overload for a fixed credit amount. It wraps the amount in a constant
        /// function and passes usages, hosted credits and drawback through unchanged.
        /// </summary>
        public CardStrategyHint ProvidesCreditEconomy(int amount, CardStrategyHints.Timing timing,
            CardStrategyHints.Uses usages = CardStrategyHints.Uses.One, int initialHostedCredits = 0,
            CardStrategyHints.Drawback drawback = CardStrategyHints.Drawback.None)
        {
            return ProvidesCreditEconomy(data => amount, timing, usages, initialHostedCredits, drawback);
        }

        /// <summary>
        /// Overload that takes a drawback without naming usages or hosted credits, which become
        /// Uses.One and 0.
        /// </summary>
        public CardStrategyHint ProvidesCreditEconomy(int amount, CardStrategyHints.Timing timing,
            CardStrategyHints.Drawback drawback)
        {
            return ProvidesCreditEconomy(data => amount, timing, CardStrategyHints.Uses.One, 0, drawback);
        }

        /// <summary>
        /// Main credit-economy declaration. It registers three hints: CreditEconomyAction scores
        /// available actions, CreditEconomyValue reports valueFunc for one card, and
        /// InitialHostedCredits reports the fixed starting hosted credits.
        /// </summary>
        public CardStrategyHint ProvidesCreditEconomy(Func<CardSpecificHintData, int> valueFunc,
            CardStrategyHints.Timing timing, CardStrategyHints.Uses usages = CardStrategyHints.Uses.One,
            int initialHostedCredits = 0,
            CardStrategyHints.Drawback drawback = CardStrategyHints.Drawback.None)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CreditEconomyAction, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    var availableActionModels = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title ==
                        mCardName).ToList();
                    foreach (var option in availableActionModels)
                    {
                        var dataRepurposed =
                            new CardSpecificHintData(availableActionHintData.GameState,
                                data.GameState.GetInstanceFromId(option.Card1Id));
                        var score = 0;
                        // The secondary score starts as net gain: valueFunc minus the credits that
                        // CardStrategyHints.GetActionCosts charges for taking the option. The
                        // install branches below also subtract the install or rez cost.
                        var scoreSecondary =
                            valueFunc(dataRepurposed) - CardStrategyHints.GetActionCosts(data.GameState, option).Credits;
                        // A primary score of 3 goes to three cases: a click ability activation, a
                        // rez declared with Rez timing, and an event or operation played with
                        // PlayEventOrOp timing.
                        if (option.Type == PlayerActionType.Activate && timing == CardStrategyHints.Timing.ClickAbility)
                        {
                            score = 3;
                        }
                        else if (option.Type == PlayerActionType.Rez && timing == CardStrategyHints.Timing.Rez)
                        {
                            score = 3;
                        }
                        else if (option.Type == PlayerActionType.Rez && timing == CardStrategyHints.Timing.Passive)
                        {
                            // A passive card's rez counts only when the turn state is
                            // CorpPreTurnBeginsWindow. A rez at any other moment leaves the score
                            // at 0 and is not reported.
                            if (data.GameState.TurnState == TurnState.CorpPreTurnBeginsWindow)
                            {
                                score = 3;
                            }
                        }
                        else if (option.Type == PlayerActionType.Rez &&
                                 timing == CardStrategyHints.Timing.ClickAbility)
                        {
                            // For a click-ability card, a rez is worth 3 only while the
                            // corporation still has at least one click remaining.
                            if (data.GameState.GetRemainingClicks(PlayerSide.Corporation) > 0)
                            {
                                score = 3;
                            }
                        }
                        else if (option.Type == PlayerActionType.PlayEventOrOp &&
                                 timing == CardStrategyHints.Timing.PlayEventOrOp)
                        {
                            score = 3;
                        }
                        else if (option.Type == PlayerActionType.InstallRunner)
                        {
                            // The runner install cost is also subtracted from the secondary score.
                            // Example: valueFunc 3, action cost 1 and install cost 2 give
                            // SecondaryScore 0. The option is still reported if its primary score
                            // is positive.
                            var cost = data.GameState.GetInstallRunnerCardCost(
                                data.GameState.GetInstanceFromId(option.Card1Id)).Credits;
                            scoreSecondary -= cost;
                            // With more than one runner click remaining, a click-ability card
                            // scores 3 when its usages are HostedCredits and 2 otherwise. Any
                            // other runner install, including one on the last click, scores 1.
                            if (timing == CardStrategyHints.Timing.ClickAbility &&
                                data.GameState.GetRemainingClicks(PlayerSide.Runner) > 1)
                            {
                                if (usages == CardStrategyHints.Uses.HostedCredits)
                                {
                                    score = 3;
                                }
                                else
                                {
                                    score = 2;
                                }
                            }
                            else
                            {
                                score = 1;
                            }
                        }
                        else if (option.Type == PlayerActionType.InstallCorp)
                        {
                            // Corporation installs subtract the rez cost rather than an install
                            // cost. They score only when the base credit pool covers that rez
                            // cost. Example: rez cost 4 with 3 base credits leaves score 0, so no
                            // result.
                            var cost = data.GameState.GetRezCost(
                                data.GameState.GetInstanceFromId(option.Card1Id)).Credits;
                            scoreSecondary -= cost;
                            if (data.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) >= cost)
                            {
                                if (timing == CardStrategyHints.Timing.ClickAbility &&
                                    data.GameState.GetRemainingClicks(PlayerSide.Corporation) > 1)
                                {
                                    if (usages == CardStrategyHints.Uses.HostedCredits)
                                    {
                                        score = 3;
                                    }
                                    else
                                    {
                                        score = 2;
                                    }
                                }
                                else
                                {
                                    score = 1;
                                }
                            }
                        }

                        // Any drawback other than None sets TertiaryScore to -1 and leaves the
                        // primary and secondary scores unchanged.
                        var scoreTertiary = 0;
                        if (drawback != CardStrategyHints.Drawback.None)
                        {
                            scoreTertiary = -1;
                        }

                        if (score > 0)
                        {
                            results.Add(new HintResult
                            {
                                AvailableActionModel = option,
                                PrimaryScore = score,
                                SecondaryScore = scoreSecondary,
                                TertiaryScore = scoreTertiary
                            });
                        }
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.CreditEconomyAction?");
                }

                return results;
            });
            // Value side: reports valueFunc's integer for a matching card, without subtracting any
            // action or install cost.
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CreditEconomyValue, data =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardData)
                {
                    if (cardData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            IntValue = valueFunc(cardData)
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.CreditEconomyValue?");
                }

                return results;
            });
            // Reported whenever the title matches, even when initialHostedCredits is 0. Every card
            // declared through ProvidesCreditEconomy therefore answers this query.
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.InitialHostedCredits, data =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardData)
                {
                    if (cardData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            IntValue = initialHostedCredits
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.InitialHostedCredits?");
                }

                return results;
            });
            return this;
        }


        /// <summary>
        /// Card-draw counterpart of ProvidesCreditEconomy with a fixed amount. It registers
        /// CardEconomyAction and CardEconomyValue, and no hosted-credit hint.
        /// </summary>
        public CardStrategyHint ProvidesCardEconomy(int amount, CardStrategyHints.Timing timing)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CardEconomyAction, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    var availableActionModels = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title ==
                        mCardName).ToList();
                    foreach (var option in availableActionModels)
                    {
                        var score = 0;
                        // The secondary score starts at the draw amount and drops by one for
                        // playing an event or operation and for either side's install. Example:
                        // amount 3 played as an event gives PrimaryScore 2 and SecondaryScore 2.
                        var scoreSecondary = amount;
                        if (option.Type == PlayerActionType.Activate && timing == CardStrategyHints.Timing.ClickAbility)
                        {
                            // Unlike the credit version, a click ability activation scores 4 here,
                            // above the 3 given to a rez declared with Rez timing.
                            score = 4;
                        }
                        else if (option.Type == PlayerActionType.Rez && timing == CardStrategyHints.Timing.Rez)
                        {
                            score = 3;
                        }
                        else if (option.Type == PlayerActionType.Rez && timing == CardStrategyHints.Timing.Passive)
                        {
                            if (data.GameState.TurnState == TurnState.CorpPreTurnBeginsWindow)
                            {
                                score = 3;
                            }
                        }
                        else if (option.Type == PlayerActionType.Rez &&
                                 timing == CardStrategyHints.Timing.ClickAbility)
                        {
                            if (data.GameState.GetRemainingClicks(PlayerSide.Corporation) > 0)
                            {
                                score = 3;
                            }
                        }
                        else if (option.Type == PlayerActionType.PlayEventOrOp &&
                                 timing == CardStrategyHints.Timing.PlayEventOrOp)
                        {
                            scoreSecondary--;
                            score = 2;
                        }
                        else if (option.Type == PlayerActionType.InstallRunner)
                        {
                            scoreSecondary--;
                            if (timing == CardStrategyHints.Timing.ClickAbility &&
                                data.GameState.GetRemainingClicks(PlayerSide.Runner) > 1)
                            {
                                score = 2;
                            }
                            else
                            {
                                score = 1;
                            }
                        }
                        else if (option.Type == PlayerActionType.InstallCorp)
                        {
                            // Corporation installs again require the base pool to cover the rez
                            // cost. Unlike the credit version, that cost is not subtracted from
                            // the secondary score.
                            scoreSecondary--;
                            var creditsInBase =
                                data.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
                            var cost = data.GameState.GetRezCost(
                                data.GameState.GetInstanceFromId(option.Card1Id)).Credits;
                            if (creditsInBase >= cost)
                            {
                                if (timing == CardStrategyHints.Timing.ClickAbility &&
                                    data.GameState.GetRemainingClicks(PlayerSide.Corporation) > 1)
                                {
                                    score = 2;
                                }
                                else
                                {
                                    score = 1;
                                }
                            }
                        }

                        if (score > 0)
                        {
                            results.Add(new HintResult
                            {
                                AvailableActionModel = option,
                                PrimaryScore = score,
                                SecondaryScore = scoreSecondary
                            });
                        }
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.CardEconomyAction?");
                }

                return results;
            });
            // Value side: reports the fixed draw amount for a matching card.
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CardEconomyValue, data =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardData)
                {
                    if (cardData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            IntValue = amount
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.CardEconomyValue?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// General boolean hint under a category the caller chooses. For a matching card,
        /// BooleanValue holds func's answer. The wrappers below fix the category.
        /// </summary>
        public CardStrategyHint CanUseIf(CardStrategyHints.For forPurpose, Func<CardSpecificHintData, bool> func)
        {
            mCardStrategyHints.AddHintFunction(forPurpose, data =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardData)
                {
                    if (cardData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            BooleanValue = func(cardData)
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For." + forPurpose + "?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Unconditional form: reports true for this title under the given category.
        /// </summary>
        public CardStrategyHint CanUse(CardStrategyHints.For forPurpose)
        {
            return CanUseIf(forPurpose, data => true);
        }

        /// <summary>
        /// Boolean hint under WorthKeeping.
        /// </summary>
        public CardStrategyHint IsWorthKeepingIf(Func<CardSpecificHintData, bool> func)
        {
            return CanUseIf(CardStrategyHints.For.WorthKeeping, func);
        }

        /// <summary>
        /// Boolean hint under Obsolete.
        /// </summary>
        public CardStrategyHint IsObsoleteIf(Func<CardSpecificHintData, bool> func)
        {
            return CanUseIf(CardStrategyHints.For.Obsolete, func);
        }

        /// <summary>
        /// Boolean hint under MCTSGoWide, answered by func for this card.
        /// </summary>
        public CardStrategyHint RunMultipleSimulationsIf(Func<CardSpecificHintData, bool> func)
        {
            return CanUseIf(CardStrategyHints.For.MCTSGoWide, func);
        }

        /// <summary>
        /// Matches on the icebreaker in IcebreakerIceHintData rather than on ThisCard, so it
        /// answers when this card is the breaker. func decides compatibility with the ice carried
        /// in the same data.
        /// </summary>
        public CardStrategyHint IsCompatibleBreakerIf(Func<IcebreakerIceHintData, bool> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CompatibleIcebreaker, data =>
            {
                var results = new List<HintResult>();
                if (data is IcebreakerIceHintData cardData)
                {
                    if (cardData.IcebreakerCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            BooleanValue = func(cardData)
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.CompatibleBreaker?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers an Exclude hint. Among this card's actions of the given type, each option for
        /// which func returns false is reported; options that pass, or that have another type, are
        /// left out. Example: OnlyIf(Rez, f) with f false for a rez option reports that rez option.
        /// </summary>
        public CardStrategyHint OnlyIf(PlayerActionType playerActionType,
            Func<AvailableActionsActionSpecificForPurposeHintData, bool> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.Exclude, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    var availableActionModels = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title ==
                        mCardName).ToList();
                    foreach (var option in availableActionModels)
                    {
                        if (option.Type != playerActionType)
                        {
                            continue;
                        }

                        // Besides the single option under test, func receives the full action list
                        // and the incoming ForPurpose.
                        var actionDataRepurposed = new AvailableActionsActionSpecificForPurposeHintData(
                            availableActionHintData.GameState,
                            availableActionHintData.AvailableActionModels,
                            option,
                            availableActionHintData.ForPurpose);
                        // A true result keeps the option off the list; only options that fail the
                        // predicate are reported.
                        if (func(actionDataRepurposed)) continue;
                        results.Add(new HintResult
                        {
                            AvailableActionModel = option
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.Exclude?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Exclude hint limited to playing this card as an event or operation.
        /// </summary>
        public CardStrategyHint OnlyPlayIf(Func<AvailableActionsActionSpecificForPurposeHintData, bool> func)
        {
            return OnlyIf(PlayerActionType.PlayEventOrOp, func);
        }

        /// <summary>
        /// Chooses the install action type from the side recorded in the constructor. Any side
        /// other than Corporation or Runner throws.
        /// </summary>
        public CardStrategyHint OnlyInstallIf(Func<AvailableActionsActionSpecificForPurposeHintData, bool> func)
        {
            if (mPlayerSide == PlayerSide.Corporation)
            {
                return OnlyIf(PlayerActionType.InstallCorp, func);
            }
            else if (mPlayerSide == PlayerSide.Runner)
            {
                return OnlyIf(PlayerActionType.InstallRunner, func);
            }

            throw new Exception("Incompatible PlayerSide for " + mCardName);
        }

        /// <summary>
        /// The install passes when no installed card shares the candidate's title or when func
        /// allows another copy. Example: with one copy already installed and func false, the
        /// install option is reported under Exclude.
        /// </summary>
        public CardStrategyHint OnlyInstallOneCopyExceptIf(
            Func<AvailableActionsActionSpecificForPurposeHintData, bool> func)
        {
            return OnlyInstallIf(data => !data.GameState.GetInstalledCards().Any(c => c.Info.Title == data.ThisCard.Info.Title) || func(data));
        }

        /// <summary>
        /// Strict form: a second copy never passes, so every install option is reported under
        /// Exclude while a copy is installed.
        /// </summary>
        public CardStrategyHint OnlyInstallOneCopy()
        {
            return OnlyInstallOneCopyExceptIf(data => false);
        }

        /// <summary>
        /// The install passes when the runner has more than one click remaining, when
        /// AbilityActivationSource is set on the action, or when func allows it.
        /// </summary>
        public CardStrategyHint AvoidInstallLastClickExceptIf(
            Func<AvailableActionsActionSpecificForPurposeHintData, bool> func)
        {
            return OnlyInstallIf(data => data.GameState.GetRemainingClicks(PlayerSide.Runner) > 1 ||
                                         data.AvailableAction.AbilityActivationSource !=
                                         null ||
                                         func(data));
        }

        /// <summary>
        /// Strict form: a last-click install passes only if it comes from an ability.
        /// </summary>
        public CardStrategyHint AvoidInstallLastClick()
        {
            return AvoidInstallLastClickExceptIf(data => false);
        }

        /// <summary>
        /// Exclude hint limited to rezzing this card.
        /// </summary>
        public CardStrategyHint OnlyRezIf(Func<AvailableActionsActionSpecificForPurposeHintData, bool> func)
        {
            return OnlyIf(PlayerActionType.Rez, func);
        }

        /// <summary>
        /// Exclude hint limited to activating this card.
        /// </summary>
        public CardStrategyHint OnlyActivateIf(Func<AvailableActionsActionSpecificForPurposeHintData, bool> func)
        {
            return OnlyIf(PlayerActionType.Activate, func);
        }

        /// <summary>
        /// Exclude hint limited to trashing this card during a basic access.
        /// </summary>
        public CardStrategyHint OnlyTrashOnAccessIf(Func<AvailableActionsActionSpecificForPurposeHintData, bool> func)
        {
            return OnlyIf(PlayerActionType.BasicAccessTrash, func);
        }

        /// <summary>
        /// Registers an ActivateAbility hint. Each Activate option on this card for which func
        /// returns true is reported. func sees the list of all this card's Activate options, not
        /// only the one being tested.
        /// </summary>
        public CardStrategyHint ActivateAbilityIf(Func<CardSpecificAvailableActionsHintData, bool> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.ActivateAbility, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    var availableActionModels = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title ==
                        mCardName && option.Type == PlayerActionType.Activate).ToList();
                    // Looked up before the loop so the closure can fall back to passing priority.
                    var passPriority =
                        availableActionHintData.AvailableActionModels.FirstOrDefault(option =>
                            option.Type == PlayerActionType.PassPriority);
                    foreach (var option in availableActionModels)
                    {
                        var dataRepurposed = new CardSpecificAvailableActionsHintData(availableActionHintData.GameState,
                            availableActionModels, availableActionHintData.GameState.GetInstanceFromId(option.Card1Id));
                        if (!func(dataRepurposed)) continue;
                        results.Add(new HintResult
                        {
                            AvailableActionModel = option
                        });
                    }

                    // If the card had Activate options but func accepted none, the PassPriority
                    // option is reported instead, when one exists. If the card had no Activate
                    // options, the list stays empty.
                    if (availableActionModels.Count > 0 && results.Count < 1 && passPriority != null)
                    {
                        results.Add(new HintResult
                        {
                            AvailableActionModel = passPriority
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.ActivateAbility?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Same structure as ActivateAbilityIf applied to SelectTrigger options, including the
        /// fallback to PassPriority.
        /// </summary>
        public CardStrategyHint SelectTriggerIf(Func<CardSpecificAvailableActionsHintData, bool> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.SelectTrigger, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    var availableActionModels = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title ==
                        mCardName && option.Type == PlayerActionType.SelectTrigger).ToList();
                    var passPriority =
                        availableActionHintData.AvailableActionModels.FirstOrDefault(option =>
                            option.Type == PlayerActionType.PassPriority);
                    foreach (var option in availableActionModels)
                    {
                        var dataRepurposed = new CardSpecificAvailableActionsHintData(availableActionHintData.GameState,
                            availableActionModels, availableActionHintData.GameState.GetInstanceFromId(option.Card1Id));
                        if (!func(dataRepurposed)) continue;
                        results.Add(new HintResult
                        {
                            AvailableActionModel = option
                        });
                    }

                    if (availableActionModels.Count > 0 && results.Count < 1 && passPriority != null)
                    {
                        results.Add(new HintResult
                        {
                            AvailableActionModel = passPriority
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.SelectTrigger?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers two hints from one chooser. Under SelectTrigger it predicts, on a copied
        /// session, the actions the trigger would offer at resolution, and accepts the trigger only
        /// if func picks one. Under ResolvingAbilityAction it returns func's pick directly while
        /// this card's ability resolves.
        /// </summary>
        public CardStrategyHint ChooseResolutionTimeAction(Func<AvailableActionsHintData, AvailableActionModel> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.SelectTrigger, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    var availableActionModels = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title ==
                        mCardName).ToList();
                    var passPriority =
                        availableActionHintData.AvailableActionModels.FirstOrDefault(option =>
                            option.Type == PlayerActionType.PassPriority);
                    foreach (var currentOption in availableActionModels)
                    {
                        // Every option for this title must be a SelectTrigger; any other type
                        // throws.
                        if (currentOption.Type != PlayerActionType.SelectTrigger)
                        {
                            throw new NotImplementedException("Mixed action types not supported");
                        }

                        // The trigger is looked up in a copy of the session, and its
                        // resolution-time actions are computed against that copy's data.
                        var copyGameSession = data.GameState.HACK_GetGameSession().CreateCopy();
                        // We need the card instances within the copied session
                        var activatableWindowInstances =
                            copyGameSession.TimingEngine.GetActivatableReactionWindowInstances();
                        // First throws if the copy has no activatable trigger whose
                        // AbilityActivationId equals the option's TriggerId.
                        var trigger = activatableWindowInstances.First(t =>
                            t.AbilityActivationId == currentOption.TriggerId);
                        var instruction = trigger.Ability.Instructions[0];
                        // Only the ability's first instruction is consulted; its function turns
                        // the trigger's data into proposed actions.
                        var validActions = instruction.ResolutionTimeActionsFunc(trigger.Data);

                        // Each proposed action goes through LegalActions.ProcessProposedAction for
                        // the instruction's acting player, and the resulting action models are
                        // flattened into one list.
                        var availableActionModelsRr =
                            validActions.SelectMany(aa =>
                                LegalActions.ProcessProposedAction(instruction.ResolutionTimeActionsPlayer, aa,
                                    trigger.Data.GameState)).ToList();
                        var actionDataRepurposed =
                            new PredictedActionsHintData(availableActionHintData.GameState,
                                availableActionModelsRr, availableActionHintData.ForPurpose);

                        // A non-null choice from func reports the trigger option itself, and the
                        // chosen model is not kept. A null choice reports PassPriority instead,
                        // when one exists.
                        if (func(actionDataRepurposed) != null)
                        {
                            results.Add(new HintResult
                            {
                                AvailableActionModel = currentOption
                            });
                        }
                        else if (passPriority != null)
                        {
                            results.Add(new HintResult
                            {
                                AvailableActionModel = passPriority
                            });
                        }
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.SelectTrigger?");
                }

                return results;
            });
            // Answers when the ability being resolved belongs to this card, passing the incoming
            // data to func unchanged.
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.ResolvingAbilityAction, data =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsForAbilityHintData availableActionHintData)
                {
                    // Matches on the card whose ability is resolving, not on the Card1Id of the
                    // actions offered.
                    if (availableActionHintData.AbilityInvocationData.SourceCard.Info.Title ==
                        mCardName)
                    {
                        results.Add(new HintResult
                        {
                            AvailableActionModel = func((AvailableActionsHintData) availableActionHintData)
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.ResolvingAbilityAction?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Single-card chooser for CardsChoice. The pick is wrapped in a list so it has the same
        /// result shape as ChooseCards.
        /// </summary>
        public CardStrategyHint ChooseCard(Func<CardChoiceForAbilityHintData, CardInstance> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CardsChoice, data =>
            {
                var results = new List<HintResult>();
                if (data is CardChoiceForAbilityHintData cardData)
                {
                    if (cardData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        var card = func(cardData);
                        var cards = new List<CardInstance>();
                        // A null pick still produces a result, with an empty card list.
                        if (card != null)
                        {
                            cards.Add(card);
                        }

                        results.Add(new HintResult
                        {
                            CardInstances = cards
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.CardChoice?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Multi-card chooser under the same CardsChoice category. Whatever list func returns goes
        /// into CardInstances as it is.
        /// </summary>
        public CardStrategyHint ChooseCards(Func<CardChoiceForAbilityHintData, List<CardInstance>> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CardsChoice, data =>
            {
                var results = new List<HintResult>();
                if (data is CardChoiceForAbilityHintData cardData)
                {
                    if (cardData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            CardInstances = func(cardData)
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.CardChoice?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Server chooser for ServerChoice prompts raised by this card's ability. func's result
        /// goes into Server.
        /// </summary>
        public CardStrategyHint ChooseServer(Func<ServerChoiceForAbilityHintData, Server> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.ServerChoice, data =>
            {
                var results = new List<HintResult>();
                if (data is ServerChoiceForAbilityHintData serverData)
                {
                    if (serverData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            Server = func(serverData)
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.ServerChoice?");
                }

                return results;
            });
            return this;
        }

        /// <summary>
        /// Index chooser for SimpleChoice prompts raised by this card's ability. func's integer
        /// goes into SimpleIndex.
        /// </summary>
        public CardStrategyHint ChooseSimple(Func<SimpleChoiceForAbilityHintData, int> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.SimpleChoice, data =>
            {
                var results = new List<HintResult>();
                if (data is SimpleChoiceForAbilityHintData cardData)
                {
                    if (cardData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult
                        {
                            SimpleIndex = func(cardData)
                        });
                    }
                }
                else
                {
                    throw new NotImplementedException(data.GetType() + " was hinted For.SimpleChoice?");
                }

                return results;
            });
            return this;
        }
    }
}
