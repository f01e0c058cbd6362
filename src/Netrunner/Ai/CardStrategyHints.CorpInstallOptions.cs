/*
 * Ranks Corporation install choices and answers card-specific hint questions for the AI. The Corp
 * side decides which card to pull from Archives into HQ, sometimes by simulating the choice on a
 * copied game session, and builds ordered lists of legal install actions: assets first, then ice
 * for the server to protect, then upgrades and high-value installs into scoring servers, then more
 * ice. A scoring-window number ties server protection, clicks and credit ratio into how those
 * installs are ordered. The small private predicates and choosers at the end each turn one
 * hint-data object into a yes/no, number, card or action by combining existing strategy queries.
 */
using Netrunner.Cards;
using Netrunner.Engine;
using Netrunner.Protocol;
using Shapes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Ai {

    public partial class CardStrategyHints
    {
        /// <summary>
        /// Picks one card from the choices, or null when nothing appeals and the caller did not
        /// force a pick. The order of checks sets priority: threatened HQ holding agendas, then
        /// agendas in the choices, then cards that pass a play test on a copied session, then
        /// forced fast-advance or damage picks, then later fast-advance, then the forced fallback.
        /// </summary>
        public CardInstance GetBestCardToMoveFromArchivesToHQ(CGameState gameState, List<CardInstance> cardsToChooseFrom, Server serverUnderThreat = null, bool useNowIfPossible = false)
        {
            // An empty list returns null at once, so the fallback at the end can safely index the
            // first element.
            if (cardsToChooseFrom.Count < 1)
            {
                return null;
            }
            // Duplicates are collapsed by title and the first copy is kept, so identical cards are
            // evaluated and simulated only once.
            List<CardInstance> cardsToChooseFromDeDuplicated = new List<CardInstance>();
            foreach(CardInstance card in cardsToChooseFrom)
            {
                if (!cardsToChooseFromDeDuplicated.Exists(c => c.Info.Title == card.Info.Title))
                {
                    cardsToChooseFromDeDuplicated.Add(card);
                }
            }
            // When HQ is threatened and already holds an agenda, the choice is settled here;
            // otherwise an agenda in the choices wins, taking the one with the most points (for
            // example, 3 points over 2).
            if (serverUnderThreat is HQ)
            {
                if(gameState.HQ.Hand.Any(c => c.Info.Type == CardType.Agenda))
                {
                    useNowIfPossible = true;
                    // Snare! is preferred only when at least 4 credits are on hand; otherwise, or
                    // when no Snare! is offered, the non-agenda helper decides.
                    if (gameState.CorpCredits >= 4)
                    {
                        // Snare could be cool
                        foreach (CardInstance card in cardsToChooseFromDeDuplicated)
                        {
                            if (card.Info.Title == "Snare!")
                            {
                                return card;
                            }
                        }
                    }
                    return GetBestNonAgendaCardToMoveToHQOrNull(gameState, cardsToChooseFromDeDuplicated);
                }
            }
            // No agendas in hand, time to think properly
            if (cardsToChooseFromDeDuplicated.Any(c => c.Info.Type == CardType.Agenda))
            {
                // Grab the biggest agenda, full stop
                return cardsToChooseFromDeDuplicated.Where(c => c.Info.Type == CardType.Agenda).OrderByDescending(c => c.Info.AgendaPoints).First();
            }
            // Fast-advance candidates are collected only while an agenda is installed, and they
            // are added before damage operations, so the First() call further down prefers
            // fast-advance cards.
            bool anyAgendasOnBoard = gameState.GetInstalledCorpCards().Any(c => c.Info.Type == CardType.Agenda);
            List<CardInstance> preferredCards = new List<CardInstance>();
            if (anyAgendasOnBoard)
            {
                foreach (CardInstance card in cardsToChooseFromDeDuplicated)
                {
                    // A card that passes both tests is added twice, which changes nothing for
                    // First() or for the simulation below.
                    if (IsCardUsefulFor(gameState, card, For.FastAdvanceNow))
                    {
                        preferredCards.Add(card);
                    }
                }
            }
            foreach (CardInstance card in cardsToChooseFromDeDuplicated)
            {
                if (IsCardUsefulFor(gameState, card, For.DamageOperation))
                {
                    preferredCards.Add(card);
                }
            }
            // Damage ops that can be used in the window
            ChooseCardsRequest ccr = gameState.HACK_GetGameSession().GetCurrentRequest() as ChooseCardsRequest;
            // A response is only tried when the pending request asks for a card choice; any other
            // request skips the simulation entirely.
            if (ccr != null)
            {
                foreach (CardInstance card in preferredCards)
                {
                    // A one-card response is built for each preferred card and first checked for
                    // legality against the live session.
                    ChooseCardsResponse response = new ChooseCardsResponse { ChosenCards = new List<int> { card.InstanceID } };
                    // Legal picks are replayed on a copied session so the real game is not changed
                    // by the test.
                    if (ccr.IsSatisfiedBy(response, gameState.HACK_GetGameSession()))
                    {
                        // Seems legit
                        GameSession sessionCopy = gameState.HACK_GetGameSession().CreateCopy();
                        // With previous sessions not stored, the copy's history is not extended by
                        // this test run.
                        sessionCopy.StorePreviousSessions = false; // Any silly changes would be to overwrite, not append to
                        sessionCopy.SubmitResponse(response);
                        // Priority is passed repeatedly until no request remains, the request is
                        // not an action request, or passing is not offered; the last two break out
                        // and leave the current request for the check below.
                        while (sessionCopy.GetCurrentRequest() != null)
                        {
                            AvailableActionsRequest aar = sessionCopy.GetCurrentRequest() as AvailableActionsRequest; // It should always be this, since it's when we submit the chooseCards that we have to pass prio
                            if (aar == null)
                            {
                                // Don't know what happened, break out
                                break;
                            }
                            else if (!aar.Actions.Exists(aam => aam.Type == PlayerActionType.PassPriority))
                            {
                                // Can't get to the action we want to see if it's valid; break
                                break;
                            }
                            // We have the specific type of thing we want, pass prio
                            sessionCopy.SubmitResponse(new AvailableActionsResponse { ChosenAction = new AvailableActionModel { Type = PlayerActionType.PassPriority } });
                        }
                        // Ready to look at the destination now
                        if (sessionCopy.GetCurrentRequest() != null)
                        {
                            // The pick is accepted if the resulting action list contains an action
                            // whose first card has the same title as the candidate, matched by
                            // title rather than instance ID.
                            AvailableActionsRequest aar = sessionCopy.GetCurrentRequest() as AvailableActionsRequest;
                            if (aar != null && aar.Actions.Exists(aam => sessionCopy.GameState.GetInstanceFromId(aam.Card1Id)?.Info.Title == card.Info.Title))
                            {
                                // We've found the right card, phew :)
                                return card;
                            }
                        }
                    }
                }
            }
            // Try fast advance now if we have to
            if (useNowIfPossible && preferredCards.Count > 0)
            {
                // When forced, the first preferred card is used even though no simulation
                // confirmed it can be played.
                return preferredCards.First();
            }
            // The first card that passes the later fast-advance test is returned, in deduplicated
            // order.
            foreach (CardInstance card in cardsToChooseFromDeDuplicated)
            {
                if (IsCardUsefulFor(gameState, card, For.FastAdvanceLater))
                {
                    return card;
                }
            }
            // We don't like anything!
            if (!useNowIfPossible)
            {
                // Unforced callers get null rather than an unwanted card.
                return null;
            }
            // We have to get something. Return the first card.
            return cardsToChooseFromDeDuplicated[0];
        }

        /// <summary>
        /// Returns labelled ice install actions for one target: the given server, or a new remote
        /// when none is given. Affordable ice comes before unaffordable ice.
        /// </summary>
        public List<LabelledAction> GetIceInstallOptions(CGameState gameState, List<AvailableActionModel> legalOptions, Server serverToInstallTo = null, RankedInstallFlags rankedInstallFlags = new RankedInstallFlags(), Action<string> logFunc = null)
        {
            List<LabelledAction> result = new List<LabelledAction>();
            List<CardInstance> iceCardsPresent = new List<CardInstance>();
            // Only InstallCorp actions for ice count, each card at most once, and excluded actions
            // are skipped.
            foreach (AvailableActionModel aam in legalOptions)
            {
                if (aam.Type == PlayerActionType.InstallCorp)
                {
                    CardInstance card = gameState.GetInstanceFromId(aam.Card1Id);
                    if (card.IsIce)
                    {
                        if (!iceCardsPresent.Contains(card) && !IsActionExcluded(gameState, legalOptions, aam))
                        {
                            // A server ID of -1 marks an install that would create a new remote;
                            // such actions are kept only when no target server was given.
                            if (aam.ServerId == -1 && serverToInstallTo == null)
                            {
                                // Would cause a new remote server
                                iceCardsPresent.Add(card);
                            }
                            else if (serverToInstallTo != null && gameState.GetServerByID(aam.ServerId) == serverToInstallTo)
                            {
                                // Would be installed in serverToInstallTo
                                iceCardsPresent.Add(card);
                            }
                        }
                    }
                }
            }
            // The cast to object lets the conditional mix a server and a string in one
            // interpolated value.
            logFunc?.Invoke($"ICE cards that could be installed in {(serverToInstallTo != null ? (object)serverToInstallTo : "new server")}: {string.Join(", ", iceCardsPresent)}");

            // For a new remote, affordable ice is listed only if no high-value target server
            // exists and at least 2 Corp clicks remain; an explicit target server always gets its
            // affordable ice.
            bool economyMoreImportant = true;
            if (GetHighValueTargetServer(gameState) != null)
            {
                economyMoreImportant = false;
                logFunc?.Invoke("Prefer not new empty, a HVT is installed");
            }
            else if (gameState.GetRemainingClicks(PlayerSide.Corporation) < 2)
            {
                economyMoreImportant = false;
                logFunc?.Invoke("Prefer not new empty, too few clicks left");
            }
            // -1 is used to match new-remote actions when the matching legal options are looked up
            // below.
            int serverId = serverToInstallTo != null ? serverToInstallTo.InstanceID : -1;
            if (serverToInstallTo != null || economyMoreImportant)
            {
                // Add the affordable ones first
                List<CardInstance> affordableIce = GetAffordableIce(gameState, serverToInstallTo, iceCardsPresent);
                logFunc?.Invoke("Affordable ice: " + string.Join(", ", affordableIce));
                for (int i = 0; i < affordableIce.Count; i++)
                {
                    result.Add(new LabelledAction(legalOptions.FirstOrDefault(action => action.Card1Id == affordableIce[i].InstanceID && action.ServerId == serverId), "GetIceInstallOptions affordable ice"));
                }
            }
            // Priority-only requests stop after affordable ice, so unaffordable ice is never
            // offered to them.
            if (!rankedInstallFlags.PriorityOnly)
            {
                List<CardInstance> notAffordableIce = GetNotAffordableIce(gameState, serverToInstallTo, iceCardsPresent);
                logFunc?.Invoke("Not affordable ice: " + string.Join(", ", notAffordableIce));
                for (int i = 0; i < notAffordableIce.Count; i++)
                {
                    result.Add(new LabelledAction(legalOptions.FirstOrDefault(action => action.Card1Id == notAffordableIce[i].InstanceID && action.ServerId == serverId), "GetIceInstallOptions not affordable ice"));
                }
            }

            return result;
        }
        /// <summary>
        /// Builds the full ranked list of Corp install actions. The order of concatenation is the
        /// ranking: assets, primary ice, the best upgrade if the economy is sufficient, high-value
        /// installs into scoring servers, then further ice.
        /// </summary>
        public List<LabelledAction> GetRankedCorpInstallOptions(CGameState gameState, List<AvailableActionModel> legalOptions, RankedInstallFlags rankedInstallFlags = new RankedInstallFlags(), Action<string> logFunc = null)
        {
            List<LabelledAction> result = new List<LabelledAction>();

            RemoteServer newEmpty = null;
            // The first empty protected remote becomes the asset and target slot; with none, ID -1
            // points assets at a new remote.
            List<RemoteServer> emptyRemotes = GetEmptyProtectedRemotes(gameState);
            if (emptyRemotes.Count > 0)
            {
                newEmpty = emptyRemotes[0];
            }
            int newEmptyID = newEmpty == null ? -1 : newEmpty.InstanceID;

            // Assets
            if (!rankedInstallFlags.PriorityOnly)
            {
                // Could be anything really; just prioritising economy
                if (!rankedInstallFlags.Inhibit || (newEmpty != null && newEmpty.Ice.Count > 0))
                {
                    List<AvailableActionModel> possibleAssets = new List<AvailableActionModel>();
                    foreach (AvailableActionModel aam in legalOptions)
                    {
                        if (aam.Type == PlayerActionType.InstallCorp && aam.ServerId == newEmptyID)
                        {
                            CardInstance card = gameState.GetInstanceFromId(aam.Card1Id);
                            // Assets are skipped when a unique copy with the same title is already
                            // installed.
                            if (card.Info.Type == CardType.Asset && !IsUniqueAndCopyInstalled(gameState, card.Info.Title))
                            {
                                possibleAssets.Add(aam);
                            }
                        }
                    }
                    foreach (AvailableActionModel aam in GetBestActions(gameState, possibleAssets))
                    {
                        result.Add(new LabelledAction(aam, "GetRankedInstallOptions assets"));
                    }
                }
            }

            // Economy
            bool sufficientEconomy = IsSufficientEconomy(gameState, PlayerSide.Corporation);

            // Primary ice
            Server serverToProtect = GetServerToProtect(gameState, logFunc);
            // Ice for the server to protect counts as priority only when that server has no
            // unrezzed ice and either its protection value is below 3 or the request is not
            // priority-only. For example, protection 2 with no unrezzed ice qualifies even under
            // PriorityOnly.
            bool priorityIce = GetUnrezzedIce(serverToProtect).Count == 0 && (GetServerProtectionValue(gameState, serverToProtect) < 3 || !rankedInstallFlags.PriorityOnly);
            List<LabelledAction> iceInstallOptions = GetIceInstallOptions(gameState, legalOptions, serverToProtect, rankedInstallFlags);
            // When the economy is weak and the server already has rezzed ice, its ice is no longer
            // treated as priority.
            if (!sufficientEconomy && GetRezzedIce(serverToProtect).Count > 0)
            {
                priorityIce = false;
            }
            // Protection ice is also added without priority when the economy is sufficient and the
            // request is not priority-only.
            if (priorityIce || (sufficientEconomy && !rankedInstallFlags.PriorityOnly))
            {
                result = result.Concat(iceInstallOptions).ToList();
            }

            // Advance up a scoring server, progressively
            List<RemoteServer> scoringServers = GetScoringServers(gameState, emptyRemotes);
            List<LabelledAction> scoringUpgradeInstalls = new List<LabelledAction>();
            foreach (AvailableActionModel aam in legalOptions)
            {
                if (aam.Type == PlayerActionType.InstallCorp)
                {
                    CardInstance card = gameState.GetInstanceFromId(aam.Card1Id);
                    // Only high-value-target cards headed for a scoring server qualify, so every
                    // action sorted below has a window value.
                    if (IsHighValueTarget(gameState, card) && scoringServers.Contains(gameState.GetServerByID(aam.ServerId)))
                    {
                        scoringUpgradeInstalls.Add(new LabelledAction(aam, "HVT into scoring server"));
                    }
                }
            }
            // Window values are stored in the same order as scoringServers; the sort relies on
            // matching indexes.
            List<double> scoringWindowValues = new List<double>();
            foreach (RemoteServer server in scoringServers)
            {
                scoringWindowValues.Add(GetScoringWindowValue(gameState, server));
            }
            if (scoringWindowValues.Count > 0)
            {
                logFunc?.Invoke($"Scoring windows for empty protected servers: {string.Join(",", scoringWindowValues)}");
            }
            else
            {
                logFunc?.Invoke($"No suitable scoring servers at the moment");
            }
            // Fill up initial window, then upgrade more afterwards
            scoringUpgradeInstalls.Sort((a, b) =>
            {
                // Each install is ranked by how close the card's advancement limit is to its
                // server's window value, closest first. With a window of 3.2, a limit-3 card has
                // distance 0.2 and sorts ahead of a limit-5 card at 1.8.
                Server sa = gameState.GetServerByID(a.Action.ServerId);
                Server sb = gameState.GetServerByID(b.Action.ServerId);
                double aScoreValue = GetAdvancementLimit(gameState, gameState.GetInstanceFromId(a.Action.Card1Id));
                double bScoreValue = GetAdvancementLimit(gameState, gameState.GetInstanceFromId(b.Action.Card1Id));
                double aWindowValue = 0;
                double bWindowValue = 0;
                for (int i = 0; i < scoringServers.Count; i++)
                {
                    if (scoringServers[i] == sa)
                    {
                        aWindowValue = scoringWindowValues[i];
                    }
                    if (scoringServers[i] == sb)
                    {
                        bWindowValue = scoringWindowValues[i];
                    }
                }
                double aDistance = Math.Abs(aScoreValue - aWindowValue);
                double bDistance = Math.Abs(bScoreValue - bWindowValue);
                return aDistance.CompareTo(bDistance);
            });
            List<LabelledAction> upgradeInstallOptions = new List<LabelledAction>();
            // At most one upgrade action is offered, and only when the economy is sufficient.
            AvailableActionModel bestUpgradeAction = GetBestUpgradeAction(gameState, legalOptions);
            if (bestUpgradeAction != null)
            {
                upgradeInstallOptions.Add(new LabelledAction(bestUpgradeAction, "Returned by GetBestUpgradeAction"));
            }
            else
            {
                logFunc?.Invoke("No suitable upgrade choices");
            }
            if (sufficientEconomy)
            {
                result = result.Concat(upgradeInstallOptions).ToList();
            }
            else if (upgradeInstallOptions.Count > 0)
            {
                logFunc?.Invoke("Too poor to upgrade right now");
            }
            // Scoring-server installs are added whatever the economy.
            result = result.Concat(scoringUpgradeInstalls).ToList();

            // Other ice for new protection
            Server desiredNewServerFor = null;
            // With an empty remote present, further ice targets the server to protect; otherwise
            // null means a new remote, and that path runs only with a sufficient economy.
            if (emptyRemotes.Count > 0)
            {
                desiredNewServerFor = serverToProtect;
            }
            if (desiredNewServerFor != null || sufficientEconomy)
            {
                List<LabelledAction> remainingIceOptions = new List<LabelledAction>();
                // When the target matches the earlier call, the earlier list is reused instead of
                // computed again.
                if (desiredNewServerFor == serverToProtect)
                {
                    remainingIceOptions = iceInstallOptions;
                }
                else
                {
                    remainingIceOptions = GetIceInstallOptions(gameState, legalOptions, desiredNewServerFor, rankedInstallFlags);
                }
                // This is the protector of a new empty server
                List<LabelledAction> addedRemainingIceOptions = new List<LabelledAction>();
                foreach (LabelledAction option in remainingIceOptions)
                {
                    logFunc?.Invoke($"Considering {gameState.GetInstanceFromId(option.Action.Card1Id).Info.Title} into {gameState.GetServerByID(option.Action.ServerId)}");
                    // The options are relabelled so the reason shown for them differs from the
                    // priority ice entries.
                    addedRemainingIceOptions.Add(new LabelledAction(option.Action, "returned by GetIceInstallOptions for new server"));
                }
                if (addedRemainingIceOptions.Count > 0) // Otherwise we are too poor, don't add
                {
                    logFunc?.Invoke($"Maybe ice protecting {(desiredNewServerFor == null ? "new remote" : (object)desiredNewServerFor)}");
                    result = result.Concat(addedRemainingIceOptions).ToList();
                }
                else
                {
                    logFunc?.Invoke("Don't want to install ICE right now");
                }
            }
            else if (!sufficientEconomy && result.Count == 0)
            {
                logFunc?.Invoke("Economy maybe more important than more ice");
            }

            return result;
        }

        /// <summary>
        /// Keeps only those empty protected remotes that pass the scoring-server test, in their
        /// original order.
        /// </summary>
        public List<RemoteServer> GetScoringServers(CGameState gameState, List<RemoteServer> emptyProtectedRemotes)
        {
            List<RemoteServer> result = new List<RemoteServer>();
            foreach(RemoteServer server in emptyProtectedRemotes)
            {
                if (IsScoringServer(gameState, server))
                {
                    result.Add(server);
                }
            }
            return result;
        }

        /// <summary>
        /// Computes: own protection value minus HQ protection value, plus 0.3 per remaining Corp
        /// click, plus the ratio of Corp to Runner base credits, minus 1. For example, protection
        /// 4, HQ 2, two clicks (0.6) and credits 5 against 4 (5 / 5 = 1) give 4 - 2 + 0.6 + 1 - 1 =
        /// 2.6.
        /// </summary>
        public double GetScoringWindowValue(CGameState gameState, Server server)
        {
            double baseScore = GetServerProtectionValue(gameState, server);
            double hqScore = GetServerProtectionValue(gameState, gameState.HQ, new CorpStrategy.ServerProtectionFlags(false, false, true));
            double remainingClicksProportion = 0.3 * gameState.GetRemainingClicks(PlayerSide.Corporation);
            // Adding 1d to the denominator avoids dividing by zero when the Runner has no credits
            // and forces floating-point division.
            double economyProportion = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) / (gameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) + 1d);
            double sum = baseScore - hqScore + remainingClicksProportion + economyProportion;
            return sum - 1.0;
        }

        private CardInstance ChooseTrashCardForAbility(CardChoiceForAbilityHintData data)
        {
            // Delegates with the flag set to false and no request reason, so the choice depends
            // only on the offered cards and state.
            return this.GetBestTrashChoice(data.GameState, data.CardInstances, false, ChooseCardsRequestReason.None);
        }

        private bool CanIcebreakerTargetIce(IcebreakerIceHintData data)
        {
            // A breaker may target the ice if it is hosted on that ice or not installed at all,
            // and the ice is not known to disable hosted cards.
            return (data.IcebreakerCard.HostParent == data.IceCard || !data.IcebreakerCard.IsInstalled()) && !IsKnownDisablerOfHostChildren(data.GameState, data.IceCard);
        }

        private bool IsTargetTopDisablerIce(AvailableActionsActionSpecificForPurposeHintData data)
        {
            // True when the action's second card is the highest-threat ice among installed ice
            // known to disable hosted cards, using threshold 0.
            return data.AvailableAction.Card2 == this.GetHighestThreatScoreIce(data.GameState, 0, data.GameState.GetInstalledCorpCards().Where(c => c.IsIce && IsKnownDisablerOfHostChildren(data.GameState, c)).ToList(), false);
        }

        private bool IsCentralServerWithLowRunPotential(ActionReplacementForServerHintData data)
        {
            // True only for central servers while run potential is below 2.
            return data.Server is CentralServer && this.RunPlanning.Potential < 2;
        }

        private CardInstance ChooseIcebreakerForAbility(CardChoiceForAbilityHintData data)
        {
            return this.GetBestIcebreakerFromListNotInGripOrInstalled(data.GameState, data.CardInstances);
        }

        private bool IsIcebreakerAvailableInStack(AvailableActionsActionSpecificForPurposeHintData data)
        {
            // Only checks that the Stack holds an icebreaker not already in the Grip or installed;
            // which one does not matter.
            return GetAnyIcebreakerFromListNotInGripOrInstalled(data.GameState, data.GameState.Stack) != null;
        }

        private bool IsStackIcebreakerWorthFetching(CardSpecificHintData data)
        {
            // Requires that installing this card would not exceed memory and that a fetchable
            // breaker is in the Stack; after that, either a successful run this turn with the
            // install cost payable, or no missing essential breaker subtype already sitting in the
            // Grip.
            return !this.IsMemoryExceededByInstall(data.GameState, data.ThisCard) && this.GetAnyIcebreakerFromListNotInGripOrInstalled(data.GameState, data.GameState.Stack) != null && (data.GameState.TurnHistory.SuccessfulRun() && data.GameState.CanPayCosts(data.ThisCard, data.GameState.GetInstallRunnerCardCost(data.ThisCard), SpendingType.Install, PlayerSide.Runner) || !GetEssentialBreakerSubtypesNotInList(data.GameState.GetInstalledRunnerCards()).Any(st => data.GameState.Grip.Any(c => c.GetFinalSubtypes().Contains(st))));
        }

        private double GetUnrezzedIceRunBonus(CardSpecificServerHintData data)
        {
            // Returns 0.1 per unrezzed ice when potential exceeds 1.5 or more than one ice is
            // unrezzed, and Corp credits are below 5 + 5 per unrezzed ice + Runner credits. With 2
            // unrezzed ice, Runner 3 and Corp 10, the threshold is 18, giving 0.2.
            return (this.RunPlanning.Potential > 1.5 || GetUnrezzedIce(data.Server).Count > 1) && data.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) < (5 + (5 * GetUnrezzedIce(data.Server).Count)) + data.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) ? 0.1 * GetUnrezzedIce(data.Server).Count : 0;
        }

        private bool IsTargetTopDisablerIceWithThreshold(AvailableActionsActionSpecificForPurposeHintData data)
        {
            // Same test as the threshold-0 version but passes 4 to the threat-score lookup.
            return data.AvailableAction.Card2 == this.GetHighestThreatScoreIce(data.GameState, 4, data.GameState.GetInstalledCorpCards().Where(c => c.IsIce && IsKnownDisablerOfHostChildren(data.GameState, c)).ToList(), false);
        }

        private bool HasTaoSwapPair(CardSpecificAvailableActionsHintData data)
        {
            // A pair exists only when both the poor and the good ice were found.
            return this.GetTaoSwapCards(data).Count == 2;
        }

        private List<CardInstance> ChooseTaoSwapCards(CardChoiceForAbilityHintData data)
        {
            return this.GetTaoSwapCards(data);
        }

        /// <summary>
        /// Finds a high-value and a low-value ice for a swap, returned as poor then good, or an
        /// empty list. Card-choice data limits the search to the offered cards; otherwise all
        /// installed ice is searched.
        /// </summary>
        private List<CardInstance> GetTaoSwapCards(CardStrategyHintData data)
        {
            bool LOG = false;
            CardInstance goodIce = null;
            CardInstance poorIce = null;
            List<CardInstance> cardsConsidering = new List<CardInstance>();
            CardChoiceForAbilityHintData specificData = data as CardChoiceForAbilityHintData;
            if (specificData != null)
            {
                cardsConsidering.AddRange(specificData.CardInstances);
                // With offered cards, the first and last act as defaults, so a pair can be
                // returned even if no better candidate is found below.
                goodIce = cardsConsidering[0];
                poorIce = cardsConsidering[cardsConsidering.Count - 1];
            }
            else
            {
                cardsConsidering.AddRange(data.GameState.GetInstalledCorpCards().Where(c => c.IsIce).ToList());
            }
            // max starts at 0 and the comparison is strict, so only ice known to the Runner with a
            // positive comparison score can replace the good default.
            double max = 0;
            foreach (CardInstance card in cardsConsidering)
            {
                double attempt = 0;
                if (IsCardKnownToRunner(data.GameState, card))
                {
                    attempt = this.GetIceComparisonScore(data.GameState, card);
                    if (LOG) Utilities.Log($"ICS for {card} in {card.Server}: {attempt}");
                    if (attempt > max)
                    {
                        max = attempt;
                        goodIce = card;
                    }
                }
                else
                {
                    if (LOG) Utilities.Log($"ICS for {card} in {card.Server}: [not known]");
                }
            }
            if (goodIce != null)
            {
                // max is reset to the good ice's threat score, so the poor ice must score strictly
                // lower and sit in another server.
                max = GetIceThreatScore(data.GameState, goodIce, null, false);
                // Find an ice that isn't in the same server
                cardsConsidering = cardsConsidering.Where(c => c.Server != goodIce.Server).ToList();
                foreach (CardInstance card in cardsConsidering)
                { 
                    double attempt = GetIceThreatScore(data.GameState, card, null, false);
                    if (attempt < max)
                    {
                        max = attempt;
                        poorIce = card;
                    }
                }
            }
            // LOG is false, so these diagnostic lines do nothing unless it is changed.
            if (LOG) Utilities.Log("Tao choosing from " + string.Join(", ", data.GameState.GetInstalledCorpCards().Where(c => c.IsIce).Select(c => c.Info.Title + " (" + c.InstanceID.ToString() + ") in " + c.Server.ToString() + ": " + GetIceThreatScore(data.GameState, c, null, false).ToString()).ToList()));
            if (LOG) Utilities.Log($"Good: {goodIce}");
            if (LOG) Utilities.Log($"Poor: {poorIce}");
            if (poorIce != null && goodIce != null)
            {
                return new List<CardInstance> { poorIce, goodIce };
            }
            return new List<CardInstance>();
        }

        private bool IsAnyGripProgramOverMemory(CardSpecificHintData data)
        {
            // True if any program in the Grip would exceed memory if installed.
            return data.GameState.Grip.Any(c => c.Info.Type == CardType.Program && this.IsMemoryExceededByInstall(data.GameState, c));
        }

        private AvailableActionModel ChooseActionByGripPriorities(AvailableActionsHintData data)
        {
            // Ranks the offered actions by the card priorities computed for the current Grip.
            return this.GetBestAvailableActionModelUsingCardPriorities(data.GameState, data.AvailableActionModels, this.GetGripPriorities(data.GameState));
        }

        private bool IsReplacementActionPreferred(ActionReplacementForServerHintData data)
        {
            // Because && binds tighter than ||, this reads as: an Activate action on R&D, or a
            // Runner install of a card kept in the cached keep list.
            return data.Server is RnD && data.NewAction.Type == PlayerActionType.Activate || data.NewAction.Type == PlayerActionType.InstallRunner && this.RunnerCachedCardsInHandWorthKeeping.Contains(data.NewAction.Card1);
        }

        private bool IsCachedRunPossibleOnRnD(CardSpecificHintData data)
        {
            return IsCachedRunPossibleForServer(data.GameState.RnD);
        }

        private double GetExtraRnDAccesses(CardSpecificServerHintData data)
        {
            // Non-R&D servers return 0; for R&D, this card's virus counters drive the extra-access
            // count.
            return !(data.Server is RnD) ? 0 : GetCountExtraCardsThatWouldBeAccessed(data.GameState, data.GameState.RnD, data.ThisCard.VirusCounters);
        }

        private bool IsMemoryLow(CardSpecificHintData data)
        {
            // One or no free memory counts as low.
            return GetAvailableMemory(data.GameState) <= 1;
        }
    }
}
