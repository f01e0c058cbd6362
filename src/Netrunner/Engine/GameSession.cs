using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;
using Newtonsoft.Json;

namespace Netrunner.Engine
{
// GameSession represents a game in progress, from the time it is created until it's concluded
public class GameSession {
    public PlayerInterface CorpInterface;
    public PlayerInterface RunnerInterface;
    public CGameState GameState;
    public CRulesInterface RulesInterface;
    public TimingEngine TimingEngine;
    public int RandomSeed;
    public CardDatabase CardDatabase;
    public bool ConvenientMode;
    public TestWriter TestWriter;
    public bool EmitTestCode;
    private GameSession mPreviousSession;
    public bool StorePreviousSessions;
    public List<string> RunnerDeckList;
    public List<string> CorpDeckList;

    public bool AutopassPrevention = true;
    public bool AutochooseAccessWhenOneChoice = true;
    public bool RecordGameStates = true;
    // If false, we take certain steps to hide player knowledge, such as overriding the Corp's knowledge of
    // the composition of the Runner's grip. This is used for training AIs so that they don't cheat based on the contents of the message. 
    public bool ExposePlayerKnowledgeToClient = true;
    // Ideally these two are in one place.
    private List<GameStateModel> mQueuedGameStates = new List<GameStateModel>();
    private List<string> mQueuedGameLogEvents = new List<string>();
    private Dictionary<int, CardInstanceModel> mPreviousCardModelMap = new Dictionary<int, CardInstanceModel>();
    
    private LegalActions mLegalActions;
    private DecisionRequest mCurrentRequest;
    private GameStateModel mPreviousModel;
    public CardInstance AutoPumpCard;
    public CardInstance AutoBreakCard;
    public Server OverridenNextRandomMark;
    public IAIKnowledgeEventStream AIKnowledgeEventStream;
    public event System.Action<ServerToClientMessage> MessageCreated; //QUESTION: Should this be in a controller..?
    private readonly int mGameSessionId;
    private static int mNextGameSessionId = 0;

    public GameSession(List<string> runnerDeck, List<string> corpDeck, CardDatabase cardDatabase) {
        CardDatabase = cardDatabase;
        RunnerDeckList = runnerDeck;
        CorpDeckList = corpDeck;
        GameState = new CGameState(this);
        CorpInterface = new PlayerInterface(PlayerSide.Corporation, this);
        RunnerInterface = new PlayerInterface(PlayerSide.Runner, this);
        RulesInterface = new CRulesInterface(this);
        TimingEngine = new TimingEngine(RulesInterface, GameState, this);
        mLegalActions = new LegalActions(this);
        // The seed is kept on the session and on the game state so that the RNG built from it can
        // be recreated. Copies take this seed but do not reseed an RNG here.
        RandomSeed = new System.Random().Next();
        GameState.RandomSeed = RandomSeed;
        GameState.RNG = new System.Random(RandomSeed);
        // Decks are created only after the RNG is seeded, so any randomness during creation comes
        // from the recorded seed.
        GameState.CreateDecks(RunnerDeckList, CorpDeckList);
        TestWriter = new TestWriter(this);
        mPreviousSession = null;
        // Each session, including every copy, takes the next id from a static counter that is
        // shared and not locked.
        mGameSessionId = mNextGameSessionId;
        mNextGameSessionId++;
    }
    
    // This is only called in CreateCopy
    private GameSession() {
        mGameSessionId = mNextGameSessionId;
        mNextGameSessionId++;
    }

    public static System.Diagnostics.Stopwatch s_cloneStopwatch = new System.Diagnostics.Stopwatch();
    public static int s_cloneCount = 0;
    public static double s_cloneElapsedMs = 0;
    /// <summary>
    /// Stopwatch.Frequency is ticks per second, so this gives milliseconds per tick. For example, a
    /// frequency of 10,000,000 gives 0.0001 ms per tick.
    /// </summary>
    public static double s_msPerTick = 1000.0 / System.Diagnostics.Stopwatch.Frequency;

