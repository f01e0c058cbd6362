/*
 * Scores Netrunner cards, ice and servers so the AI can rank threats, targets and protection, and
 * answers yes/no questions about the board. Most checks first consult stored strategy hints
 * through GetHintResults or IsCardUsefulFor and fall back to rules built from card subtypes, costs
 * and credits. Ice threat scores feed GetIceComparisonScore and GetHighestThreatScoreIce. Per-card
 * protection values add up to server protection, which in turn picks the best remote for
 * IsCardObsolete. Obsolescence then feeds high-value-target counts, spare memory and bluff
 * detection. The instance methods read the cached RunnerPathCache, ServerList and
 * mStrategyStateCache state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Netrunner.Protocol;
using static Costs;
using Netrunner.Engine;
using Server = Netrunner.Engine.Server;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        #region Board Size-Independent Helper Functions & Property Checks

        /// <summary>
        /// Returns a new list on each call, so callers may change it freely; a null server yields
        /// an empty list rather than an exception.
        /// </summary>
        public static List<CardInstance> GetRezzedIce(Server server)
        {
            List<CardInstance> rezzedIce = new List<CardInstance>();
            if (server == null)
            {
                return rezzedIce;
            }
            // Keeps the order of server.Ice and drops unrezzed ice.
            foreach (CardInstance cardInstance in server.Ice)
            {
                if (cardInstance.IsRezzed)
                {
                    rezzedIce.Add(cardInstance);
                }
            }
            return rezzedIce;
        }

        /// <summary>
        /// Counts the clicks beyond the first two as the draws that could push the hand past its
        /// limit, but only while the player still has credits. For example, 4 clicks and 3 credits
        /// give 2, while 4 clicks and 0 credits give 0.
        /// </summary>
        public static int GetMaxOverDraw(CGameState gameState, PlayerSide playerSide)
        {
            int draws = gameState.GetRemainingClicks(playerSide);
            int credits = gameState.GetBaseCreditPoolForPlayer(playerSide);
            if (draws > 2 && credits > 0)
            {
                return draws - 2;
            }
            return 0;
        }

        /// <summary>
        /// Returns how many cards the side holds over its hand size. The result is negative when
        /// under the limit, and 0 for any side other than Runner or Corporation.
        /// </summary>
        public static int GetCurrentOverDraw(CGameState gameState, PlayerSide playerSide)
        {
            if (playerSide == PlayerSide.Runner)
            {
                return gameState.Grip.Count - gameState.GetHandSize(PlayerSide.Runner);
            }
            if (playerSide == PlayerSide.Corporation)
            {
                return gameState.HQ.Hand.Count - gameState.GetHandSize(PlayerSide.Corporation);
            }
            return 0;
        }

        /// <summary>
        /// Walks backwards through earlier game sessions until it finds one where this instance was
        /// not yet corp-installed, and returns that session's turn number. The caller subtracts it
        /// from the current turn to get how long the card has been installed.
        /// </summary>
        private static int GetTurnCorpCardWasInstalled(CGameState gameState, CardInstance card)
        {
            // The walk only makes sense for installed corp cards, so other zones fail fast.
            if (card.Zone != CardInstanceZoneType.CorpInstalled)
            {
                throw new Exception(card.Info.Title + " is not installed");
            }
            int id = card.InstanceID;
            GameSession referenceSession = gameState.HACK_GetGameSession();
            int sessionCount = 0;
            while (referenceSession != null)
            {
                // Steps back before checking, so the current session itself is never tested; the
                // card is already known to be installed there.
                referenceSession = referenceSession?.GetPreviousSession();
                if (referenceSession != null)
                {
                    CardInstance refInstance = referenceSession.GameState.GetInstanceFromId(id);
                    if (refInstance != null)
                    {
                        if (refInstance.Zone != CardInstanceZoneType.CorpInstalled)
                        {
                            return referenceSession.GameState.TurnNumber;
                        }
                    }
                    else
                    {
                        // Lookup is by InstanceID, so an earlier state without that ID cannot be
                        // matched and stops the search.
                        throw new NotImplementedException("Handle ID changes between session states");
                    }
                }

                ++sessionCount;
            }

            // Reaching the first session with the card still installed means no install turn
            // exists to report.
            throw new Exception($"{card.Info.Title} was always installed? (explored back through {sessionCount} sessions)");
        }
        #endregion

        /// <summary>
        /// Counts agenda cards in HQ, skipping any listed in ignoreCards; a null list means nothing
        /// is skipped.
        /// </summary>
        private static int GetCountAgendasInHand(CGameState gameState, List<CardInstance> ignoreCards = null)
        {
            if (ignoreCards == null)
            {
                ignoreCards = new List<CardInstance>();
            }

            int agendas = 0;
            foreach (CardInstance card in gameState.HQ.Hand)
            {
                if (card.Info.Type == CardType.Agenda && !ignoreCards.Contains(card))
                {
                    ++agendas;
                }
            }

            return agendas;
        }

        /// <summary>
        /// A stored CompatibleIcebreaker hint overrides the subtype rules below, and more than one
        /// such hint is refused. Without a hint, a card must have the Icebreaker subtype. Decoders,
        /// killers and fracters with no extra subtype, or with one harmless extra such as Cloud or
        /// Weapon, must match their ice type. A few dual-type breakers accept either of two ice
        /// types. Any other icebreaker, including all subtype mixes not listed, counts as
        /// compatible.
        /// </summary>
        public bool IsCompatibleBreakerForIce(CGameState gameState, CardInstance breakerCard, CardInstance iceCard)
        {
            IcebreakerIceHintData hintData = new IcebreakerIceHintData(gameState, breakerCard, iceCard);
            List<HintResult> storedHints = GetHintResults(hintData, CardStrategyHints.For.CompatibleIcebreaker);
            if (storedHints.Count > 1)
            {
                throw new NotImplementedException("No way to handle multiple hints when single value expected");
            }
            if (storedHints.Count == 1)
            {
                return storedHints[0].BooleanValue;
            }
            List<Subtype> breakerSubtypes = breakerCard.GetFinalSubtypes();
            if (breakerSubtypes.Contains(Subtype.Icebreaker))
            {
                List<Subtype> iceSubtypes = iceCard.GetFinalSubtypes();
                if (breakerSubtypes.Contains(Subtype.Decoder))
                {
                    // The count excludes Icebreaker and Decoder themselves. For {Icebreaker,
                    // Decoder, Fracter} it is 1, so the Fracter branch then accepts code gates or
                    // barriers.
                    int otherSubtypeCount = breakerSubtypes.Count - 2; // (icebreaker, decoder)
                    if (otherSubtypeCount == 0 || (otherSubtypeCount == 1 && (breakerSubtypes.Contains(Subtype.Cloud) || breakerSubtypes.Contains(Subtype.Weapon))))
                    {
                        // A plain decoder, or a Cloud or Weapon decoder, only handles code gates.
                        if (iceSubtypes.Contains(Subtype.CodeGate) == false)
                        {
                            return false;
                        }
                    }
                    else if (otherSubtypeCount == 1 && breakerSubtypes.Contains(Subtype.Fracter))
                    {
                        // A decoder-fracter handles code gates or barriers.
                        if (iceSubtypes.Contains(Subtype.CodeGate) == false && iceSubtypes.Contains(Subtype.Barrier) == false)
                        {
                            return false;
                        }
                    }
                    else if (otherSubtypeCount == 1 && breakerSubtypes.Contains(Subtype.Killer))
                    {
                        // A decoder-killer handles sentries or code gates.
                        if (iceSubtypes.Contains(Subtype.Sentry) == false && iceSubtypes.Contains(Subtype.CodeGate) == false)
                        {
                            return false;
                        }
                    }
                }
                else if (breakerSubtypes.Contains(Subtype.Killer))
                {
                    // Checked only when the breaker is not a decoder, so decoder-killers never
                    // reach this branch.
                    int otherSubtypeCount = breakerSubtypes.Count - 2; // (icebreaker, killer)
                    if (otherSubtypeCount == 0 || (otherSubtypeCount == 1 && (breakerSubtypes.Contains(Subtype.Cloud) || breakerSubtypes.Contains(Subtype.Virus) || breakerSubtypes.Contains(Subtype.Weapon))))
                    {
                        // A plain killer, or a Cloud, Virus or Weapon killer, only handles
                        // sentries.
                        if (iceSubtypes.Contains(Subtype.Sentry) == false)
                        {
                            return false;
                        }
                    }
                    else if (otherSubtypeCount == 1 && breakerSubtypes.Contains(Subtype.Fracter))
                    {
                        // A killer-fracter handles barriers or sentries.
                        if (iceSubtypes.Contains(Subtype.Barrier) == false && iceSubtypes.Contains(Subtype.Sentry) == false)
                        {
                            return false;
                        }
                    }
                    else if (otherSubtypeCount == 1 && breakerSubtypes.Contains(Subtype.Trojan))
                    {
                        // A killer-trojan only counts when the ice is a sentry and the breaker is
                        // hosted on this same ice.
                        if (iceSubtypes.Contains(Subtype.Sentry) == false || breakerCard.HostParent != iceCard)
                        {
                            return false;
                        }
                    }
                }
                else if (breakerSubtypes.Contains(Subtype.Fracter))
                {
                    // Reached only by breakers that are neither decoders nor killers.
                    int otherSubtypeCount = breakerSubtypes.Count - 2; // (icebreaker, fracter)
                    if (otherSubtypeCount == 0 || (otherSubtypeCount == 1 && (breakerSubtypes.Contains(Subtype.Cloud) || breakerSubtypes.Contains(Subtype.Virus) || breakerSubtypes.Contains(Subtype.Weapon))))
                    {
                        if (iceSubtypes.Contains(Subtype.Barrier) == false)
                        {
                            return false;
                        }
                    }
                }
                // Falls through here for any icebreaker whose subtype mix matched no restricting
                // rule above.
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when rezzing the card needs at least one non-credit effect cost. A null EffectCosts
        /// list and an empty list both give false.
        /// </summary>
        public static bool IsCardWithNonCreditRezCost(CGameState gameState, CardInstance card)
        {
            if (card == null)
            {
                throw new Exception("Don't call this function with null CardInstance");
            }

            List<EffectCost> effectCosts = gameState.GetRezCost(card).EffectCosts;
            if (effectCosts == null)
            {
                return false;
            }

            if (effectCosts.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only active installed runner cards are tested, and each is passed through
        /// IsCompatibleBreakerForIce, so stored hints apply here too. The optional ignore list lets
        /// callers ask "what if this breaker were gone".
        /// </summary>
        public bool IsCompatibleBreakerInstalled(CGameState gameState, CardInstance iceCard, List<CardInstance> icebreakersToIgnore = null)
        {
            if (icebreakersToIgnore == null)
            {
                icebreakersToIgnore = new List<CardInstance>();
            }
            foreach (CardInstance breaker in gameState.GetInstalledRunnerCards())
            {
                if (breaker.IsActive && !icebreakersToIgnore.Contains(breaker))
                {
                    if (IsCompatibleBreakerForIce(gameState, breaker, iceCard))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unknown ice scores a flat 3.0. Unrezzed unknown ice is capped at the corp's credits
        /// unless infinite credits are assumed. Known ice scores its printed cost. That drops to 0
        /// when it is unrezzed and the corp cannot pay the rez cost, and shrinks to a fifth when a
        /// compatible breaker is installed. For example, known ice costing 5 with a matching
        /// breaker scores 1.0. Unknown unrezzed ice facing a corp with 2 credits scores 2.0.
        /// </summary>
        public double GetIceThreatScore(CGameState gameState, CardInstance iceCard, List<CardInstance> icebreakersToIgnore = null, bool asssumeInfiniteCorpCredits = false)
        {
            double score = 3.0;
            if (icebreakersToIgnore == null)
            {
                icebreakersToIgnore = new List<CardInstance>();
            }

            if (IsCardKnownToRunner(gameState, iceCard))
            {
                score = iceCard.Info.Cost;
                // Already-rezzed ice skips the affordability check, since no rez cost remains to
                // be paid.
                if (!asssumeInfiniteCorpCredits && !iceCard.IsRezzed && !gameState.CanPayCosts(iceCard, gameState.GetRezCost(iceCard), SpendingType.Rez, PlayerSide.Corporation))
                {
                    // Returns at once, so the breaker discount is never applied to unaffordable
                    // ice.
                    return 0.0;
                }
                if (IsCompatibleBreakerInstalled(gameState, iceCard, icebreakersToIgnore))
                {
                    score *= 0.2;
                }
            }
            else if (!asssumeInfiniteCorpCredits)
            {
                double corpCredits = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
                // Rezzed but unknown ice keeps the flat 3.0.
                if (!iceCard.IsRezzed && score > corpCredits)
                {
                    score = corpCredits;
                }
            }

            return score;
        }

        /// <summary>
        /// Uses the last node of the cached runner path list for the server; a missing or empty
        /// entry counts as a likelihood of 0. The run is treated as possible from a value of 0.1
        /// upward.
        /// </summary>
        public bool IsCachedRunPossibleForServer(Server server)
        {
            double runLikelihood = 0.0;
            if (RunnerPathCache.ContainsKey(server.InstanceID) && RunnerPathCache[server.InstanceID].Count > 0)
            {
                List<MCSTNode> runList = RunnerPathCache[server.InstanceID];
                runLikelihood = runList[runList.Count - 1].Value;
            }

            return runLikelihood >= 0.1;
        }

        /// <summary>
        /// Reads the cached potential from ServerList, keyed by the server object itself, and
        /// returns the fallback when the server has no entry.
        /// </summary>
        public double GetCachedServerPotentialOrFallback(Server server, double fallback)
        {
            double result = fallback;
            if (ServerList.ContainsKey(server))
            {
                result = ServerList[server].Potential;
            }

            return result;
        }

        // Approximation for how the AI values a specific piece of ice
        public double GetIceComparisonScore(CGameState gameState, CardInstance iceCard)
        {
            // Multiplies server potential, with a default of 0.5 when uncached, by the threat
            // score under infinite corp credits, so affordability never zeroes it. For example,
            // potential 2.0 and known ice costing 4 with no matching breaker give 8.0.
            return GetCachedServerPotentialOrFallback(iceCard.Server, 0.5) * GetIceThreatScore(gameState, iceCard, new List<CardInstance>(), true);
        }

        /// <summary>
        /// Finds the single most dangerous ice on the board. Candidates must pass the printed-cost
        /// filter and score a threat above 1.0. Ice in cardsToIgnore is kept aside and returned
        /// only when no other candidate exists and preferIgnoredIceOverNull is set. Ties break by
        /// server potential, then threat score, then current strength, all highest first.
        /// </summary>
        public CardInstance GetHighestThreatScoreIce(CGameState gameState, int minimumPrintedRezCost = -1, List<CardInstance> cardsToIgnore = null, bool preferIgnoredIceOverNull = false)
        {
            if (cardsToIgnore == null)
            {
                cardsToIgnore = new List<CardInstance>();
            }
            Dictionary<Server, double> serverPotentials = new Dictionary<Server, double>();
            foreach (Server server in gameState.Servers)
            {
                // Uncached servers get potential 0.0, so their ice sorts after ice on any server
                // with a positive cached potential.
                serverPotentials[server] = GetCachedServerPotentialOrFallback(server, 0.0);
            }

            List<CardInstance> highestThreatAchievableList = new List<CardInstance>();
            List<CardInstance> highestThreatIgnoreList = new List<CardInstance>();
            Dictionary<CardInstance, double> threatScores = new Dictionary<CardInstance, double>();
            Dictionary<CardInstance, double> strengths = new Dictionary<CardInstance, double>();
            foreach (Server server in serverPotentials.Keys)
            {
                foreach (CardInstance iceCard in server.Ice)
                {
                    // Sorting later looks up serverPotentials by c.Server, so an ice whose Server
                    // differs from its list would index a wrong or missing key.
                    if (iceCard.Server != server)
                    {
                        throw new Exception("ICE card's .Server property doesn't match reality?");
                    }
                    // Unknown ice keeps -1, so it passes only when minimumPrintedRezCost is -1 or
                    // lower, as with the default.
                    int iceRezCostPrinted = -1;
                    bool iceResCostIsKnown = IsCardKnownToRunner(gameState, iceCard);
                    if (iceResCostIsKnown)
                    {
                        iceRezCostPrinted = iceCard.Info.Cost;
                    }
                    List<AdditionalCost> iceRezAdditionalCost = gameState.GetAdditionalCosts(iceCard, server, SpendingType.Rez);
                    // Known ice with extra rez costs is let through even when its printed cost is
                    // below the minimum.
                    if (iceRezCostPrinted >= minimumPrintedRezCost || (iceResCostIsKnown && iceRezAdditionalCost != null && iceRezAdditionalCost.Count > 0))
                    {
                        // The same cardsToIgnore list is also passed as breakers to ignore in the
                        // compatibility test.
                        threatScores[iceCard] = GetIceThreatScore(gameState, iceCard, cardsToIgnore);
                        // Scores of 1.0 or less, such as well-covered or unaffordable ice, are not
                        // worth ranking.
                        if (threatScores[iceCard] > 1.0)
                        {
                            strengths[iceCard] = iceCard.GetFinalStrength();
                            if (cardsToIgnore.Contains(iceCard))
                            {
                                highestThreatIgnoreList.Add(iceCard);
                            }
                            else
                            {
                                highestThreatAchievableList.Add(iceCard);
                            }
                        }
                    }
                }
            }

            if (highestThreatAchievableList.Count > 0)
            {
                highestThreatAchievableList = highestThreatAchievableList
                    .OrderByDescending(c => serverPotentials[c.Server])
                    .ThenByDescending(c => threatScores[c])
                    .ThenByDescending(c => strengths[c]).ToList();
                return highestThreatAchievableList[0];
            }
            if (preferIgnoredIceOverNull && highestThreatIgnoreList.Count > 0)
            {
                highestThreatIgnoreList = highestThreatIgnoreList
                    .OrderByDescending(c => serverPotentials[c.Server])
                    .ThenByDescending(c => threatScores[c])
                    .ThenByDescending(c => strengths[c]).ToList();
                return highestThreatIgnoreList[0];
            }
            return null;
        }

        /// <summary>
        /// Ice counts only when rezzed or affordable to rez, starting at 1. It gains 1 for a
        /// printed cost over 4 or strength over 3. It also gains 2 on a central server and 0.1
        /// times the square root of the number of other ice there. Unrezzed ice is scaled by 1.5
        /// and ice facing a compatible breaker by 0.5. For example, unrezzed cost-5 ice on a
        /// central server holding 3 ice gives (1+1+2+0.1·√2)·1.5 ≈ 6.21. Upgrades use
        /// GetDefensiveUpgradeValue; any other card type scores 0.
        /// </summary>
        public double GetCardProtectionValue(CGameState gameState, CardInstance card, Server server)
        {
            double cardValue = 0.0;
            if (card.IsIce)
            {
                // Compares only the credit part of the rez cost with the corp's base pool.
                bool iceRezIsAffordable = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) >= gameState.GetRezCost(card).Credits;
                if (card.IsRezzed || iceRezIsAffordable)
                {
                    cardValue += 1.0;
                    // Assume that high cost = high strength, and just use cost if the card isn't rezzed and is cheating on its cost
                    if (card.Info.Cost > 4 || card.GetFinalStrength() > 3)
                    {
                        cardValue += 1.0;
                    }
                    if (server != null)
                    {
                        if (server is CentralServer)
                        {
                            cardValue += 2.0;
                        }
                        cardValue += 0.1 * Math.Sqrt(server.Ice.Count - 1);
                    }
                    if (!card.IsRezzed)
                    {
                        cardValue *= 1.5;
                    }
                    if (IsCompatibleBreakerInstalled(gameState, card))
                    {
                        cardValue *= 0.5;
                    }

                    // Hosted cards adjust the value only when the ice itself has no static ability
                    // granting LoseAllAbilitiesState. They are added after the scaling steps, so
                    // they are not multiplied.
                    if (card.HostChildren.Count > 0)
                    {
                        if (!card.CardRules.GetStaticAbilities().Any(s => s.StateEffect is LoseAllAbilitiesState))
                        {
                            foreach (CardInstance child in card.HostChildren)
                            {
                                // A hosted corp card adds 1. A hosted runner card subtracts 1, and
                                // one more when the host ice carries more than 2 virus counters.
                                if (child.Info.Side == PlayerSide.Corporation)
                                {
                                    cardValue += 1.0;
                                }
                                else
                                {
                                    --cardValue;
                                    if (card.VirusCounters > 2)
                                    {
                                        --cardValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (card.Info.Type == CardType.Upgrade)
            {
                double upgradeProtection = GetDefensiveUpgradeValue(gameState, card, server);
                // An upgrade adds its value only if it is positive and the upgrade is rezzed or
                // its credit rez cost is affordable.
                if (upgradeProtection > 0.0 && (card.IsRezzed || gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) >= gameState.GetRezCost(card).Credits))
                {
                    cardValue += upgradeProtection;
                }
            }
            return cardValue;
        }

        /// <summary>
        /// Calculates a numeric value for how well a server is protected by ICE/Roots/protectors
        /// </summary>
        /// <param name="gameState"></param>
        /// <param name="server">Server being checked</param>
        /// <returns></returns>
        private double GetIceAndRootProtection(CGameState gameState, Server server)
        {
            double cardProtection = 0.0;

            // Sums GetCardProtectionValue over all ice and root cards; each card is scored with
            // the server as context for the central-server and ice-count terms.
            foreach (CardInstance iceCard in server.Ice)
            {
                cardProtection += GetCardProtectionValue(gameState, iceCard, server);
            }
            foreach (CardInstance rootCard in server.Root)
            {
                cardProtection += GetCardProtectionValue(gameState, rootCard, server);
            }

            return cardProtection;
        }

        /// <summary>
        /// Keeps the first remote with the strictly highest protection. It returns null when no
        /// remote scores above 0.0.
        /// </summary>
        private RemoteServer GetRemoteServerWithHighestIceAndRootProtection(CGameState gameState)
        {
            RemoteServer bestServer = null;
            double protectionPeak = 0.0;
            foreach (RemoteServer server in gameState.RemoteServers)
            {
                double protection = GetIceAndRootProtection(gameState, server);
                if (protection > protectionPeak)
                {
                    protectionPeak = protection;
                    bestServer = server;
                }
            }

            return bestServer;
        }

        /// <summary>
        /// Tests run in order. A stored Obsolete hint wins, then a Trojan hosted on known
        /// ability-stripping ice; both can answer true before the zone is checked. Rig cards are
        /// never obsolete. Cards outside the Rig and corp installs that reach the zone check throw.
        /// Corp agendas are never obsolete. An ambush asset is obsolete once known to the runner or
        /// fully advanced. Other corp assets that are not Hostile can go stale after sitting
        /// installed while agendas wait in HQ.
        /// </summary>
        public bool IsCardObsolete(CGameState gameState, CardInstance card)
        {
            if (IsCardUsefulFor(gameState, card, CardStrategyHints.For.Obsolete))
            {
                return true;
            }
            if (card.GetFinalSubtypes().Contains(Subtype.Trojan) && card.HostParent != null && IsKnownDisablerOfHostChildren(gameState, card.HostParent))
            {
                return true;
            }
            if (card.Zone == CardInstanceZoneType.Rig)
            {
                return false;
            }
            if (card.Zone == CardInstanceZoneType.CorpInstalled)
            {
                if (card.Info.Type == CardType.Agenda)
                {
                    return false;
                }
                if (card.GetFinalSubtypes().Contains(Subtype.Ambush) && card.Info.Type == CardType.Asset)
                {
                    // GetAdvancementLimit caps the ambush; reaching it means no further
                    // advancement can raise the payoff.
                    double maxAdvancements = GetAdvancementLimit(gameState, card);
                    if (IsCardKnownToRunner(gameState, card) || card.AdvancementTokens >= maxAdvancements)
                    {
                        return true;
                    }
                }
                // GetTurnCorpCardWasInstalled throws if the install turn cannot be found, so this
                // line can throw for any corp-installed card that passes the earlier checks.
                int instalTime = gameState.TurnNumber - GetTurnCorpCardWasInstalled(gameState, card);
                if (instalTime > 0)
                {
                    int agendasAvailable = GetCountAgendasInHand(gameState);
                    // Allows two turns of grace. For example, at turn 8 with the card found
                    // uninstalled at turn 3, instalTime is 5 and the threshold is 3. With 4 cards
                    // in HQ, 2 of them agendas, the 2 non-agendas are below 3 and the asset is
                    // judged further.
                    double turnsExpectedForUpgradeToPayOff = instalTime - 2;
                    if (agendasAvailable > 0 && (gameState.HQ.Hand.Count - agendasAvailable) < turnsExpectedForUpgradeToPayOff &&
                        !card.GetFinalSubtypes().Contains(Subtype.Hostile) && card.Info.Type == CardType.Asset)
                    {
                        // Its server being the best-protected remote means the slot is better used
                        // for an agenda.
                        RemoteServer bestServer = GetRemoteServerWithHighestIceAndRootProtection(gameState);
                        if (bestServer == gameState.GetServerByCardInstance(card))
                        {
                            return true;
                        }

                        // A stale asset with no credits left on it has nothing more to give.
                        if (card.Credits < 1)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                throw new Exception($"{card.Info.Title} is not in a state supported by IsObsolete yet");
            }

            return false;
        }

        /// <summary>
        /// Only ice the runner can see counts. The check looks at the host's current state effects,
        /// not its static abilities as in GetCardProtectionValue.
        /// </summary>
        private bool IsKnownDisablerOfHostChildren(CGameState gameState, CardInstance hostParent)
        {
            if (IsCardKnownToRunner(gameState, hostParent))
            {
                return hostParent.StateEffects.Any(s => s is LoseAllAbilitiesState);
            }

            return false;
        }

        /// <summary>
        /// True when any root card in the server is obsolete by IsCardObsolete; a null server gives
        /// false.
        /// </summary>
        private bool IsObsoleteBluffInstalledInServer(CGameState gameState, Server server)
        {
            if (server == null)
            {
                return false;
            }

            foreach (CardInstance rootCard in server.Root)
            {
                if (IsCardObsolete(gameState, rootCard))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Obsolete corp-installed cards are excluded first. After that, agendas, ambushes and
        /// hostile cards count as targets, in any zone.
        /// </summary>
        public bool IsHighValueTarget(CGameState gameState, CardInstance card)
        {
            if (card.Zone == CardInstanceZoneType.CorpInstalled && IsCardObsolete(gameState, card))
            {
                return false;
            }

            if (card.Info.Type == CardType.Agenda || card.GetFinalSubtypes().Contains(Subtype.Ambush) || card.GetFinalSubtypes().Contains(Subtype.Hostile))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns how many cards beyond the normal random access limit the runner would see with
        /// additionalAccess more. Archives and remotes always give 0. HQ is capped by hand size and
        /// R&amp;D by deck size. For example, a limit of 1 plus 2 extra on a 10-card R&amp;D gives
        /// 3, so 2 extra cards.
        /// </summary>
        public int GetCountExtraCardsThatWouldBeAccessed(CGameState gameState, Server server, int additionalAccess, bool ignoreKnownNonAgendasInRnD = false)
        {
            if (server is Archives || server is RemoteServer)
            {
                return 0;
            }
            int accessLimit = gameState.CalculateRandomAccessLimit(server);

            int calculatedExtraCards = accessLimit + additionalAccess;
            if (server is HQ)
            {
                if (calculatedExtraCards > gameState.HQ.Hand.Count)
                {
                    calculatedExtraCards = gameState.HQ.Hand.Count;
                }
            }
            else if (server is RnD)
            {
                if (calculatedExtraCards > gameState.RnD.Deck.Count)
                {
                    calculatedExtraCards = gameState.RnD.Deck.Count;
                }

                // Scans only the extra positions, from accessLimit up, counting from the end of
                // the Deck list. Each known non-agenda there is taken off the total, since seeing
                // it is worthless. In the example above, one known non-agenda among positions 1
                // and 2 leaves 2, and so 1 extra.
                if (ignoreKnownNonAgendasInRnD)
                {
                    int knownNonAgendasInRnD = 0;
                    for (int i = accessLimit; i < calculatedExtraCards; ++i)
                    {
                        // Guards the index when the loop runs past the start of the deck.
                        if ((gameState.RnD.Deck.Count - i - 1) < 0)
                        {
                            break;
                        }
                        CardInstance card = gameState.RnD.Deck[(gameState.RnD.Deck.Count - i - 1)];
                        if (IsCardKnownToRunner(gameState, card) && card.Info.Type != CardType.Agenda)
                        {
                            ++knownNonAgendasInRnD;
                        }
                    }

                    calculatedExtraCards -= knownNonAgendasInRnD;
                }
            }

            int extraCards = calculatedExtraCards - accessLimit;
            // Clamped at 0, since the caps above can push the total below the base limit.
            return extraCards > 0 ? extraCards : 0;
        }

        /// <summary>
        /// Counts high-value targets across the server's cards and root, minus ignored ones; a null
        /// server counts 0.
        /// </summary>
        public int GetCountHighValueTargetsInServer(CGameState gameState, Server server, List<CardInstance> ignoreCards = null)
        {
            if (server == null)
            {
                return 0;
            }

            if (ignoreCards == null)
            {
                ignoreCards = new List<CardInstance>();
            }

            int cards = 0;
            foreach (CardInstance card in server.GetCardsInServerOrRoot())
            {
                if (IsHighValueTarget(gameState, card) && ignoreCards.Contains(card) == false)
                {
                    ++cards;
                }
            }

            return cards;
        }

        public int GetCountHighValueTargetsInHand(CGameState gameState, List<CardInstance> ignoreCards = null)
        {
            // Treats HQ as a server, so its hand cards are counted through GetCardsInServerOrRoot.
            return GetCountHighValueTargetsInServer(gameState, gameState.HQ, ignoreCards);
        }

        /// <summary>
        /// Scores how hard a server is to hit. A null server gives 1.0. An obsolete bluff in its
        /// root adds 5.0, and ice and root protection are summed in. Successful runs so far are
        /// taken off unless the flags say to ignore them. Archives gets a flat bonus of 3.0. HQ
        /// gains its hand size but loses 2.5 for each high-value card in it.
        /// </summary>
        public double GetServerProtectionValue(CGameState gameState, Server server, CorpStrategy.ServerProtectionFlags serverProtectionFlags = default)
        {
            if (server == null)
            {
                return 1.0;
            }

            bool isBackdoorEncountered = false;

            double serverProtection = 0.0;
            if (IsObsoleteBluffInstalledInServer(gameState, server))
            {
                serverProtection += 5.0;
            }
            serverProtection += GetIceAndRootProtection(gameState, server);
            if (!serverProtectionFlags.IgnoreSuccessfulRuns)
            {
                double runsOnServer = mStrategyStateCache.GetRuns(server, RunSuccessState.Successful);
                if (runsOnServer > 0)
                {
                    // Subtracts the rounded square root, so repeated runs weigh less each time.
                    // For example, 5 successful runs subtract round(2.236), which is 2.
                    serverProtection -= Math.Round(Math.Sqrt(runsOnServer));
                }
            }

            if (server == gameState.Archives && !isBackdoorEncountered)
            {
                serverProtection += 3.0;
            }
            if (server == gameState.HQ || (server == gameState.Archives && isBackdoorEncountered))
            {
                // Wild guess on the importance of this, 2.5 value for each known server target
                serverProtection += gameState.HQ.Hand.Count - (2.5 * GetCountHighValueTargetsInHand(gameState));
            }
            if (server == gameState.HQ && isBackdoorEncountered && serverProtectionFlags.ReturnArchivesLowerScoreForHQIfBackdoor)
            {
                // Recurses with Archives as the server. Archives is not HQ, so the recursion
                // cannot reach this branch again.
                double archivesProtection = GetServerProtectionValue(gameState, gameState.Archives, serverProtectionFlags);
                if (archivesProtection < serverProtection)
                {
                    serverProtection = archivesProtection;
                }
            }

            return serverProtection;
        }

        /// <summary>
        /// Non-unique cards return false at once. Otherwise it looks for another installed card on
        /// the same side with the same title; the card itself is skipped, so an installed unique
        /// card does not match itself.
        /// </summary>
        public static bool IsUniqueCopyAlreadyInstalled(CGameState gameState, CardInstance card)
        {
            if (card.Info.IsUnique == false)
            {
                return false;
            }

            foreach (CardInstance otherCard in card.Info.Side == PlayerSide.Runner ? gameState.GetInstalledRunnerCards() : gameState.GetInstalledCorpCards())
            {
                if (otherCard != card && otherCard.Info.Title == card.Info.Title)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsCardInstalledWithSubType(CGameState gameState, Subtype subtype)
        {
            // Only runner installed cards are searched, whatever the subtype.
            foreach (CardInstance card in gameState.GetInstalledRunnerCards())
            {
                if (card.GetFinalSubtypes().Contains(subtype))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Thins the actions so only one card per title remains. Each card ID is mapped to its
        /// title, and then one ID is kept per title, the first one met while enumerating
        /// cardTitles. Every action using a kept ID survives, as does every action with no card
        /// (Card1Id of -1). Actions for other copies of the same title are dropped.
        /// </summary>
        public static List<AvailableActionModel> GetActionsWithoutDuplicateCardName(CGameState gameState, List<AvailableActionModel> actions)
        {
            Dictionary<int, string> cardTitles = new Dictionary<int, string>();
            // Grab the id's for the cards
            foreach (AvailableActionModel action in actions.Where(aam => aam.Card1Id != -1))
            {
                if (cardTitles.ContainsKey(action.Card1Id) == false)
                {
                    // Each Card1Id must resolve to an instance in gameState, as its Info is read
                    // without a null check.
                    cardTitles[action.Card1Id] = gameState.GetInstanceFromId(action.Card1Id).Info.Title;
                }
            }

            Dictionary<string, int> uniqueCardIds = new Dictionary<string, int>();
            foreach (int cardId in cardTitles.Keys)
            {
                if (uniqueCardIds.ContainsKey(cardTitles[cardId]) == false)
                {
                    uniqueCardIds[cardTitles[cardId]] = cardId;
                }
            }

            return actions.Where(aam => aam.Card1Id == -1 || uniqueCardIds.ContainsValue(aam.Card1Id)).ToList();
        }

        /// <summary>
        /// Gets the currently available free memory, reserving memory that could be used from uninstallable cards
        /// E.g. available free memory of 5, 3 memory of uninstallable cards = return value of 8
        /// </summary>
        /// <param name="gameState"></param>
        /// <returns></returns>
        public int GetAvailableMemory(CGameState gameState)
        {
            int memoryReserveFromUninstallables = 0;
            // Each obsolete installed program counts its full final memory cost as reclaimable.
            foreach (CardInstance card in gameState.InstalledPrograms())
            {
                if (IsCardObsolete(gameState, card))
                {
                    memoryReserveFromUninstallables += card.GetFinalMemoryCost();
                }
            }

            return gameState.GetTotalFreeMemory() + memoryReserveFromUninstallables;
        }

        /// <summary>
        /// Returns true if the card install is going to fail because of memory costs
        /// </summary>
        /// <param name="gameState"></param>
        /// <param name="card"></param>
        /// <returns></returns>
        public bool IsMemoryExceededByInstall(CGameState gameState, CardInstance card)
        {
            // With 1 memory free and an obsolete 1-memory program, a 2-memory card gives 2 > 2,
            // which is false, so the install is judged to fit.
            int memoryCost = card.GetFinalMemoryCost();
            if (memoryCost < 1)
            {
                return false; // Non-program installs can't run down free memory
            }

            return memoryCost > GetAvailableMemory(gameState);
        }

        /// <summary>
        /// Lists the breaker subtypes from the default trio of Fracter, Decoder and Killer, or from
        /// overrideBreakerTypes, that no icebreaker in listToCheck has. Cards without the
        /// Icebreaker subtype are ignored. An override replaces the trio entirely.
        /// </summary>
        public static List<Subtype> GetEssentialBreakerSubtypesNotInList(List<CardInstance> listToCheck, List<Subtype> overrideBreakerTypes = null)
        {
            List<Subtype> essentialBreakerTypes = new List<Subtype>();
            List<CardInstance> breakers = listToCheck.Where(card => card.GetFinalSubtypes().Contains(Subtype.Icebreaker)).ToList();

            List<Subtype> breakerTypes = new List<Subtype>
            {
                Subtype.Fracter,
                Subtype.Decoder,
                Subtype.Killer
            };
            if (overrideBreakerTypes != null)
            {
                breakerTypes = overrideBreakerTypes;
            }

            foreach (Subtype breakerType in breakerTypes)
            {
                if (breakers.Any(b => b.GetFinalSubtypes().Contains(breakerType)) == false)
                {
                    essentialBreakerTypes.Add(breakerType);
                }
            }

            return essentialBreakerTypes;
        }

        public static List<Subtype> GetEssentialBreakerSubtypesNotInGripOrExclusions(CGameState gameState, List<CardInstance> exclusionCards, List<Subtype> overrideBreakerTypes = null)
        {
            // The grip and the exclusion cards are pooled, so a subtype covered in either place is
            // not essential.
            List<CardInstance> cardsToCheck = new List<CardInstance>();
            cardsToCheck.AddRange(gameState.Grip);
            cardsToCheck.AddRange(exclusionCards);
            return GetEssentialBreakerSubtypesNotInList(cardsToCheck, overrideBreakerTypes);
        }

        public CardInstance GetBestIcebreakerFromListNotInGripOrInstalled(CGameState gameState, List<CardInstance> listCards)
        {
            // Passes installed cards as exclusions with sorting on, so the best-ranked breaker
            // filling a missing type wins.
            return GetBestIcebreakerFromListNotInGripOrExclusions(gameState, listCards, gameState.GetInstalledCards(), true);
        }

        public CardInstance GetAnyIcebreakerFromListNotInGripOrInstalled(CGameState gameState, List<CardInstance> listCards)
        {
            // Same search without sorting, so the first match in listCards' own order is returned.
            return GetBestIcebreakerFromListNotInGripOrExclusions(gameState, listCards, gameState.GetInstalledCards(), false);
        }

        public CardInstance GetBestIcebreakerFromListNotInGripOrExclusions(CGameState gameState, List<CardInstance> listCards, List<CardInstance> exclusionCards = null, bool sortCards = true)
        {
            if (exclusionCards == null)
            {
                exclusionCards = new List<CardInstance>();
            }

            if (sortCards)
            {
                // Sorting works on a copy, so the caller's list order is left alone.
                listCards = GetCopyOfCardListSortedByRunnerPriority(gameState, listCards);
            }

            List<Subtype> breakerTypes = GetEssentialBreakerSubtypesNotInGripOrExclusions(gameState, exclusionCards);
            foreach (CardInstance card in listCards)
            {
                foreach (Subtype breakerType in breakerTypes)
                {
                    if (card.GetFinalSubtypes().Contains(breakerType))
                    {
                        return card;
                    }
                }
            }

            // Reuses the subtype search with AI as the only type. A non-empty result means neither
            // the grip nor the exclusions hold an icebreaker with the AI subtype.
            List<Subtype> nonAIBreakerTypes = GetEssentialBreakerSubtypesNotInGripOrExclusions(gameState, exclusionCards, new List<Subtype> { Subtype.AI });
            if (breakerTypes.Count > 0 && nonAIBreakerTypes.Count > 0)
            {
                foreach (CardInstance card in listCards)
                {
                    if (card.GetFinalSubtypes().Contains(Subtype.AI))
                    {
                        return card;
                    }
                }
            }
            return null;
        }
    }
}
