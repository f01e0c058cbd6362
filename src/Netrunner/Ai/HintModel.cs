using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    /// <summary>
    /// Kinds of action the hint registrations ask about. A value can combine several kinds, and an
    /// action matches when it is of any of them.
    /// </summary>
    [Flags]
    public enum ActionType
    {
        Play = 1,
        Install = 2,
        Card = 4,
        Select = 8,
        Bypass = 16,
        StartEffectSelection = 32,
        IcebreakerBreakSelection = 64,
        CorpPayOptional = 128,
        Rez = 256,
        Destroy = 512,
        TargetSelection = 1024
    }

    /// <summary>
    /// Facts about the game read from the point of view of one side, shared by the hint model
    /// classes below.
    /// </summary>
    public static class HintFacts
    {
        public static PlayerSide Other(PlayerSide side) =>
            side == PlayerSide.Corporation ? PlayerSide.Runner : PlayerSide.Corporation;

        /// <summary>
        /// Whether the action is of any of the kinds in the flags.
        /// </summary>
        public static bool IsOfType(AvailableActionModel model, AvailableAction action, ActionType type)
        {
            var ability = action?.Ability;
            bool Has(ActionType kind) => (type & kind) != 0;
            switch (model.Type)
            {
                case PlayerActionType.PlayEventOrOp:
                    return Has(ActionType.Play);
                case PlayerActionType.InstallRunner:
                case PlayerActionType.InstallCorp:
                    return Has(ActionType.Install);
                case PlayerActionType.SelectTrigger:
                    return Has(ActionType.Select) || Has(ActionType.StartEffectSelection);
                case PlayerActionType.Rez:
                    return Has(ActionType.Rez) || Has(ActionType.CorpPayOptional);
                case PlayerActionType.Advance:
                    return Has(ActionType.CorpPayOptional);
                case PlayerActionType.AutoBreak:
                case PlayerActionType.AutoPump:
                case PlayerActionType.AutoPumpAndBreak:
                    return Has(ActionType.IcebreakerBreakSelection);
                case PlayerActionType.BasicAccessTrash:
                case PlayerActionType.TagTrash:
                    return Has(ActionType.Destroy);
                case PlayerActionType.Activate:
                    return Has(ActionType.Card) ||
                           (Has(ActionType.IcebreakerBreakSelection) && ability != null &&
                            (ability.Tags.Contains(AbilityTag.Icebreaking) || ability.Tags.Contains(AbilityTag.Pump))) ||
                           (Has(ActionType.Bypass) && ability != null &&
                            ability.DescriptionString.IndexOf("bypass", StringComparison.OrdinalIgnoreCase) >= 0) ||
                           (Has(ActionType.TargetSelection) && ability != null && ability.IsAccessAbility);
                default:
                    return false;
            }
        }

        public static bool IsIce(CardInstance card) => card.Info.Type == CardType.ICE;

        public static bool IsIcebreaker(CardInstance card) => card.GetFinalSubtypes().Contains(Subtype.Icebreaker);

        public static bool IsWorthTalkingAbout(CardInstance card) => card.Info.Cost > 0 || IsIce(card);

        /// <summary>
        /// A rough measure of how hard the ice is to get through: its strength plus one per
        /// subroutine.
        /// </summary>
        public static int GetIceRating(CardInstance ice) => ice.GetFinalStrength() + ice.GetFinalSubroutines().Count;

        public static bool IceSubroutinesMention(CardInstance ice, params string[] words) =>
            ice.GetFinalSubroutineTextList().Any(text => words.Any(word => text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));

        /// <summary>
        /// Whether the breaker's subtypes let it interact with the ice's subtypes; an AI breaker
        /// works against any ice.
        /// </summary>
        public static bool CanBreakerInteract(CardInstance breaker, CardInstance ice)
        {
            var breakerSubtypes = breaker.GetFinalSubtypes();
            var iceSubtypes = ice.GetFinalSubtypes();
            if (!breakerSubtypes.Contains(Subtype.Icebreaker)) return false;
            return breakerSubtypes.Contains(Subtype.AI) ||
                   (breakerSubtypes.Contains(Subtype.Fracter) && iceSubtypes.Contains(Subtype.Barrier)) ||
                   (breakerSubtypes.Contains(Subtype.Decoder) && iceSubtypes.Contains(Subtype.CodeGate)) ||
                   (breakerSubtypes.Contains(Subtype.Killer) && iceSubtypes.Contains(Subtype.Sentry));
        }

        public static List<CardInstance> GetHand(CGameState gameState, PlayerSide side) =>
            side == PlayerSide.Corporation ? gameState.HQ.Hand : gameState.Grip;

        public static List<CardInstance> GetTrash(CGameState gameState, PlayerSide side) =>
            side == PlayerSide.Corporation ? gameState.Archives.Discard : gameState.Heap;

        public static List<CardInstance> GetInstalled(CGameState gameState, PlayerSide side) =>
            side == PlayerSide.Corporation ? gameState.GetInstalledCorpCards() : gameState.GetInstalledRunnerCards();

        /// <summary>
        /// The Runner's chance of getting past ice of the given rating, from the credits in the
        /// pool and the icebreakers installed: each breaker counts as two credits of breaking power.
        /// </summary>
        public static double ChanceOfPassingIceRating(CGameState gameState, int iceRating)
        {
            if (iceRating <= 0) return 1.0;
            int power = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) +
                        2 * gameState.GetInstalledRunnerCards().Count(IsIcebreaker);
            return Math.Min(1.0, (double) power / (2 * iceRating));
        }

        /// <summary>
        /// The chance of getting through all of the server's ice, taking each piece on its own.
        /// </summary>
        public static double ChanceOfReachingServer(CGameState gameState, Server server)
        {
            double chance = 1.0;
            foreach (var ice in server.Ice)
            {
                chance *= ChanceOfPassingIceRating(gameState, GetIceRating(ice));
            }
            return chance;
        }
    }

    /// <summary>
    /// One card seen through the hint model, with the facts the registrations ask about it.
    /// </summary>
    public class HintCard
    {
        private readonly CGameState mGameState;
        private readonly CardInstance mCard;

        public HintCard(CGameState gameState, CardInstance card)
        {
            mGameState = gameState;
            mCard = card;
        }

        public CardInstance GetCardInGame() => mCard;

        public HintCardInfo Card => new HintCardInfo(mGameState, mCard);

        public HintIce Ice => new HintIce(mGameState, mCard);

        public HintServer Server
        {
            get
            {
                var server = mCard.IsInstalled() ? mGameState.GetServerByCardInstance(mCard) : null;
                return server == null ? null : new HintServer(mGameState, server);
            }
        }

        /// <summary>
        /// The install this card would make from the hand, or null when it cannot be installed or
        /// paid for now.
        /// </summary>
        public AvailableAction InstallActionHint
        {
            get
            {
                if (mCard.Info.Side == PlayerSide.Runner)
                {
                    if (!mCard.IsProgramOrHardware && mCard.Info.Type != CardType.Resource) return null;
                    if (!mGameState.CanPayCosts(mCard, mGameState.GetInstallRunnerCardCost(mCard), SpendingType.Install, PlayerSide.Runner)) return null;
                    return new AvailableAction { Type = PlayerActionType.InstallRunner, Card1 = mCard };
                }
                if (mCard.Info.Type == CardType.Operation || mCard.Info.Type == CardType.Identity) return null;
                return new AvailableAction { Type = PlayerActionType.InstallCorp, Card1 = mCard };
            }
        }

        /// <summary>
        /// Whether this is the most expensive card in its owner's hand that can be installed now.
        /// </summary>
        public bool IsBestInstall
        {
            get
            {
                var installable = HintFacts.GetHand(mGameState, mCard.Info.Side)
                    .Where(c => new HintCard(mGameState, c).InstallActionHint != null).ToList();
                return installable.Contains(mCard) && installable.All(c => c.Info.Cost <= mCard.Info.Cost);
            }
        }

        /// <summary>
        /// Whether this icebreaker, at its current strength, can break a subroutine of the ice
        /// being encountered that is not yet broken.
        /// </summary>
        public bool CanBreakARemainingUnbrokenSubroutineWithoutBrokenOrPump
        {
            get
            {
                var ice = mGameState.EncounteredIce;
                return ice != null && !mGameState.AllSubroutinesBroken() && HintFacts.CanBreakerInteract(mCard, ice) &&
                       mCard.GetFinalStrength() >= ice.GetFinalStrength();
            }
        }

        public bool IsTraceIce => HintFacts.IsIce(mCard) && HintFacts.IceSubroutinesMention(mCard, "trace");

        /// <summary>
        /// Ice whose subroutines take out programs.
        /// </summary>
        public bool EmpIce => HintFacts.IsIce(mCard) && mCard.GetFinalSubroutineTextList()
            .Any(text => text.IndexOf("trash", StringComparison.OrdinalIgnoreCase) >= 0 &&
                         text.IndexOf("program", StringComparison.OrdinalIgnoreCase) >= 0);
    }

    public class HintCardInfo
    {
        public string ImageCode;
        public HintAdditionalCosts AdditionalCosts;

        public HintCardInfo(CGameState gameState, CardInstance card)
        {
            ImageCode = card.Info.IdString;
            AdditionalCosts = new HintAdditionalCosts(gameState, card);
        }
    }

    public class HintAdditionalCosts
    {
        /// <summary>
        /// Whether playing or installing the card also costs every other card in its owner's hand.
        /// </summary>
        public bool DiscardRemainingCardsInGrip;

        public HintAdditionalCosts(CGameState gameState, CardInstance card)
        {
            var hand = HintFacts.GetHand(gameState, card.Info.Side);
            var additionalCosts = (gameState.GetAdditionalCosts(card, null, SpendingType.Play) ?? new List<AdditionalCost>())
                .Concat(gameState.GetAdditionalCosts(card, null, SpendingType.Install) ?? new List<AdditionalCost>());
            var context = new Costs.EffectCostContext(gameState.HACK_GetGameSession(), card, null, null);
            foreach (var additionalCost in additionalCosts)
            {
                foreach (var effectCost in additionalCost.Costs_New.EffectCosts ?? new List<Costs.EffectCost>())
                {
                    var selection = effectCost.SelectionFunc?.Invoke(context);
                    var others = hand.Where(c => c != card).ToList();
                    if (selection != null && others.Count > 0 && others.All(selection.Contains) && effectCost.Min >= others.Count)
                    {
                        DiscardRemainingCardsInGrip = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A card seen as ice: for ice its own rating and subroutines, for another installed card the
    /// ice protecting its server.
    /// </summary>
    public class HintIce
    {
        public int LocalRating;
        public HintIceAdditional Additional;

        public HintIce(CGameState gameState, CardInstance card)
        {
            List<CardInstance> ices = new List<CardInstance>();
            if (HintFacts.IsIce(card))
            {
                ices.Add(card);
            }
            else if (card.IsInstalled() && card.Info.Side == PlayerSide.Corporation)
            {
                ices.AddRange(gameState.GetServerByCardInstance(card)?.Ice ?? new List<CardInstance>());
            }
            LocalRating = ices.Sum(HintFacts.GetIceRating);
            Additional = new HintIceAdditional
            {
                DangerousToAgenda = ices.Any(ice => HintFacts.IceSubroutinesMention(ice, "end the run")),
                Punishment = ices.Any(ice => HintFacts.IceSubroutinesMention(ice, "damage", "tag", "trash"))
            };
        }
    }

    public class HintIceAdditional
    {
        public bool DangerousToAgenda;
        public bool Punishment;
    }

    /// <summary>
    /// What the Runner can tell about a server's contents: seen cards count as they are, unseen
    /// advanced cards as probable agendas and unseen unadvanced ones as probable assets.
    /// </summary>
    public class HintServer
    {
        public Server Server;
        public List<HintCard> Cards;
        public bool IsProbablyHoldingAnAgenda;
        public bool IsProbablyHoldingAnAsset;

        public HintServer(CGameState gameState, Server server)
        {
            Server = server;
            Cards = server.Ice.Concat(server.Root).Concat(server is RemoteServer ? server.GetCardsInServer() : new List<CardInstance>())
                .Distinct().Select(c => new HintCard(gameState, c)).ToList();
            foreach (var card in server.GetCardsInServerOrRoot().Where(c => c.IsInstalled() && !HintFacts.IsIce(c)))
            {
                if (card.CanBeSeenByPlayer(PlayerSide.Runner))
                {
                    IsProbablyHoldingAnAgenda |= card.Info.Type == CardType.Agenda;
                    IsProbablyHoldingAnAsset |= card.Info.Type == CardType.Asset;
                }
                else
                {
                    IsProbablyHoldingAnAgenda |= card.AdvancementTokens > 0;
                    IsProbablyHoldingAnAsset |= card.AdvancementTokens == 0;
                }
            }
        }
    }

    /// <summary>
    /// The Corporation's board, read from one side: friendly and enemy are relative to that side.
    /// </summary>
    public class HintCorpSummary
    {
        private readonly CGameState mGameState;
        public readonly List<HintServer> Servers;
        public int NumberOfServersWithAgendas;
        public int NumberOfServersWithAgendasInJeopardy;
        public bool EnemyHandHasNoUntrashEffects;
        public List<HintCard> FriendlyAgendas;
        public List<HintCard> EnemyUnadvancedReadyCardsWorthTalkingAbout;
        public List<HintCard> FriendlyCardsCurrentlyAdvanced;

        public HintCorpSummary(CGameState gameState, PlayerSide friendlySide)
        {
            mGameState = gameState;
            PlayerSide enemySide = HintFacts.Other(friendlySide);
            Servers = gameState.Servers.Select(s => new HintServer(gameState, s)).ToList();
            var serversWithAgendas = Servers.Where(s => s.IsProbablyHoldingAnAgenda).ToList();
            NumberOfServersWithAgendas = serversWithAgendas.Count;
            NumberOfServersWithAgendasInJeopardy = serversWithAgendas.Count(s => HintFacts.ChanceOfReachingServer(gameState, s.Server) > 0.5);
            // An untrash effect is an interrupt or prevention the enemy could play from hand.
            EnemyHandHasNoUntrashEffects = !HintFacts.GetHand(gameState, enemySide).Any(c =>
                c.CardRules?.GetPaidInterruptAbilities()?.Count > 0);
            var friendlyAgendaSource = friendlySide == PlayerSide.Corporation
                ? gameState.HQ.Hand.Concat(gameState.GetInstalledCorpCards())
                : gameState.RunnerScorePile;
            FriendlyAgendas = friendlyAgendaSource.Where(c => c.Info.Type == CardType.Agenda).Select(c => new HintCard(gameState, c)).ToList();
            EnemyUnadvancedReadyCardsWorthTalkingAbout = HintFacts.GetInstalled(gameState, enemySide)
                .Where(c => c.AdvancementTokens == 0 && (c.IsRezzed || c.Info.Side == PlayerSide.Runner) && HintFacts.IsWorthTalkingAbout(c))
                .Select(c => new HintCard(gameState, c)).ToList();
            FriendlyCardsCurrentlyAdvanced = HintFacts.GetInstalled(gameState, friendlySide)
                .Where(c => c.AdvancementTokens > 0).Select(c => new HintCard(gameState, c)).ToList();
        }

        /// <summary>
        /// The non-ice cards installed in remote servers that a run could access.
        /// </summary>
        public IEnumerable<HintCard> GetAccessibleRemoteCardsInstalled()
        {
            return mGameState.RemoteServers.SelectMany(s => s.GetAccessibleCards())
                .Where(c => c.IsInstalled() && !HintFacts.IsIce(c))
                .Select(c => new HintCard(mGameState, c));
        }
    }

    public class HintRunnerSummary
    {
        /// <summary>
        /// The share of the Runner's hand and stack that are programs, which a recurring install
        /// discount would pay for.
        /// </summary>
        public double HeuristicValueOfInstallRecurring;
        public int FreeMUs;
        /// <summary>
        /// Whether a rezzed Corp card of the Troll line is in play.
        /// </summary>
        public bool TrollTimelineIsActive;

        public HintRunnerSummary(CGameState gameState)
        {
            var remaining = gameState.Grip.Concat(gameState.Stack).ToList();
            HeuristicValueOfInstallRecurring = remaining.Count == 0 ? 0 : (double) remaining.Count(c => c.Info.Type == CardType.Program) / remaining.Count;
            FreeMUs = gameState.GetTotalFreeMemory();
            TrollTimelineIsActive = gameState.GetInstalledCorpCards().Any(c => c.IsRezzed && c.Info.Title.StartsWith("Troll"));
        }
    }

    public class HintGripSummary
    {
        public List<HintCard> FriendlyCards;

        public HintGripSummary(CGameState gameState, PlayerSide friendlySide)
        {
            FriendlyCards = HintFacts.GetHand(gameState, friendlySide).Select(c => new HintCard(gameState, c)).ToList();
        }
    }

    public class HintTrashSummary
    {
        public List<HintCard> FriendlyOtherCards;

        public HintTrashSummary(CGameState gameState, CardInstance thisCard)
        {
            FriendlyOtherCards = HintFacts.GetTrash(gameState, thisCard.Info.Side).Where(c => c != thisCard)
                .Select(c => new HintCard(gameState, c)).ToList();
        }
    }

    /// <summary>
    /// Hints for a run on the server being run, or else on the card's own server.
    /// </summary>
    public class HintRunSummary
    {
        public HintServerCache ServerCache;

        public HintRunSummary(CGameState gameState, CardInstance thisCard)
        {
            var server = gameState.CurrentServer ?? (thisCard.IsInstalled() ? gameState.GetServerByCardInstance(thisCard) : null);
            ServerCache = new HintServerCache(gameState, server, thisCard.Info.Side);
        }
    }

    public class HintServerCache
    {
        public List<HintCard> Ices;
        /// <summary>
        /// The server's ice when it belongs to the other side, one card hint each.
        /// </summary>
        public List<CardSpecificHintData> EnemyIces;

        public HintServerCache(CGameState gameState, Server server, PlayerSide friendlySide)
        {
            var ices = server?.Ice ?? new List<CardInstance>();
            Ices = ices.Select(c => new HintCard(gameState, c)).ToList();
            EnemyIces = ices.Where(c => c.Info.Side != friendlySide).Select(c => new CardSpecificHintData(gameState, c)).ToList();
        }
    }

    public class HintCardInGame
    {
        public int DisplayCost;
        /// <summary>
        /// The power counters and credits held on the card.
        /// </summary>
        public int Power;
        public bool Rezzed;

        public HintCardInGame(CGameState gameState, CardInstance card)
        {
            DisplayCost = gameState.GetModifiedBaseCreditCostForCard(card);
            Power = card.PowerCounters + card.Credits;
            Rezzed = card.IsRezzed;
        }
    }

    public class HintProbabilities
    {
        private readonly CGameState mGameState;
        /// <summary>
        /// Strengths from 0 to the strongest ice of the server that none of its ice has.
        /// </summary>
        public List<int> IceStrengthsNotPresent;
        public double IceStrengthAverage;
        /// <summary>
        /// The credits a run through the server's ice is expected to cost.
        /// </summary>
        public double CreditExpectation;
        /// <summary>
        /// How likely the Runner is to get through the server to an agenda in it.
        /// </summary>
        public double HowLikelyToGetAndSurviveAgenda;

        public HintProbabilities(CGameState gameState, Server server)
        {
            mGameState = gameState;
            var ices = server?.Ice ?? new List<CardInstance>();
            var strengths = ices.Select(c => c.GetFinalStrength()).ToList();
            IceStrengthsNotPresent = Enumerable.Range(0, strengths.Count == 0 ? 0 : strengths.Max() + 1).Where(s => !strengths.Contains(s)).ToList();
            IceStrengthAverage = strengths.Count == 0 ? 0 : strengths.Average();
            CreditExpectation = ices.Sum(HintFacts.GetIceRating);
            HowLikelyToGetAndSurviveAgenda = server == null ? 0 : HintFacts.ChanceOfReachingServer(gameState, server);
        }

        public double ChanceOfReachingServerForIceRating(int iceRating) => HintFacts.ChanceOfPassingIceRating(mGameState, iceRating);
    }

    /// <summary>
    /// What one side has to spend right now.
    /// </summary>
    public class HintAvailableCards
    {
        public int Credits;
        public int Clicks;

        public HintAvailableCards(CGameState gameState, PlayerSide side)
        {
            Credits = gameState.GetBaseCreditPoolForPlayer(side);
            Clicks = gameState.GetRemainingClicks(side);
        }
    }

    /// <summary>
    /// Picks shared by several cards' choices, over the options of one card choice.
    /// </summary>
    public class HintCommon
    {
        private readonly CardChoiceForAbilityHintData mData;

        public HintCommon(CardChoiceForAbilityHintData data)
        {
            mData = data;
        }

        /// <summary>
        /// The cheapest friendly option, from the hand only unless installed cards are allowed.
        /// </summary>
        public HintCard GetBestCardToDiscardHint(bool includeInstalled)
        {
            var card = mData.FriendlyOptions.Where(c => includeInstalled || !c.IsInstalled()).OrderBy(c => c.Info.Cost).FirstOrDefault();
            return card == null ? null : new HintCard(mData.GameState, card);
        }
    }

    public class HintResolutionTimeAction
    {
        public HintCard SelectedCard;

        public HintResolutionTimeAction(CGameState gameState, AbilityInvocationData data)
        {
            var card = data.PrechosenTarget ?? data.TriggerParameters?.SubjectCard ?? data.SearchedCards.FirstOrDefault();
            SelectedCard = card == null ? null : new HintCard(gameState, card);
        }
    }

    public class HintStrength
    {
        public int MinimumPossible;
    }

    /// <summary>
    /// One step of a chain: the cards that pass the test, at least Count of them.
    /// </summary>
    public class HintFilter
    {
        public readonly Func<HintCard, bool> Predicate;
        public readonly int Count;

        public HintFilter(Func<HintCard, bool> predicate, int count = 1)
        {
            Predicate = predicate;
            Count = count;
        }
    }

    /// <summary>
    /// Filters applied in turn to the cards of one server, each to what the one before it let
    /// through.
    /// </summary>
    public class HintChain
    {
        private readonly HintFilter[] mFilters;

        public HintChain(HintFilter[] filters)
        {
            mFilters = filters;
        }

        public bool DoesAnyCorpServerHaveCardsMeetingConditions(HintCorpSummary corpHints, bool remotesOnly)
        {
            foreach (var server in corpHints.Servers)
            {
                if (remotesOnly && !(server.Server is RemoteServer)) continue;
                var cards = server.Cards;
                bool passed = true;
                foreach (var filter in mFilters)
                {
                    cards = cards.Where(filter.Predicate).ToList();
                    if (cards.Count < filter.Count)
                    {
                        passed = false;
                        break;
                    }
                }
                if (passed) return true;
            }
            return false;
        }
    }
}