    public GameSession CreateCopy() {
        s_cloneStopwatch.Start();
        var copiedSession = new GameSession();
        copiedSession.CardDatabase = CardDatabase;
        copiedSession.RunnerDeckList = RunnerDeckList;
        copiedSession.CorpDeckList = CorpDeckList;
        // RulesInterface is built here so the TimingEngine below can receive it, and then it is
        // built again further down. The TimingEngine keeps the first instance and the session
        // keeps the second.
        copiedSession.RulesInterface = new CRulesInterface(copiedSession);
        copiedSession.GameState = new CGameState(copiedSession);
        copiedSession.TimingEngine = new TimingEngine(copiedSession.RulesInterface, copiedSession.GameState, copiedSession);
        copiedSession.CorpInterface = new PlayerInterface(PlayerSide.Corporation, copiedSession);
        copiedSession.RunnerInterface = new PlayerInterface(PlayerSide.Runner, copiedSession);
        copiedSession.RulesInterface = new CRulesInterface(copiedSession);
        copiedSession.mLegalActions = new LegalActions(copiedSession);
        copiedSession.RandomSeed = RandomSeed;
        copiedSession.AutopassPrevention = AutopassPrevention;
        copiedSession.AutochooseAccessWhenOneChoice = AutochooseAccessWhenOneChoice;
        copiedSession.ConvenientMode = ConvenientMode;
        // A copy never records test code or game-state snapshots, so cloning for restore or
        // lookahead adds nothing to the client message queues.
        copiedSession.EmitTestCode = false;
        copiedSession.RecordGameStates = false;
        // The current request, auto-pump card and auto-break card are shared by reference with the
        // copy and are not cloned.
        copiedSession.mCurrentRequest = mCurrentRequest;
        copiedSession.AutoPumpCard = AutoPumpCard;
        copiedSession.AutoBreakCard = AutoBreakCard;
        copiedSession.mPreviousSession = mPreviousSession;
        
        var conversionContext = new ConversionContext();
        conversionContext.GameSession = copiedSession;
        conversionContext.RulesInterface = copiedSession.RulesInterface;
        conversionContext.GameState = copiedSession.GameState;
        conversionContext.TimingEngine = copiedSession.TimingEngine;
        // The copy's fields are filled in by converting this session's state and timing engine
        // into the context that points at the copy. The copy's constructor does not shuffle or
        // create decks, so its contents come only from these two calls.
        GameState.Convert(conversionContext);
        TimingEngine.Convert(conversionContext);
        s_cloneStopwatch.Stop();
        // The elapsed ticks are converted to milliseconds and added to the running totals, then
        // the stopwatch is reset so the next clone is timed from zero. For example, with a
        // frequency of 10,000,000 ticks per second, 25,000 ticks comes to 2.5 ms.
        var clonetime = s_cloneStopwatch.ElapsedTicks * s_msPerTick;
        s_cloneElapsedMs += clonetime;
        s_cloneCount++;
        s_cloneStopwatch.Reset();
        return copiedSession;
    }

    public void StartGame(bool shuffleDeck) {
        TimingEngine.StartMatch();
        // Note that, if we load from a snapshot, this gets done twice.
        // This is odd, and will be particularly odd if you have previously reported values of cards in your deck.
        if (shuffleDeck) {
            // The shuffles run after StartMatch and before the first RunUntilInput, so the first
            // request already sees the shuffled Stack and R&D.
            RulesInterface.Shuffle(CardInstanceZoneType.Stack);
            RulesInterface.Shuffle(CardInstanceZoneType.RnD);
        }
        RunUntilInput();
        Send();
    }

    public DecisionRequest GetCurrentRequest() {
        return mCurrentRequest;
    }

    public GameSession GetPreviousSession() {
        // A session that points to itself as its previous session would make restore loop forever,
        // so this is rejected outright.
        if (mPreviousSession == this) {
            throw new System.Exception("Previous session should never be itself");
        }
        return mPreviousSession;
    }

    public void Concede(PlayerSide side) {
        TimingEngine.Concede(side);
        // In some cases there was a current request, in other cases there wasn't.
        // But now the match has ended, so there isn't.
        mCurrentRequest = null;
        EnqueueGameStateChange();
        Send();
    }
    public void SubmitResponse(DecisionResponse response) {
        // Responses that arrive after the match has ended are dropped without validation.
        if (TimingEngine.GetMatchState() == MatchState.Ended) {
            // BIG HACK! This exists because we currently can simulate moving the mouse offscreen by both autoresponses and
            // responses coming back way too late. So, this handles the edge case where someone concedes before it's his turn,
            // and he is then asked for an action after the game has ended. 
            // There may be other edge cases that it doesn't handle, but I don't know about them ;)
            return;
        }            
        SubmitResponseInternal(response);
        while (true) {
            mCurrentRequest = null;
            // Each pass clears the request, then runs the engine until it waits for input again.
            // Automatic answers are fed back through the same loop until a request needs a real
            // player or the match ends, and only then is a single message sent. So one client
            // response can produce many queued snapshots in one Send.
            RunUntilInput();
            if (TimingEngine.GetMatchState() == MatchState.Ended) {
                Asserts.True(mCurrentRequest == null);
                break;
            }
            // A null request with the match still running can only come from the reset-to-snapshot
            // path after a resolution-time action. Calling RtaChosen(null) here stops the
            // autoresponder from picking that action because it is the only option.
            if (mCurrentRequest == null) {
                Asserts.True(TimingEngine.GetResolutionTimeActions() != null);
                // In this case we're resetting the game to snapshot after an RTA. 
                // But one of our autoresponse candidates is "only one option for an RTA", which would cause
                // us to do an RTA we don't want. So let's just end it early here.
                TimingEngine.RtaChosen(null);
                continue;
            }
            var possibleAutoresponse = GetAutoresponse(mCurrentRequest);
            if (possibleAutoresponse == null) {
                break;
            }
            SubmitResponseInternal(possibleAutoresponse, true);
        }
        Send();
    }

