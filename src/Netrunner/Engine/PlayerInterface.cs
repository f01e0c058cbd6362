/*
 * Turns one side's answers to engine decisions into game-state changes and timing-engine calls.
 * ExecuteResponse reads the timing engine's current wait state and any in-progress action
 * procedure, then routes the response to one handler. Each handler casts the response to the type
 * it expects and resolves card, server and ability IDs through GameState. It then either writes
 * GameState directly (psi and trace bids, mulligan redraws, end-of-turn discards) or calls
 * TimingEngine and RulesInterface to move play forward. The constructor builds the basic-action
 * abilities for both sides once, and the handlers pass them to the timing engine when a basic
 * action is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Cards;
using Netrunner.Protocol;
using UnityEngine;

namespace Netrunner.Engine
{
    /// <summary>
    /// Holds one player's side and the shared session. Every handler reads and changes state
    /// through mGameSession, so this instance does not own any game state itself.
    /// </summary>
    public class PlayerInterface {
        /// <summary>
        /// Shared session whose GameState, TimingEngine and RulesInterface every handler works
        /// through. It must already have a GameState when the constructor runs, because
        /// CreateBasicAction takes IDs from it.
        /// </summary>
        private GameSession mGameSession;
        /// <summary>
        /// The side this interface answers for. It decides which zone a discard or mulligan
        /// touches, which draw ability GetBasicDrawAbility returns, and which side the log lines
        /// name.
        /// </summary>
        private PlayerSide mSide;

        /// <summary>
        /// Basic-action abilities are built once per interface and reused on every activation, so
        /// each keeps the same AbilityId for the whole session.
        /// </summary>
        private readonly Ability mBasicAction_RunnerDraw;
        private readonly Ability mBasicAction_CorpDraw;
        private readonly Ability mBasicAction_RunnerCredit;
        private readonly Ability mBasicAction_CorpCredit;
        private readonly Ability mBasicAction_RunnerWish;
        private readonly Ability mBasicAction_CorpWish;
        private readonly Ability mBasicAction_ShakeTag;
        private readonly Ability mBasicAction_PurgeVirusCounters;
        private readonly Ability mBasicAction_TagTrash;

        /// <summary>
        /// Ability handed to BeginBasicAccessTrash when the Runner chooses the basic trash option
        /// while accessing a card.
        /// </summary>
        private readonly Ability mBasicTrash;


        /// <summary>
        /// Builds abilities for both sides whatever mSide is. Each CreateBasicAction call takes the
        /// next ID from game state, so the order of these assignments fixes which ID each ability
        /// gets.
        /// </summary>
        public PlayerInterface(PlayerSide side, GameSession gs) {
            mSide = side;
            mGameSession = gs;
            // Every basic action below is built by the same chain: a cost and a controlling side,
            // optional tags, then the effects the instruction produces when the ability resolves.
            mBasicAction_RunnerDraw     = CreateBasicAction(Costs.ONE_CLICK, PlayerSide.Runner).Instruction().Effects(_ =>
                new DrawCardsEffect(PlayerSide.Runner, 1));
            mBasicAction_CorpDraw       = CreateBasicAction(Costs.ONE_CLICK, PlayerSide.Corporation).Instruction().Effects(_ =>
                new DrawCardsEffect(PlayerSide.Corporation, 1));
            mBasicAction_RunnerCredit   = CreateBasicAction(Costs.ONE_CLICK, PlayerSide.Runner).Instruction().Effects(_ =>
                new GainClicksEffect(PlayerSide.Runner, 1));
            mBasicAction_CorpCredit     = CreateBasicAction(Costs.ONE_CLICK, PlayerSide.Corporation).Instruction().Effects(_ =>
                new GainClicksEffect(PlayerSide.Corporation, 1));
            // Tagged Basic_ShakeTag so other code can recognise this ability, and removes a single
            // tag per activation.
            mBasicAction_ShakeTag       = CreateBasicAction(Costs.SHAKE_TAG, PlayerSide.Runner).Tag(AbilityTag.Basic_ShakeTag).Instruction().Effects(_ =>
                new RemoveTagEffect(1));
            mBasicAction_PurgeVirusCounters = CreateBasicAction(Costs.PURGE, PlayerSide.Corporation).Instruction().Effects(_ =>
                new PurgeVirusCountersEffect());
            // The Corp picks its target only from Resource cards in the Runner's rig, and the
            // chosen target is trashed with reason CorpTrashesResource.
            mBasicAction_TagTrash       = CreateBasicAction(Costs.TRASH_RESOURCE, PlayerSide.Corporation).Tag(AbilityTag.Basic_TagTrash).Instruction().Targets_CorpPicksOneOf(data => data.GameState.Rig.Where(c => c.Info.Type == CardType.Resource)).Effects(
                data => new TrashEffect(data.GetTarget(), false, TrashReason.CorpTrashesResource));
            // Costs nothing and can only activate while GameState.AccessedCard is set. It trashes
            // that accessed card with reason Access, passing true where the Corp's tag trash above
            // passes false.
            mBasicTrash = CreateBasicAction(Costs.NONE, PlayerSide.Runner).AbilityCondition(data => data.GameState.AccessedCard != null).Access().Instruction().Effects(data => new TrashEffect(data.GameState.AccessedCard, true, TrashReason.Access));
            // Wish abilities carry the Dev_Wish tag. They first ask the controlling player for a
            // card name, then look that name up in the session's card database and build a
            // WishEffect from the result.
            mBasicAction_RunnerWish     = CreateBasicAction(Costs.NONE, PlayerSide.Runner).Tag(AbilityTag.Dev_Wish).Instruction().Choice(_ =>
                new SelectCardNameRequest { DecidingPlayer = PlayerSide.Runner }).Effects(data =>
                new WishEffect(mGameSession.CardDatabase.GetCardInfoFromName(data.GetCardName())));
            mBasicAction_CorpWish = CreateBasicAction(Costs.NONE, PlayerSide.Corporation).Tag(AbilityTag.Dev_Wish).Instruction().Choice(_ =>
                new SelectCardNameRequest { DecidingPlayer = PlayerSide.Corporation }).Effects(data =>
                new WishEffect(mGameSession.CardDatabase.GetCardInfoFromName(data.GetCardName())));
        }

        /// <summary>
        /// Wraps the common fields of a basic ability. Each call takes a fresh ID from
        /// GameState.GetNextId, so two calls never share an ID.
        /// </summary>
        private Ability CreateBasicAction(Costs costs, PlayerSide side) {
            return new Ability {
                AbilityType = AbilityType.Basic,
                AbilityId = mGameSession.GameState.GetNextId(),
                ActivationCost = costs,
                Controller = side,
            };
        }

        /// <summary>
        /// Returns the draw ability that belongs to this interface's side.
        /// </summary>
        public Ability GetBasicDrawAbility() {
            return mSide == PlayerSide.Runner ? mBasicAction_RunnerDraw : mBasicAction_CorpDraw;
        }
        
        // Given a player's response to a decision node, enqueue the next relevant player action or ability activation
        public void ExecuteResponse(DecisionResponse response) {
            // The order of these checks matters. The named wait reasons from JackOut down to Psi
            // win over an in-progress action procedure. An action procedure in turn wins over the
            // effect-choice, nested-cost, target and search waits, and a plain available-actions
            // response is handled only when none of these apply.
            WaitState wait = mGameSession.TimingEngine.GetWaitState();
            if (wait.Reason == WaitReason.JackOut) {
                HandleJackOutOrContinueResponse(response);
            }
            else if (wait.Reason == WaitReason.Mulligan) { 
                HandleMulliganResponse(response);
            }
            else if (wait.Reason == WaitReason.ChooseAccess) {
                HandleChooseAccessResponse(response);
            }
            else if (wait.Reason == WaitReason.AccessAction) {
                HandleAccessActionResponse(response);
            }
            else if (wait.Reason == WaitReason.Discard) {
                HandleEotDiscardResponse(response);
            }
            else if (wait.Reason == WaitReason.Trace) {
                HandleTraceResponse(response);
            }
            else if (wait.Reason == WaitReason.Psi) {
                HandlePsiGameResponse(response);
            }
            
            else if (mGameSession.TimingEngine.GetActionProcedure() != null) {
                // While an action procedure exists, only the AwaitingTrash and AwaitingCosts
                // states are handled. In any other state the response is dropped without an error,
                // and the later wait reasons are not checked.
                var aProc = mGameSession.TimingEngine.GetActionProcedure();
                if (aProc.ActionProcedureState == ActionProcedureState.AwaitingTrash) {
                    HandleInstallTrashResponse(response);
                }
                else if (aProc.ActionProcedureState == ActionProcedureState.AwaitingCosts) {
                    HandleCostPaymentResponse(response);
                }
            }
            else if (wait.Reason == WaitReason.EffectChoice) {
                HandleEffectChoiceResponse(response);
            }
            else if (wait.Reason == WaitReason.NestedCostDecision) {
                HandleNestedCostDecisionResponse(response);
            }
            else if (wait.Reason == WaitReason.PayNestedCost) {
                // Nested-cost payment shares the cost handler with action procedures. That handler
                // tells the two cases apart by checking the wait reason again.
                HandleCostPaymentResponse(response);
            }
            else if (wait.Reason == WaitReason.PickTargets) {
                HandlePickTargetsResponse(response);
            }
            else if (wait.Reason == WaitReason.Search) {
                HandleSearchResponse(response);
            }
            else if (response is AvailableActionsResponse aaResp) {
                HandleAvailableActionsResponse(aaResp);
            }
            
            else {
                // Reached only when no wait reason matched, no action procedure is running and the
                // response is not an AvailableActionsResponse.
                throw new Exception($"ExecuteResponse: no handler for {response.GetType()}");
            }
        }

        /// <summary>
        /// Turns the chosen instance IDs into card instances in the order the player chose them,
        /// then hands the whole list to the timing engine in one call.
        /// </summary>
        private void HandlePickTargetsResponse(DecisionResponse response) {
            var castResponse = response as ChooseCardsResponse;
            mGameSession.TimingEngine.ChooseTargets(castResponse.ChosenCards.Select(id => 
                mGameSession.GameState.GetInstanceFromId(id)).ToList());
        }

        /// <summary>
        /// An empty selection sends null to PickSearchedCard, meaning no card was taken. More than
        /// one chosen ID makes Single throw.
        /// </summary>
        private void HandleSearchResponse(DecisionResponse response) {
            ChooseCardsResponse castResponse = response as ChooseCardsResponse;
            CardInstance card = null;
            if (castResponse.ChosenCards.Any()) {
                card = mGameSession.GameState.GetInstanceFromId(castResponse.ChosenCards.Single());
            }
            mGameSession.TimingEngine.PickSearchedCard(card);
        }

        /// <summary>
        /// The top entry of the current execution context's stack must be a NestedCostContext. The
        /// asserts stop here if it is missing.
        /// </summary>
        private void HandleNestedCostDecisionResponse(DecisionResponse response) {
            SelectSimpleOptionResponse castResponse = response as SelectSimpleOptionResponse;
            var executionContext = mGameSession.TimingEngine.GetTopExecutionContextOrNull();
            Asserts.NotNull(executionContext);
            Asserts.True(executionContext.ContextStack.Any());
            Asserts.NotNull(castResponse);
            NestedCostContext costContext = executionContext.ContextStack.Last() as NestedCostContext;
            Asserts.NotNull(costContext);
            // Indices below the number of cost options pick an option to pay, and any higher index
            // declines. With two options, 0 and 1 pay and 2 declines.
            var choice = castResponse.ChosenIndices.Single();
            if (choice < costContext.CalculatedNestedCost.CostOptions.Length) {
                mGameSession.TimingEngine.ChooseToPayNestedCost(choice);
                // Choosing an option can leave the engine waiting to pay the nested cost. In that
                // case payment starts at once rather than waiting for another response.
                var waitState = mGameSession.TimingEngine.GetWaitState();
                if (waitState.Reason == WaitReason.PayNestedCost) {
                    mGameSession.TimingEngine.PayUntilInput();
                }
            }
            else {
                mGameSession.TimingEngine.DeclineNestedCost();
            }
        }

        /// <summary>
        /// Only the top of the context stack is examined. An OptionSelectionContext is tried first,
        /// then a ModeSelectionContext, and either one just has its ChoiceIndex set from the first
        /// chosen index before returning.
        /// </summary>
        private void HandleEffectChoiceResponse(DecisionResponse response) {
            var executionContext = mGameSession.TimingEngine.GetTopExecutionContextOrNull();
            if (executionContext.ContextStack.Any()) {
                var optionSelectionContext = executionContext.ContextStack.Last() as OptionSelectionContext;
                if (optionSelectionContext != null) {
                    optionSelectionContext.ChoiceIndex = (response as SelectSimpleOptionResponse).ChosenIndices.First();
                    return;
                }
            }

            if (executionContext.ContextStack.Any()) {
                var modeSelectionContext = executionContext.ContextStack.Last() as ModeSelectionContext;
                if (modeSelectionContext != null) {
                    modeSelectionContext.ChoiceIndex = (response as SelectSimpleOptionResponse).ChosenIndices.First();
                    return;
                }
            }

            // With neither selection context on top, a pending decision must exist. The whole
            // response is then forwarded to it unchanged.
            Asserts.True(mGameSession.TimingEngine.GetCurrentDecision() != null);
            mGameSession.TimingEngine.SubmitDecisionResponse(response);
        }

        private void HandlePsiGameResponse(DecisionResponse response) {
            // A psi game runs CorpDeclare, RunnerDeclare, CorpPay, RunnerPay and then EndPsi, with
            // each response moving the state one step. Responses in None are ignored.
            switch (mGameSession.GameState.PsiState) {
                case PsiState.None:
                    break;
                case PsiState.CorpDeclare: {
                    // Both declare states expect a NumericDecisionResponse holding the secret bid.
                    // Each bid is stored on GameState before the state moves to the next step.
                    var castResponse = response as NumericDecisionResponse;
                    mGameSession.GameState.CorpPsiBid = castResponse.Value;
                    mGameSession.GameState.PsiState = PsiState.RunnerDeclare;
                    break;
                }
                case PsiState.RunnerDeclare: {
                    var castResponse = response as NumericDecisionResponse;
                    mGameSession.GameState.RunnerPsiBid = castResponse.Value;
                    mGameSession.GameState.PsiState = PsiState.CorpPay;
                    break;
                }
                case PsiState.CorpPay: {
                    var castResponse = response as SelectCreditSourcesResponse;
                    // Credits are paid from the sources the Corp chose. Passing the psi source's
                    // ability and card lets the payment be tied to the card that started the psi
                    // game.
                    mGameSession.RulesInterface.PayCreditsFromSources(
                        PlayerSide.Corporation,
                        castResponse.ChosenSources, 
                        mGameSession.GameState.PsiSource.AbilitySource.Ability,
                        mGameSession.GameState.PsiSource.AbilitySource.Data.SourceCard);
                    mGameSession.GameState.PsiState = PsiState.RunnerPay;
                    break;
                }
                case PsiState.RunnerPay: {
                    var castResponse = response as SelectCreditSourcesResponse;
                    mGameSession.RulesInterface.PayCreditsFromSources(
                        PlayerSide.Runner,
                        castResponse.ChosenSources, 
                        mGameSession.GameState.PsiSource.AbilitySource.Ability, 
                        mGameSession.GameState.PsiSource.AbilitySource.Data.SourceCard);
                    // The state is not changed here after the Runner pays. EndPsi is left to
                    // resolve the game and reset it.
                    mGameSession.RulesInterface.EndPsi();
                    break;
                }
            }
        }

        /// <summary>
        /// A trace runs CorpDeclare, CorpPay, RunnerDeclare, RunnerPay and then EndTrace. Unlike
        /// the psi game, the Corp both declares and pays before the Runner declares.
        /// </summary>
        private void HandleTraceResponse(DecisionResponse response) {
            switch (mGameSession.GameState.TraceState) {
                case TraceState.CorpDeclare: {
                    var castResponse = response as NumericDecisionResponse;
                    // The boost is stored and logged at declaration, and the credits for it are
                    // taken in the following pay step.
                    mGameSession.GameState.TraceCorpBoost = castResponse.Value;
                    mGameSession.GameState.TraceState = TraceState.CorpPay;
                    mGameSession.EnqueueGameLogEvent($"Corp boosts trace by {castResponse.Value}");
                    break;
                }
                case TraceState.CorpPay: {
                    var castResponse = response as SelectCreditSourcesResponse;
                    // Credits are paid from the chosen sources on behalf of the trace's source
                    // ability and card.
                    mGameSession.RulesInterface.PayCreditsFromSources(
                        PlayerSide.Corporation,
                        castResponse.ChosenSources, 
                        mGameSession.GameState.TraceSource.AbilitySource.Ability,
                        mGameSession.GameState.TraceSource.AbilitySource.Data.SourceCard);
                    mGameSession.GameState.TraceState = TraceState.RunnerDeclare;
                    break;
                }
                case TraceState.RunnerDeclare: {
                    var castResponse = response as NumericDecisionResponse;
                    mGameSession.GameState.TraceRunnerBoost = castResponse.Value;
                    mGameSession.GameState.TraceState = TraceState.RunnerPay;
                    mGameSession.EnqueueGameLogEvent($"Runner boosts trace by {castResponse.Value}");
                    break;
                }
                case TraceState.RunnerPay: {
                    var castResponse = response as SelectCreditSourcesResponse;
                    mGameSession.RulesInterface.PayCreditsFromSources(
                        PlayerSide.Runner,
                        castResponse.ChosenSources, 
                        mGameSession.GameState.TraceSource.AbilitySource.Ability, 
                        mGameSession.GameState.TraceSource.AbilitySource.Data.SourceCard);
                    // After the Runner pays, EndTrace settles the trace. Responses that arrive in
                    // any other trace state fall through to the default and change nothing.
                    mGameSession.RulesInterface.EndTrace();
                    break;
                }
                default: {
                    break;
                }
            }
        }

        /// <summary>
        /// Discards only the first chosen card per response. The DiscardMade call at the end tells
        /// the timing engine that one discard has happened.
        /// </summary>
        private void HandleEotDiscardResponse(DecisionResponse response) {
            mGameSession.EnqueueGameLogEvent($"{mSide} discards for end of turn");
            CardInstance card = mGameSession.GameState.GetInstanceFromId((response as ChooseCardsResponse).ChosenCards[0]);
            if (mSide == PlayerSide.Corporation) {
                // Before an HQ card goes to Archives, every card in HQ has its
                // RunnerVisibilityOverride cleared.
                foreach (var cardInHand in mGameSession.GameState.HQ.Hand) {
                    cardInHand.RunnerVisibilityOverride = false;
                }
                // The Corp's discard goes to the back of Archives, and the Runner's discard goes
                // to the back of the Heap.
                mGameSession.RulesInterface.MoveCardInstanceToZoneBack(card.InstanceID, CardInstanceZoneType.Archives);
            }
            if (mSide == PlayerSide.Runner) {
                
                mGameSession.RulesInterface.MoveCardInstanceToZoneBack(card.InstanceID, CardInstanceZoneType.Heap);
            }
            mGameSession.TimingEngine.DiscardMade();
        }

        private void HandleMulliganResponse(DecisionResponse response) {
            // Option index 1 means the player takes a mulligan. Any other index keeps the current
            // hand, and MulliganChoiceSubmitted is still called either way.
            if ((response as SelectSimpleOptionResponse).ChosenIndices[0] == 1) {
                var gs = mGameSession.GameState;
                switch (mSide) {
                    case PlayerSide.Corporation: {
                        // Always moves Hand[0] until the hand is empty, so the loop only ends
                        // because MOVE_CARD_INTERNAL takes the card out of the hand.
                        while (gs.HQ.Hand.Count > 0) {
                            mGameSession.RulesInterface.MOVE_CARD_INTERNAL(gs.HQ.Hand[0], CardInstanceZoneType.RnD);
                        }
                        // The returned cards are shuffled back into the deck before a new starting
                        // hand is drawn from it.
                        mGameSession.RulesInterface.Shuffle(CardInstanceZoneType.RnD);
                        mGameSession.RulesInterface.DrawStartingHand(PlayerSide.Corporation);
                        break;
                    }
                    case PlayerSide.Runner: {
                        // Does the same for the Runner: the Grip goes back into the Stack, the
                        // Stack is shuffled, and a new hand is drawn.
                        while (gs.Grip.Count > 0) {
                            mGameSession.RulesInterface.MOVE_CARD_INTERNAL(gs.Grip[0], CardInstanceZoneType.Stack);
                        }
                        mGameSession.RulesInterface.Shuffle(CardInstanceZoneType.Stack);
                        mGameSession.RulesInterface.DrawStartingHand(PlayerSide.Runner);
                        break;
                    }
                }
            }
            mGameSession.TimingEngine.MulliganChoiceSubmitted();
        }

        /// <summary>
        /// Only AvailableActionsResponse is valid while an accessed card waits for the Runner's
        /// action. Any other response type throws.
        /// </summary>
        private void HandleAccessActionResponse(DecisionResponse response) {
            var aaResp = response as AvailableActionsResponse;
            if (aaResp != null) {
                // Returning the card only logs it and ends the access action. Stealing and
                // trashing each start their own timing-engine procedure.
                if (aaResp.ChosenAction.Type == PlayerActionType.ReturnAccessedCard) {
                    mGameSession.EnqueueGameLogEvent("Runner does nothing with accessed card");
                    mGameSession.TimingEngine.AccessActionChosen();
                }
                else if (aaResp.ChosenAction.Type == PlayerActionType.StealAccessedCard) {
                    mGameSession.TimingEngine.BeginSteal();
                }
                else if (aaResp.ChosenAction.Type == PlayerActionType.BasicAccessTrash) {
                    mGameSession.TimingEngine.BeginBasicAccessTrash(mBasicTrash);
                }
                else {
                    // This is an auto-installing card
                    Asserts.True(aaResp.ChosenAction.Type == PlayerActionType.Activate,
                        $"Invalid action type {aaResp.ChosenAction.Type} submitted during access");
                    // An Activate choice goes through the general action handler, which resolves
                    // the card and ability from their IDs.
                    HandleAvailableActionsResponse(aaResp);
                }
            }
            else {
                throw new Exception($"Response type {response.GetType()} doesn't make sense for access action response");
            }
        }

        /// <summary>
        /// Picks the next card to access by one of three methods, counts it against the
        /// random-access budget when it was taken from R&amp;D or HQ, and then starts the access as
        /// a game-invoked effect.
        /// </summary>
        private void HandleChooseAccessResponse(DecisionResponse response) {
            var castResponse = response as ChooseNextAccessResponse;
            if (castResponse != null)
            {
                CardInstance chosenCard = null;
                
                if (castResponse.ChoiceType == NextAccessChoiceType.KnownCard) {
                    // KnownCard names the exact instance by ID, so the Runner chose this card
                    // directly.
                    chosenCard = mGameSession.GameState.GetInstanceFromId(castResponse.KnownCardId);
                    mGameSession.EnqueueGameLogEvent($"Runner accesses {chosenCard.Info.Title}");
                } else if (castResponse.ChoiceType == NextAccessChoiceType.NextHQ) {
                    // The HQ candidates are the hand cards not yet accessed in this access
                    // sequence. One is picked uniformly with the game state's RNG, so the same
                    // card is never accessed twice from HQ.
                    var candidateCards = mGameSession.GameState.HQ.Hand.Where(card => { return !(mGameSession.GameState.AccessedCards.Contains(card)); }).ToList();
                    chosenCard = candidateCards[mGameSession.GameState.RNG.Next(candidateCards.Count)];
                    mGameSession.EnqueueGameLogEvent($"Runner accesses random card from HQ: {chosenCard.Info.Title}");
                } else if (castResponse.ChoiceType == NextAccessChoiceType.NextRnD) {
                    mGameSession.EnqueueGameLogEvent($"Runner accesses next card from R&D");
                    // Scans R&D in deck order and takes the first card not yet accessed. If cards
                    // 0 and 1 were already accessed, card 2 is chosen.
                    for (int i = 0; i < mGameSession.GameState.RnD.Deck.Count; i++) {
                        var card = mGameSession.GameState.RnD.Deck[i];
                        if (!mGameSession.GameState.AccessedCards.Contains(card)) {
                            chosenCard = card;
                            break;
                        }
                    }

                    // Throws when every card in R&D has already been accessed.
                    if (chosenCard == null) {
                        throw new Exception("Somehow we thought we could take more random access cards from R&D than it had.");
                    }
                }

                // Cards still in R&D or in HQ count as a random access, even when they were chosen
                // through KnownCard. Cards in other zones do not touch the count.
                if (mGameSession.GameState.RnD.Deck.Contains(chosenCard) || mGameSession.GameState.HQ.Hand.Contains(chosenCard)) {
                    mGameSession.GameState.RandomAccessesUsed++;
                }

                mGameSession.TimingEngine.CreateGameInvokedEffects(new BeginAccessEffect(chosenCard));
            }
            else {
                throw new Exception($"Response type {response.GetType()} doesn't make sense for choose next access reponse");
            }
        }

        /// <summary>
        /// Rebuilds a full AvailableAction from the ID-based model the client sent, then dispatches
        /// on its type to the matching timing-engine entry point.
        /// </summary>
        private void HandleAvailableActionsResponse(AvailableActionsResponse aaResp) {
            var chosenActionModel = aaResp.ChosenAction;
            CardInstance card1 = mGameSession.GameState.GetInstanceFromId(chosenActionModel.Card1Id);
            CardInstance card2 = mGameSession.GameState.GetInstanceFromId(chosenActionModel.Card2Id);
            Server server = mGameSession.GameState.GetServerByID(chosenActionModel.ServerId);
            // The ability is looked up on card1 by AbilityId, first among its final paid abilities
            // and then among its card rules' paid interrupt abilities. It stays null when card1 is
            // null or neither list has a match.
            Ability ability = card1?.GetFinalPaidAbilities()?.FirstOrDefault(a => a.AbilityId == chosenActionModel.AbilityId) ?? card1?.CardRules
                ?.GetPaidInterruptAbilities()?.FirstOrDefault(a => a.AbilityId == chosenActionModel.AbilityId);
            // An AbilityActivationSourceId of -1 means the action is not tied to an executing
            // ability. Any other value uses the ability the timing engine is executing now,
            // whatever that ID holds.
            AbilityActivation executingAbility = chosenActionModel.AbilityActivationSourceId != -1
                ? mGameSession.TimingEngine.GetExecutingAbilityActivation()
                : null;
            bool isTriggerAction = executingAbility != null;
            AbilityActivation activationPendingTrigger = null;

            // A TriggerId other than -1 names a pending trigger. It is looked up among
            // reaction-window instances when a reaction window is open and among prevention
            // triggers otherwise, and First throws if the ID is not found.
            if (chosenActionModel.TriggerId != -1) {
                if (mGameSession.TimingEngine.InReactionWindow()) {
                    activationPendingTrigger = mGameSession.TimingEngine.GetActivatableReactionWindowInstances()
                        .First(t => t.AbilityActivationId == chosenActionModel.TriggerId);
                }
                else {
                    activationPendingTrigger = mGameSession.TimingEngine.GetPreventionTriggerInstances().First(
                        t => t.AbilityActivationId == chosenActionModel.TriggerId);
                }
            }

            bool inTimingWindow = mGameSession.TimingEngine.InReactionWindow();
            // A card in Cold Storage may appear in a response only while a reaction window is
            // open.
            Asserts.True(card1 == null || card1.Zone != CardInstanceZoneType.ColdStorage || inTimingWindow,
                "Should never be submitting responses involving cards in Cold Storage");
            Asserts.True(card2 == null || card2.Zone != CardInstanceZoneType.ColdStorage || inTimingWindow,
                "Should never be submitting responses involving cards in Cold Storage");
            // The cost modifiers are copied as sent, and the procedures started below apply them
            // when costs are worked out.
            AvailableAction chosenAction = new AvailableAction {
                Type = chosenActionModel.Type,
                Card1 = card1,
                Card2 = card2,
                Server = server,
                Ability = ability,
                AbilityActivationSource = executingAbility,
                DestinationIndex = chosenActionModel.DestinationIndex,
                PendingTrigger = activationPendingTrigger,

                // Cost modifiers
                IgnoreAllCosts = chosenActionModel.IgnoreAllCosts,
                CreditCostModifier = chosenActionModel.CreditCostModifier,
                IgnoreCreditCosts = chosenActionModel.IgnoreCreditCosts,
                IgnoreInstallCosts = chosenActionModel.IgnoreInstallCosts,
                IgnoreAdditionalCosts = chosenActionModel.IgnoreAdditionalCosts
            };

            switch (chosenAction.Type) {
                case PlayerActionType.ClickToDraw: {
                    mGameSession.EnqueueGameLogEvent($"[C] {mSide} draws (Basic)");
                    // Both sides' draw abilities are passed in, and the timing engine uses mSide
                    // to pick the right one.
                    mGameSession.TimingEngine.BeginBasicDraw(chosenAction, mSide, mBasicAction_CorpDraw, mBasicAction_RunnerDraw);
                    break;
                }
                case PlayerActionType.Wish: {
                    mGameSession.EnqueueGameLogEvent($"*** {mSide} wishes");
                    mGameSession.TimingEngine.BeginWish(chosenAction, mSide, mBasicAction_CorpWish, mBasicAction_RunnerWish);
                    break;
                }
                // Clicking for a credit is settled right here, without an action procedure. It
                // spends one click, gains one credit, records the action in the turn history and
                // then tells the timing engine an action was taken.
                case PlayerActionType.ClickForCredit: {
                    mGameSession.EnqueueGameLogEvent($"[C] {mSide} gains a credit (Basic)");
                    mGameSession.RulesInterface.SpendClicks(mSide, 1);
                    mGameSession.RulesInterface.GainCredits(mSide, 1);
                    mGameSession.GameState.TurnHistory.AddActionTakenRecord(chosenAction);
                    mGameSession.TimingEngine.ActionTaken();
                    break;
                }
                case PlayerActionType.Purge: {
                    mGameSession.EnqueueGameLogEvent("[C][C][C] Corp purges virus counters (Basic)");
                    mGameSession.TimingEngine.BeginBasicPurge(chosenAction, mBasicAction_PurgeVirusCounters);
                    break;
                }
                case PlayerActionType.ShakeTag: {
                    mGameSession.EnqueueGameLogEvent("[C] Runner loses tag (Basic)");
                    mGameSession.TimingEngine.BeginBasicShakeTag(chosenAction, mBasicAction_ShakeTag);
                    break;
                }
                case PlayerActionType.TagTrash: {
                    mGameSession.EnqueueGameLogEvent($"[C] Corp trashes {chosenAction.Card1.Info.Title} (Basic)");
                    mGameSession.TimingEngine.BeginBasicTagTrash(chosenAction, mBasicAction_TagTrash);
                    break;
                }
                case PlayerActionType.InstallRunner: {
                    mGameSession.TimingEngine.BeginRunnerInstall(chosenAction);
                    break;
                }
                case PlayerActionType.InstallCorp: {
                    if (chosenAction.Card1.Info.Type == CardType.ICE) {
                        mGameSession.TimingEngine.BeginIceInstall(chosenAction);
                    }
                    else {
                        mGameSession.TimingEngine.BeginServerInstall(chosenAction);
                    }
                    break;
                }
                case PlayerActionType.Run: {
                    // The run is recorded in the turn history only after its initiation has begun.
                    mGameSession.TimingEngine.BeginRunInitiation(chosenAction);
                    mGameSession.GameState.TurnHistory.AddActionTakenRecord(chosenAction);
                    break;
                }
                // Passing priority means different things. In a reaction window, -1 tells the
                // engine to resolve no further ability. With no executing ability it is an
                // ordinary pass. Otherwise the pass is handed back to the ability in progress
                // through RtaChosen.
                case PlayerActionType.PassPriority: {
                    if (mGameSession.TimingEngine.InReactionWindow()) {
                        mGameSession.TimingEngine.PickNextAbilityToResolve(-1);
                    }
                    else if (!isTriggerAction) {
                        OnPassPriority();
                    }
                    else if (chosenAction.AbilityActivationSource != null) {
                        mGameSession.TimingEngine.RtaChosen(chosenAction);
                    }
                    break;
                }
                // Unlike PassPriority, passing a prevention window has only one meaning, so it
                // always goes to OnPassPreventionWindow.
                case PlayerActionType.PassPrevention: {
                    OnPassPreventionWindow();
                    break;
                }
                case PlayerActionType.PlayEventOrOp: {
                    mGameSession.TimingEngine.BeginPlayEventOrOp(chosenAction, mSide);
                    break;
                }
                case PlayerActionType.Advance: {
                    mGameSession.TimingEngine.BeginAdvance(chosenAction, mSide);
                    break;
                }
                case PlayerActionType.Activate: {
                    mGameSession.TimingEngine.BeginActivate(chosenAction, mSide);
                    break;
                }
                case PlayerActionType.Rez: {
                    mGameSession.TimingEngine.BeginRez(chosenAction, mSide);
                    break;
                }
                case PlayerActionType.Score: {
                    mGameSession.TimingEngine.BeginScore(chosenAction, mSide);
                    break;
                }
                case PlayerActionType.SelectTrigger: {
                    // The trigger to resolve is chosen by the TriggerId from the response model,
                    // not by the looked-up PendingTrigger.
                    mGameSession.TimingEngine.PickNextAbilityToResolve(aaResp.ChosenAction.TriggerId);
                    break;
                }
                case PlayerActionType.AutoPump: {
                    // The auto options only record a card on the session. Nothing is started here,
                    // and AutoPumpAndBreak sets both fields to the same card.
                    mGameSession.AutoPumpCard = chosenAction.Card1;
                    break;
                }
                case PlayerActionType.AutoBreak: {
                    mGameSession.AutoBreakCard = chosenAction.Card1;
                    break;
                }
                case PlayerActionType.AutoPumpAndBreak: {
                    mGameSession.AutoPumpCard = chosenAction.Card1;
                    mGameSession.AutoBreakCard = chosenAction.Card1;
                    break;
                }
                default: {
                    // Any action type not listed above throws rather than being ignored.
                    throw new Exception($"ExecuteResponse: no handler for AvailableActionsResponse type {chosenAction.Type}");
                }
            }
        }

        /// <summary>
        /// Handles the cards the player chose to trash as part of an install. Which branch runs
        /// depends on what is being installed: ICE, a non-ICE card going into a server, or a
        /// program.
        /// </summary>
        private void HandleInstallTrashResponse(DecisionResponse response) {
            ActionProcedure actionProcedure = mGameSession.TimingEngine.GetActionProcedure();
            AvailableAction pendingAction = actionProcedure.PendingAction;
            
            // If we're installing ICE and trashed ICE is a valid target, ninja-install
            if (pendingAction.Card1.Info.Type == CardType.ICE) {
                var trashedCards = (response as ChooseCardsResponse).ChosenCards.Select(id =>
                    mGameSession.GameState.GetInstanceFromId(id)).ToList();
                if (trashedCards.Any()) {
                    // The destination index is shifted down by the number of trashed ICE that sat
                    // before it, and this has to happen while those ICE are still in the server
                    // list. With destination 3 and trashed ICE at positions 0 and 4, only position
                    // 0 counts, so the destination becomes 2.
                    if (pendingAction.DestinationIndex != -1) {
                        int numBefore = 0;
                        foreach (var trashedCard in trashedCards) {
                            if (pendingAction.Server.Ice.IndexOf(trashedCard) < pendingAction.DestinationIndex) {
                                numBefore++;
                            }
                        }
                        pendingAction.DestinationIndex -= numBefore;
                    }
                    
                    // The ICE is trashed right away and also recorded in PendingInstallTrashes on
                    // the procedure.
                    mGameSession.RulesInterface.TrashCardsDirect(trashedCards, null, reason: TrashReason.CorpInstall);
                    actionProcedure.PendingInstallTrashes.AddRange(trashedCards);
                }

                // The install cost is worked out only after the trash, so it sees the server as it
                // stands without the trashed ICE. The procedure then moves to AwaitingCosts and
                // payment starts.
                var iceCost = mGameSession.GameState.GetIceInstallActionCost(pendingAction, pendingAction.Server);
                mGameSession.TimingEngine.SetPendingCosts(ref iceCost, actionProcedure);
                actionProcedure.ActionProcedureState = ActionProcedureState.AwaitingCosts;
                mGameSession.TimingEngine.PayUntilInput();
            }
            // Standard install trash
            else if (pendingAction.Server != null && pendingAction.Card1.Info.Type != CardType.ICE) {
                // For non-ICE server installs, the chosen cards are added to whatever
                // PendingInstallTrashes already holds, and the whole list is trashed.
                var trashedCards = (response as ChooseCardsResponse).ChosenCards.Select(id =>
                    mGameSession.GameState.GetInstanceFromId(id));
                foreach (var trashedCard in trashedCards) {
                    actionProcedure.PendingInstallTrashes.Add(trashedCard);
                }
                mGameSession.RulesInterface.TrashCardsDirect(actionProcedure.PendingInstallTrashes, null, reason: TrashReason.CorpInstall);
                actionProcedure.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            }
            else if (pendingAction.Card1.IsProgram) {
                // This branch is reached only by a program with no target server set. SetElements
                // replaces the pending trash list with the chosen cards before they are trashed
                // with reason RunnerInstall.
                var trashedCards = (response as ChooseCardsResponse).ChosenCards.Select(id =>
                    mGameSession.GameState.GetInstanceFromId(id)).ToList();
                
                actionProcedure.PendingInstallTrashes.SetElements(trashedCards);
                mGameSession.RulesInterface.TrashCardsDirect(actionProcedure.PendingInstallTrashes, null, reason: TrashReason.RunnerInstall);
                actionProcedure.ActionProcedureState = ActionProcedureState.AwaitingCosts;
                mGameSession.TimingEngine.PayUntilInput();
            }
        }

        /// <summary>
        /// Takes one response toward the pending costs, then calls PayUntilInput so the engine pays
        /// what it can until it needs the next answer.
        /// </summary>
        private void HandleCostPaymentResponse(DecisionResponse response) {
            ActionProcedure actionProcedure = mGameSession.TimingEngine.GetActionProcedure();

            // An X cost is asked for first. The chosen value is added to the credit cost and
            // stored as X, and the flag is cleared so the next response is read as a payment. A
            // base of 2 credits with X = 3 becomes 5.
            if (mGameSession.TimingEngine.PendingCosts.XCredits) {
                var numericResponse = response as NumericDecisionResponse;
                mGameSession.TimingEngine.PendingCosts.XCredits = false;
                mGameSession.TimingEngine.PendingCosts.Credits += numericResponse.Value;
                mGameSession.TimingEngine.X = numericResponse.Value;
                mGameSession.TimingEngine.PayUntilInput();
            }    
            else if (response is SelectCreditSourcesResponse castResponse) {
                // A credit-sources response covers the whole credit cost, so the pending credit
                // amount is set to zero before the chosen sources are charged.
                mGameSession.TimingEngine.PendingCosts.Credits = 0;
                Ability ability = null;
                CardInstance card = null;
                // The payment is tied to an ability and card: the executing ability for a nested
                // cost, or the pending action's ability and card1 for an Activate action. In any
                // other case both stay null.
                if (mGameSession.TimingEngine.GetWaitState()?.Reason == WaitReason.PayNestedCost) {
                    var effectPayingCost = mGameSession.TimingEngine.GetExecutingAbilityActivation();
                    ability = effectPayingCost?.Ability;
                    card = effectPayingCost?.Data.SourceCard;
                }
                else if (actionProcedure.PendingAction?.Type == PlayerActionType.Activate) {
                    ability = actionProcedure.PendingAction.Ability;
                    card = actionProcedure.PendingAction.Card1;
                }

                // The payer is the player the current request asked, not necessarily mSide.
                mGameSession.RulesInterface.PayCreditsFromSources(mGameSession.GetCurrentRequest().DecidingPlayer, 
                    castResponse.ChosenSources, ability, card);
            }
            else if (response is ChooseCardsResponse cardResponse) {
                AbilityActivation effectPayingCost = null;
                if (mGameSession.TimingEngine.GetWaitState().Reason == WaitReason.PayNestedCost) {
                    effectPayingCost = mGameSession.TimingEngine.GetExecutingAbilityActivation();
                }
                // Effect costs are paid one at a time from the front of the list. The first
                // entry's function turns the chosen cards into effects, and each effect is
                // initialised against the cost context's source card and then activated.
                var ctx = mGameSession.TimingEngine.CreateEffectCostContextForPendingActionOrAbilityInProgress(effectPayingCost?.Data);
                var cards = cardResponse.ChosenCards.Select(id => mGameSession.GameState.GetInstanceFromId(id)).ToList();
                var nextEffects = mGameSession.TimingEngine.PendingCosts.EffectCosts[0].EffectsFunc.Invoke(ctx, cards);
                foreach (var effect in nextEffects) {
                    effect.Initialize(mGameSession, ctx.SourceCard, effectPayingCost);
                    // Any trash made to pay a cost is given reason Cost, whatever reason its
                    // function set.
                    if (effect is TrashEffect) {
                        (effect as TrashEffect).mReason = TrashReason.Cost;
                    }
                    effect.OnActivate();
                }
                // Removing the settled entry lets the next response pay the next effect cost in
                // the list.
                mGameSession.TimingEngine.PendingCosts.EffectCosts.RemoveAt(0);
            } 
            else {
                Asserts.Fail("No handler for cost response type: " + response.GetType());
            }
            
            mGameSession.TimingEngine.PayUntilInput();
        }

        /// <summary>
        /// Public entry point for an ordinary priority pass. It is also reached from the
        /// PassPriority action when no reaction window or executing ability applies.
        /// </summary>
        public void OnPassPriority() {
            mGameSession.TimingEngine.PassPriority();
        }

        public void OnPassPreventionWindow() {
            mGameSession.TimingEngine.PassPreventionWindow();
        }

        /// <summary>
        /// JackOut ends the run and Continue goes on with it. Any other choice value does nothing.
        /// </summary>
        public void HandleJackOutOrContinueResponse(DecisionResponse response) {
            var jackOutDecision = (response as JackOutOrContinueDecisionResponse).Choice;
            if (jackOutDecision == JackOutDecision.JackOut) {
                mGameSession.EnqueueGameLogEvent($"Runner jacks out");
                mGameSession.TimingEngine.JackOut();                
            } 
            else if (jackOutDecision == JackOutDecision.Continue) {
                mGameSession.EnqueueGameLogEvent($"Runner continues");
                mGameSession.TimingEngine.ContinueRun();
            }
        }
    }
}
