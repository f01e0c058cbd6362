/*
 * Helpers that let the AI pick actions, servers and ability options, and judge its own position.
 * Most public members wrap their inputs in a hint-data object and pass it to shared evaluators
 * keyed by a For value. The static cost helpers rebuild an engine AvailableAction from an
 * AvailableActionModel and ask the game state what the action would cost. The Corporation-side
 * checks (economy, empty, scoring and reserved servers, whether ice is worth rezzing) call each
 * other and share the protection-value and high-value-target scoring.
 * GetGeneralBestDecisionUntilPassPriority runs a Monte Carlo tree search over the live game
 * session, scoring each outcome by how the score, credit, board and hand gaps moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Ai;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// Asks the ActionInsteadOfInstall hints, given the card about to be installed, whether
        /// some other legal action should be taken instead; the result comes from the shared
        /// evaluator over legalOptions.
        /// </summary>
        public AvailableActionModel GetBestActionInsteadOfInstall(CGameState gameState, List<AvailableActionModel> legalOptions, CardInstance cardToInstall)
        {
            AvailableActionsCardHintData data = new(gameState, legalOptions, cardToInstall);

            return GetBestAvailableActionModelOrNull(data, For.ActionInsteadOfInstall);
        }

        /// <summary>
        /// Returns the extra value the card's hints assign to accessing this server, or 0 when no
        /// hint supplies one.
        /// </summary>
        public int GetAdditionalAccessValue(CGameState gameState, CardInstance card, Server server)
        {
            CardSpecificServerHintData data = new(gameState, card, server);
            return GetSingleIntValue(data, For.AdditionalAccessValue, 0);
        }

        /// <summary>
        /// Hint value a card adds to a run on this server through its own action; 0 when no hint
        /// supplies one.
        /// </summary>
        public double GetAdditionalRunPotentialActionValue(CGameState gameState, CardInstance card, Server server)
        {
            CardSpecificServerHintData data = new(gameState, card, server);
            return GetSingleDoubleValue(data, For.AdditionalRunPotentialActionValue, 0);
        }

        /// <summary>
        /// Passive counterpart of the value above, read from the AdditionalRunPotentialPassiveValue
        /// hints; 0 when no hint supplies one.
        /// </summary>
        public double GetAdditionalRunPotentialPassiveValue(CGameState gameState, CardInstance card, Server server)
        {
            CardSpecificServerHintData data = new(gameState, card, server);
            return GetSingleDoubleValue(data, For.AdditionalRunPotentialPassiveValue, 0);
        }

        /// <summary>
        /// Lets the CreditEconomyAction hints choose among the legal options; null means no hint
        /// picked one.
        /// </summary>
        public AvailableActionModel? GetBestCreditEconomyActionOrNull(CGameState gameState, List<AvailableActionModel> legalOptions)
        {
            AvailableActionsHintData data = new(gameState, legalOptions);

            return GetBestAvailableActionModelOrNull(data, For.CreditEconomyAction);
        }

        /// <summary>
        /// Same as the credit version, but keyed on CardEconomyAction, so it picks a draw-oriented
        /// action or null.
        /// </summary>
        public AvailableActionModel? GetBestDrawEconomyAction(CGameState gameState, List<AvailableActionModel> legalOptions)
        {
            AvailableActionsHintData data = new(gameState, legalOptions);

            return GetBestAvailableActionModelOrNull(data, For.CardEconomyAction);
        }

        /// <summary>
        /// Returns -1 when there is no invocation data or it has no source card, so callers must
        /// handle -1 as "no preference" rather than as a list index.
        /// </summary>
        public int GetBestCardAbilitySimpleOptionIndex(CGameState gameState, AbilityInvocationData abilityInvocationData, List<(int index, string optionText)> legalOptions)
        {
            CardInstance? sourceCard = null;
            if (abilityInvocationData != null)
            {
                sourceCard = abilityInvocationData.SourceCard;
            }
            if (sourceCard == null)
            {
                return -1;
            }

            // The hint evaluator sees the whole invocation, not just the source card, so option
            // choice can depend on how the ability was triggered.
            SimpleChoiceForAbilityHintData data = new(gameState, legalOptions, abilityInvocationData);

            return GetBestSimpleIndex(data);
        }

        /// <summary>
        /// Mirror of the simple-option method for server targets: with no source card it returns
        /// null and no hint is consulted.
        /// </summary>
        public Server? GetBestCardAbilityServer(CGameState gameState, AbilityInvocationData abilityInvocationData, List<Server> serverOptions)
        {
            CardInstance? sourceCard = null;
            if (abilityInvocationData != null)
            {
                sourceCard = abilityInvocationData.SourceCard;
            }
            if (sourceCard == null)
            {
                return null;
            }

            ServerChoiceForAbilityHintData hintData = new(gameState, serverOptions, abilityInvocationData);

            return GetBestServer(hintData);
        }

        /// <summary>
        /// Decides whether the Corporation should favour credit gain or card draw. Example with
        /// defaults (draw 1, discard 0, gain 1): hand 4, max hand 5, 3 clicks left, 3 credits; 4 +
        /// 1 is not above 5 + 3, but 3 credits is below 4 + (1 - 1) = 4, so credits win.
        /// </summary>
        public static For GetPreferenceCreditOrCardEconomy(CGameState gameState, int baseGainAmount = 1, int drawAmount = 1, int discardAmount = 0, int clickCost = 0)
        {
            // If R&D holds fewer cards than the draw would take, drawing is never preferred.
            if (gameState.RnD.Deck.Count < drawAmount)
            {
                return For.CreditEconomyAction;
            }

            // Net change in hand size from the draw; a discard larger than the draw makes this
            // negative.
            int handReduction = drawAmount - discardAmount;
            int effectiveHandSize = gameState.HQ.Hand.Count;
            int maxHandSize = gameState.GetHandSize(PlayerSide.Corporation);
            int playerCredits = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
            int clicksRemaining = gameState.GetRemainingClicks(PlayerSide.Corporation);

            // Credits win when the grown hand would exceed the max hand size plus the clicks still
            // usable after paying clickCost.
            if (effectiveHandSize + handReduction > maxHandSize + clicksRemaining - clickCost)
            {
                return For.CreditEconomyAction;
            }

            // Credits also win when the pool is smaller than the hand size plus the credit gain
            // minus the net cards drawn.
            if (playerCredits < effectiveHandSize + (baseGainAmount - handReduction))
            {
                return For.CreditEconomyAction;
            }

            return For.CardEconomyAction;
        }

        /// <summary>
        /// Maps an action model to its full cost, clicks included, by action type. Throws
        /// NotImplementedException for any type not listed, and for Corporation installs of card
        /// types other than ICE, Asset or Agenda.
        /// </summary>
        public static Costs GetActionCosts(CGameState gameState, AvailableActionModel action)
        {
            if (action.Type == PlayerActionType.Activate)
            {
                // The ability is found by AbilityId among the card's final paid abilities; if none
                // matches, the action is treated as costing nothing.
                Ability? abilityInstance = gameState.GetInstanceFromId(action.Card1Id).GetFinalPaidAbilities().FirstOrDefault((aa) => aa.AbilityId == action.AbilityId);

                if (abilityInstance != null)
                {
                    return gameState.GetModifiedCostForPaidAbility(abilityInstance, gameState.GetInstanceFromId(action.Card1Id));
                }

                return new Costs();
            }
            else if (action.Type == PlayerActionType.InstallRunner)
            {
                AvailableAction availableAction = GetAvailableActionFromModel(gameState, action);
                Costs cost = gameState.GetInstallRunnerCardActionCost(availableAction);

                // A Runner install launched from an ability activation is charged one click on top
                // of the install cost.
                if (availableAction.AbilityActivationSource is not null)
                {
                    return Costs.Combine(Costs.ONE_CLICK, cost);
                }

                return cost;
            }
            else if (action.Type == PlayerActionType.InstallCorp)
            {
                CardType cardType = gameState.GetInstanceFromId(action.Card1Id).Info.Type;
                Server serverToInstallIn = gameState.GetServerByID(action.ServerId);
                AvailableAction availableAction = GetAvailableActionFromModel(gameState, action);

                Costs result = new();

                // The reverse rule for Corporation installs: the click is only charged when the
                // install is not coming from an ability activation.
                if (availableAction.AbilityActivationSource is null)
                {
                    result = Costs.ONE_CLICK;
                }

                // ICE install cost is computed against the target server, since it can depend on
                // the ice already there.
                if (cardType == CardType.ICE)
                {
                    return Costs.Combine(result, gameState.GetIceInstallActionCost(availableAction, serverToInstallIn));
                }
                else if (cardType == CardType.Asset || cardType == CardType.Agenda)
                {
                    return Costs.Combine(result, gameState.GetAssetOrAgendaInstallActionCost(availableAction, serverToInstallIn));
                }

                throw new NotImplementedException($"Install Corp card type {cardType} not supported");
            }
            else if (action.Type == PlayerActionType.Rez)
            {
                return gameState.GetRezActionCost(GetAvailableActionFromModel(gameState, action));
            }
            else if (action.Type == PlayerActionType.PlayEventOrOp)
            {
                return gameState.GetEventOrOpPlayCostWithClick(gameState.GetInstanceFromId(action.Card1Id));
            }
            else if (action.Type == PlayerActionType.ClickToDraw)
            {
                return Costs.ONE_CLICK;
            }
            else if (action.Type == PlayerActionType.ClickForCredit)
            {
                return Costs.ONE_CLICK;
            }
            else if (action.Type == PlayerActionType.PassPriority)
            {
                return new Costs();
            }
            else if (action.Type == PlayerActionType.TagTrash)
            {
                return gameState.GetFinalTagTrashCost(gameState.GetInstanceFromId(action.Card1Id));
            }
            else if (action.Type == PlayerActionType.SelectTrigger)
            {
                return new Costs();
            }

            throw new NotImplementedException($"Action type {action.Type} not supported");
        }

        /// <summary>
        /// Rebuilds an engine AvailableAction from the model's ids in the given state. The ability
        /// is looked up first among card1's final paid abilities and then among its paid interrupt
        /// abilities; an unknown id leaves it null.
        /// </summary>
        public static AvailableAction GetAvailableActionFromModelForState(CGameState gameState, AvailableActionModel model)
        {
            CardInstance card1 = gameState.GetInstanceFromId(model.Card1Id);
            CardInstance card2 = gameState.GetInstanceFromId(model.Card2Id);
            Server server = gameState.GetServerByID(model.ServerId);
            Ability? ability = card1?.GetFinalPaidAbilities()?.FirstOrDefault((a) => a.AbilityId == model.AbilityId) ?? card1?.CardRules?.GetPaidInterruptAbilities()?.FirstOrDefault((a) => a.AbilityId == model.AbilityId);
            // A source id other than -1 does not look the activation up by id; it takes whatever
            // activation the timing engine is currently executing.
            AbilityActivation? sourceInfo = model.AbilityActivationSourceId != -1 ? gameState.HACK_GetTimingEngine().GetExecutingAbilityActivation() : null;
            AbilityActivation? pendingTrigger = null;
            // A trigger id of -1 means none. Otherwise it is searched in the reaction window while
            // one is open, else among prevention triggers; First throws if the id is absent.
            if (model.TriggerId != -1)
            {
                if (gameState.HACK_GetTimingEngine().InReactionWindow())
                {
                    pendingTrigger = gameState.HACK_GetTimingEngine().GetActivatableReactionWindowInstances().First((t) => t.AbilityActivationId == model.TriggerId);
                }
                else
                {
                    pendingTrigger = gameState.HACK_GetTimingEngine().GetPreventionTriggerInstances().First((t) => t.AbilityActivationId == model.TriggerId);
                }
            }

            return new()
            {
                Type = model.Type,
                Card1 = card1,
                Card2 = card2,
                Server = server,
                Ability = ability,
                AbilityActivationSource = sourceInfo,
                DestinationIndex = model.DestinationIndex,
                PendingTrigger = pendingTrigger,
                IgnoreAllCosts = model.IgnoreAllCosts,
                CreditCostModifier = model.CreditCostModifier,
                IgnoreCreditCosts = model.IgnoreCreditCosts,
                IgnoreInstallCosts = model.IgnoreInstallCosts,
                IgnoreAdditionalCosts = model.IgnoreAdditionalCosts,
            };
        }

        /// <summary>
        /// Private alias kept so the cost code reads the same as the public version; it adds no
        /// behaviour.
        /// </summary>
        private static AvailableAction GetAvailableActionFromModel(CGameState gameState, AvailableActionModel model)
        {
            return GetAvailableActionFromModelForState(gameState, model);
        }

        public static (AvailableActionModel model, AvailableAction action) GenerateAvailableActionTupleForState(CGameState gameState, AvailableActionModel model)
        {
            return (model, GetAvailableActionFromModelForState(gameState, model));
        }

        /// <summary>
        /// Pairs each model with its rebuilt action, keeping input order; every model is resolved
        /// against the same state.
        /// </summary>
        public static List<(AvailableActionModel model, AvailableAction action)> GenerateAvailableActionTuplesForState(CGameState gameState, List<AvailableActionModel> models)
        {
            return models.Select(model => GenerateAvailableActionTupleForState(gameState, model)).ToList();
        }

        /// <summary>
        /// Checks whether Corporation credits cover likely rez costs plus a buffer. Throws for the
        /// Runner. Tight mode sums only the three largest rez costs and skips ice in empty servers;
        /// loose mode sums every unrezzed rezzable card and adds the costliest card in HQ to the
        /// buffer.
        /// </summary>
        public bool IsSufficientEconomy(CGameState gameState, PlayerSide playerSide, bool tight = true, int buffer = 0)
        {
            if (playerSide == PlayerSide.Corporation)
            {
                int rezCosts = 0;

                if (!tight && gameState.HQ.Hand.Count > 0)
                {
                    // OrderBy ascending then Last picks the highest printed cost in hand; the
                    // guard above keeps Last from running on an empty hand.
                    buffer += gameState.HQ.Hand.OrderBy((c) => c.Info.Cost).Last().Info.Cost;
                }

                List<CardInstance> installedCards = gameState.GetInstalledCorpCards();
                List<int> rezCostCards = new();
                foreach (CardInstance card in installedCards)
                {
                    if (card.IsRezzableType && !card.IsRezzed)
                    {
                        if (card.Info.Type == CardType.ICE)
                        {
                            // Unrezzed ice guarding an empty server only counts toward rez costs
                            // in loose mode.
                            if (!IsEmptyServer(gameState, gameState.GetServerByCardInstance(card)) || !tight)
                            {
                                rezCostCards.Add(gameState.GetRezCost(card).Credits);
                            }
                        }
                        else
                        {
                            rezCostCards.Add(gameState.GetRezCost(card).Credits);
                        }
                    }
                }

                int numRezCosts = rezCostCards.Count;
                if (tight)
                {
                    // In tight mode at most three costs are summed; the loop bound below also
                    // stops early when fewer cards exist.
                    numRezCosts = 3;
                }

                // Sorted largest first so the capped loop takes the costliest rezzes. Example:
                // costs 5, 4, 3, 1 in tight mode give 5 + 4 + 3 = 12.
                rezCostCards.Sort(delegate (int a, int b)
                {
                    return b.CompareTo(a);
                });

                for (int i = 0; i < rezCostCards.Count && i < numRezCosts; i++)
                {
                    rezCosts += rezCostCards[i];
                }

                int corpCredits = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
                int runnerCredits = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);

                // While the Corporation has more credits than the Runner, the required total is
                // capped at 12, so a large board does not by itself read as short of money.
                if (rezCosts > 12 && corpCredits > runnerCredits)
                {
                    rezCosts = 12;
                }

                if (corpCredits < rezCosts + buffer)
                {
                    return false;
                }

                return true;
            }

            throw new NotImplementedException("IsSufficientEconomy only implemented for Corp");
        }

        public static Server? GetRunServer(CGameState gameState)
        {
            return gameState.HACK_GetTimingEngine().GetRunServer();
        }

        /// <summary>
        /// True only in the Movement_PaidAbility2 run state with no ice left to pass, on the server
        /// the timing engine reports as the run server.
        /// </summary>
        public static bool IsApproachingServer(CGameState gameState, Server server)
        {
            return gameState.RunState == RunState.Movement_PaidAbility2 && gameState.IceRemainingInRun == 0 && GetRunServer(gameState) == server;
        }

        /// <summary>
        /// Lists remotes that have at least one ice and no agenda or asset that is still useful
        /// (upgrades are ignored), ordered from highest to lowest protection value.
        /// </summary>
        public List<RemoteServer> GetEmptyProtectedRemotes(CGameState gameState)
        {
            List<RemoteServer> emptyRemotes = new();
            List<double> emptyRemotesValues = new();
            foreach (RemoteServer remote in gameState.RemoteServers)
            {
                bool foundNonObsoleteCards = true;

                // One non-obsolete agenda or asset is enough to keep the remote off the list.
                foreach (CardInstance card in remote.Root)
                {
                    if (card.Info.Type == CardType.Agenda || card.Info.Type == CardType.Asset)
                    {
                        if (!IsCardObsolete(gameState, card))
                        {
                            foundNonObsoleteCards = false;
                        }
                    }
                }

                if (remote.Ice.Count > 0 & foundNonObsoleteCards)
                {
                    double remoteValue = GetServerProtectionValue(gameState, remote, new CorpStrategy.ServerProtectionFlags());
                    int insertionPos = 0;
                    // Insertion sort, descending. Example: stored values 5 and 3 with a new remote
                    // at 3 stop at index 1, so among equal values the later remote comes first.
                    while (insertionPos < emptyRemotesValues.Count && emptyRemotesValues[insertionPos] > remoteValue)
                    {
                        insertionPos++;
                    }
                    emptyRemotes.Insert(insertionPos, remote);
                    emptyRemotesValues.Insert(insertionPos, remoteValue);
                }
            }

            return emptyRemotes;
        }

        /// <summary>
        /// Runs a Monte Carlo tree search from the live session and returns the top node's
        /// response. Each outcome is scored from the Corporation's view and negated for the Runner;
        /// throws if the search returns no nodes.
        /// </summary>
        public DecisionResponse GetGeneralBestDecisionUntilPassPriority(PlayerSide playerSide, CGameState gameState, Action<int, float> progressFunc)
        {
            // Every simulated decision counts as a success, so only the scoring function below
            // ranks outcomes.
            bool checkSuccess(GameSession session, DecisionResponse decision)
            {
                return true;
            }

            // No decision ends a simulation early; the search's own limits bound it.
            bool checkTerminal(GameSession session, DecisionResponse decision)
            {
                return false;
            }

            // Baselines taken before searching, so each outcome is scored by change from the
            // current position rather than by absolute totals.
            double initialScoreDifference = gameState.CorpScore - gameState.RunnerScore;
            double initialCreditDifference = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) - gameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
            double initialInstalledCardsDifference = gameState.GetInstalledCorpCards().Count - gameState.GetInstalledRunnerCards().Count;
            double initialHandDifference = gameState.HQ.Hand.Count - gameState.Grip.Count;

            MonteCarloSearchTree monteCarloSearchTree = new(playerSide, mCardDatabase, this, 100, 10, checkSuccess, checkTerminal, (session, decision, succeeded) =>
            {
                double scoreDifference = session.GameState.CorpScore - session.GameState.RunnerScore;
                double creditDifference = session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) - session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
                double installedCardsDifference = session.GameState.GetInstalledCorpCards().Count - session.GameState.GetInstalledRunnerCards().Count;
                double handDifference = session.GameState.HQ.Hand.Count - session.GameState.Grip.Count;
                double result = 0;
                // Score gap changes weigh most per unit. Example: one more agenda point of lead
                // plus three credits of lead gives 0.1 + 0.03 = 0.13.
                result += 0.1 * (scoreDifference - initialScoreDifference);
                result += 0.01 * (creditDifference - initialCreditDifference);
                result += 0.02 * (installedCardsDifference - initialInstalledCardsDifference);
                result += 0.03 * (handDifference - initialHandDifference);

                if (session.GameState.MatchState == MatchState.Ended)
                {
                    // Any Corporation win adds 10, far beyond what the small weighted gap changes
                    // above add in a turn.
                    if (session.GameState.MatchEndReason == MatchEndReason.CorpWinViaFlatline || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaAgendaPoints || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaCardEffect)
                    {
                        result += 10;
                    }
                }

                if (playerSide == PlayerSide.Runner)
                {
                    result *= -1;
                }

                return result;
            }, MonteCarloSearchTree.LogMode.Concise)
            {
                ProgressFunc = progressFunc,
                RequireValidRootAction = false,
                ValidAction = (gameState, action, actions) => action.Type != PlayerActionType.PassPriority,
            };

            List<MCSTNode> nodes = monteCarloSearchTree.GetBestActions(gameState.HACK_GetGameSession(), false);
            if (nodes.Count == 0)
            {
                throw new Exception("MCST found 0 responses");
            }

            return nodes[0].Response;
        }

        /// <summary>
        /// Returns true when the breaker's title appears in the fixed title list; a null card
        /// returns false. Matching is exact on Info.Title.
        /// </summary>
        public static bool IsIcebreakerWithLimitedStrength(CardInstance? breakerCard)
        {
            if (breakerCard == null)
            {
                return false;
            }

            if (new List<string>() {
                "Adept",
                "Atman",
                "Audrey v2",
                "Auamakua",
                "Banner",
                "Begemot",
                "Beserker",
                "Chameleon",
                "Cradle",
                "Crowbar",
                "Darwin",
                "Deus X",
                "Endless Hunger",
                "Faust",
                "Knight",
                "Maven",
                "Mimic",
                "Morning Star",
                "Musaazi",
                "Nfr",
                "Num",
                "Propeller",
                "Sage",
                "Savant",
                "Shiv",
                "Spike",
                "Sunya",
                "Umbrella",
                "Wyrm",
                "Yog.0",
                "Yusuf",
            }.Contains(breakerCard.Info.Title))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A server counts as a scoring server only if it is a remote. It qualifies at once when
        /// its root holds a scoring upgrade, an agenda or an ambush card; otherwise it must be at
        /// least as protected as the comparison central and also be the best protected empty
        /// remote.
        /// </summary>
        public bool IsScoringServer(CGameState gameState, Server server)
        {
            if (server == null)
            {
                return false;
            }

            if (server is RemoteServer)
            {
                foreach (CardInstance card in server.Root)
                {
                    if (IsCardUsefulFor(gameState, card, For.ScoringUpgrade))
                    {
                        return true;
                    }
                    if (card.Info.Type == CardType.Agenda)
                    {
                        return true;
                    }
                    if (card.GetFinalSubtypes().Contains(Subtype.Ambush))
                    {
                        return true;
                    }
                }

                double serverProtection = GetServerProtectionValue(gameState, server, new CorpStrategy.ServerProtectionFlags());
                double handProtection = GetServerProtectionValue(gameState, gameState.HQ, new CorpStrategy.ServerProtectionFlags(false, false, true));

                // When high-value targets in hand exceed the hand size minus one, Archives
                // protection replaces HQ protection as the bar.
                if (GetCountHighValueTargetsInHand(gameState, null) > gameState.GetHandSize(PlayerSide.Corporation) - 1)
                {
                    handProtection = GetServerProtectionValue(gameState, gameState.Archives, new CorpStrategy.ServerProtectionFlags(false, true));
                }

                if (serverProtection < handProtection)
                {
                    return false;
                }

                // Empty remotes already holding a scoring upgrade are dropped; the rest stay in
                // protection order, so index 0 is the best protected candidate.
                List<RemoteServer> emptyRemotes = GetEmptyProtectedRemotes(gameState).Where((s) => !s.Root.Where((c) => c.Info.Type == CardType.Upgrade).Any((c) => IsCardUsefulFor(gameState, c, For.ScoringUpgrade))).ToList();

                if (emptyRemotes.Count > 0 && server == emptyRemotes[0])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Treats null as empty. A root holding only one obsolete card still counts as empty; a
        /// central server with any cards in it does not.
        /// </summary>
        public bool IsEmptyServer(CGameState gameState, Server server)
        {
            if (server == null)
            {
                return true;
            }

            if (server.Root.Count > 0)
            {
                if (server.Root.Count == 1 && IsCardObsolete(gameState, server.Root[0]))
                {
                    return true;
                }
                return false;
            }

            if (server is CentralServer && server.GetCardsInServer().Count > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A server is reserved if it is not empty, or if it is a scoring server with something in
        /// its root or high-value targets waiting in HQ.
        /// </summary>
        public bool IsReservedServer(CGameState gameState, Server server)
        {
            if (!IsEmptyServer(gameState, server))
            {
                return true;
            }
            else if (IsScoringServer(gameState, server) && (server.Root.Count > 0 || GetCountHighValueTargetsInHand(gameState, null) > 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the ice's index in the server, or Ice.Count when it is not there, the index a
        /// new piece of ice would take; null gives 0.
        /// </summary>
        public static int GetIcePositionInServer(CardInstance iceCard, Server? server)
        {
            if (server == null)
            {
                return 0;
            }

            int position = server.Ice.IndexOf(iceCard);
            if (position > -1)
            {
                return position;
            }

            return server.Ice.Count;
        }

        /// <summary>
        /// Counts high-value targets in the root; central server contents outside the root are not
        /// counted.
        /// </summary>
        public int GetServerValue(CGameState gameState, Server server)
        {
            if (server == null)
            {
                return 0;
            }

            return server.Root.Where((card) => IsHighValueTarget(gameState, card)).ToList().Count;
        }

        /// <summary>
        /// Picks which unrezzed ice to keep hidden during a run on an ambush server while the
        /// Corporation has fewer than 6 credits. Among unrezzed ice with a subroutine containing
        /// the text fragment checked below, the one with the highest rez cost wins; on a tie the
        /// first found stays.
        /// </summary>
        public static CardInstance? GetBestIceToLeaveUnrezzedForAmbush(CGameState gameState, Server server, Action<string?>? logFunc = null)
        {
            CardInstance? cardToLeave = null;

            if (server == gameState.HACK_GetTimingEngine().GetRunServer() && gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) < 6 && CorpStrategy.IsAmbushServer(server))
            {
                foreach (CardInstance ice in server.Ice)
                {
                    if (!ice.IsRezzed)
                    {
                        foreach (string subroutine in ice.GetFinalSubroutineTextList())
                        {
                            // A plain substring match on subroutine text, so it is case-sensitive
                            // and depends on the card text wording.
                            if (subroutine.Contains("nd the run"))
                            {
                                if (cardToLeave == null)
                                {
                                    cardToLeave = ice;
                                }
                                else if (gameState.GetRezCost(ice).Credits > gameState.GetRezCost(cardToLeave!).Credits)
                                {
                                    cardToLeave = ice;
                                }
                            }
                        }
                    }
                }
            }

            if (logFunc != null)
            {
                logFunc("Best ice to leave unrezzed for ambush is: " + cardToLeave?.Info.Title);
            }

            return cardToLeave;
        }

        /// <summary>
        /// Decides whether rezzing this ice is worth its credits. It starts from yes and turns to
        /// no when paying would leave too little for other unrezzed ice or root cards that matter
        /// more, or when this is the ice kept unrezzed for an ambush.
        /// </summary>
        public bool IsIceWorthRezzing(CGameState gameState, CardInstance iceCard, Server iceServer, Action<string?>? logFunc = null)
        {
            bool rezIt = true;

            Costs rezCost = gameState.GetRezCost(iceCard);
            List<CardComparisonData> comparisons = new();
            int serverValue = GetServerValue(gameState, iceServer);
            if (iceServer != null)
            {
                // Find cards in higher positions of iceServer.
                for (int i = GetIcePositionInServer(iceCard, iceServer) - 1; i > -1; i--)
                {
                    if (!iceServer.Ice[i].IsRezzed)
                    {
                        comparisons.Add(new CardComparisonData(iceServer.Ice[i], iceServer, gameState.GetRezCost(iceServer.Ice[i]), serverValue));
                    }
                }
            }

            // Ice in other servers competes for credits only while the Runner still has clicks
            // left this turn.
            if (gameState.GetRemainingClicks(PlayerSide.Runner) > 0)
            {
                // Find unrezzed ice in all other servers.
                List<Server> otherServers = new();
                if (gameState.Archives != iceServer)
                {
                    otherServers.Add(gameState.Archives);
                }
                if (gameState.RnD != iceServer)
                {
                    otherServers.Add(gameState.RnD);
                }
                if (gameState.HQ != iceServer)
                {
                    otherServers.Add(gameState.HQ);
                }

                foreach (Server otherServer in gameState.RemoteServers)
                {
                    if (otherServer != iceServer)
                    {
                        otherServers.Add(otherServer);
                    }
                }

                foreach (Server otherServer in otherServers)
                {
                    int otherServerValue = GetServerValue(gameState, otherServer);
                    foreach (CardInstance otherIce in otherServer.Ice)
                    {
                        if (!otherIce.IsRezzed)
                        {
                            comparisons.Add(new CardComparisonData(otherIce, otherServer, gameState.GetRezCost(otherIce), otherServerValue));
                        }
                    }
                }
            }

            double iceProtectionValue = GetCardProtectionValue(gameState, iceCard, iceServer);
            foreach (CardComparisonData comparison in comparisons)
            {
                CardInstance card = comparison.Card;
                Server server = comparison.Server;
                Costs cost = comparison.Cost;
                int value = comparison.Value;
                // Conflict test: the other card is affordable alone but not together with this
                // rez. Affordable pairs never block the rez.
                if (gameState.CanPayCosts(card, cost, SpendingType.Rez, PlayerSide.Corporation, null, null) && !gameState.CanPayCosts(null, Costs.Combine(rezCost, cost), SpendingType.Rez, PlayerSide.Corporation, null, null))
                {
                    // The other card wins if its server holds more high-value targets, or the same
                    // number with higher protection value for that card.
                    if (value > serverValue || (value == serverValue && GetCardProtectionValue(gameState, card, server) > iceProtectionValue))
                    {
                        logFunc?.Invoke($"Rez cost not worth it, need to save it for {card.Info.Title} in {server}");
                        rezIt = false;
                    }
                    else
                    {
                        logFunc?.Invoke($"Rez this is better than {card.Info.Title} in {server}");
                    }
                }
            }

            // Agendas and assets in this server's root that protect more than the ice also compete
            // for the same credits.
            foreach (CardInstance card in iceServer.Root.Where((c) => c.Info.Type == CardType.Agenda || c.Info.Type == CardType.Asset).ToList())
            {
                if (GetCardProtectionValue(gameState, card, iceServer) > iceProtectionValue)
                {
                    if (!gameState.CanPayCosts(card, Costs.Combine(rezCost, gameState.GetRezCost(card)), SpendingType.Rez, PlayerSide.Corporation, null, null))
                    {
                        logFunc?.Invoke("Rez cost not worth it, need to save it for " + card.Info.Title + " in this server");
                        rezIt = false;
                    }
                    else
                    {
                        logFunc?.Invoke("Rez this is better than " + card.Info.Title + " in this server");
                    }
                }
            }

            // The ambush check runs last, so it overrides any earlier yes.
            if (GetBestIceToLeaveUnrezzedForAmbush(gameState, iceServer, logFunc) == iceCard)
            {
                rezIt = false;
            }

            return rezIt;
        }

        /// <summary>
        /// True if any installed card has this title and is unique; only installed cards are
        /// checked.
        /// </summary>
        public static bool IsUniqueAndCopyInstalled(CGameState gameState, string cardTitle)
        {
            foreach (CardInstance instance in gameState.GetInstalledCards())
            {
                if (instance.Info.Title == cardTitle && instance.Info.IsUnique)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Answers from the AI knowledge stream only; gameState is not consulted.
        /// </summary>
        public bool IsCardKnownToRunner(CGameState gameState, CardInstance card)
        {
            return mAiKnowledgeStream.IsCardKnown(card);
        }

        /// <summary>
        /// Returns a new list of unrezzed ice in server order, or an empty list for a null server.
        /// </summary>
        public static List<CardInstance> GetUnrezzedIce(Server server)
        {
            List<CardInstance> ice = new();
            if (server == null)
            {
                return ice;
            }

            foreach (CardInstance iceCard in server.Ice)
            {
                if (!iceCard.IsRezzed)
                {
                    ice.Add(iceCard);
                }
            }
            return ice;
        }
    }
}