    private DecisionResponse GetAutoresponse(DecisionRequest request) {
        var availableActionRequest = request as AvailableActionsRequest;
        var selectCreditSourcesRequest = request as SelectCreditSourcesRequest;
        // When the only legal source is the credit pool, that source is paid with the full amount
        // due, so no choice is needed.
        if (selectCreditSourcesRequest != null && selectCreditSourcesRequest.LegalSources.Count == 1 && selectCreditSourcesRequest.LegalSources[0].Type == CreditSourceType.Pool) {
            return new SelectCreditSourcesResponse {
                ChosenSources = new List<CreditSource>{new CreditSource {
                    Type = CreditSourceType.Pool, Amount = selectCreditSourcesRequest.AmountToPay
                }}
            };
        }
        // Perhaps this just shouldn't happen.
        if (selectCreditSourcesRequest != null && selectCreditSourcesRequest.AmountToPay == 0) {
            return new SelectCreditSourcesResponse {
                ChosenSources = new List<CreditSource>()
            };
        }
        // Auto-pump is checked before auto-break. Whenever the pump conditions fail, AutoPumpCard
        // is cleared, which ends auto-pumping for good until something sets it again.
        if (AutoPumpCard != null) {
            if (availableActionRequest != null) {
                var pumpAbilities = AutoPumpCard.GetFinalPaidAbilities();
                // We will auto-pump ONLY IF there's exactly one pump ability. In e.g. icebreaker RC rigs, there are
                // multiple pump abilities, so the player will have to choose what to do
                Ability pumpAbility = null;
                for (int i = 0; i < pumpAbilities.Count; i++) {
                    if (pumpAbilities[i].Tags.Contains(AbilityTag.Pump)) {
                        // A second pump ability counts as ambiguous. This resets the choice to
                        // null, so auto-pump is turned off.
                        if (pumpAbility != null) {
                            pumpAbility = null;
                            break;
                        }
                        pumpAbility = pumpAbilities[i];
                    }
                }
                if (pumpAbility == null) {
                    AutoPumpCard = null;
                }
                else {
                    var pumpAction = availableActionRequest.Actions.FirstOrDefault(aa => aa.AbilityId == pumpAbility.AbilityId);
                    var autopumpAction = availableActionRequest.Actions.FirstOrDefault(aa => aa.Card1Id == AutoPumpCard.InstanceID && aa.Type == PlayerActionType.AutoPump);
                    // Pumping continues only while both the pump ability and the card's AutoPump
                    // action are still offered. Once either is missing, auto-pumping stops.
                    if (pumpAction != null && autopumpAction != null) {
                        return new AvailableActionsResponse { ChosenAction = pumpAction };    
                    }
                    else {
                        AutoPumpCard = null;
                    }

                }
            }
            else {
                AutoPumpCard = null;
            }
        }

        // Auto-break runs only while no auto-pump is active, so strength is raised before any
        // subroutines are broken.
        if (AutoPumpCard == null && AutoBreakCard != null) {
            if (availableActionRequest != null) {
                var paidAbilities = AutoBreakCard.GetFinalPaidAbilities();
                // We will auto-break ONLY IF there's exactly one icebreaking ability. If there are
                // multiple, the player will have to choose what to do
                Ability breakAbility = null;
                for (int i = 0; i < paidAbilities.Count; i++) {
                    if (paidAbilities[i].Tags.Contains(AbilityTag.Icebreaking)) {
                        // As with pumping, more than one icebreaking ability is treated as no
                        // automatic choice.
                        if (breakAbility != null) {
                            breakAbility = null;
                            break;
                        }
                        breakAbility = paidAbilities[i];
                    }
                }
                if (breakAbility == null) {
                    AutoBreakCard = null;
                }
                else {
                    var breakAction = availableActionRequest.Actions.FirstOrDefault(aa => aa.AbilityId == breakAbility.AbilityId);
                    var autoBreakAction = availableActionRequest.Actions.FirstOrDefault(aa => aa.Card1Id == AutoBreakCard.InstanceID && aa.Type == PlayerActionType.AutoBreak);
                    if (breakAction != null && autoBreakAction != null) {
                        return new AvailableActionsResponse { ChosenAction = breakAction };    
                    }
                    else {
                        AutoBreakCard = null;
                    }
                }
            }
            else {
                var selectSubroutinesRequest = request as SelectSubroutinesRequest;
                if (selectSubroutinesRequest != null) {
                    Asserts.True(selectSubroutinesRequest.Cards.Count == 1, "We should probably only have one card in autobreak situations");
                    // The first options are taken, up to the maximum allowed. Single() throws if
                    // the request holds more than one card's options.
                    var list = selectSubroutinesRequest.OptionsPerCard.Single().Take(selectSubroutinesRequest.Maximum).ToList();
                    return SelectSubroutinesResponse.FromRequestAndSubList(selectSubroutinesRequest, list);
                }
                AutoBreakCard = null;
            }

        }

        if (availableActionRequest != null) {
            // A pass-prevention prompt that is the only action is accepted automatically when
            // AutopassPrevention is on.
            if (AutopassPrevention && availableActionRequest.Actions.Count == 1 && availableActionRequest.Actions[0].Type == PlayerActionType.PassPrevention) {
                // Some decisions are simply general "do you want to end this thing" decisions. A response is required,
                // but we should be able to autorespond to these.
                return new AvailableActionsResponse { ChosenAction = availableActionRequest.Actions[0] };
            }

            // If this is the only legal option, always do it. This saves the Corp a lot of effort and isn't likely
            // to ever be wrong.
            if (availableActionRequest.Actions.Count == 1 && availableActionRequest.Actions.Single().Type == PlayerActionType.Run) {
                return new AvailableActionsResponse { ChosenAction = availableActionRequest.Actions.Single() };
            }
        }
        else {
            var chooseCardsRequest = request as ChooseCardsRequest;
            if (chooseCardsRequest != null) {
                // One common case is "You may choose 0 cards to X.".
                if (chooseCardsRequest.MinToChoose == 0 && chooseCardsRequest.MaxToChoose == 0) {
                    return new ChooseCardsResponse { ChosenCards = new List<int>() };
                }
            }
            else {
                // If the only thing we can do is choose Next HQ, just do that.
                var chooseNextAccessRequest = request as ChooseNextAccessRequest;
                if (chooseNextAccessRequest != null && AutochooseAccessWhenOneChoice) {
                    // Access is auto-chosen only when exactly one access type is offered. A known
                    // card is auto-chosen only when there is exactly one such card.
                    if (chooseNextAccessRequest.AvailableTypes.Count == 1) {
                        if (chooseNextAccessRequest.AvailableTypes[0] == NextAccessChoiceType.NextHQ) {
                            return new ChooseNextAccessResponse { ChoiceType = NextAccessChoiceType.NextHQ };
                        }
                        if (chooseNextAccessRequest.AvailableTypes[0] == NextAccessChoiceType.NextRnD) {
                            return new ChooseNextAccessResponse { ChoiceType = NextAccessChoiceType.NextRnD };
                        }
                        // If, somehow, we have one remaining card that has to be accessed, just do that.
                        if (chooseNextAccessRequest.AvailableTypes[0] == NextAccessChoiceType.KnownCard &&
                            chooseNextAccessRequest.KnownCardIds.Count == 1) {
                            return new ChooseNextAccessResponse {
                                ChoiceType = NextAccessChoiceType.KnownCard,
                                KnownCardId = chooseNextAccessRequest.KnownCardIds[0],
                            };
                        }
                    }
                }
            }
        }

        var selectServerRequest = request as SelectServerRequest;
        // If there are no focusable options, autopass. (This is a super common case! E.g. heap breaker depleting generates
        // a request for breaking subroutines with no options available.
        if (selectServerRequest != null && selectServerRequest.EnabledOptions.AllFalse()) {
            return new SelectServerResponse { Choice = -1 };
        }
        return null;
    } 
    
