/*
 * Holds the mutable state of one game, such as zones, counters, click and credit pools, and trace
 * and psi bids, and derives rule values from it by folding over the active state effects. Most
 * queries here (hand size, clicks, memory, access counts, costs and vetoes) start from a base
 * number or field and add each StateEffect's contribution, so GetStateEffects sits on most paths.
 * That method rebuilds its cached list only when mStateEffectsDirty is set. Run, turn, encounter
 * and match information is read through to the session's TimingEngine, and deck creation moves
 * cards through the session's rules interface, so the GameSession given to the constructor must
 * stay available. Convert copies every field into another state, mapping card, server and effect
 * references through a ConversionContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Netrunner.Protocol;
using UnityEngine;

namespace Netrunner.Engine
{
    // Container for data that defines the state of the game.
    public class CGameState
    {
        #region Basic fields

        // All cards in the game. This list exists for fast lookup only; only cards in SS_CardDatabase can be selected,
        // only cards in SS_Rig can have abilities triggered, etc. etc.
        public List<CardInstance> AllCardInstances = new List<CardInstance>();
        /// <summary>
        /// Only this set is scanned for LoseAllAbilitiesState effects on card state lists and for
        /// card credit sources in GetLegalCreditSources; the main state-effect collection walks
        /// AllCardInstances instead.
        /// </summary>
        public HashSet<CardInstance>
            ActiveCardInstances =
                new HashSet<CardInstance>(); // cards that have been rezzed/installed or are identities
        public Dictionary<int, int> IdChanges = new Dictionary<int, int>();

        // Zone definitions:
        public List<RemoteServer> RemoteServers = new List<RemoteServer>();
        /// <summary>
        /// IsDeckLegal returns IdentityMissing when CorpId or RunnerId is null, and
        /// GetTotalBaseLink treats a null RunnerId as 0 base link.
        /// </summary>
        public CardInstance CorpId;
        public HQ HQ;
        public RnD RnD;
        public Archives Archives;
        /// <summary>
        /// Rig is what the memory, credit, icebreaker and program queries scan; Grip is the hand
        /// checked by IsOverHandLimit; Stack index 0 is the top card for StackTop.
        /// </summary>
        public List<CardInstance> Rig = new List<CardInstance>();
        public List<CardInstance> Grip = new List<CardInstance>();
        public CardInstance RunnerId;
        public List<CardInstance> Stack = new List<CardInstance>();
        public List<CardInstance> Heap = new List<CardInstance>();
        public List<CardInstance> CorpScorePile = new List<CardInstance>();
        public List<CardInstance> RunnerScorePile = new List<CardInstance>();
        public CardInstance Current;
        public List<CardInstance> CorpExile = new List<CardInstance>();
        public List<CardInstance> RunnerExile = new List<CardInstance>();
        public List<CardInstance> SetAside = new List<CardInstance>();

        public Dictionary<int, CardInstance> Revealed = new Dictionary<int, CardInstance>();

        // Used by abilities like Data Folding and Net Shield to record what cards players have looked at via abilities
        // which don't involve moving a card to the SS_Temp zone. SS_Revealed is similar, but does not involve looking,
        // just flipping a card up to reveal it to all players.
        public Dictionary<int, List<CardInstance>> CorpLookedAt = new Dictionary<int, List<CardInstance>>();
        public Dictionary<int, List<CardInstance>> RunnerLookedAt = new Dictionary<int, List<CardInstance>>();

        /// <summary>
        /// Neither the field nor the constructor creates this list, so it starts null until
        /// something assigns it.
        /// </summary>
        public List<CardInstance> SearchCardPool; // Contains cards being drawn, found, etc.
        public SearchEffect.SearchParams SearchParams = null; // used to communicate search instructions to the client

        /// <summary>
        /// RemoveScopedTriggers drops entries whose DelayedTriggerDuration matches a scope; Convert
        /// gives the copy an empty list rather than mapping these abilities.
        /// </summary>
        public List<Ability> DelayedTriggers = new List<Ability>();

        /// <summary>
        /// MoveRecordsToLastTurn shifts this into LastTurnHistory and starts a fresh History; both
        /// are created against this state in the constructor.
        /// </summary>
        public History TurnHistory;
        public History LastTurnHistory;

        public string Prompt = "";
        public string OpponentPrompt = "";
        public string PassInformation = "";

        /// <summary>
        /// Base click allowances; GetFinalClickCount adds state-effect modifiers to these, and
        /// GetRemainingClicks subtracts the spent and lost counters below.
        /// </summary>
        public int RunnerClickPool = 4;
        public int CorpClickPool = 3;

        /// <summary>
        /// GetBaseCreditPoolForPlayer reads these, and the Runner's pool also includes
        /// RunnerBadPublicityCredits.
        /// </summary>
        public int RunnerCredits = 5; // both sides should make use of credit pools to facilitate point-in-time shenanigans
        public int CorpCredits = 5;

        // Tracks state that modifies game rules that are parameterized on 'scope'
        public List<StateEffect> GlobalStateEffects = new List<StateEffect>();

        // All rules that involve trace
        public TraceState TraceState;
        public int TraceBaseStrength;
        public int TraceCorpBoost;
        public int TraceRunnerBoost;
        public Ability TraceAssociatedAbility;
        public TraceEffect TraceSource;

        public PsiState PsiState;
        public int CorpPsiBid;
        public int RunnerPsiBid;
        public PsiEffect PsiSource;

        // Clicks lost/spent; used in conjunction with some pool to determine number of clicks remaining
        public int RunnerClicksSpent = 0;
        public int CorpClicksSpent = 0;
        public int RunnerClicksLost = 0;
        public int CorpClicksLost = 0;
        public int CorpModifyAllottedClicksNextTurn = 0;
        public int RunnerModifyAllottedClicksNextTurn = 0;

        /// <summary>
        /// IsRunnerTagged can report tagged with Tags at zero if an effect says so; CoreDamage
        /// lowers the Runner's hand size one for one in GetHandSize; BadPublicity is the base that
        /// GetTotalBadPublicity adds modifiers to.
        /// </summary>
        public int Tags = 0;
        public int CoreDamage = 0;
        public int BadPublicity = 0;
        public int RunnerBadPublicityCredits = 0;

        public int TurnNumber = 0;

        public Server MarkedServer; // set at the beginning of run to inform HQ and R&D penalties

        // Caching flags
        private bool mStateEffectsDirty = true;
        /// <summary>
        /// Starts dirty with no cache, so the first GetStateEffects call always builds the list;
        /// callers receive this list object itself, so the same instance is handed out until the
        /// next rebuild replaces it.
        /// </summary>
        private List<StateEffect> mCachedStateEffects = null;

        // Fields for tracking the state of an ongoing ICE Encounter
        public int IceRemainingInRun = 0;
        public int TotalNumberOfAccesses = 0;
        public int RandomAccessLimit = 0;
        public int RandomAccessesUsed = 0;

        /// <summary>
        /// GetNextId draws from this for servers and cards alike; Convert gives the copy a new
        /// IdGenerator constructed from this one.
        /// </summary>
        public IdGenerator IdGenerator = new IdGenerator();
        /// <summary>
        /// The constructor does not create this; Convert builds one from RandomSeed.
        /// GetUnaccessedHQCard and GetRandomCardsFromGrip both draw from it.
        /// </summary>
        public System.Random RNG;
        public int RandomSeed;
        ushort mNextCardIndex = 0;
        ulong mNextTimestamp = 0;
        GameSession mGameSession;

        #endregion Basic Fields

        /// <summary>
        /// Exposes the owning session; the private TimingEngine, RulesInterface and CardDatabase
        /// properties below read through it on every access, so they reflect whatever the session
        /// holds at call time.
        /// </summary>
        public GameSession HACK_GetGameSession() { return mGameSession; }

        TimingEngine TimingEngine { get => mGameSession.TimingEngine; }
        public TimingEngine HACK_GetTimingEngine() { return this.TimingEngine; }
        CRulesInterface RulesInterface { get => mGameSession.RulesInterface; }
        CardDatabase CardDatabase { get => mGameSession.CardDatabase; }

        #region Basic Operations

        #region Id Generation

        /// <summary>
        /// The three central servers take ids from IdGenerator before any card exists, so card ids
        /// are issued after theirs; AllCardInstances is replaced with a new empty list even though
        /// its initializer already made one.
        /// </summary>
        public CGameState(GameSession gs)
        {
            mGameSession = gs;
            Archives = new Archives(gs, GetNextId()); // Always exists
            RnD = new RnD(gs, GetNextId()); // Always exists
            HQ = new HQ(gs, GetNextId()); // Always exists
            AllCardInstances = new List<CardInstance>();
            TurnHistory = new History(this);
            LastTurnHistory = new History(this);
        }
        
        // Generates a unique id token used to distinguish card instances
        public int GetNextId() { return IdGenerator.GetNextId(); }
        /// <summary>
        /// Post-increment: the first card index is 0, and as a ushort it wraps to 0 after 65535 in
        /// an unchecked context. GetNextTimestamp pre-increments, so its first value is 1.
        /// </summary>
        public ushort GetNextCardIndex() { return mNextCardIndex++; }
        public ulong GetNextTimestamp() { return ++mNextTimestamp; }

        #endregion Id Generation

        // Converts a deep-copied game state into a new deep-copied state stored in 'newState'.
        public void Convert(ConversionContext context)
        {
            // Card, server and effect references are resolved through the context so the copy
            // points at the context's objects; counters, prompts and other plain values are
            // assigned directly.
            var newState = context.GameState;
            newState.RandomSeed = RandomSeed;
            // The copy's Random is rebuilt from the seed, so it begins the seeded sequence again
            // rather than continuing from however many numbers this state has drawn.
            newState.RNG = new System.Random(RandomSeed);
            newState.IdGenerator = new IdGenerator(IdGenerator);
            newState.mNextCardIndex = this.mNextCardIndex;
            newState.mNextTimestamp = this.mNextTimestamp;
            // Called with the card count before any card reference is mapped, since every later
            // GetCardInstance and GetCardInstanceList call in this method goes through the
            // context's card conversion.
            context.InitCardInstanceConversion(AllCardInstances.Count);
            newState.AllCardInstances = context.GetCardInstanceList(AllCardInstances);
            // The set is mapped as a list and rebuilt as a HashSet, so the copy holds the mapped
            // counterpart of each active card.
            newState.ActiveCardInstances = new HashSet<CardInstance>(context.GetCardInstanceList(ActiveCardInstances.ToList()));
            newState.IdChanges = new Dictionary<int, int>(this.IdChanges);
            newState.HQ = context.GetServer<HQ>(this.HQ);
            newState.RnD = context.GetServer<RnD>(this.RnD);
            newState.Archives = context.GetServer<Archives>(this.Archives);
            newState.RemoteServers = context.GetServerList<RemoteServer>(RemoteServers);
            newState.Rig = context.GetCardInstanceList(Rig);
            newState.Grip = context.GetCardInstanceList(Grip);
            newState.Stack = context.GetCardInstanceList(Stack);
            newState.Heap = context.GetCardInstanceList(Heap);
            newState.CorpScorePile = context.GetCardInstanceList(CorpScorePile);
            newState.RunnerScorePile = context.GetCardInstanceList(RunnerScorePile);
            newState.CorpExile = context.GetCardInstanceList(CorpExile);
            newState.RunnerExile = context.GetCardInstanceList(RunnerExile);

            newState.CorpId = context.GetCardInstance(CorpId);
            newState.RunnerId = context.GetCardInstance(RunnerId);
            newState.Current = context.GetCardInstance(Current);

            newState.SetAside = context.GetCardInstanceList(SetAside);
            // Revealed and looked-at maps keep their integer keys unchanged; only the card values
            // are mapped.
            newState.Revealed = Revealed.ToDictionary(kvp => kvp.Key, kvp => context.GetCardInstance(kvp.Value));
            newState.CorpLookedAt = CorpLookedAt.ToDictionary(kvp => kvp.Key, kvp => context.GetCardInstanceList(kvp.Value));
            newState.RunnerLookedAt = RunnerLookedAt.ToDictionary(kvp => kvp.Key, kvp => context.GetCardInstanceList(kvp.Value));

            newState.SearchCardPool = context.GetCardInstanceList(SearchCardPool);
            newState.SearchParams = SearchParams;

            newState.DelayedTriggers = new List<Ability>();
            newState.GlobalStateEffects = context.GetStateEffectList(GlobalStateEffects);

            newState.TurnHistory = TurnHistory.Convert(context);
            newState.LastTurnHistory = LastTurnHistory.Convert(context);

            newState.Prompt = Prompt;
            newState.OpponentPrompt = OpponentPrompt;
            newState.PassInformation = PassInformation;

            newState.TraceState = TraceState;
            newState.TraceBaseStrength = TraceBaseStrength;
            newState.TraceCorpBoost = TraceCorpBoost;
            newState.TraceRunnerBoost = TraceRunnerBoost;
            newState.PsiState = PsiState;
            newState.CorpPsiBid = CorpPsiBid;
            newState.RunnerPsiBid = RunnerPsiBid;

            // These casts require the context to return a TraceEffect or PsiEffect for these
            // sources; any other non-null type would throw InvalidCastException.
            newState.TraceSource = (TraceEffect) context.GetRulesEffect(TraceSource);
            newState.PsiSource = (PsiEffect) context.GetRulesEffect(PsiSource);
       
            newState.MarkedServer = context.GetServer<Server>(MarkedServer);
            // Forces the copy to build its own cache on first use, since mCachedStateEffects is
            // not carried over.
            newState.mStateEffectsDirty = true;

            newState.RunnerClicksSpent = RunnerClicksSpent;
            newState.CorpClicksSpent = CorpClicksSpent;
            newState.RunnerClicksLost = RunnerClicksLost;
            newState.CorpClicksLost = CorpClicksLost;
            newState.RunnerClickPool = RunnerClickPool;
            newState.CorpClickPool = CorpClickPool;

            newState.CorpModifyAllottedClicksNextTurn = CorpModifyAllottedClicksNextTurn;
            newState.RunnerModifyAllottedClicksNextTurn = RunnerModifyAllottedClicksNextTurn;

            newState.Tags = Tags;
            newState.CoreDamage = CoreDamage;
            newState.BadPublicity = BadPublicity;
            newState.RunnerCredits = RunnerCredits;
            newState.RunnerBadPublicityCredits = RunnerBadPublicityCredits;
            newState.CorpCredits = CorpCredits;

            newState.TurnNumber = TurnNumber;

            // Convert the fields relating to encounters.
            newState.IceRemainingInRun = IceRemainingInRun;
            newState.TotalNumberOfAccesses = TotalNumberOfAccesses;
            newState.RandomAccessLimit = RandomAccessLimit;
            newState.RandomAccessesUsed = RandomAccessesUsed;
        }

        public void CreateDecks(List<string> runnerDeck, List<string> corpDeck)
        {
            // Each title becomes a new CardInstance with the next id and card index, runner deck
            // first and then corp, each in list order; identity cards go to the ID zone and every
            // other card to the Stack or R&D.
            foreach (string title in runnerDeck)
            {
                var ci = new CardInstance(CardDatabase.GetCardInfoFromName(title), TimingEngine, this, GetNextId(), GetNextCardIndex());
                if (ci.Info.Type == CardType.Identity)
                    RulesInterface.MOVE_CARD_INTERNAL(ci, CardInstanceZoneType.RunnerId);
                else
                    RulesInterface.MOVE_CARD_INTERNAL(ci, CardInstanceZoneType.Stack);
            }
            foreach (string title in corpDeck)
            {
                var ci = new CardInstance(CardDatabase.GetCardInfoFromName(title), TimingEngine, this, GetNextId(), GetNextCardIndex());
                if (ci.Info.Type == CardType.Identity)
                    RulesInterface.MOVE_CARD_INTERNAL(ci, CardInstanceZoneType.CorpId);
                else
                    RulesInterface.MOVE_CARD_INTERNAL(ci, CardInstanceZoneType.RnD);
            }
        }

        // Checks card legality. Doesn't (currently) check for things like "CantHaveBeenTrashed" since that's value-dependent.
        public DeckLegalityResult IsDeckLegal(PlayerSide playerside)
        {
            // Any state effect can reject the deck outright before the per-side checks run.
            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
            {
                if (!stateEffect.IsDeckLegal(playerside))
                {
                    return DeckLegalityResult.IllegalDeck;
                }
            }

            switch (playerside)
            {
                case PlayerSide.Runner:
                    {
                        // Checks return on the first problem found, so a deck with several
                        // problems reports only the earliest one in this order.
                        if (RunnerId == null)
                            return DeckLegalityResult.IdentityMissing;
                        if (RunnerId.Info.MinimumDeckSize > Stack.Count)
                            return DeckLegalityResult.DeckUnderMinimumSize;
                        int outOfFactionInfluence = 0;
                        foreach (CardInstance ci in Stack)
                        {
                            if (ci.Info.Type == CardType.Agenda || ci.Info.Type == CardType.Asset || ci.Info.Type == CardType.ICE || ci.Info.Type == CardType.Operation)
                                return DeckLegalityResult.CorpCardInRunnerDeck;
                            if (ci.Info.Type == CardType.Identity)
                                return DeckLegalityResult.TooManyIdentities;
                            // Counts copies by title including the card itself, so with a limit of
                            // 3 a fourth copy makes the count 4 and the deck fails; the count is
                            // recomputed for every card in the deck.
                            if (ci.CardRules.GetLimitPerDeck() < Stack.FindAll(delegate (CardInstance a) { return a.Info.Title == ci.Info.Title; })?.Count) // ?. prevents null pointer exception in this, what should be, unreachable code
                                return DeckLegalityResult.TooManyCopiesOfACard;
                            // Every card whose faction differs from the identity's adds its final
                            // influence cost, and the total is compared with the identity's limit
                            // after the loop.
                            if (ci.Info.Faction != RunnerId.Info.Faction)
                                outOfFactionInfluence += ci.GetFinalInfluenceCost();
                        }
                        if (outOfFactionInfluence > RunnerId.Info.InfluenceLimit)
                            return DeckLegalityResult.OverInfluenceLimit;
                        return DeckLegalityResult.LegalDeck;
                    }
                case PlayerSide.Corporation:
                    {
                        if (CorpId == null)
                            return DeckLegalityResult.IdentityMissing;
                        if (CorpId.Info.MinimumDeckSize > RnD.Deck.Count)
                            return DeckLegalityResult.DeckUnderMinimumSize;
                        int outOfFactionInfluence = 0;
                        int agendaPoints = 0;
                        foreach (CardInstance ci in RnD.Deck)
                        {
                            if (ci.Info.Type == CardType.Event || ci.Info.Type == CardType.Hardware || ci.Info.Type == CardType.Program || ci.Info.Type == CardType.Resource)
                                return DeckLegalityResult.RunnerCardInCorpDeck;
                            if (ci.Info.Type == CardType.Identity)
                                return DeckLegalityResult.TooManyIdentities;
                            // Agendas must match the identity's faction or be neutral corp cards;
                            // their points are summed for the agenda quota below.
                            if (ci.Info.Type == CardType.Agenda)
                            {
                                if (ci.Info.Faction != CorpId.Info.Faction && ci.Info.Faction != Faction.NeutralCorp)
                                    return DeckLegalityResult.OutOfFactionAgenda;
                                agendaPoints += ci.Info.AgendaPoints;
                            }
                            if (ci.CardRules.GetLimitPerDeck() < RnD.Deck.FindAll(delegate (CardInstance a) { return a.Info.Title == ci.Info.Title; })?.Count) // ?. prevents null pointer exception in this, what should be, unreachable code
                                return DeckLegalityResult.TooManyCopiesOfACard;
                            if (ci.Info.Faction != CorpId.Info.Faction)
                                outOfFactionInfluence += ci.GetFinalInfluenceCost();
                        }
                        if (outOfFactionInfluence > CorpId.Info.InfluenceLimit)
                            return DeckLegalityResult.OverInfluenceLimit;
                        // Integer division on both sides: a 49-card deck gives 49/5 = 9, so
                        // agendaPoints/2 - 1 must reach 9; 20 points give 10 - 1 = 9 and pass,
                        // while 19 points give 9 - 1 = 8 and fail.
                        if (RnD.Deck.Count / 5 > agendaPoints / 2 - 1)
                            return DeckLegalityResult.InsufficientAgendas;
                        return DeckLegalityResult.LegalDeck;
                    }
                // Any side other than Runner or Corporation logs and returns a dedicated result
                // instead of throwing.
                default:
                    UnityEngine.Debug.Log("CGameState: IsDeckLegal should not be called on neutral cards");
                    return DeckLegalityResult.DeckValidationCalledOnNonPlayer;
            }
        }

        public List<Server> Servers
        {
            get
            {
                // Builds a new list on each read, always Archives, R&D, HQ, then the remotes in
                // stored order; lookups that return the first match follow this order.
                List<Server> ret = new List<Server>() { Archives, RnD, HQ };
                ret.AddRange(RemoteServers);
                return ret;
            }
        }

        public List<CardInstance> RnDTop(int cardsFromTop)
        {
            // Index 0 is the top card; the count is clamped to the deck size, so asking for 5 from
            // a 3-card deck returns 3 cards, in a new list separate from the deck. StackTop does
            // the same for the Stack.
            return RnD.Deck.GetRange(0, Math.Min(cardsFromTop, RnD.Deck.Count));
        }
        public List<CardInstance> StackTop(int cardsFromTop)
        {
            return Stack.GetRange(0, Math.Min(cardsFromTop, Stack.Count));
        }

        public bool AllSubroutinesBroken()
        {
            var MaybeBroken = this.TimingEngine.GetBrokenSubroutines();
            // A null result gives false, while an empty list makes All return true.
            return MaybeBroken != null && MaybeBroken.All(b => b);
        }

        #endregion Basic Operations

        /// <summary>
        /// These properties store nothing here and query the timing engine each time they are read.
        /// </summary>
        public MatchState MatchState { get => TimingEngine.GetMatchState(); }
        public MatchEndReason MatchEndReason { get => TimingEngine.GetMatchEndReason(); }

        // Helper functions for GameState transition to new TimingEngine
        public EncounterState EncounterState { get => TimingEngine.GetPlaceholderEncounterState(); }
        public RunState RunState { get => TimingEngine.GetRunState(); }
        public TurnState TurnState { get => TimingEngine.GetTurnState(); }
        public Server CurrentServer { get => TimingEngine.GetRunServer(); }
        public CardInstance EncounteredIce { get => TimingEngine.GetEncounteredIce(); }
        public CardInstance AccessedCard { get => TimingEngine.GetAccessedCard(); }
        public IReadOnlyList<CardInstance> AccessedCards { get => TimingEngine.GetAllAccessedCards(); }

        public CardInstance GetUnaccessedHQCard()
        {
            // Candidates are HQ cards that CanAccess allows and that are not already accessed; the
            // first effect offering an override replaces them with its own list filtered the same
            // way, and the break means later overrides are ignored.
            var potentialCards = HQ.Hand.Where(card => card.CanAccess() && !AccessedCards.Contains(card)).ToList();
            foreach (var stateEffect in GetStateEffects())
            {
                if (stateEffect.GetAccessibleHQCardsOverride() != null)
                {
                    potentialCards.Clear();
                    var accessList = stateEffect.GetAccessibleHQCardsOverride();
                    foreach (var card in accessList)
                    {
                        // The override list is filtered the same way as the plain HQ.Hand fallback,
                        // checking CanAccess and cards already accessed.
                        if (card.CanAccess() && !AccessedCards.Contains(card))
                        {
                            potentialCards.Add(card);
                        }
                    }
                    break;
                }
            }
            if (potentialCards.Count > 0)
            {
                // RNG.Next(n) returns 0 to n-1, so with 3 candidates each of indices 0, 1 and 2
                // can be picked; null means nothing is left to access.
                return potentialCards[RNG.Next(potentialCards.Count)];
            }
            return null;
        }

        #region General Getters

        public int RunnerScore
        {
            get
            {
                // Sums final agenda points rather than printed ones; CorpScore does the same over
                // the Corp's score pile.
                int sum = 0;
                foreach (CardInstance ci in RunnerScorePile)
                {
                    sum += ci.GetFinalAgendaPoints();
                }
                return sum;
            }
        }

        public int CorpScore
        {
            get
            {
                int sum = 0;
                foreach (CardInstance ci in CorpScorePile)
                {
                    sum += ci.GetFinalAgendaPoints();
                }
                return sum;
            }
        }

        public int GetThreatLevel()
        {
            // The higher of the two scores, e.g. 4 for the Runner and 6 for the Corp gives 6.
            return Math.Max(RunnerScore, CorpScore);
        }

        public PlayerSide GetActivePlayer()
        {
            return TimingEngine.GetActivePlayer();
        }
        public PlayerSide GetInactivePlayer()
        {
            return TimingEngine.GetActivePlayer().GetOpponent();
        }

        public List<CardInstance> GetDrawPile(PlayerSide player)
        {
            // Runner returns the live Stack list, so changes to the result change the Stack; Both
            // builds a new list with R&D's cards first; None yields an empty list, and any other
            // value throws.
            switch (player)
            {
                case PlayerSide.Corporation:
                    return RnD.GetCardsInServer();
                case PlayerSide.Runner:
                    return Stack;
                case PlayerSide.Both:
                    return GetDrawPile(PlayerSide.Corporation).Concat(GetDrawPile(PlayerSide.Runner)).ToList();
                case PlayerSide.None:
                    return new List<CardInstance>();
                default:
                    throw new Exception("Dunno how to get the draw pile of " + player.ToString());
            }
        }

        public CardInstance GetApproachedIce()
        {
            return TimingEngine.GetApproachedIce();
        }

        public CardInstance GetEncounteredIce()
        {
            return TimingEngine.GetEncounteredIce();
        }

        public Server GetServerByID(int id)
        {
            // Linear scan in Servers order; null when no server has the id.
            foreach (Server server in Servers)
            {
                if (server.InstanceID == id)
                {
                    return server;
                }
            }
            return null;
        }

        #endregion General Getters

        #region Board State Getters

        public Server GetServerByCardInstance(CardInstance card)
        {
            // Ice is checked in every server before any root, then root cards and the cards hosted
            // directly on them; cards hosted on ice or more than one level deep are not found,
            // giving null.
            foreach (Server server in Servers)
            {
                if (server.Ice.Contains(card))
                {
                    return server;
                }
            }

            foreach (Server server in Servers)
            {
                foreach (CardInstance c in server.Root)
                {
                    if (c == card || c.HostChildren.Contains(card))
                    {
                        return server;
                    }
                }
            }
            return null;
        }

        public int GetIceIndex(CardInstance card)
        {
            // Returns the card's position in its server's Ice list, or -1 when it is not installed
            // as ice.
            foreach (Server server in Servers)
            {
                if (server.Ice.Contains(card))
                {
                    return server.Ice.FindIndex(delegate (CardInstance a) { return a == card; });
                }
            }
            return -1;
        }
        public List<CardInstance> GetInstalledCorpCards()
        {
            // Collects all ice, every root card and the cards hosted directly on each root card;
            // cards hosted on ice are not added.
            List<CardInstance> ret = new List<CardInstance>();
            // Corp cards installed in a server (SS_Ice and SS_Root)
            foreach (Server server in Servers)
            {
                ret.AddRange(server.Ice);
                foreach (CardInstance ci in server.Root)
                {
                    ret.Add(ci);
                    foreach (CardInstance host in ci.HostChildren)
                    {
                        ret.Add(host);
                    }
                        
                }
            }
            return ret;
        }

        public List<CardInstance> GetInstalledRunnerCards()
        {
            // Returns a copy of the Rig, so callers can change the list without touching the zone.
            List<CardInstance> ret = new List<CardInstance>();
            // Runner cards installed in the SS_Rig
            ret.AddRange(Rig);
            return ret;
        }

        public List<CardInstance> GetRandomCardsFromGrip(int num)
        {
            // Draws through the shared RNG, so it advances the same sequence used for HQ access
            // picks.
            return NetrunnerUtilities.RandomUniqueList(Grip, num, RNG);
        }

        public List<CardInstance> GetInstalledCards()
        {
            // Corp cards first, in the order of GetInstalledCorpCards, then the Rig in order.
            List<CardInstance> retval = new List<CardInstance>(GetInstalledCorpCards());
            retval.AddRange(Rig);
            return retval;
        }

        public List<CardInstance> GetAdvanceableCards()
        {
            // Advanceability comes from each card's final value, so effects can make cards
            // advanceable or not.
            return GetInstalledCorpCards().FindAll(ci => ci.GetFinalCanBeAdvanced());
        }

        public List<CardInstance> InstalledIcebreakers()
        {
            // Uses final subtypes, so a program that gains or loses the icebreaker subtype is
            // counted accordingly.
            return Rig.FindAll(ci => ci.GetFinalSubtypes().Contains(Subtype.Icebreaker));
        }
        #endregion Board State Getters
        #region Credit Management

        // Calculates the total available credits in the player's pool due to card abilities and so on
        public int GetTotalCreditsForExpenditure(PlayerSide side, SpendingType type, CardInstance target = null, Ability ability = null)
        {
            // Sum of every legal source, including the base pool when it is allowed.
            var sources = GetLegalCreditSources(side, type, target, ability);
            int totalCreditsAvailable = 0;
            for (var i = 0; i < sources.Count; ++i)
                totalCreditsAvailable += sources[i].Amount;
            return totalCreditsAvailable;
        }

        public List<CreditSource> GetLegalCreditSources(PlayerSide side, SpendingType type, CardInstance target = null, Ability ability = null)
        {
            List<CreditSource> retval = new List<CreditSource>();

            bool allowBase = true;
            // An ability with a credit-source restriction cannot use the base pool at all; the
            // restriction is applied to card sources only.
            if (ability != null && ability.CreditSourceRestrictionFunc != null)
                allowBase = false;

            if (allowBase)
            {
                // The pool entry uses CardId -1 to set it apart from card sources, and it is added
                // even when the pool holds 0 credits.
                retval.Add(new CreditSource
                {
                    Amount = GetBaseCreditPoolForPlayer(side),
                    CardId = -1,
                    Type = CreditSourceType.Pool
                });
            }

            // Only active cards of the paying side with CardRules contribute, and only when they
            // hold credits, allow this spending type, target and ability, and pass any
            // restriction; card entries follow the set's enumeration order.
            foreach (var card in ActiveCardInstances)
            {
                if (card.Info.Side == side && card.CardRules != null)
                {
                    bool availableSource = true;
                    if (ability != null && ability.CreditSourceRestrictionFunc != null && !ability.CreditSourceRestrictionFunc(card))
                        availableSource = false;
                    if ((card.Credits > 0) && card.CanPayForExpenditure(type, target, ability) && availableSource)
                    {
                        retval.Add(new CreditSource
                        {
                            Amount = card.Credits,
                            CardId = card.InstanceID,
                            Type = CreditSourceType.Card
                        });
                    }
                }
            }
            return retval;
        }

        #endregion Credit Management

        #region StateEffects

        public void MarkStateEffectDirty()
        {
            // GetStateEffects rebuilds only when this flag is set, so any change to what feeds
            // that list, such as adding an effect or a card becoming active or inactive, needs
            // this call or reads keep returning the old list.
            mStateEffectsDirty = true;
        }

        // This pass through state effects should only be done when they have been marked dirty, which
        // currently happens when state effects are added, removed or when they advance a scope. This
        // saves significant amounts of GC time which was caused in MinMax searches.
        public List<StateEffect> GetStateEffects()
        {
            if (mStateEffectsDirty)
            {
                // The flag is cleared before the rebuild so the new list is kept until something
                // marks it dirty again.
                mStateEffectsDirty = false;

                // Scan for state effects that remove all state effects
                List<LoseAllAbilitiesState> disableStates = new List<LoseAllAbilitiesState>();
                // Lose-all-abilities effects are gathered first because whether each card's own
                // effects are kept below depends on whether any of them strips that card.
                foreach (var card in ActiveCardInstances)
                {
                    foreach (var state in card.StateEffects)
                    {
                        if (state is LoseAllAbilitiesState)
                        {
                            disableStates.Add((LoseAllAbilitiesState)state);
                        }
                    }
                }
                foreach (var state in GlobalStateEffects)
                {
                    if (state is LoseAllAbilitiesState)
                    {
                        disableStates.Add((LoseAllAbilitiesState)state);
                    }
                }

                // Create the new cache of the state effects
                mCachedStateEffects = new List<StateEffect>();
                // Walks AllCardInstances in order, so card effects appear in that order and global
                // effects follow; methods that stop at the first matching effect depend on this
                // order.
                for (var cardIndex = 0; cardIndex < AllCardInstances.Count; ++cardIndex)
                {
                    var card = AllCardInstances[cardIndex];

                    bool disabled = false;
                    foreach (var state in disableStates)
                    {
                        // A card counts as disabled if any one lose-all effect applies to it.
                        disabled = disabled || state.LosesAllAbilities(card);
                    }

                    for (var i = 0; i < card.StateEffects.Count; ++i)
                    {
                        var state = card.StateEffects[i];
                        bool isInEffectiveScope = true;
                        StaticAbility saSource = state.StaticAbilitySource;
                        // Effects without a StaticAbilitySource are always kept, even on disabled
                        // or inactive cards; those with one need a satisfied or absent
                        // OnlyActiveIfFunc, an active card or AlwaysActive, and no lose-all effect
                        // on the card.
                        if (saSource != null)
                        {
                            bool conditionDisablesState = saSource.OnlyActiveIfFunc != null && !saSource.OnlyActiveIfFunc(card);
                            var cardIsActive = card.IsActive || saSource.AlwaysActive;

                            isInEffectiveScope = !conditionDisablesState && cardIsActive && !disabled;
                        }

                        if (isInEffectiveScope)
                            mCachedStateEffects.Add(state);
                    }
                }

                // Global effects are appended unconditionally, so a lose-all effect never removes
                // a global effect from the list.
                for (var i = 0; i < GlobalStateEffects.Count; ++i)
                    mCachedStateEffects.Add(GlobalStateEffects[i]);
            }
            
            return mCachedStateEffects;
        }

        public void UpdateNextTurnScopedStates(PlayerSide side)
        {
            // Passing Runner turns NextCorpTurn effects into Turn-scoped ones, and passing
            // Corporation does the same for NextRunnerTurn; every other scope is left as it is.
            foreach (var card in AllCardInstances)
            {
                foreach (var state in card.StateEffects)
                {
                    if ((state.Scope == RulesScope.NextCorpTurn && side == PlayerSide.Runner) ||
                        (state.Scope == RulesScope.NextRunnerTurn && side == PlayerSide.Corporation))
                    {
                        state.Scope = RulesScope.Turn;
                    }
                }
            }
            foreach (var state in GlobalStateEffects)
            {
                if ((state.Scope == RulesScope.NextCorpTurn && side == PlayerSide.Runner) ||
                    (state.Scope == RulesScope.NextRunnerTurn && side == PlayerSide.Corporation))
                {
                    state.Scope = RulesScope.Turn;
                }
            }
        }

        public void RemoveScopedStates(RulesScope scope)
        {
            foreach (var card in AllCardInstances)
            {
                // Lists are walked backwards so RemoveAt does not shift entries not yet visited;
                // the cache is flagged dirty only when a state effect is removed.
                for (var i = card.StateEffects.Count - 1; i >= 0; --i)
                {
                    if (card.StateEffects[i].Scope == scope)
                    {
                        card.StateEffects.RemoveAt(i);
                        mStateEffectsDirty = true;
                    }
                }
                for (var i = card.AddedSubroutines.Count - 1; i >= 0; --i)
                {
                    // Granted subroutines expire when their GrantedAbilityDuration equals the
                    // scope, and the card's scoped local data is cleared for the same scope.
                    if (card.AddedSubroutines[i].GrantedAbilityDuration == scope)
                    {
                        card.AddedSubroutines.RemoveAt(i);
                    }
                }
                card.RemoveScopedLocalData(scope);
            }
            for (var i = GlobalStateEffects.Count - 1; i >= 0; --i)
            {
                if (GlobalStateEffects[i].Scope == scope)
                {
                    GlobalStateEffects.RemoveAt(i);
                    mStateEffectsDirty = true;
                }
            }
        }

        public void RemoveScopedTriggers(RulesScope scope)
        {
            // Backwards walk for the same reason as in RemoveScopedStates: removal does not shift
            // entries still to be checked.
            for (var i = DelayedTriggers.Count - 1; i >= 0; --i)
            {
                if (DelayedTriggers[i].DelayedTriggerDuration == scope)
                {
                    DelayedTriggers.RemoveAt(i);
                }
            }
        }

        public void MoveRecordsToLastTurn()
        {
            // The previous LastTurnHistory is dropped, and the new TurnHistory starts empty for
            // this state.
            LastTurnHistory = TurnHistory;
            TurnHistory = new History(this);
        }

        #endregion StateEffects
        
        #region Win condition

        public int GetWinningTotal(PlayerSide side)
        {
            // Base of 7, shifted by each effect's modifier for the side; one +1 effect makes 8.
            var threatThreshold = 7;

            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
                threatThreshold += stateEffect.GetWinningTotalModifier(side);
            return threatThreshold;
        }

        #endregion Win condition
        
        #region Hand Mechanics

        public int GetStartingHandSize(PlayerSide side)
        {
            // Base 5 plus modifiers; unlike GetHandSize, core damage is not subtracted here.
            var startingHandSize = 5;

            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
                startingHandSize += stateEffect.GetStartingHandSizeModifier(side);
            return startingHandSize;
        }

        public int GetHandSize(PlayerSide side)
        {
            var handSize = 5;

            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
                handSize += stateEffect.GetHandSizeModifier(side);
            // Only the Runner loses hand size to core damage: 5 + 1 from an effect - 2 core damage
            // gives 4, and the result can reach zero or go negative.
            if (side == PlayerSide.Runner)
                handSize = handSize - this.CoreDamage;
            return handSize;
        }
        #endregion Hand Mechanics

        #region Click Mechanics

        public int GetBaseCreditPoolForPlayer(PlayerSide side)
        {
            int pool = 0;
            // Any side other than the two players gets 0.
            switch (side)
            {
                case PlayerSide.Corporation:
                    pool = CorpCredits;
                    break;
                case PlayerSide.Runner:
                    pool = RunnerCredits + RunnerBadPublicityCredits;
                    break;
            }
            return pool;
        }

        public int GetRemainingClicks(PlayerSide side)
        {
            int pool = 0;
            switch (side)
            {
                case PlayerSide.Corporation:
                    // E.g. a Corp pool of 3, an effect adding 1, 1 spent and 1 lost leaves 2; the
                    // result is not floored at 0, and other sides get 0.
                    pool = GetFinalClickCount(side) - CorpClicksSpent - CorpClicksLost;
                    break;
                case PlayerSide.Runner:
                    pool = GetFinalClickCount(side) - RunnerClicksSpent - RunnerClicksLost;
                    break;
            }
            return pool;
        }

        // Modify the effective number of clicks dependent on a global variable such as Drudge Work or Caprcious Investor
        public int GetFinalClickCount(PlayerSide side)
        {
            // Starts from the side's click pool, 0 for any other side, and adds every effect's
            // click modifier.
            var clicks = 0;
            switch (side)
            {
                case PlayerSide.Corporation:
                    clicks = CorpClickPool;
                    break;
                case PlayerSide.Runner:
                    clicks = RunnerClickPool;
                    break;
            }
            List<StateEffect> l = GetStateEffects();
            for (int i = 0; i < l.Count; ++i)
            {
                StateEffect se = l[i];
                clicks += se.GetClickModifier(side);
            }
            return clicks;
        }
        #endregion Click Mechanics

        #region FlipResolveViewCard and counters
        public int GetHostedVirusCounters(CardInstance card)
        {
            // The effect call takes no card argument, so every card asked about gets the same
            // bonus on top of its own counters.
            int virusCounters = card.VirusCounters;
            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
                virusCounters += stateEffect.GetVirusCountersConsideredHosted();
            return virusCounters;
        }

        public int GetHostedAgendaCounters(CardInstance card)
        {
            // Agenda, power and advancement counts come straight from the card with no effect
            // modifiers, unlike virus counters.
            return card.AgendaCounters;
        }

        public int GetHostedPowerCounters(CardInstance card)
        {
            return card.PowerCounters;
        }

        public int GetHostedAdvancementTokens(CardInstance card)
        {
            return card.AdvancementTokens;
        }
        #endregion FlipResolveViewCard and counters

        #region Memory Back End

        // Gets the total amount of memory available for programs
        public int GetTotalMemory()
        {
            // Base 4 plus every memory modifier, positive or negative and whatever its subtype;
            // GetMemoryPools and IsOverMULimit count only positive modifiers and split them by
            // subtype, so the totals can differ.
            var baseMemory = 4;
            List<StateEffect> l = GetStateEffects();
            for (int i = 0; i < l.Count; ++i)
            {
                StateEffect se = l[i];
                baseMemory += se.GetMemoryModifier();
            }
            return baseMemory;
        }

        // Memory here is measured in the amount of memory cost, rather than the number of MU.
        public int GetTotalMemoryUsed()
        {
            // Counts every Rig card whose memory cost applies, not only programs.
            var mem = 0;
            foreach (var ci in Rig)
            {
                if (ci.CountMemoryCost())
                    mem += ci.GetFinalMemoryCost();
            }
            return mem;
        }

        public int GetTotalFreeMemory()
        {
            return GetTotalMemory() - GetTotalMemoryUsed();
        }

        // Gets BaseLink from the runner's identity and any effects that give it.
        public int GetTotalBaseLink()
        {
            // Starts at 0 when there is no Runner identity, otherwise at the identity's base link,
            // and adds every link modifier.
            int link = 0;
            if (RunnerId != null)
                link += RunnerId.Info.BaseLink;
            List<StateEffect> l = GetStateEffects();
            for (int i = 0; i < l.Count; ++i)
            {
                StateEffect se = l[i];
                link += se.GetBaseLinkModifier();
            }
            return link;
        }

        #endregion Memory Back End

        #region Access/Runs
        
        public PlayerSide GetPlayerThatCanChooseAccess()
        {
            // The first effect naming a player other than None wins, in cache order; with no
            // override the Runner chooses.
            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
            {
                if (stateEffect.GetPlayerToChooseOverride() != PlayerSide.None)
                    return stateEffect.GetPlayerToChooseOverride();
            }
            return PlayerSide.Runner;
        }

        public int GetTotalNumberOfCardsToAccess(Server breachedServer)
        {
            // Root cards always count and Archives adds its whole discard, e.g. 2 root cards plus
            // 5 discarded gives 7, since the random-access part is 0 for Archives.
            var n = CalculateRandomAccessLimit(breachedServer) + breachedServer.Root.Count;
            if (breachedServer is Archives)
                n += (breachedServer as Archives).Discard.Count;
            return n;
        }

        public int CalculateRandomAccessLimit(Server breachedServer)
        {
            var globalEffects = GetStateEffects();
            var additionalAccess = 0;
            foreach (var stateEffect in globalEffects)
                additionalAccess += stateEffect.GetAccessModifier(breachedServer);
            // One access plus modifiers, clamped between 0 and the cards present: +2 from effects
            // against a 2-card HQ gives Clamp(3, 0, 2) = 2, and effects summing to -3 give 0;
            // remote servers and Archives get 0.
            if (breachedServer is HQ)
                return Math.Clamp(additionalAccess + 1, 0, HQ.Hand.Count);
            else if (breachedServer is RnD)
                return Math.Clamp(additionalAccess + 1, 0, RnD.Deck.Count);
            return 0;
        }

        // Can return null, if no maximum exists
        public int? GetAccessibleCardMaximum()
        {
            // Keeps the smallest maximum any effect reports, or null when none sets one.
            int? globalMax = null;
            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
            {
                if (stateEffect.GetTotalAccessMaximum() != null)
                {
                    if (globalMax == null || stateEffect.GetTotalAccessMaximum() < globalMax)
                    {
                        globalMax = stateEffect.GetTotalAccessMaximum();
                    }
                }
            }
            return globalMax;
        }

        public int? GetDrawLimitThisTurn(PlayerSide player)
        {
            var globalEffects = GetStateEffects();
            // Min over nullable ints skips nulls and returns null when every effect returns null
            // or there are none, so the tightest limit wins.
            return globalEffects.Select(effect => effect.GetDrawLimitThisTurn(player)).Min();
        }

        #endregion Access/Runs

        #region Bad Publicity and Tags

        public int GetTotalBadPublicity()
        {
            // The stored count plus every effect's modifier; the stored field itself is not
            // changed.
            var badPublicity = BadPublicity;

            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
                badPublicity += stateEffect.GetBadPublicityModifier();
            return badPublicity;
        }

        // A given tag does something to the runner based on whether they're tagged.
        // E.g. private security forces
        public bool IsRunnerTagged()
        {
            // Any effect can force the tagged state; otherwise a positive Tags count decides.
            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
            {
                if (stateEffect.IsRunnerTagged())
                    return true;
            }
            return Tags > 0;
        }

        #endregion Bad Publicity and Tags

        #region ICE behavior
        public bool CanRun(Server target)
        {
            // Any single effect can veto; with no effects the run is allowed. CanJackOut and
            // CanRunBeDeclaredSuccessful follow the same rule.
            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
            {
                if (!stateEffect.CanRun(target))
                    return false;
            }
            return true;
        }

        public bool CanJackOut()
        {
            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
            {
                if (!stateEffect.CanJackOut())
                    return false;
            }
            return true;
        }

        public bool CanRunBeDeclaredSuccessful(Run run)
        {
            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
            {
                if (!stateEffect.CanRunBeDeclaredSuccessful(run))
                    return false;
            }
            return true;
        }

        #endregion ICE behavior

        #region Command Parsing
        public CardInstance GetInstanceFromId(int id)
        {
            // Linear scan of AllCardInstances; null when the id is unknown.
            foreach (var ci in AllCardInstances)
            {
                if (ci.InstanceID == id)
                    return ci;
            }
            return null;
        }
        public List<CardInstance> GetInstanceListFromIds(IEnumerable<int> idList)
        {
            // Keeps the input order and length, leaving null where an id is unknown.
            return idList.Select(id => GetInstanceFromId(id)).ToList();
        }

        public void HostCard(int parentId, int childId)
        {
            // Remove the child from any other host.
            foreach (var ci in AllCardInstances)
            {
                for (var i = ci.HostChildren.Count - 1; i >= 0; i--) // iterate down as we delete
                {
                    if (ci.HostChildren[i].InstanceID == childId)
                        ci.HostChildren.RemoveAt(i);
                }
            }
            // Add them to the new one
            CardInstance parent = GetInstanceFromId(parentId);
            // With a known parent the child is linked both ways; with an unknown parent id the
            // child is left hosted nowhere, since the loop above already detached it. Both
            // branches write to child, so the child id has to resolve to a card.
            CardInstance child = GetInstanceFromId(childId);
            if (parent != null)
            {
                parent.HostChildren.Add(child);
                child.HostParent = parent;
            }
            else
            {
                child.HostParent = null;
            }
        }
        #endregion Command Parsing

        #region Tagging other stuff
        public bool IsOverHandLimit(PlayerSide side)
        {
            // Strictly over the hand size and non-empty: with 0 cards, a negative hand size from
            // core damage does not count as over. Other sides never are.
            switch (side)
            {
                case PlayerSide.Corporation:
                    return HQ.Hand.Count > GetHandSize(side) && HQ.Hand.Count > 0;
                case PlayerSide.Runner:
                    return Grip.Count > GetHandSize(side) && Grip.Count > 0;
                default:
                    return false;
            }
        }

        public bool WillProgramMUCountIfHosted(CardInstance program, CardInstance host)
        {
            // The program sits in the host's HostChildren only while CountMemoryCost runs and is
            // removed again; HostParent is never changed.
            host.HostChildren.Add(program);
            var willItCount = program.CountMemoryCost();
            host.HostChildren.Remove(program);
            return willItCount;
        }

        // Gets the amount of memory available for use by any specific program.
        // You can use this to determine Diesel's cost, for example.
        // Doesn't change the outcome of OverMULimit, which is more of a back-end thing.
        public int GetAvailableMemoryForProgram(CardInstance program)
        {
            // Starts with the free general pool and adds the free amount of each pool matching one
            // of the program's final subtypes, e.g. 1 general MU plus 2 left in a matching pool
            // gives 3.
            var pools = GetMemoryPools();
            var mem = pools[Subtype.None];
            var programSubTypes = program.GetFinalSubtypes();
            foreach (var subType in programSubTypes)
            {
                int result;
                if (pools.TryGetValue(subType, out result))
                {
                    mem += result;
                }
            }
            return mem;
        }

        // Returns the available memory for each subtype, excluding programs
        private Dictionary<Subtype, int> GetMemoryPools()
        {
            // Subtype.None stands for the general pool, seeded with 4 MU; only positive memory
            // modifiers create or grow a pool.
            var pools = new Dictionary<Subtype, int>() { { Subtype.None, 4 } };

            // Calculate bonus memory from in-play effects
            // Later we can support multiple subtypes giving bonus memory as well
            var globalEffects = GetStateEffects();
            foreach (var state in globalEffects)
            {
                if (state.GetMemoryModifier() > 0)
                {
                    if (!pools.ContainsKey(state.GetMemoryModifierSubtype()))
                        pools[state.GetMemoryModifierSubtype()] = 0;
                    pools[state.GetMemoryModifierSubtype()] += state.GetMemoryModifier();
                }
            }

            // Subtract the already existing usage of the pools
            foreach (var ci in Rig)
            {
                // Each counted program spends its matching subtype pools first and the rest comes
                // from the general pool: cost 3 against a matching pool of 1 leaves that pool at 0
                // and takes 2 from general, which may go negative.
                if (ci.IsProgram && ci.CountMemoryCost())
                {
                    var cost = ci.GetFinalMemoryCost();
                    foreach (var subType in ci.GetFinalSubtypes())
                    {
                        if (pools.TryGetValue(subType, out int result))
                        {
                            var subTotal = Math.Min(result, cost);
                            pools[subType] -= subTotal;
                            cost -= subTotal;
                        }
                    }

                    pools[Subtype.None] -= cost;
                }
            }
            return pools;
        }

        // This function should return true if the player is over the memory limit.
        // Pass in the card you are trying to install and if it imposes a memory cost on the program,
        // the function will give you a response to it.
        public bool IsOverMULimit(CardInstance card, List<CardInstance> programsToTrash, CardInstance host)
        {
            // Free general MU is 4 plus positive general modifiers, and positive subtype modifiers
            // form separate pools; programs listed in programsToTrash are left out of the count.
            var freeMU = 4;

            List<CardInstance> existingPrograms = new List<CardInstance>();
            Dictionary<Subtype, int> freeSubtypes = new Dictionary<Subtype, int>();
            var globalEffects = GetStateEffects();
            foreach (var state in globalEffects)
            {
                if (state.GetMemoryModifier() > 0)
                {
                    if (state.GetMemoryModifierSubtype() == Subtype.None)
                    {
                        freeMU += state.GetMemoryModifier();
                    }
                    else
                    {
                        if (!freeSubtypes.ContainsKey(state.GetMemoryModifierSubtype()))
                            freeSubtypes[state.GetMemoryModifierSubtype()] = 0;
                        freeSubtypes[state.GetMemoryModifierSubtype()] += state.GetMemoryModifier();
                    }
                }
            }

            foreach (var cardInstance in Rig)
            {
                if (cardInstance.IsProgram && cardInstance.CountMemoryCost())
                {
                    if (programsToTrash == null || !programsToTrash.Contains(cardInstance))
                    {
                        existingPrograms.Add(cardInstance);
                    }
                }
            }
            // The candidate is hosted only while CountMemoryCost is checked, so the check sees it
            // as hosted; it is then counted whether or not it is a program.
            if (host != null)
                host.HostChildren.Add(card);

            if (card.CountMemoryCost())
                existingPrograms.Add(card);

            if (host != null)
                host.HostChildren.Remove(card);
            // Every program of a pool's subtype charges that pool in full and leaves the general
            // list; only a pool's deficit reduces general MU, and a surplus is not shared. E.g. 4
            // MU, a pool of 1 and a matching program costing 2 leave 3 general MU; another program
            // costing 3 then leaves 0, which is not over.
            foreach (var kvp in freeSubtypes.ToList())
            {
                var programsOfType = existingPrograms.FindAll(a => a.GetFinalSubtypes().Contains(kvp.Key));
                foreach (var program in programsOfType)
                {
                    freeSubtypes[kvp.Key] -= program.GetFinalMemoryCost();
                    existingPrograms.Remove(program);
                }
                if (freeSubtypes[kvp.Key] < 0)
                    freeMU += freeSubtypes[kvp.Key];
            }
            foreach (var program in existingPrograms)
            {
                freeMU -= program.GetFinalMemoryCost();
            }
            // Over only when the total drops below 0, so using exactly all MU is allowed.
            return freeMU < 0;
        }
        #endregion Tagging other stuff

        #region Other Checks

        // Checks whether the given side can currently pay every part of the given costs.
        public bool CanPayCosts(CardInstance cardWithCost, Costs costs, SpendingType type, PlayerSide side, Ability abilityWithCost = null, AbilityInvocationData abilityInvocationData = null)
        {
            // Credits use the same legal-source total that paying would use for this card and
            // ability; clicks use the remaining count after spent and lost clicks.
            var availableCredits = GetTotalCreditsForExpenditure(side, type, cardWithCost, abilityWithCost);
            var availableClicks = GetRemainingClicks(side);
            if (availableCredits < costs.Credits)
                return false;
            if (availableClicks < costs.Clicks)
                return false;

            var globalEffects = GetStateEffects();
            foreach (var stateEffect in globalEffects)
            {
                // An effect can forbid spending this amount even when the player has the credits.
                if (!stateEffect.CanSpendAmountOfCredits(side, costs.Credits))
                    return false;
            }

            // Counter and token costs are checked against the paying card; a counter cost with no
            // card throws rather than returning false.
            if (cardWithCost != null)
            {
                if (GetHostedVirusCounters(cardWithCost) < costs.VirusCounters)
                    return false;
                if (GetHostedAgendaCounters(cardWithCost) < costs.AgendaCounters)
                    return false;
                if (GetHostedPowerCounters(cardWithCost) < costs.PowerCounters)
                    return false;
                if (GetHostedAdvancementTokens(cardWithCost) < costs.AdvancementTokens)
                    return false;
            }
            else
            {
                if (costs.VirusCounters > 0)
                    throw new Exception("VirusCounters cost requires a card");
                if (costs.AgendaCounters > 0)
                    throw new Exception("AgendaCounters cost requires a card");
                if (costs.PowerCounters > 0)
                    throw new Exception("PowerCounters cost requires a card");
                if (costs.AdvancementTokens > 0)
                    throw new Exception("AdvancementTokens cost requires a card");
            }

            if (costs.EffectCosts != null)
            {
                foreach (var effectCost in costs.EffectCosts)
                {
                    var costContext = new Costs.EffectCostContext(mGameSession, cardWithCost, abilityWithCost, abilityInvocationData);
                    // A missing CanBePaidFunc counts as payable.
                    if (!(effectCost.CanBePaidFunc?.Invoke(costContext) ?? true))
                        return false;

                    // Only costs with no SelectionFunc are predicted; costs that need a selection
                    // skip the interrupt check.
                    if (effectCost.SelectionFunc == null)
                    {
                        // Predict the effects of paying this cost, then look for mandatory interrupts that would prevent them
                        List<RulesEffect> costEffects = effectCost.EffectsFunc(costContext, null);
                        foreach (var costEffect in costEffects)
                        {
                            // Predicted trash effects are marked with the Cost reason before
                            // interrupts inspect them.
                            costEffect.InitializePrediction(mGameSession, cardWithCost, null);
                            if (costEffect is TrashEffect trashEffect)
                                trashEffect.mReason = TrashReason.Cost;
                        }

                        foreach (var card in AllCardInstances)
                        {
                            foreach (var interruptAbility in card.CardRules.GetTriggeredInterruptAbilities())
                            {
                                // Optional triggers are skipped. Only the first instruction's
                                // effects are inspected, and the cost is unpayable when they would
                                // prevent tags or damage that the cost itself deals.
                                if (!interruptAbility.IsOptionalTrigger && TimingEngine.IsAbilityActive(card, interruptAbility))
                                {
                                    var invocationData = new AbilityInvocationData(this, TimingEngine) { SourceCard = card, SourceAbility = interruptAbility };
                                    bool isRelevant = interruptAbility.AbilityRelevanceFunc(invocationData, costEffects);
                                    bool meetsConditions = interruptAbility.MeetsAbilityConditions(invocationData);
                                    if (isRelevant && meetsConditions)
                                    {
                                        foreach (var interruptEffect in interruptAbility.Instructions[0].EffectsFunc(invocationData))
                                        {
                                            if (interruptEffect is PreventTagsEffect && costEffects.Any(e => e is TagsEffect))
                                                return false;
                                            if (interruptEffect is PreventDamageEffect && costEffects.Any(e => e is DamageEffect))
                                                return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        // Can the target card be swapped into the given server?
        // Needs to account for the cards currently in the server, since there are various restrictions
        // caused by Regions and Agendas
        public bool CanCardBeSwappedIntoServer(CardInstance incomingCard, CardInstance outgoingCard, Server server)
        {
            // Checks run in order and the first decisive one returns: a null server fails, agendas
            // and assets need a remote, and when the server already holds an agenda or asset, or a
            // Region for an incoming Region, the answer is whether the outgoing card is the same
            // kind, skipping the CorpInstallable and CanInstall checks.
            if (server == null)
                return false; // Must be installed in a server

            bool incomingCardIsAgendaOrAsset = incomingCard.Info.Type == CardType.Agenda || incomingCard.Info.Type == CardType.Asset;
            bool incomingCardIsRegion = incomingCard.GetFinalSubtypes().Contains(Subtype.Region);

            bool outgoingCardIsAgendaOrAsset = outgoingCard.Info.Type == CardType.Agenda || outgoingCard.Info.Type == CardType.Asset;
            bool outgoingCardIsRegion = outgoingCard.GetFinalSubtypes().Contains(Subtype.Region);

            bool serverIsRemote = server is RemoteServer;
            bool serverContainsAgendaOrAsset = server.Root.Any(c => c.Info.Type == CardType.Agenda || c.Info.Type == CardType.Asset);
            bool serverContainsRegion = server.Root.Any(c => c.GetFinalSubtypes().Contains(Subtype.Region));

            if (incomingCardIsAgendaOrAsset && !serverIsRemote)
                return false; // Assets and Agendas can only be installed into remote servers

            if (incomingCardIsAgendaOrAsset && serverContainsAgendaOrAsset)
                return outgoingCardIsAgendaOrAsset; // Replacing the lone Agenda or Asset in a remote server.

            if (incomingCardIsRegion && serverContainsRegion)
                return outgoingCardIsRegion; // Replacing a Region in a remote server

            // Reached only when no replacement rule above decided the result.
            if (!incomingCard.CorpInstallable)
                return false; // No ICE, no Ops

            if (!incomingCard.CardRules.CanInstall(server))
                return false; // A servers can only have a specific number of ICE installed

            return true;
        }

        public bool IsValidHostedInstall(CardInstance hosted, CardInstance host)
        {
            bool requiresHost = hosted.CardRules.RequiresHost;
            // requiresHost && CanBeInstalledToHost -> Card can only install onto things it's able to be hosted on
            // !requiresHost && CanBeInstalledToHost -> Card can install on anything it's allowed to install on
            // !requiresHost && CanHostCard -> Card can install on anything that it can host
            var validHostedCard = requiresHost ?
                hosted.CardRules.CanBeInstalledToHost(host) :
                hosted.CardRules.CanBeInstalledToHost(host) || host.CardRules.CanHostCard(host, hosted);

            // Even a pairing allowed above fails when the host refuses this card.
            var isBlockedFromHosting = host.CardRules.CannotHostCard(hosted);

            return validHostedCard && !isBlockedFromHosting;
        }
        /// <summary>
        /// An inactive host never blocks, and an active one blocks only when CannotHostCard rejects
        /// the card; unlike IsValidHostedInstall, no permission to host is required.
        /// </summary>
        public bool IsValidHostRelationship(CardInstance hosted, CardInstance host)
        {
            // Check if the host card is preventing this card from being hosted
            return !host.IsActive || !host.CardRules.CannotHostCard(hosted);
        }

        public int RezzedNEXTIce()
        {
            // Counts rezzed ice whose final subtypes include NEXT.
            return GetRezzedIce().FindAll(ice => ice.GetFinalSubtypes().Contains(Subtype.NEXT)).Count;
        }

        public List<CardInstance> InstalledPrograms()
        {
            return Rig.FindAll(ci => ci.IsProgram);
        }

        public List<CardInstance> GetAllIce()
        {
            // Ice from all servers in Servers order; the rezzed and unrezzed filters compare
            // CardState, so ice in any other state appears in neither.
            return Servers.SelectMany<Server, CardInstance>(s => s.Ice).ToList();
        }

        public List<CardInstance> GetRezzedIce()
        {
            return GetAllIce().Where(ice => ice.CardState == CardState.Rezzed).ToList();
        }
        public List<CardInstance> GetUnrezzedIce()
        {
            return GetAllIce().Where(ice => ice.CardState == CardState.Unrezzed).ToList();
        }
        #endregion Other Checks

        #region Determining The Overall Cost of an Action

        public List<AdditionalCost> GetAdditionalCosts(CardInstance context, Server server, SpendingType type)
        {
            // The card's own additional costs are read only for the listed spending types, so Run
            // and both trash types get effect-imposed costs alone; effect costs are added next and
            // the whole list is filtered to the requested type.
            List<AdditionalCost> addCosts = null;
            switch (type)
            {
                case SpendingType.Play:
                case SpendingType.Install:
                case SpendingType.Rez:
                case SpendingType.Use:
                case SpendingType.Access:
                case SpendingType.Steal:
                case SpendingType.Score:
                    if (context != null && context.CardRules.AdditionalCosts != null)
                        addCosts = new List<AdditionalCost>(context.CardRules.AdditionalCosts);
                    break;
            }

            // additional costs imposed by card effects on the table, such as Archer or Enforcement Division
            var globalEffects = GetStateEffects();
            for (var i = 0; i < globalEffects.Count; ++i)
            {
                var state = globalEffects[i];
                // doesn't have to be Archer, because I'm using an object pool; instances that are recycled may still be in the modifiers of some states
                if (state != null && state.GetAdditionalCostModifier(context, server) != null)
                {
                    if (addCosts == null)
                        addCosts = new List<AdditionalCost>();
                    addCosts.AddRange(state.GetAdditionalCostModifier(context, server));
                }
            }
            // Returns null when no source offered any cost, but an empty list when costs existed
            // and none matched the type.
            addCosts = addCosts?.FindAll(a => a.mType == type);
            return addCosts;
        }
        public Costs GetCombinedAdditionalCosts(CardInstance context, Server server, SpendingType type)
        {
            // Stays Costs.NONE when additional costs are ignored for this card or none apply;
            // otherwise each matching cost is folded in with Costs.Combine.
            Costs ret = Costs.NONE;
            if (!IgnoreAllAdditionalCosts(context))
            {
                var AddCosts = GetAdditionalCosts(context, server, type);
                if (AddCosts != null)
                {
                    foreach (AdditionalCost ac in AddCosts)
                    {
                        ret = Costs.Combine(ret, ac.Costs_New);
                    }
                }
            }
            return ret;
        }

        public bool IgnoreAllAdditionalCosts(CardInstance context)
        {
            // A single effect ignoring them for this card is enough.
            var globalEffects = GetStateEffects();
            foreach (var state in globalEffects)
            {
                if(state.IgnoreAllAdditionalCosts(context))
                    return true;
            }
            return false;
        }

        public int GetModifiedBaseCreditCostForCard(CardInstance card)
        {
            // Printed cost plus every effect's modifier, floored at 0 only after all are summed: 3
            // with modifiers -5 and +1 gives -1, then 0.
            var cost = card.Info.Cost;
            var globalEffects = GetStateEffects();
            foreach (var state in globalEffects)
                cost += state.GetCostModifier(card);
            cost = Math.Max(0, cost);
            return cost;
        }

        /// <summary>
        /// Shorthand function until the Actions are fully handled
        /// </summary>
        /// <returns>Total cost of the action based on these</returns>
        public Costs GetModifiedCostForPaidAbilityAction(AvailableAction action)
        {
            // IgnoreAllCosts returns Costs.NONE before any modifier is read.
            if (action.IgnoreAllCosts)
            {
                return Costs.NONE;
            }

            // Every effect's credit modifier for this ability and card is added, then credits are
            // floored at 0; clicks and other parts stay as the activation cost gives them.
            // GetModifiedCostForPaidAbility does the same without the ignore check.
            var globalCosts = action.Ability.ActivationCost;
            var globalEffects = GetStateEffects();
            foreach (var state in globalEffects)
                globalCosts.Credits += state.GetCostModifier(action.Ability, action.Card1);
            globalCosts.Credits = Math.Max(0, globalCosts.Credits);// don't allow it to be negative
            return globalCosts;
        }

        public Costs GetModifiedCostForPaidAbility(Ability paidAbility, CardInstance cardWithAbility)
        {
            var globalCosts = paidAbility.ActivationCost;
            var globalEffects = GetStateEffects();
            foreach (var state in globalEffects)
                globalCosts.Credits += state.GetCostModifier(paidAbility, cardWithAbility);
            globalCosts.Credits = Math.Max(0, globalCosts.Credits);// don't allow it to be negative
            return globalCosts;
        }
            

        #region GetActionCost
        #region ICEInstall

        public Costs GetIceInstallActionCost(AvailableAction action, Server server)
        {
            if (action.IgnoreAllCosts)
            {
                return Costs.NONE;
            }

            // Installing ice costs one credit per ice already in the server, e.g. 2 with two ice;
            // a null server or Ice list counts as 0, and IgnoreInstallCosts drops only this part.
            var baseCreditCost = (action.IgnoreInstallCosts ? Costs.NONE : Costs.FromCredits((server?.Ice?.Count).GetValueOrDefault()));
            var finalCost = Costs.Combine(baseCreditCost, action.IgnoreAdditionalCosts ? Costs.NONE : GetCombinedAdditionalCosts(null, server, SpendingType.Install));
            // IgnoreCreditCosts zeroes credits before CreditCostModifier is added, so the modifier
            // still applies; without it, 2 base + 1 additional - 4 modifier gives -1, raised to 0.
            if (action.IgnoreCreditCosts)
            {
                finalCost.Credits = 0;
            }
            finalCost.Credits += action.CreditCostModifier;
            finalCost.Credits = Math.Max(0, finalCost.Credits);// don't allow it to be negative
            return finalCost;
        }
        public Costs GetIceInstallCost(Server server)
        {
            // The same per-ice charge plus Install additional costs, with none of an action's
            // ignore flags or modifier.
            var baseCreditCost = Costs.FromCredits((server?.Ice?.Count).GetValueOrDefault());
            var additionalCost = GetCombinedAdditionalCosts(null, server, SpendingType.Install);
            return Costs.Combine(baseCreditCost, additionalCost);
        }
        #endregion ICEInstall
        #region AssetAgendaInstall
        public Costs GetAssetOrAgendaInstallActionCost(AvailableAction action, Server server)
        {
            if (action.IgnoreAllCosts)
            {
                return Costs.NONE;
            }

            // Assets and agendas have no install credit charge of their own here; only additional
            // costs apply before the action's adjustments.
            var finalCost = (action.IgnoreAdditionalCosts ? Costs.NONE : GetCombinedAdditionalCosts(null, server, SpendingType.Install));
            if (action.IgnoreCreditCosts)
            {
                finalCost.Credits = 0;
            }
            finalCost.Credits += action.CreditCostModifier;
            finalCost.Credits = Math.Max(0, finalCost.Credits);// don't allow it to be negative
            return finalCost;
        }
        public Costs GetAssetOrAgendaInstallCost(Server server)
        {
            return GetCombinedAdditionalCosts(null, server, SpendingType.Install);
        }
        public Costs GetAssetOrAgendaInstallCostPlusClick(Server server)
        {
            var total = GetAssetOrAgendaInstallCost(server);
            // Adds the one click of the basic install action.
            total.Clicks++;
            return total;
        }
        #endregion AssetAgendaInstall
        #region Event/OP play
        public Costs GetEventOrOpPlayActionCost(AvailableAction action)
        {
            if (action.IgnoreAllCosts)
            {
                return Costs.NONE;
            }
            // Starts from the card's modified printed cost, then adds Play additional costs before
            // the action's adjustments.
            var modifiedCardCost = GetModifiedBaseCreditCostForCard(action.Card1);
            var baseCreditCost = new Costs { Credits = modifiedCardCost };
            var finalCost = Costs.Combine(baseCreditCost, action.IgnoreAdditionalCosts ? Costs.NONE : GetCombinedAdditionalCosts(action.Card1, null, SpendingType.Play));
            if (action.IgnoreCreditCosts)
            {
                finalCost.Credits = 0;
            }
            finalCost.Credits += action.CreditCostModifier;
            finalCost.Credits = Math.Max(0, finalCost.Credits);// don't allow it to be negative
            // X-cost cards get XCredits set even when credits were ignored or floored.
            if (action.Card1.Info.HasXCost)
            {
                finalCost.XCredits = true;
            }
            return finalCost;
        }
        public Costs GetEventOrOpPlayCost(CardInstance cardToPlay)
        {
            var modifiedCardCost = GetModifiedBaseCreditCostForCard(cardToPlay);
            var baseCreditCost = new Costs { Credits = modifiedCardCost };
            var finalCost = Costs.Combine(baseCreditCost, GetCombinedAdditionalCosts(cardToPlay, null, SpendingType.Play));
            return finalCost;
        }
        public Costs GetEventOrOpPlayCostWithClick(CardInstance cardToPlay)
        {
            // Adds the one click of the basic play action to the plain play cost.
            var total = GetEventOrOpPlayCost(cardToPlay);
            total.Clicks++;
            return total;
        }
        #endregion Event/OP Play
        #region Rez
        public Costs GetRezActionCost(AvailableAction action)
        {
            if (action.IgnoreAllCosts)
            {
                return Costs.NONE;
            }
            // Uses Rez additional costs with a null server, so server-dependent additional costs
            // see no server.
            var modifiedCardCost = GetModifiedBaseCreditCostForCard(action.Card1);
            var baseCreditCost = new Costs { Credits = modifiedCardCost };
            var finalCost = Costs.Combine(baseCreditCost, action.IgnoreAdditionalCosts ? Costs.NONE : GetCombinedAdditionalCosts(action.Card1, null, SpendingType.Rez));
            if (action.IgnoreCreditCosts)
            {
                finalCost.Credits = 0;
            }
            finalCost.Credits += action.CreditCostModifier;
            finalCost.Credits = Math.Max(0, finalCost.Credits);// don't allow it to be negative
            return finalCost;
        }
        public Costs GetRezCost(CardInstance cardToRez)
        {
            var modifiedCardCost = GetModifiedBaseCreditCostForCard(cardToRez);
            var baseCreditCost = new Costs { Credits = modifiedCardCost };
            var finalCost = Costs.Combine(baseCreditCost, GetCombinedAdditionalCosts(cardToRez, null, SpendingType.Rez));
            return finalCost;
        }
        #endregion Rez
        #region Install Runner Card
        public Costs GetInstallRunnerCardActionCost(AvailableAction action)
        {
            if (action.IgnoreAllCosts)
            {
                return Costs.NONE;
            }
            // Uses Install additional costs tied to the card, with no server passed.
            var modifiedCardCost = GetModifiedBaseCreditCostForCard(action.Card1);
            var baseCreditCost = new Costs { Credits = modifiedCardCost };
            var finalCost = Costs.Combine(baseCreditCost, action.IgnoreAdditionalCosts ? Costs.NONE : GetCombinedAdditionalCosts(action.Card1, null, SpendingType.Install));
            if (action.IgnoreCreditCosts)
            {
                finalCost.Credits = 0;
            }
            finalCost.Credits += action.CreditCostModifier;
            finalCost.Credits = Math.Max(0, finalCost.Credits);// don't allow it to be negative
            return finalCost;
        }
        public Costs GetInstallRunnerCardCost(CardInstance cardToPlay)
        {
            var modifiedCardCost = GetModifiedBaseCreditCostForCard(cardToPlay);
            var baseCreditCost = new Costs { Credits = modifiedCardCost };
            var finalCost = Costs.Combine(baseCreditCost, GetCombinedAdditionalCosts(cardToPlay, null, SpendingType.Install));
            return finalCost;
        }
        #endregion Install Runner card
        #region Steal + Score
        public Costs GetStealCost(CardInstance cardToSteal)
        {
            // Stealing and scoring have no base charge here; only additional costs of the matching
            // type apply.
            return GetCombinedAdditionalCosts(cardToSteal, null, SpendingType.Steal);
        }
        public Costs GetScoreCost(CardInstance cardToScore)
        {
            return GetCombinedAdditionalCosts(cardToScore, null, SpendingType.Score);
        }
        #endregion Steal + Score
        #region Run
        public Costs GetRunActionCost(AvailableAction action, Server server)
        {
            if (action.IgnoreAllCosts)
            {
                return Costs.NONE;
            }
            // A run has no base credit charge; only Run additional costs, which come from effects
            // alone, then the action's adjustments.
            var baseCreditCost = (action.IgnoreAdditionalCosts ? Costs.NONE : GetCombinedAdditionalCosts(null, server, SpendingType.Run));
            if (action.IgnoreCreditCosts)
            {
                baseCreditCost.Credits = 0;
            }
            baseCreditCost.Credits += action.CreditCostModifier;
            baseCreditCost.Credits = Math.Max(0, baseCreditCost.Credits);// don't allow it to be negative
            return baseCreditCost;
        }
        public Costs GetRunCost(Server serverToRun)
        {
            return GetCombinedAdditionalCosts(null, serverToRun, SpendingType.Run);
        }
        #endregion Run
        #region Trash cards
        public Costs GetFinalTagTrashCost(CardInstance cardToTrash)
        {
            // Starts from the fixed TRASH_RESOURCE cost; TrashRunner additional costs come only
            // from effects, since a card's own additional costs are not read for this type.
            var baseTagCost = Costs.TRASH_RESOURCE;
            var totalCost = Costs.Combine(baseTagCost, GetCombinedAdditionalCosts(cardToTrash, null, SpendingType.TrashRunner));
            return totalCost;
        }
        public Costs GetFinalCardAccessTrashCosts(CardInstance cardToTrash)
        {
            // A card with no printed trash cost starts at 0; modifiers are summed and floored at 0
            // before TrashCorp additional costs are added, e.g. printed 3 with -4 gives 0.
            var trashCost = cardToTrash.Info.TrashCost.HasValue ? cardToTrash.Info.TrashCost.Value : 0;
            var globalEffects = GetStateEffects();
            foreach (var state in globalEffects)
                trashCost += state.GetTrashCostModifier(cardToTrash); // can't go below 0
            trashCost = Math.Max(0, trashCost);
            var baseCreditCost = new Costs { Credits = trashCost };
            var finalCost = Costs.Combine(baseCreditCost, GetCombinedAdditionalCosts(cardToTrash, null, SpendingType.TrashCorp));
            return finalCost;
        }
            #endregion Trash cards
            #endregion GetActionCost
            #endregion Determining The Overall Cost of an Action
    }
}