    private void Send() {
        var message = new ServerToClientMessage();
        // The queues are copied into the message before they are cleared, so a listener that keeps
        // the message is not affected by the Clear below.
        message.GameStates = mQueuedGameStates.ToList();
        message.GameLogEvents = mQueuedGameLogEvents.ToList();
        // There is always exactly one of two outcomes: a pending request while the match is
        // running, or an end-of-match message once it has ended.
        if (mCurrentRequest != null) {
            Asserts.True(TimingEngine.GetMatchState() != MatchState.Ended);
            message.Request = new ServerToClientRequest {
                Request = mCurrentRequest,
                Side = mCurrentRequest.DecidingPlayer,
                Type = mCurrentRequest.GetType().ToString()
            };
        }
        else {
            Asserts.True(TimingEngine.GetMatchState() == MatchState.Ended);
            message.MatchEndedMessage = new MatchEndedMessage {
                Reason = TimingEngine.GetMatchEndReason(),
                Winner = TimingEngine.GetMatchWinner(),
            };
        }
        MessageCreated?.Invoke(message);
        mQueuedGameStates.Clear();
        mQueuedGameLogEvents.Clear();
    }

    private void SubmitResponseInternal(DecisionResponse response, bool isAutomatic = false) {
        // Every response, automatic or not, must answer the request that is currently open.
        // SubmitResponse clears mCurrentRequest only after this returns, so a second submission
        // before RunUntilInput sets a new request throws here.
        if (mCurrentRequest == null) {
            throw new System.Exception("Response submitted with no request active");
        }
        // Responses that fail validation throw and do not return quietly. Both objects are
        // serialized to JSON into the message so the mismatch can be read from the log alone.
        if (!mCurrentRequest.IsSatisfiedBy(response, this)) {
            throw new System.Exception(
                $"{response} does not satisfy {mCurrentRequest}" +
                "\nRequest:" + JsonConvert.SerializeObject(mCurrentRequest) +
                "\nResponse:" + JsonConvert.SerializeObject(response)
                );
        }
        if (EmitTestCode) {
            // A failure while generating test code is logged and marked in the test output, but it
            // never stops the response from being applied.
            try {
                TestWriter.Submit(response, isAutomatic);
            }
            catch (System.Exception e) {
                TestWriter.Emit("TestWriter threw an exception here");
                Utilities.LogUnityError($"Exception in test generation: {e}");
            }
        }
        var playerInterface = GetInterfaceBySide(mCurrentRequest.DecidingPlayer);
        if (StorePreviousSessions) {
            // The copy is taken after the response is validated but before it is applied. The
            // previous session therefore holds the state the player answered from, so restoring it
            // replays the same decision point. The copy keeps this session's own mPreviousSession,
            // which builds a chain back through earlier decisions.
            mPreviousSession = CreateCopy();
        }
        playerInterface.ExecuteResponse(response);
    }

    private void RunUntilInput() {
        int count = 0;
        // The engine is stepped until it waits on a player or the match ends. After more than 300
        // steps without a wait state it is treated as stuck and throws.
        while (TimingEngine.GetWaitState() == null) {
            count++;
            TimingEngine.Update();
            if (TimingEngine.GetMatchState() == MatchState.Ended) {
                EnqueueGameStateChange(); 
                return;
            }

            // #debug This is here because it is super annoying to debug an infinite loop, because you can't get logs.
            // So when it gets to 295, we will attach a debugger. We log out at 300. When you're hitting an infinite loop,
            // reproduce it, then set this back down to ~20 so that the log comes at ~50.
            if (count > 295 && System.Diagnostics.Debugger.IsAttached) {
                System.Diagnostics.Debugger.Break();
            }
            if (count > 300) {
                throw new System.Exception(
                    "OMG we're stuck");
            }
        }

        // The prompts are cleared before the legal actions are determined, which may set them
        // again for this request.
        GameState.Prompt = "";
        GameState.OpponentPrompt = "";
        GameState.PassInformation = "";
        // The snapshot is queued only after the new request is set, because the per-card credit
        // costs in the model read the current request.
        mCurrentRequest = mLegalActions.DetermineLegalActions();
        EnqueueGameStateChange();
    }
    private PlayerInterface GetInterfaceBySide(PlayerSide side) {
        // Note that if you want to subclass PlayerInterface to do special things for the AIs as opposed to
        // people, you will need to plumb that logic somehow.
        if (side == PlayerSide.Corporation) {
            return CorpInterface;
        }
        if (side == PlayerSide.Runner) {
            return RunnerInterface;
        }
        return null;
    } 
    
    private void EnqueueGameStateChange() {
        // When recording is off, mPreviousModel is not updated either. The next recorded snapshot
        // after recording is turned back on is compared against an older baseline.
        if (!RecordGameStates) {
            return;
        }
        var gameStateModel = ConvertGameStateToModel(GameState, this);
        var forConvert = gameStateModel;
        // This is slightly hackey. Since I don't want to change the interface yet, the HLAPI will figure
        // out what changed, and decide what Card objects to send. This is faster than my initial implementation,
        // which would load card changed objects in this middle layer.
        if (mPreviousModel != null) {
            var cardsChanged = gameStateModel.GetShallowCopy();
            mPreviousCardModelMap.Clear();
            for (int i = 0; i < mPreviousModel.Cards.Count; i++) {
                mPreviousCardModelMap.Add(mPreviousModel.Cards[i].InstanceId, mPreviousModel.Cards[i]);
            }
            cardsChanged.Cards = new List<CardInstanceModel>();
            foreach (var card in gameStateModel.Cards) {
                CardInstanceModel previousModel;
                if (mPreviousCardModelMap.TryGetValue(card.InstanceId, out previousModel)) {
                    if (!CardInstanceModel.AreEqual(previousModel, card)) {
                        cardsChanged.Cards.Add(card);
                    }
                }
                else {
                    cardsChanged.Cards.Add(card);
                }
            }
            forConvert = cardsChanged;
        }
        mPreviousModel = gameStateModel;
        mQueuedGameStates.Add(forConvert);
    }

    public void EnqueueGameLogEvent(string text) {
        mQueuedGameLogEvents.Add(text);
    }
    private static GameStateModel ConvertGameStateToModel(CGameState gameState, GameSession gameSessionForExtraInfo) {
        var gameStateModel = new GameStateModel();
        // Snapshot ids come from a static counter shared by every session.
        gameStateModel.GameStateId = GameStateModel.NextGameStateId;
        GameStateModel.NextGameStateId++;
        gameStateModel.Cards = new List<CardInstanceModel>();
        foreach (var card in gameState.AllCardInstances) {
            var cardModel = new CardInstanceModel();
            cardModel.AdvancementCost = card.GetFinalAdvancementCost();
            cardModel.AdvancementTokens = card.AdvancementTokens;
            cardModel.AgendaCounters = card.AgendaCounters;
            cardModel.AgendaPoints = card.GetFinalAgendaPoints();
            cardModel.CardState = card.CardState;
            cardModel.Credits = card.Credits;
            cardModel.BadPublicity = card.BadPublicity;
            cardModel.HostParent = card.HostParent?.InstanceID ?? -1;
            cardModel.InstanceId = card.InstanceID;
            cardModel.MemoryCost = card.GetFinalMemoryCost();
            cardModel.PowerCounters = card.PowerCounters;
            cardModel.Strength = card.GetFinalStrength();
            cardModel.Subtypes = card.GetFinalSubtypes();
            cardModel.Subroutines = card.GetFinalSubroutineTextList();
            cardModel.Abilities = card.GetFinalPaidAbilities().Concat(card.CardRules.GetPaidInterruptAbilities()).Select(pa => new AbilityModel {
                AbilityId = pa.AbilityId,
                Text = pa.DescriptionString,
                UnmodifiedCostString = pa.ActivationCost.ToString(),
            }).ToList();
            cardModel.Title = card.Info.Title;
            cardModel.TrashCost = card.GetFinalTrashCost() ?? 0;
            cardModel.VirusCounters = card.VirusCounters;
            cardModel.Zone = card.Zone;
            cardModel.VisibleToCorp = card.CanBeSeenByPlayer(PlayerSide.Corporation);
            cardModel.VisibleToRunner = card.CanBeSeenByPlayer(PlayerSide.Runner);
            cardModel.Flipped = card.Flipped;
            // This is the base credit cost, chosen by card kind: install cost, then rez cost, then
            // play cost for events and operations, and 0 otherwise.
            if (card.RunnerInstallable) {
                cardModel.CreditCost = gameState.GetInstallRunnerCardCost(card).Credits;
            }
            else if (card.IsRezzableType) {
                cardModel.CreditCost = gameState.GetRezCost(card).Credits;
            }
            else if (card.Info.Type == CardType.Event || card.Info.Type == CardType.Operation) {
                cardModel.CreditCost = gameState.GetEventOrOpPlayCost(card).Credits;
            }
            else {
                cardModel.CreditCost = 0;
            }

            var availableActionRequest = gameSessionForExtraInfo.GetCurrentRequest() as AvailableActionsRequest;
            if (availableActionRequest != null) {
                // If the current request has an action for this card, the base cost is replaced
                // with that action's cost, including its modifiers and ignore flags. Only the
                // first action found for the card is used.
                var action = availableActionRequest.Actions.FirstOrDefault(a => a.Card1Id == card.InstanceID);
                if (action != null) {
                    var availableAction = new AvailableAction() {
                        Type = action.Type,
                        Card1 = gameState.GetInstanceFromId(action.Card1Id),
                        IgnoreAllCosts = action.IgnoreAllCosts,
                        CreditCostModifier = action.CreditCostModifier,
                        IgnoreCreditCosts = action.IgnoreCreditCosts,
                        IgnoreInstallCosts = action.IgnoreInstallCosts,
                        IgnoreAdditionalCosts = action.IgnoreAdditionalCosts
                    };


                    // This doesn't work for ClientSim since extra costs override the costs in this method.
                    // I can't think of a good way to fix this without duplicating a lot of code.
                    // Eventually we're probably going to want to have one version of this gameStateModel for the HLAPI and a different version for these
                    // AI-related uses.
                    // Maybe a half solution - adjust the client sim's copy of card.cost string instead of the backend

                    if (availableAction.Type == PlayerActionType.InstallRunner) {
                        cardModel.CreditCost = gameState.GetInstallRunnerCardActionCost(availableAction).Credits;
                    }
                    else if (availableAction.Type == PlayerActionType.Rez) {
                        cardModel.CreditCost = gameState.GetRezActionCost(availableAction).Credits;
                    }
                    else if (availableAction.Type == PlayerActionType.PlayEventOrOp) {
                        cardModel.CreditCost = gameState.GetEventOrOpPlayActionCost(availableAction).Credits;
                    }
                }
            }

            // When player knowledge is hidden, the visibility overrides are left at their model
            // defaults.
            if (gameSessionForExtraInfo.ExposePlayerKnowledgeToClient) {
                cardModel.CorpVisibilityOverride = card.CorpVisibilityOverride;
                cardModel.RunnerVisibilityOverride = card.RunnerVisibilityOverride;
            }
            gameStateModel.Cards.Add(cardModel);
        }
        gameStateModel.IdChanges = new Dictionary<int, int>(gameState.IdChanges);
        gameStateModel.Effects = new List<RulesEffectModel>();
        gameStateModel.HQHand = gameState.HQ.Hand.GetIdListFromCardInstanceList();
        gameStateModel.HQIce = gameState.HQ.Ice.GetIdListFromCardInstanceList();
        gameStateModel.HQRoot = gameState.HQ.Root.GetIdListFromCardInstanceList();
        gameStateModel.RnDIce = gameState.RnD.Ice.GetIdListFromCardInstanceList();
        gameStateModel.RnDRoot = gameState.RnD.Root.GetIdListFromCardInstanceList();
        gameStateModel.RnDDeck = gameState.RnD.Deck.GetIdListFromCardInstanceList();
        gameStateModel.ArchivesIce = gameState.Archives.Ice.GetIdListFromCardInstanceList();
        gameStateModel.ArchivesRoot = gameState.Archives.Root.GetIdListFromCardInstanceList();
        gameStateModel.RemoteIce = gameState.RemoteServers.Select(server =>
            server.Ice.Select(ice => ice.InstanceID).ToList()).ToList();
        gameStateModel.RemoteInstalled = gameState.RemoteServers.Select(server =>
            server.Root.Select(card => card.InstanceID).ToList()).ToList();
        gameStateModel.HQId = gameState.HQ.InstanceID;
        gameStateModel.RnDId = gameState.RnD.InstanceID;
        gameStateModel.ArchivesId = gameState.Archives.InstanceID;
        gameStateModel.RemoteIds = gameState.RemoteServers.Select(server => server.InstanceID).ToList();
        gameStateModel.Rig = gameState.Rig.GetIdListFromCardInstanceList();
        gameStateModel.Grip = gameState.Grip.GetIdListFromCardInstanceList();
        gameStateModel.Heap = gameState.Heap.GetIdListFromCardInstanceList();
        gameStateModel.Stack = gameState.Stack.GetIdListFromCardInstanceList();
        gameStateModel.RunnerScorePile = gameState.RunnerScorePile.GetIdListFromCardInstanceList();
        gameStateModel.CorpScorePile = gameState.CorpScorePile.GetIdListFromCardInstanceList();
        gameStateModel.RunnerExile = gameState.RunnerExile.GetIdListFromCardInstanceList();
        gameStateModel.CorpExile = gameState.CorpExile.GetIdListFromCardInstanceList();
        gameStateModel.ArchivesContents = gameState.Archives.Discard.GetIdListFromCardInstanceList();
        gameStateModel.CorpLookedAt = gameState.CorpLookedAt.SelectMany(kvp => kvp.Value).Select(c => c.InstanceID).ToList();
        gameStateModel.RunnerLookedAt = gameState.RunnerLookedAt.SelectMany(kvp => kvp.Value).Select(c => c.InstanceID).ToList();

        // Cards in an open search pool are added to the searching side's looked-at list.
        if (gameState.SearchParams?.SearchPlayer == PlayerSide.Corporation) {
            gameStateModel.CorpLookedAt
                .AddRange(gameState.SearchCardPool.Select(c => c.InstanceID).ToList());
        }
        if (gameState.SearchParams?.SearchPlayer == PlayerSide.Runner) {
            gameStateModel.RunnerLookedAt
                .AddRange(gameState.SearchCardPool.Select(c => c.InstanceID).ToList());
        }
        gameStateModel.CorpSearched = gameSessionForExtraInfo.TimingEngine.GetSearchedCards().Where(c => c.Info.Side == PlayerSide.Corporation).ToList().GetIdListFromCardInstanceList();
        gameStateModel.RunnerSearched = gameSessionForExtraInfo.TimingEngine.GetSearchedCards().Where(c => c.Info.Side == PlayerSide.Runner).ToList().GetIdListFromCardInstanceList();
        
        gameStateModel.RunnerId = gameState.RunnerId.InstanceID;
        gameStateModel.CorpId = gameState.CorpId.InstanceID;
        gameStateModel.RunnerMaxClicks = gameState.GetFinalClickCount(PlayerSide.Runner);
        gameStateModel.RunnerRemainingClicks = gameState.GetRemainingClicks(PlayerSide.Runner);
        gameStateModel.CorpMaxClicks = gameState.GetFinalClickCount(PlayerSide.Corporation);
        gameStateModel.CorpRemainingClicks = gameState.GetRemainingClicks(PlayerSide.Corporation);
        gameStateModel.Tags = gameState.Tags;
        gameStateModel.CoreDamage = gameState.CoreDamage;
        gameStateModel.BadPublicity = gameState.BadPublicity;
        gameStateModel.RunnerCredits = gameState.RunnerCredits;
        gameStateModel.CorpCredits = gameState.CorpCredits;
        gameStateModel.RunnerBadPublicityCredits = gameState.RunnerBadPublicityCredits;
        gameStateModel.RunnerScore = gameState.RunnerScore;
        gameStateModel.CorpScore = gameState.CorpScore;
        gameStateModel.CorpScore = gameState.CorpScore;
        gameStateModel.RunnerScore = gameState.RunnerScore;
        gameStateModel.MaxRunnerMemory = gameState.GetTotalMemory();
        gameStateModel.UsedRunnerMemory = gameState.GetTotalMemoryUsed();
        gameStateModel.RunnerBaseLink = gameState.GetTotalBaseLink();
        gameStateModel.TraceBaseStrength = gameState.TraceBaseStrength;
        gameStateModel.TraceCorpBoost = gameState.TraceCorpBoost;
        gameStateModel.PriorityState = gameSessionForExtraInfo.TimingEngine.GetPriorityState();
        gameStateModel.EncounterState = gameSessionForExtraInfo.TimingEngine.GetPlaceholderEncounterState();
        gameStateModel.RunState = gameSessionForExtraInfo.TimingEngine.GetRunState();
        gameStateModel.TurnState = gameSessionForExtraInfo.TimingEngine.GetTurnState();
        gameStateModel.MatchState = gameSessionForExtraInfo.TimingEngine.GetMatchState();
        gameStateModel.WaitPlayer = gameSessionForExtraInfo.TimingEngine.GetWaitState()?.Player ?? PlayerSide.Corporation;
        // When there is no wait state, the model reports Corp and WaitForAction as fallback
        // values.
        gameStateModel.WaitReason = gameSessionForExtraInfo.TimingEngine.GetWaitState()?.Reason ?? WaitReason.WaitForAction; // Edge case: We don't have a prompt open for the corp. Maybe we should fix that..?
        gameStateModel.BatchStack = new List<List<int>>();
        gameStateModel.RunServer = gameSessionForExtraInfo.TimingEngine.GetRunServer()?.InstanceID ?? -1;
        gameStateModel.BreachedServer = gameSessionForExtraInfo.TimingEngine.GetBreachedServer()?.InstanceID ?? -1;
        gameStateModel.EncounteredCardId = gameState.GetEncounteredIce()?.InstanceID ?? -1;
        gameStateModel.IceRemainingInRun = gameState.IceRemainingInRun;
        gameStateModel.AccessedCardId = gameState.AccessedCard?.InstanceID ?? -1;
        // A null list of accessed cards is sent as an empty list, not as null.
        gameStateModel.AllAccessedCardIds = (gameState.AccessedCards ?? new List<CardInstance>()).Select(ci => ci.InstanceID)?.ToList();
        gameStateModel.AllAccessableCardIds = gameSessionForExtraInfo.TimingEngine.GetCardsAccessibleInCurrentBreach().Select(ci => ci.InstanceID).ToList();
        // For example, with an access limit of 3 and 1 access used, this gives 2 random accesses
        // remaining.
        gameStateModel.NumberOfRandomAccessesRemaining = gameState.RandomAccessLimit - gameState.RandomAccessesUsed;
        gameStateModel.PendingActionCardId =  gameSessionForExtraInfo.TimingEngine.GetActionProcedure()?.PendingAction?.Card1?.InstanceID ?? -1;
        gameStateModel.PendingActionServerId = gameSessionForExtraInfo.TimingEngine.GetActionProcedure()?.PendingAction?.Server?.InstanceID ?? -1;
        gameStateModel.PendingActionType =  gameSessionForExtraInfo.TimingEngine.GetActionProcedure()?.PendingAction?.Type ?? default(PlayerActionType);
        gameStateModel.BrokenSubroutines = gameSessionForExtraInfo.TimingEngine.GetBrokenSubroutines()?.ToList();
        gameStateModel.RnDSize = gameState.RnD.Deck.Count;
        gameStateModel.StackSize = gameState.Stack.Count;
        gameStateModel.ResolvingSubroutineIndex = gameSessionForExtraInfo.TimingEngine.GetResolvingSubroutineIndex();
        gameStateModel.Prompt = gameState.Prompt;
        gameStateModel.OpponentPrompt = gameState.OpponentPrompt;
        gameStateModel.PassInformation = gameState.PassInformation;
        return gameStateModel;
    }
}
}
