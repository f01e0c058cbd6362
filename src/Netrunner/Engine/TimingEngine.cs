using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Cards;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
    public class TimingEngine
    {
        /// <summary>
        /// The rules stack. The last element is the top, the only machine Update advances; queries
        /// search it from the end. A Match sits at the bottom, and EndGame pops everything down to
        /// it.
        /// </summary>
        List<RulesStateMachine> mStateStack = new List<RulesStateMachine>();
        /// <summary>
        /// Triggers fired since the last Checkpoint. Checkpoint takes the whole list, replaces it
        /// with an empty one and wraps the taken triggers in a ReactionWindow.
        /// TryToAddStaticTriggerActivation and IsAbilityActive also read it, to avoid duplicate
        /// instances and to keep pending trash triggers active.
        /// </summary>
        List<AbilityActivation> mWaitingTriggers = new List<AbilityActivation>();

        /// <summary>
        /// Session, rules interface and game state this engine reads and changes; Convert reassigns
        /// all three on the target engine.
        /// </summary>
        private GameSession mGameSession;
        private CRulesInterface mRulesInterface;
        private CGameState mGameState;

        /// <summary>
        /// When true, PrintIndented writes stack pushes, pops and trigger notes to the console,
        /// indented four spaces per stack level.
        /// </summary>
        private bool mLogStackChangesToConsole = false;

        //YUCK. Used to enforce certain things that depend on whether we're a basic action or not.
        public Costs PendingCosts;

        //Yuck yuck yuck. this is needed to grab X for Basic actions
        public int X = 0;
        
        /// <summary>
        /// Set by FinalizePlayEventOrOp when a card of the Current subtype is played. The next
        /// Checkpoint keeps this card, trashes any other current in the event/operation play zone,
        /// and clears the field.
        /// </summary>
        public CardInstance NewCurrent;
        /// <summary>
        /// When set, the next Checkpoint trashes the current in the play zone and clears the flag.
        /// Checkpoint asserts that it is never set together with NewCurrent.
        /// </summary>
        public bool TrashCurrentDueToAgendaScoreOrSteal;
        /// <summary>
        /// Read by the end-of-action-phase turn states: when true, that turn skips the discard
        /// state, opens the pre-end-of-turn paid window instead, and the flag is reset to false.
        /// </summary>
        public bool SkipDiscard = false;

        /// <summary>
        /// Only stores its collaborators and pushes nothing. StartMatch must run before Update or
        /// any query, because most queries call Last() on the stack, which throws on an empty list.
        /// </summary>
        public TimingEngine(CRulesInterface rulesInterface, CGameState gameState, GameSession gameSession)
        {
            mRulesInterface = rulesInterface;
            mGameState = gameState;
            mGameSession = gameSession;
        }

        #region Game state queries

        /// <summary>
        /// Returns the live stack list itself, so any change a caller makes to it changes engine
        /// state.
        /// </summary>
        public List<RulesStateMachine> DEBUG_GetStateStack()
        {
            return mStateStack;
        }

        /// <summary>
        /// Throws if the stack is empty. Returns null when the top machine is not an
        /// ExecutionContext, or when its top sub-context is missing or is not an
        /// InstructionContext.
        /// </summary>
        private InstructionContext GetCurrentInstructionContextOrNull()
        {
            var executionContext = mStateStack.Last() as ExecutionContext;
            return executionContext?.ContextStack.LastOrDefault() as InstructionContext;
        }

        /// <summary>
        /// Uses LastOrDefault, so an empty stack gives null rather than throwing.
        /// </summary>
        public ExecutionContext GetTopExecutionContextOrNull()
        {
            return mStateStack.LastOrDefault() as ExecutionContext;
        }

        /// <summary>
        /// A decision exists only when the top machine is an ExecutionContext whose top sub-context
        /// is an InstructionContext in AwaitingChoices. Any other top, including an interrupt or
        /// reaction window above the context, gives null.
        /// </summary>
        public DecisionRequest GetCurrentDecision()
        {
            var executionContext = mStateStack.Last() as ExecutionContext;
            if (executionContext != null)
            {
                var instructionContext = executionContext.ContextStack.Last() as InstructionContext;
                if (instructionContext != null && instructionContext.CurrentInstructionState == InstructionState.AwaitingChoices)
                {
                    return instructionContext.CurrentDecision;
                }
            }

            return null;
        }

        /// <summary>
        /// Expects the top of the stack to be an execution context that is running an instruction,
        /// because the lookup result is dereferenced without a check. The list is filled by
        /// ExecuteCurrentInstruction and cleared by RtaChosen.
        /// </summary>
        public List<AvailableAction> GetResolutionTimeActions()
        {
            return GetCurrentInstructionContextOrNull().ResolutionTimeActions;
        }

        /// <summary>
        /// Same precondition as GetResolutionTimeActions; the prompt comes from the instruction
        /// definition when its RTAs are built.
        /// </summary>
        public string GetResolutionTimeActionsPrompt()
        {
            return GetCurrentInstructionContextOrNull().ResolutionTimeActionsPrompt;
        }

        /// <summary>
        /// First imminent effect of the instruction held by the topmost interrupt window; the list
        /// must have at least one entry.
        /// </summary>
        public RulesEffect GetImminentInstructionForInterruption()
        {
            return GetImminentEffects()[0];
        }

        /// <summary>
        /// Unlike most queries, this one finds the topmost InterruptWindow anywhere in the stack,
        /// not only on top, so it still works while a trigger elevated from that window is
        /// executing above it. The effects come from the execution context the window was opened
        /// for in ReplacementAndInterrupts. The result is null if that context's top sub-context is
        /// not an InstructionContext.
        /// </summary>
        public List<RulesEffect> GetImminentEffects()
        {
            var interruptWindow = GetTopmostStateMachineOfType<InterruptWindow>();
            Asserts.True(interruptWindow != null, "GetImminentEffects assumes an interrupt window is active");
            return (interruptWindow.ExecutionContext?.ContextStack.LastOrDefault() as InstructionContext)?.ImminentEffects;
        }

        /// <summary>
        /// Asserts that at most one effect of type T is imminent, and returns null when there is
        /// none.
        /// </summary>
        public T FindImminentEffect<T>() where T : RulesEffect
        {
            Asserts.True(GetImminentEffects().Count(ie => ie is T) <= 1, "Shouldn't have multiple effects of the same type imminent");
            return (T) GetImminentEffects().FirstOrDefault(ie => ie is T);
        }

        /// <summary>
        /// Requires an ExecutionContext on top; GetCurrentStateMachine asserts this.
        /// </summary>
        public AbilityActivation GetExecutingAbilityActivation()
        {
            return GetCurrentStateMachine<ExecutionContext>().AbilityActivation;
        }

        /// <summary>
        /// Requires the top execution context's top sub-context to be a NestedCostContext, which is
        /// the case from UpdateInstructionContext creating it until UpdateExecutionContext removes
        /// it.
        /// </summary>
        public NestedCost GetNestedCostForCurrentInstruction()
        {
            var nestedCostContext = GetCurrentStateMachine<ExecutionContext>().ContextStack.Last() as NestedCostContext;
            Asserts.NotNull(nestedCostContext);
            return nestedCostContext.CalculatedNestedCost;
        }

        /// <summary>
        /// None when no Turn is on the stack, which holds during the match setup and mulligan
        /// states.
        /// </summary>
        public PlayerSide GetActivePlayer()
        {
            return GetCurrentTurn()?.ActivePlayer ?? PlayerSide.None;
        }

        public Turn GetCurrentTurn()
        {
            return GetTopmostStateMachineOfType<Turn>();
        }

        /// <summary>
        /// Priority exists only while a PaidAbilityWindow is on top and has finished its pending
        /// checkpoint; GetWaitState maps the result to the active player or the opponent.
        /// </summary>
        public PriorityState GetPriorityState()
        {
            var maybePaw = mStateStack.Last() as PaidAbilityWindow;
            if (maybePaw != null && !maybePaw.NeedsCheckpoint)
            {
                return maybePaw.State;
            }

            return PriorityState.None;
        }

        /// <summary>
        /// A click is owed only while an ActionWindow is on top and no action has been taken in it.
        /// ActionTaken sets the flag, after which Update pops the window.
        /// </summary>
        public PlayerSide GetClickPlayer()
        {
            var maybeactionWindow = mStateStack.Last() as ActionWindow;
            if (maybeactionWindow != null && !maybeactionWindow.ActionTaken)
            {
                return GetActivePlayer();
            }

            return PlayerSide.None;
        }

        public bool InReactionWindow()
        {
            return mStateStack.Last() is ReactionWindow;
        }

        public bool InActionWindow()
        {
            return mStateStack.Last() is ActionWindow;
        }

        /// <summary>
        /// Requires a ReactionWindow on top.
        /// </summary>
        public List<AbilityActivation> GetActivatableReactionWindowInstances()
        {
            return GetCurrentStateMachine<ReactionWindow>().GetActivatableInstancesForPriorityPlayer();
        }

        /// <summary>
        /// None when the top machine is not a ReactionWindow.
        /// </summary>
        public PlayerSide GetReactionPriorityPlayer()
        {
            var top = mStateStack.Last() as ReactionWindow;
            if (top != null)
            {
                return top.GetPriorityPlayer();
            }

            return PlayerSide.None;
        }

        /// <summary>
        /// Returns the window's live list, so removing entries from it changes which triggers the
        /// window still offers.
        /// </summary>
        public List<AbilityActivation> GetPreventionTriggerInstances()
        {
            return GetCurrentStateMachine<InterruptWindow>().PendingTriggers;
        }

        /// <summary>
        /// Assumes a Match is on the stack; GetTopmostStateMachineOfType would return null
        /// otherwise.
        /// </summary>
        public MatchState GetMatchState()
        {
            return GetTopmostStateMachineOfType<Match>().State;
        }

        public MatchEndReason GetMatchEndReason()
        {
            return GetTopmostStateMachineOfType<Match>().MatchEndReason;
        }

        public PlayerSide GetMatchWinner()
        {
            return GetTopmostStateMachineOfType<Match>().Winner;
        }

        public TurnState GetTurnState()
        {
            return GetCurrentTurn()?.State ?? TurnState.None;
        }

        /// <summary>
        /// A discard is owed only while a Turn is the top machine and its AwaitingDiscard flag is
        /// set. Update sets that flag in the discard states and DiscardMade clears it.
        /// </summary>
        public PlayerSide GetDiscardPlayer()
        {
            var turn = mStateStack.Last() as Turn;
            if (turn == null || !turn.AwaitingDiscard) return PlayerSide.None;
            return turn.ActivePlayer;
        }

        /// <summary>
        /// ExecuteRunStep sets this flag at the Movement_JackOut step, and JackOut or ContinueRun
        /// clears it.
        /// </summary>
        public bool IsAwaitingJackOutDecision()
        {
            var maybeRun = mStateStack.Last() as Run;
            return maybeRun != null && maybeRun.AwaitingJackOutDecision;
        }

        /// <summary>
        /// None when no run is on the stack.
        /// </summary>
        public RunState GetRunState()
        {
            return GetTopmostStateMachineOfType<Run>()?.CurrentStep ?? RunState.None;
        }

        public Run GetTopRunStructureOrNull()
        {
            return GetTopmostStateMachineOfType<Run>();
        }

        /// <summary>
        /// None when no encounter is on the stack.
        /// </summary>
        public EncounterState GetPlaceholderEncounterState()
        {
            var enc = GetTopmostStateMachineOfType<Encounter>();
            if (enc != null)
                return enc.State;
            return EncounterState.None;
        }

        /// <summary>
        /// Reports ice only during the two approach steps. The ice a run meets is
        /// Ice[IceRemainingInRun - 1], so approach starts at the end of the list: with three ice
        /// and IceRemainingInRun 3 the approached ice is Ice[2]; after the move step lowers the
        /// count to 2 it is Ice[1].
        /// </summary>
        public CardInstance GetApproachedIce()
        {
            var run = GetTopmostStateMachineOfType<Run>();
            if (run == null)
                return null;
            var step = run.CurrentStep;

            if (step == RunState.ApproachIce_Trigger_ApproachIce ||
                step == RunState.ApproachIce_Window_RezIce)
            {
                return run.CurrentTarget.Ice[mGameState.IceRemainingInRun - 1];
            }

            return null;
        }

        /// <summary>
        /// Null when no encounter is on the stack.
        /// </summary>
        public CardInstance GetEncounteredIce()
        {
            var enc = GetTopmostStateMachineOfType<Encounter>();
            if (enc == null)
                return null;
            return enc.EncounteredIce;
        }

        public Server GetRunServer()
        {
            return GetTopmostStateMachineOfType<Run>()?.CurrentTarget;
        }

        public IndividualCardAccess GetCurrentAccessStructure()
        {
            return GetTopmostStateMachineOfType<IndividualCardAccess>();
        }

        /// <summary>
        /// One entry per final subroutine of the encountered ice, in order, true when broken. The
        /// positions match the index BreakSubroutine takes. Null when there is no encounter.
        /// </summary>
        public List<bool> GetBrokenSubroutines()
        {
            var maybeEncounter = GetTopmostStateMachineOfType<Encounter>();
            if (maybeEncounter == null)
                return null;

            List<bool> ret = new List<bool>();
            foreach (var sub in maybeEncounter.EncounteredIce.GetFinalSubroutines())
            {
                ret.Add(maybeEncounter.BrokenSubroutines.Contains(sub));
            }

            return ret;
        }

        /// <summary>
        /// Null when no individual access is on the stack.
        /// </summary>
        public CardInstance GetAccessedCard()
        {
            var maybeAccessStructure = GetTopmostStateMachineOfType<IndividualCardAccess>();
            if (maybeAccessStructure != null)
                return maybeAccessStructure.Card;

            return null;
        }

        /// <summary>
        /// Null when no breach is on the stack; the list grows in BeginCardAccess.
        /// </summary>
        public List<CardInstance> GetAllAccessedCards()
        {
            return GetTopmostStateMachineOfType<Breach>()?.CardsAccessed;
        }

        public Server GetBreachedServer()
        {
            return GetTopmostStateMachineOfType<Breach>()?.Server;
        }
        
        /// <summary>
        /// False when no breach is on the stack.
        /// </summary>
        public bool CanAccessRootInCurrentBreach()
        {
            return GetTopmostStateMachineOfType<Breach>()?.IncludeRoot ?? false;
        }

        /// <summary>
        /// Searches from the top for the nearest execution context running a Subroutine ability and
        /// returns its SubroutineIndex, the position the encounter assigned when it built the
        /// subroutine window. Returns -1 when no subroutine is resolving.
        /// </summary>
        public int GetResolvingSubroutineIndex()
        {
            return (mStateStack.LastOrDefault(s => (s as ExecutionContext)?.AbilityActivation?.Ability?.AbilityType == AbilityType.Subroutine)
                as ExecutionContext)
                ?.AbilityActivation?.SubroutineIndex ?? -1;
        }

        /// <summary>
        /// Scans the whole stack for execution contexts whose activation holds searched cards. One
        /// gives that list, none gives a new empty list, and more than one throws.
        /// </summary>
        public IReadOnlyList<CardInstance> GetSearchedCards()
        {
            var searchersInPlay = mStateStack.Where(
                s => (s as ExecutionContext)?.AbilityActivation.Data.SearchedCards.Any() == true).Cast<ExecutionContext>().ToList();

            if (searchersInPlay.Count == 1)
            {
                return searchersInPlay[0].AbilityActivation.Data.SearchedCards;
            }

            if (searchersInPlay.Count > 1)
                throw new Exception("Two searches active at once. This means we need to get more careful with set-aside states");

            return new List<CardInstance>();
        }

        /// <summary>
        /// Filters SearchCardPool through SearchParams.FilterFunc with the top execution context's
        /// invocation data, so both the search state and an execution context on top are required.
        /// </summary>
        public List<CardInstance> GetSearchCandidates()
        {
            ExecutionContext ec = GetCurrentStateMachine<ExecutionContext>();
            return mGameState.SearchCardPool.Where(card => mGameState.SearchParams.FilterFunc(ec.AbilityActivation.Data, card)).ToList();
        }

        /// <summary>
        /// Empty set when there is no breach or the breach has no server.
        /// </summary>
        public HashSet<CardInstance> GetCardsAccessibleInCurrentBreach()
        {
            var breach = GetTopmostStateMachineOfType<Breach>();
            if (breach != null && breach.Server != null)
            {
                return breach.Server.GetAccessibleCards();
            }

            return new HashSet<CardInstance>();
        }

        /// <summary>
        /// Rezzing non-ice is allowed outside any run, and in a run only during the approach-ice
        /// rez window and the second movement paid window.
        /// </summary>
        public bool CurrentWindowAllowsNonIceRez()
        {
            return GetRunState() == RunState.None ||
                   GetRunState() == RunState.ApproachIce_Window_RezIce ||
                   GetRunState() == RunState.Movement_PaidAbility2;
        }

        /// <summary>
        /// Access ends when any of three limits is met: the accessible-card maximum, the access
        /// count in TotalNumberOfAccesses, or every accessible card already accessed. For example,
        /// with TotalNumberOfAccesses 2, the second access ends it. An empty accessible set is a
        /// subset of any list, so a breach with nothing to access ends at once. Requires a Breach
        /// on top.
        /// </summary>
        public bool IsAccessFinished()
        {
            IReadOnlyList<CardInstance> accessedCards = GetAllAccessedCards();
            if (mGameState.GetAccessibleCardMaximum().HasValue)
            {
                if (accessedCards.Count >= mGameState.GetAccessibleCardMaximum().Value)
                    return true;
            }

            if (accessedCards.Count >= mGameState.TotalNumberOfAccesses)
                return true;

            if (GetCurrentStateMachine<Breach>().Server.GetAccessibleCards().IsSubsetOf(accessedCards))
                return true;

            return false;
        }

        /// <summary>
        /// Decides whether Update may resolve the first activatable trigger without asking. This
        /// holds for a single mandatory trigger, for every subroutine window, or when all triggers
        /// are mandatory and are either batched or share one non-None AutoTriggerStep. An empty
        /// list gives false.
        /// </summary>
        private bool CanAutomaticallyPickFirstTrigger(ReactionWindow reactionWindow, List<AbilityActivation> instances)
        {
            if (instances.Count == 0)
                return false;

            bool singleMandatory = instances.Count == 1 && !instances[0].Optional;
            bool isSubroutineWindow = reactionWindow.IsSubroutineWindow;
            bool allMandatory = instances.All(instance => !instance.Optional);
            bool sameSourceCard = instances.All(instance => instance.Data.SourceCard == instances[0].Data.SourceCard);
            // For non-persistent abilities, follows DelayedTriggerCreationData back to the ability
            // that created the delayed trigger, so delayed triggers created by one ability count
            // as the same root ability.
            bool sameRootAbility = instances.Select(instance =>
            {
                Ability ability = instance.Ability;
                if (!ability.IsPersistentAbility)
                {
                    while (ability.DelayedTriggerCreationData != null)
                    {
                        ability = ability.DelayedTriggerCreationData.SourceAbility;
                    }
                }
                return ability;
            }).Distinct().Count() == 1;
            // Batched: every trigger comes from one source card and one root ability, and the
            // first ability allows batching. For example, two mandatory triggers of one batching
            // ability on one card are resolved without asking, but not if either is optional.
            bool batched = sameSourceCard && sameRootAbility && instances[0].Ability.BatchMultipleTriggers;
            bool sameAutoTriggerStep = instances[0].Ability.AutoTriggerStep != AutoTriggerStep.None &&
                                       instances.All(instance => instance.Ability.AutoTriggerStep == instances[0].Ability.AutoTriggerStep);
            bool autoPickable = allMandatory && (batched || sameAutoTriggerStep);
            return singleMandatory || isSubroutineWindow || autoPickable;
        }

        /// <summary>
        /// Checks run in order: a false OnlyActiveIfFunc vetoes every later reason, even
        /// IsAlwaysActive. After that, any one of the listed reasons makes the ability active: the
        /// card itself is active, the card is being accessed, the card is in its always-active
        /// zone, a stolen agenda is in the score pile, certain trigger types, always-active
        /// abilities, or subroutines.
        /// </summary>
        public bool IsAbilityActive(CardInstance card, Ability ability)
        {
            if (ability.OnlyActiveIfFunc != null && !ability.OnlyActiveIfFunc(card))
                return false;
            if (card.IsActive)
                return true;
            if (ability.Triggers.Contains(EventTrigger.OnAccessed) && GetAccessedCard() == card)
                return true;
            if (ability.AlwaysActiveInZone != CardInstanceZoneType.None && ability.AlwaysActiveInZone == card.Zone)
                return true;
            if (ability.Triggers.Contains(EventTrigger.OnStolen) && card.Zone == CardInstanceZoneType.RunnerScorePile)
                return true;
            if (ability.Triggers.Contains(EventTrigger.OnTrashed))
                return true;
            if (ability.Triggers.Contains(EventTrigger.OnCardUninstalled))
                return true;
            if (ability.IsAlwaysActive)
                return true;
            if (ability.AbilityType == AbilityType.Subroutine)
                return true;

            // Reached only by abilities without OnTrashed, since those returned above. An
            // OnOtherTrashed ability stays active while an instance of it is already in a reaction
            // window on the stack, or is waiting, as long as some ReactionWindow exists on the
            // stack.
            if (ability.Triggers.Contains(EventTrigger.OnTrashed) || ability.Triggers.Contains(EventTrigger.OnOtherTrashed))
            {
                foreach (var sm in mStateStack)
                {
                    var reactionWindow = sm as ReactionWindow;
                    if (reactionWindow != null)
                    {
                        if (reactionWindow.GetAllInstances().Any(abilityActivation => abilityActivation.Ability == ability))
                            return true;
                        if (mWaitingTriggers.Any(abilityActivation => abilityActivation.Ability == ability))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the source card and ability for effect costs from whichever machine is on top: the
        /// pending action of an ActionProcedure, or the activation of an ExecutionContext. With
        /// neither on top, both are null.
        /// </summary>
        public Costs.EffectCostContext CreateEffectCostContextForPendingActionOrAbilityInProgress(AbilityInvocationData nestedCostAbilityInvocationData)
        {
            CardInstance sourceCard = null;
            Ability sourceAbility = null;

            var actionProcedure = mStateStack.LastOrDefault() as ActionProcedure;
            if (actionProcedure != null)
            {
                sourceCard = actionProcedure.PendingAction?.Card1;
                sourceAbility = actionProcedure.PendingAction?.Ability;
            }

            var executionContext = mStateStack.LastOrDefault() as ExecutionContext;
            if (executionContext != null)
            {
                sourceCard = executionContext.AbilityActivation.Data.SourceCard;
                sourceAbility = executionContext.AbilityActivation.Data.SourceAbility;
            }

            return new Costs.EffectCostContext(mGameSession, sourceCard, sourceAbility, nestedCostAbilityInvocationData);
        }

        /// <summary>
        /// The order of checks sets priority: mulligan, psi, trace, search, action-procedure trash
        /// or costs, paid-window priority, choices inside the executing context, a reaction window
        /// that needs a manual pick, decisions, interrupt windows, breach card choice, access
        /// action, jack-out, click and discard. Null means Update may run.
        /// </summary>
        public WaitState GetWaitState()
        {
            if (GetMatchState() == MatchState.NEW_CorpMulligan)
                return new WaitState(WaitReason.Mulligan, PlayerSide.Corporation);
            if (GetMatchState() == MatchState.NEW_RunnerMulligan)
                return new WaitState(WaitReason.Mulligan, PlayerSide.Runner);

            switch (mGameState.PsiState)
            {
                case PsiState.CorpDeclare:
                case PsiState.CorpPay:
                    return new WaitState(WaitReason.Psi, PlayerSide.Corporation);
                case PsiState.RunnerDeclare:
                case PsiState.RunnerPay:
                    return new WaitState(WaitReason.Psi, PlayerSide.Runner);
            }

            switch (mGameState.TraceState)
            {
                case TraceState.CorpDeclare:
                case TraceState.CorpPay:
                    return new WaitState(WaitReason.Trace, PlayerSide.Corporation);
                case TraceState.RunnerDeclare:
                case TraceState.RunnerPay:
                    return new WaitState(WaitReason.Trace, PlayerSide.Runner);
            }

            if (mGameState.SearchParams != null)
                return new WaitState(WaitReason.Search, mGameState.SearchParams.SearchPlayer);

            var actionProcedure = mStateStack.Last() as ActionProcedure;
            if (actionProcedure != null)
            {
                if (actionProcedure.ActionProcedureState == ActionProcedureState.AwaitingTrash)
                    return new WaitState(WaitReason.InstallTrash, actionProcedure.PendingActionPlayer);
                if (actionProcedure.ActionProcedureState == ActionProcedureState.AwaitingCosts)
                    return new WaitState(WaitReason.PayCosts, actionProcedure.PendingActionPlayer);
            }

            // ActiveOpen and ActiveClosed wait on the active player, and the Inactive states wait
            // on the opponent.
            switch (GetPriorityState())
            {
                case PriorityState.ActiveOpen:
                case PriorityState.ActiveClosed:
                    return new WaitState(WaitReason.TimingWindow, GetActivePlayer());
                case PriorityState.InactiveOpen:
                case PriorityState.InactiveClosed:
                    return new WaitState(WaitReason.TimingWindow, GetActivePlayer().GetOpponent());
            }

            var executionContext = mStateStack.Last() as ExecutionContext;
            if (executionContext != null)
            {
                var topContext = executionContext.ContextStack.LastOrDefault();

                var optionContext = topContext as OptionSelectionContext;
                // A ChoiceIndex of -1 means no option has been chosen yet; SubmitOptionChoice sets
                // it.
                if (optionContext != null && optionContext.ChoiceIndex == -1)
                    return new WaitState(WaitReason.EffectChoice, optionContext.Node.ChoosingPlayer);

                var modeContext = topContext as ModeSelectionContext;
                // A mode choice is owed only while resolutions remain, and the ability's
                // controller makes it.
                if (modeContext != null && modeContext.ChoiceIndex == -1 && modeContext.NumResolutionsLeft > 0)
                    return new WaitState(WaitReason.EffectChoice, executionContext.AbilityActivation.Controller);

                var nestedCostContext = topContext as NestedCostContext;
                if (nestedCostContext != null && nestedCostContext.State == NestedCostPaymentState.WaitingForDecision)
                    return new WaitState(WaitReason.NestedCostDecision, nestedCostContext.CalculatedNestedCost.Side);
                if (nestedCostContext != null && nestedCostContext.State == NestedCostPaymentState.ChoseToPay)
                    return new WaitState(WaitReason.PayNestedCost, nestedCostContext.CalculatedNestedCost.Side);

                var instructionContext = topContext as InstructionContext;
                if (instructionContext != null)
                {
                    // The choosing player is the controller unless the target definition names
                    // another player. Calling GetTargetDefinitionForCurrentInstruction here also
                    // updates the instruction's TargetGroupIndex.
                    if (instructionContext.CurrentInstructionState == InstructionState.AwaitingTargets)
                    {
                        AbilityActivation activation = executionContext.AbilityActivation;
                        TargetDefinition targetDefinition = GetTargetDefinitionForCurrentInstruction();
                        PlayerSide choosingPlayer = activation.Controller;
                        if (targetDefinition.ChoosingPlayer != PlayerSide.None)
                            choosingPlayer = targetDefinition.ChoosingPlayer;
                        return new WaitState(WaitReason.PickTargets, choosingPlayer);
                    }

                    // An imminent instruction without RTAs returns null at once, skipping every
                    // later check, because the next Update activates its effects. With RTAs, the
                    // RTA player must pick one first.
                    if (instructionContext.CurrentInstructionState == InstructionState.Imminent)
                    {
                        if (instructionContext.ResolutionTimeActions != null)
                            return new WaitState(WaitReason.RTA_NEW, instructionContext.ResolutionTimeActionsPlayer);
                        return null;
                    }
                }
            }

            var reactionWindow = mStateStack.Last() as ReactionWindow;
            // Subroutine windows never wait here; Update resolves their subroutines in order.
            if (reactionWindow != null && !reactionWindow.IsSubroutineWindow)
            {
                var activatable = reactionWindow.GetActivatableInstancesForPriorityPlayer();
                if (activatable.Count > 0 && !CanAutomaticallyPickFirstTrigger(reactionWindow, activatable))
                    return new WaitState(WaitReason.ReactionWindow, reactionWindow.GetPriorityPlayer());
            }

            var decision = GetCurrentDecision();
            if (decision != null)
            {
                Asserts.True(decision.DecidingPlayer != PlayerSide.None, "Decision requests must explicitly specify player");
                return new WaitState(WaitReason.EffectChoice, decision.DecidingPlayer);
            }

            var interruptWindow = mStateStack.Last() as InterruptWindow;
            if (interruptWindow != null)
            {
                // A window holding exactly one mandatory trigger resolves it in Update without
                // asking. Any other case waits for the priority player, including an empty list,
                // which happens when the window was opened only because a paid interrupt ability
                // was usable.
                if (!(interruptWindow.PendingTriggers.Count == 1 && !interruptWindow.PendingTriggers.Single().Optional))
                    return new WaitState(WaitReason.PreventionWindow, interruptWindow.PriorityPlayer);
            }

            var breach = mStateStack.Last() as Breach;
            if (breach != null && breach.State == BreachState.ChooseCard)
                return new WaitState(WaitReason.ChooseAccess, PlayerSide.Runner);

            var access = mStateStack.Last() as IndividualCardAccess;
            if (access != null && access.AwaitingChoice)
                return new WaitState(WaitReason.AccessAction, PlayerSide.Runner);

            if (IsAwaitingJackOutDecision())
                return new WaitState(WaitReason.JackOut, PlayerSide.Runner);

            var clickPlayer = GetClickPlayer();
            if (clickPlayer != PlayerSide.None)
                return new WaitState(WaitReason.Click, clickPlayer);

            var discardPlayer = GetDiscardPlayer();
            if (discardPlayer != PlayerSide.None)
                return new WaitState(WaitReason.Discard, discardPlayer);

            return null;
        }

        #endregion

        //Clunky. This is a way for the UI to highlight the targets for an instruction ahead of time.
        public TargetDefinition GetTargetDefinitionForCurrentInstruction()
        {
            // Requires an ExecutionContext on top whose top sub-context is the instruction
            // awaiting targets.
            ExecutionContext ec = GetCurrentStateMachine<ExecutionContext>();
            InstructionContext ic = ec.ContextStack.LastOrDefault() as InstructionContext;
            
            //Propagate previous target selection to this generator.
            List<CardInstance> alreadyChosenTargets = new List<CardInstance>();
            // Combines the targets already picked by earlier generators of this instruction in the
            // current group, so the generator at TargetIndex can exclude or depend on them. For
            // example, at TargetIndex 2 the lists for generators 0 and 1 are joined.
            for (int i = 0; i < ic.TargetIndex; ++i)
            {
                alreadyChosenTargets.AddRange(ec.AbilityActivation.Data.GetTargetList(ic.TargetGroupIndex, i));
            }

            // Replaces the generator's ValidTargets with GetSafeTargets and writes the
            // definition's group back into the instruction context. Calling this is therefore not
            // read-only, since the group index changes for the next call.
            var ret = ec.GetExecutingInstruction().TargetGenerators[ic.TargetIndex](ec.AbilityActivation.Data, alreadyChosenTargets);
            ret.ValidTargets = ec.GetExecutingInstruction().GetSafeTargets(ic.TargetIndex, ec.AbilityActivation.Data, alreadyChosenTargets);
            ic.TargetGroupIndex = ret.GroupIndex;
            return ret;
        }
        //Used by the UI to show what the effects of an instruction would be
        public RulesEffect[] PredictInstructionEffects(InstructionDefinition instruction, AbilityInvocationData invocationData)
        {
            // Builds effects for display without activating them. With no EffectsFunc, the result
            // is an empty array; otherwise each effect gets InitializePrediction rather than
            // Initialize.
            if (instruction.EffectsFunc == null)
            {
                return new RulesEffect[0];
            }

            RulesEffect[] ret = instruction.EffectsFunc(invocationData);
            foreach (var effect in ret)
            {
                effect.InitializePrediction(mGameSession, invocationData.SourceCard);
            }
            return ret;
        }

        /// <summary>
        /// Gives a prediction only in the simplest case: the instruction is waiting for its first
        /// target in group 0 and has exactly one target generator. Every other case returns null.
        /// The data from GetShallowCopy gets a new TargetGroups list shaped group, then generator,
        /// then cards, holding just the given targets.
        /// </summary>
        public RulesEffect[] PredictEffectsFromSimpleTargetChoice(List<CardInstance> targets)
        {
            //If we want to make this more flexible, we'd need to pass in the targets from all generators
            //GetNextInstructionTargets would have to return a list of targetdefinitions or something
            
            ExecutionContext ec = GetCurrentStateMachine<ExecutionContext>();
            InstructionContext ic = ec.ContextStack.LastOrDefault() as InstructionContext;
            if (ic.CurrentInstructionState != InstructionState.AwaitingTargets || ic.TargetGroupIndex != 0)
                return null;
            if (ic.TargetIndex != 0)
                return null;
            if(ec.GetExecutingInstruction() == null)
                return null;
            if (ec.GetExecutingInstruction().TargetGenerators?.Length != 1)
                return null;
            
            var data = ec.AbilityActivation.Data.GetShallowCopy();
            data.TargetGroups = new List<List<List<CardInstance>>>();
            //This is BAD, but probably fine. It's ugly because to predict a target, we need to seed
            //ALL targets for an instruction
            data.TargetGroups.Add(new List<List<CardInstance>>());
            data.TargetGroups[0].Add(targets.ToList());
            
            var instruction = ec.GetExecutingInstruction();
            return PredictInstructionEffects(instruction, data);  
        }
        
        /// <summary>
        /// Walks down the stack to index 1, since each InterruptWindow is checked against the
        /// machine directly below it. When that execution context's instruction is Imminent and
        /// holds any effect of type T, all of its imminent effects are cleared and it moves to
        /// AwaitingCheckpoint, so nothing in the whole instruction resolves.
        /// </summary>
        public void PreventImminentInstructionContainingEffectOfType<T>() where T : RulesEffect
        {
            //Skip the bottommost, as there's no upper we could have been beamed from
            for (int i = mStateStack.Count - 1; i >= 1; i--)
            {
                if (mStateStack[i] is InterruptWindow)
                {
                    //We should be directly under an execution context
                    var maybeEc = mStateStack[i - 1] as ExecutionContext;
                    if (maybeEc != null && maybeEc.GetTopInstructionContext().CurrentInstructionState == InstructionState.Imminent)
                    {
                        if (maybeEc.GetTopInstructionContext().ImminentEffects.Any(e=> e is T))
                        {
                            //Yuck. 
                            maybeEc.GetTopInstructionContext().ImminentEffects.Clear();
                            maybeEc.GetTopInstructionContext().CurrentInstructionState = InstructionState.AwaitingCheckpoint;
                        }
                    }
                }
            }
        }

        //Removes a specific RulesEffect from an imminent instruction
        public void RemoveImminentEffect(RulesEffect toRemove)
        {
            //Skip the bottommost, as there's no upper we could have been beamed from
            for (int i = mStateStack.Count - 1; i >= 1; i--)
            {
                // Same walk as PreventImminentInstructionContainingEffectOfType, but it removes
                // only the given effect. List.Remove does nothing when the effect is absent.
                if (mStateStack[i] is InterruptWindow)
                {
                    //We should be directly under an execution context
                    var maybeEc = mStateStack[i - 1] as ExecutionContext;
                    if (maybeEc != null && maybeEc.GetTopInstructionContext().CurrentInstructionState == InstructionState.Imminent)
                    {
                        maybeEc.GetTopInstructionContext().ImminentEffects.Remove(toRemove);
                    }
                }
            }
        }
        
        //Used by the UI to let the player choose which responce to play (in the case of multiple at a RTA window)
        public void RtaChosen(AvailableAction rta)
        {
            GetCurrentInstructionContextOrNull();
            // Picks the topmost execution context whose instruction holds pending RTAs, even when
            // another machine, such as the ActionProcedure finalizing the chosen action, is above
            // it. After the instruction's OnRtaFunc handles the choice, the list is cleared so
            // GetWaitState stops reporting the RTA wait.
            var executionContext = mStateStack.Last(sm => sm is ExecutionContext ec &&
                         (ec.ContextStack.LastOrDefault() as InstructionContext)
                         .ResolutionTimeActions != null) as ExecutionContext;
            executionContext.GetExecutingInstruction().OnRtaFunc?.Invoke(executionContext.AbilityActivation.Data, rta);
            //Dang. this feels like it wants to be a different structure, not an instruction context
            executionContext.GetTopInstructionContext().ResolutionTimeActions = null;
        }

        #region Ability execution

        /// <summary>
        /// Play abilities are controlled by the side of their source card.
        /// </summary>
        public void CreatePlayAbilityActivationInstance(Ability playAbility, AbilityInvocationData data)
        {
            var activation = new AbilityActivation();
            activation.Ability = playAbility;
            activation.Data = data;
            activation.AbilityActivationId = mGameState.GetNextId();
            activation.Controller = data.SourceCard.Info.Side;
            BeginExecutionContext(activation);
        }

        /// <summary>
        /// Paid abilities take their controller from the ability, not from the card.
        /// </summary>
        public void CreatePaidAbilityActivationInstance(Ability paidAbility, AbilityInvocationData data)
        {
            var activation = new AbilityActivation();
            activation.Ability = paidAbility;
            activation.Data = data;
            activation.AbilityActivationId = mGameState.GetNextId();
            activation.Controller = paidAbility.Controller;
            BeginExecutionContext(activation);
        }

        /// <summary>
        /// Subroutines always run with the Corporation as controller and with fresh invocation
        /// data, without a subroutine index.
        /// </summary>
        public void ResolveSubroutine(Ability subroutineAbility, CardInstance cardSource)
        {
            var data = new AbilityInvocationData(mGameState, this);
            data.SourceAbility = subroutineAbility;
            data.SourceCard = cardSource;

            var activation = new AbilityActivation();
            activation.Ability = subroutineAbility;
            activation.Controller = PlayerSide.Corporation;
            activation.AbilityActivationId = mGameState.GetNextId();
            activation.Data = data;
            BeginExecutionContext(activation);
        }

        public void CreateGameInvokedEffects(RulesEffect effect)
        {
            CreateGameInvokedEffects(new List<RulesEffect> {effect});
        }

        /// <summary>
        /// Game-invoked effects run under a pseudo activation with no ability and no controller.
        /// Having no instructions, they start directly as imminent effects, and the Checkpoint
        /// state resolves them once no instruction definition is found.
        /// </summary>
        public void CreateGameInvokedEffects(List<RulesEffect> effects)
        {
            var pseudoActivation = new AbilityActivation();
            pseudoActivation.Ability = null;
            pseudoActivation.Data = new AbilityInvocationData(mGameState, this);
            pseudoActivation.AbilityActivationId = mGameState.GetNextId();
            pseudoActivation.Controller = PlayerSide.None;
            BeginExecutionContext(effects, pseudoActivation);
        }

        /// <summary>
        /// Applies the replacement to every execution context below the top machine, starting at
        /// Count - 2. Each context has it applied to its top instruction's imminent effects.
        /// </summary>
        public void AddInstantReplacementEffect(ReplacementEffect effect)
        {
            for (int i = mStateStack.Count - 2; i >= 0; i--)
            {
                var maybeEc = mStateStack[i] as ExecutionContext;
                if (maybeEc != null)
                {
                    ApplyInstantReplacementEffect(maybeEc, effect);
                }
            }
        }

        /// <summary>
        /// Stores the response under the current decision name in the activation's data. It then
        /// logs through NotificationFunc or a generic line, clears the decision fields, and
        /// advances to the next choice or to execution. Requires the top execution context's
        /// instruction to be awaiting a choice.
        /// </summary>
        public void SubmitDecisionResponse(DecisionResponse response)
        {
            ExecutionContext ec = GetCurrentStateMachine<ExecutionContext>();
            InstructionContext ic = ec.GetTopInstructionContext();
            ec.AbilityActivation.Data.DecisionResponses[ic.CurrentDecisionName] = response;

            if (ic.CurrentResolutionTimeChoice.NotificationFunc != null)
            {
                string notification = ic.CurrentResolutionTimeChoice.NotificationFunc(ec.AbilityActivation.Data);
                mGameSession.EnqueueGameLogEvent(notification);
            }
            else
            {
                AbilityActivation activation = ec.AbilityActivation;
                string sourceTitle = activation.Data.SourceCard != null ? activation.Data.SourceCard.Info.Title : "???";
                mGameSession.EnqueueGameLogEvent($"{ic.CurrentDecision.DecidingPlayer} makes a decision for {sourceTitle}");
            }

            ic.CurrentDecisionName = null;
            ic.CurrentDecision = null;
            ic.CurrentResolutionTimeChoice = null;
            AdvanceCurrentInstruction();
        }

        /// <summary>
        /// Only records the index. The next Update pushes that option's instructions through
        /// UpdateExecutionContext.
        /// </summary>
        public void SubmitOptionChoice(int index)
        {
            var optionContext = GetCurrentStateMachine<ExecutionContext>().ContextStack.Last() as OptionSelectionContext;
            optionContext.ChoiceIndex = index;
            AdvanceCurrentInstruction();
        }

        /// <summary>
        /// Marks the nested cost as chosen and loads CostOptions[costIndex] into PendingCosts
        /// without any action procedure. PayUntilInput then sees the PayNestedCost wait and
        /// finishes through PaidNestedCost.
        /// </summary>
        public void ChooseToPayNestedCost(int costIndex)
        {
            var nestedCostContext = GetCurrentStateMachine<ExecutionContext>().ContextStack.Last() as NestedCostContext;
            Asserts.NotNull(nestedCostContext);
            nestedCostContext.State = NestedCostPaymentState.ChoseToPay;
            SetPendingCosts(ref nestedCostContext.CalculatedNestedCost.CostOptions[costIndex], null);
        }

        /// <summary>
        /// Pushes the IfPaid instructions above the nested cost context. UpdateExecutionContext
        /// removes that context only once it is back on top, so these instructions run first.
        /// </summary>
        public void PaidNestedCost()
        {
            ExecutionContext ec = GetCurrentStateMachine<ExecutionContext>();
            var nestedCostContext = ec.ContextStack.Last() as NestedCostContext;
            Asserts.NotNull(nestedCostContext);
            nestedCostContext.State = NestedCostPaymentState.Paid;
            if (nestedCostContext.Node.IfPaidInstructions != null)
            {
                ec.ContextStack.Add(new InstructionContext {Instructions = nestedCostContext.Node.IfPaidInstructions});
            }
        }

        /// <summary>
        /// Mirrors PaidNestedCost for a refusal, pushing the IfNotPaid instructions when they
        /// exist.
        /// </summary>
        public void DeclineNestedCost()
        {
            ExecutionContext ec = GetCurrentStateMachine<ExecutionContext>();
            var nestedCostContext = ec.ContextStack.Last() as NestedCostContext;
            Asserts.NotNull(nestedCostContext);
            nestedCostContext.State = NestedCostPaymentState.DeclinedToPay;
            if (nestedCostContext.Node.IfNotPaidInstructions != null)
            {
                ec.ContextStack.Add(new InstructionContext {Instructions = nestedCostContext.Node.IfNotPaidInstructions});
            }
        }

        /// <summary>
        /// The submit call takes this generator's targets, and advancing then asks for the next
        /// generator's targets, the next resolution-time choice, or executes the instruction.
        /// </summary>
        public void ChooseTargets(List<CardInstance> targets)
        {
            GetCurrentStateMachine<ExecutionContext>().SubmitTargetsForCurrentInstruction(targets);
            AdvanceCurrentInstruction();
        }

        /// <summary>
        /// A null card ends the search. Otherwise the card is added to the searched list, moved to
        /// SetAside, and the move is reported to the AI knowledge stream with both its old and its
        /// new position.
        /// </summary>
        public void PickSearchedCard(CardInstance searchedCard)
        {
            List<CardInstance> searchedCards = GetCurrentStateMachine<ExecutionContext>().AbilityActivation.Data.SearchedCards;
            if (searchedCards == null)
            {
                searchedCards = new List<CardInstance>();
            }

            if (searchedCard != null)
            {
                CardInstanceZoneType originalZone = searchedCard.Zone;
                int originalIndex = searchedCard.GetIndexInZone();
                Server originalServer = searchedCard.Server;
                searchedCards.Add(searchedCard);
                mRulesInterface.MOVE_CARD_INTERNAL(searchedCard, CardInstanceZoneType.SetAside);
                mGameSession.AIKnowledgeEventStream?.CardMoved(
                    searchedCard,
                    searchedCard,
                    originalZone,
                    CardInstanceZoneType.SetAside,
                    originalIndex,
                    originalServer,
                    searchedCard.GetIndexInZone(),
                    null,
                    null);
            }

            // The search ends on a null pick or when MaxCardsToFind cards have been found: with a
            // maximum of 2, the first pick continues and the second ends it. Ending shuffles the
            // search zone and clears the pool and the parameters, which stops the Search wait.
            if (searchedCard == null || searchedCards.Count == mGameState.SearchParams.MaxCardsToFind)
            {
                mGameSession.RulesInterface.Shuffle(mGameSession.GameState.SearchParams.SearchZone);
                mGameSession.GameState.SearchCardPool = null;
                mGameSession.GameState.SearchParams = null;
            }
        }

        private void BeginExecutionContext(AbilityActivation abilityActivation)
        {
            // Each state effect may swap in a replacement subroutine. The next state effect is
            // asked about the already replaced ability, so replacements chain.
            if (abilityActivation.Ability.AbilityType == AbilityType.Subroutine)
            {
                foreach (var stateEffect in mGameState.GetStateEffects())
                {
                    Ability replacement = stateEffect.GetReplacementSubroutine(abilityActivation.Ability);
                    if (replacement != null)
                    {
                        abilityActivation.Ability = replacement;
                    }
                }
            }

            ExecutionContext ec = new ExecutionContext();
            PushStateMachine(ec);
            ec.AbilityActivation = abilityActivation;
            // The root instruction context holds the ability's instruction list. The next Update
            // on this context starts its first instruction.
            ec.ContextStack.Add(new InstructionContext {Instructions = abilityActivation.Ability.Instructions});
        }

        private void BeginExecutionContext(List<RulesEffect> effects, AbilityActivation pseudoActivation)
        {
            ExecutionContext ec = new ExecutionContext();
            ec.AbilityActivation = pseudoActivation;
            PushStateMachine(ec);
            // Starts at index -1 with the effects already imminent; ToList gives the context its
            // own list, apart from the caller's. ReplacementAndInterrupts may then open an
            // interrupt window above the new context.
            ec.ContextStack.Add(new InstructionContext
            {
                InstructionIndex = -1,
                ImminentEffects = effects.ToList(),
                CurrentInstructionState = InstructionState.Imminent
            });

            foreach (var effect in ec.GetTopInstructionContext().ImminentEffects)
            {
                effect.Initialize(mGameSession, null, pseudoActivation);
            }

            ReplacementAndInterrupts(ec);
        }

        /// <summary>
        /// Each call takes one step. If the top sub-context is an option, mode or loop, it either
        /// pushes its next instruction list or is removed. Then a finished nested cost is removed,
        /// or the top instruction list advances one state and is removed once resolved. An emptied
        /// context is popped. A list pushed in the first part has its first step run in the same
        /// call.
        /// </summary>
        private void UpdateExecutionContext(ExecutionContext executionContext)
        {
            var topContext = executionContext.ContextStack.LastOrDefault();

            if (topContext is OptionSelectionContext optionContext)
            {
                // An option runs once: the first call after a choice pushes its instructions, and
                // the call after they finish removes it.
                if (optionContext.HasBeenProcessed)
                {
                    executionContext.ContextStack.Remove(optionContext);
                }
                else if (optionContext.ChoiceIndex != -1)
                {
                    executionContext.ContextStack.Add(new InstructionContext {Instructions = optionContext.Node.Options[optionContext.ChoiceIndex].Instructions});
                    optionContext.HasBeenProcessed = true;
                }
            }
            else if (topContext is ModeSelectionContext modeContext)
            {
                // Each chosen mode pushes its instructions, records the index, resets ChoiceIndex
                // to -1 so GetWaitState asks again, and counts down. For example, with two
                // resolutions the player picks twice, and the context is removed once the count
                // reaches 0.
                if (modeContext.NumResolutionsLeft == 0)
                {
                    executionContext.ContextStack.Remove(modeContext);
                }
                else if (modeContext.ChoiceIndex != -1)
                {
                    executionContext.ContextStack.Add(new InstructionContext {Instructions = modeContext.Node.Modes[modeContext.ChoiceIndex].Instructions});
                    modeContext.UsedChoiceIndexes.Add(modeContext.ChoiceIndex);
                    modeContext.ChoiceIndex = -1;
                    modeContext.NumResolutionsLeft--;
                }
            }
            else if (topContext is ForeachLoopContext foreachContext)
            {
                // Each pass sets LoopCard to the next card before pushing the body, so the body's
                // instructions read that card. An empty CardList removes the context at once.
                if (foreachContext.NextIndex == foreachContext.CardList.Count)
                {
                    executionContext.ContextStack.Remove(foreachContext);
                }
                else
                {
                    Asserts.True(foreachContext.NextIndex < foreachContext.CardList.Count);
                    executionContext.AbilityActivation.Data.LoopCard = foreachContext.CardList[foreachContext.NextIndex];
                    foreachContext.NextIndex++;
                    executionContext.ContextStack.Add(new InstructionContext {Instructions = foreachContext.Node.Instructions});
                }
            }
            else if (topContext is ForLoopContext forContext)
            {
                // The body runs Count times. With Count 2, NextIndex goes 0 to 1 and then 1 to 2
                // as the body is pushed twice, and the next call finds 2 equal to Count and
                // removes the context.
                if (forContext.NextIndex == forContext.Count)
                {
                    executionContext.ContextStack.Remove(forContext);
                }
                else
                {
                    Asserts.True(forContext.NextIndex < forContext.Count);
                    forContext.NextIndex++;
                    executionContext.ContextStack.Add(new InstructionContext {Instructions = forContext.Node.Instructions});
                }
            }

            var nestedCostContext = executionContext.ContextStack.LastOrDefault() as NestedCostContext;
            if (nestedCostContext != null)
            {
                // Only a paid or declined nested cost can be on top here. Waiting or chosen states
                // are caught by GetWaitState before Update runs.
                if (nestedCostContext.State == NestedCostPaymentState.Paid || nestedCostContext.State == NestedCostPaymentState.DeclinedToPay)
                {
                    executionContext.ContextStack.Remove(nestedCostContext);
                }
                else
                {
                    Asserts.Unreachable();
                }
            }
            else
            {
                var instructionContext = executionContext.ContextStack.LastOrDefault() as InstructionContext;
                if (instructionContext != null)
                {
                    UpdateInstructionContext(instructionContext, executionContext);
                    if (instructionContext.CurrentInstructionState == InstructionState.Resolved)
                    {
                        executionContext.ContextStack.Remove(instructionContext);
                    }
                }
            }

            // When the last sub-context is gone, subroutines fire OnSubroutineResolved, this
            // activation's looked-at entries are removed for both sides, and the context is
            // popped.
            if (executionContext.ContextStack.Count == 0)
            {
                if (executionContext.AbilityActivation?.Ability?.AbilityType == AbilityType.Subroutine)
                {
                    FireTrigger(new TriggerParameters {TriggerType = EventTrigger.OnSubroutineResolved});
                }

                mGameState.RunnerLookedAt.Remove(executionContext.AbilityActivation.AbilityActivationId);
                mGameState.CorpLookedAt.Remove(executionContext.AbilityActivation.AbilityActivationId);
                PopStateMachine<ExecutionContext>();
            }
        }

        private void UpdateInstructionContext(InstructionContext instructionContext, ExecutionContext ec)
        {
            AbilityActivation abilityActivation = ec.AbilityActivation;
            Asserts.True(ec.AbilityActivation != null);
            InstructionDefinition instruction = ec.GetExecutingInstruction();

            switch (instructionContext.CurrentInstructionState)
            {
                case InstructionState.Dormant:
                {
                    // Dormant is where an instruction starts. Failing any condition skips it to
                    // the checkpoint without effects. Option, mode, loop and nested-cost nodes
                    // push their own context and mark this instruction list Resolved, so
                    // UpdateExecutionContext removes the whole list and the pushed context takes
                    // its place.
                    Asserts.True(instruction != null, "instructions are only null for Game-Invoked effects and those are never in the dormant state");
                    if (!instruction.ConditionFuncs.All(cf => cf(abilityActivation.Data)))
                    {
                        instructionContext.CurrentInstructionState = InstructionState.AwaitingCheckpoint;
                        return;
                    }

                    if (instruction.OptionSelection != null)
                    {
                        ec.ContextStack.Add(new OptionSelectionContext {Node = instruction.OptionSelection});
                        instructionContext.CurrentInstructionState = InstructionState.Resolved;
                        return;
                    }

                    if (instruction.ModeSelection != null)
                    {
                        ec.ContextStack.Add(new ModeSelectionContext
                        {
                            Node = instruction.ModeSelection,
                            NumResolutionsLeft = instruction.ModeSelection.SelectionCountFunc(ec.AbilityActivation.Data)
                        });
                        instructionContext.CurrentInstructionState = InstructionState.Resolved;
                        return;
                    }

                    if (instruction.ForLoop != null)
                    {
                        ec.ContextStack.Add(new ForLoopContext
                        {
                            Node = instruction.ForLoop,
                            Count = instruction.ForLoop.CountFunc(ec.AbilityActivation.Data)
                        });
                        instructionContext.CurrentInstructionState = InstructionState.Resolved;
                        return;
                    }

                    if (instruction.ForeachLoop != null)
                    {
                        ec.ContextStack.Add(new ForeachLoopContext
                        {
                            Node = instruction.ForeachLoop,
                            CardList = instruction.ForeachLoop.CollectionFunc(ec.AbilityActivation.Data)
                        });
                        instructionContext.CurrentInstructionState = InstructionState.Resolved;
                        return;
                    }

                    // The nested cost is computed once from the activation's data, when the
                    // instruction starts.
                    if (instruction.NestedCost != null)
                    {
                        var nestedCostContext = new NestedCostContext
                        {
                            Node = instruction.NestedCost,
                            State = NestedCostPaymentState.WaitingForDecision,
                            CalculatedNestedCost = instruction.NestedCost.NestedCostGenerator(ec.AbilityActivation.Data)
                        };
                        ec.ContextStack.Add(nestedCostContext);
                        instructionContext.CurrentInstructionState = InstructionState.Resolved;

                        // A mandatory nested cost must have exactly one option, which Single
                        // enforces. When the cost is payable, it is paid at once through
                        // ChooseToPayNestedCost and PayUntilInput; otherwise it is declined, which
                        // runs the IfNotPaid branch.
                        if (instruction.NestedCost.IsMandatory)
                        {
                            if (mGameState.CanPayCosts(
                                    ec.AbilityActivation.Data.SourceCard,
                                    nestedCostContext.CalculatedNestedCost.CostOptions.Single(),
                                    nestedCostContext.CalculatedNestedCost.SpendingType,
                                    nestedCostContext.CalculatedNestedCost.Side,
                                    ec.AbilityActivation.Ability,
                                    ec.AbilityActivation.Data))
                            {
                                ChooseToPayNestedCost(0);
                                PayUntilInput();
                                return;
                            }

                            DeclineNestedCost();
                            return;
                        }

                        // The parent list is still at Count - 2 here; it is removed only after
                        // this call returns. An optional trigger whose first instruction is a cost
                        // for its own controller was already chosen by that player, so the cost is
                        // paid without asking again.
                        int parentInstructionIndex = (ec.ContextStack[ec.ContextStack.Count - 2] as InstructionContext).InstructionIndex;
                        NestedCost nestedCost = (ec.ContextStack.Last() as NestedCostContext).CalculatedNestedCost;
                        //An optional trigger whose first step is paying its own cost: choosing the trigger already means paying.
                        if (parentInstructionIndex == 0 &&
                            ec.AbilityActivation.Ability.AbilityType == AbilityType.Triggered &&
                            ec.AbilityActivation.Ability.IsOptionalTrigger &&
                            nestedCost.Side == ec.AbilityActivation.Controller)
                        {
                            Asserts.True(mGameState.CanPayCosts(
                                ec.AbilityActivation.Data.SourceCard,
                                nestedCost.CostOptions.Single(),
                                nestedCost.SpendingType,
                                nestedCost.Side,
                                ec.AbilityActivation.Ability,
                                ec.AbilityActivation.Data));
                            ChooseToPayNestedCost(0);
                            PayUntilInput();
                        }

                        return;
                    }

                    // A plain instruction restarts target collection at generator 0. The assert
                    // lets an instruction have no valid targets only if it is one of several
                    // effect instructions, its ability needs no change in game state, or it runs
                    // inside a mode, option or nested-cost branch.
                    instructionContext.TargetIndex = 0;
                    bool hasValidTargets = instruction.HasValidTargets(abilityActivation.Data);
                    bool hasPartialTargets = instruction.HasPartialTargets(abilityActivation.Data);
                    bool multipleEffectInstructions = instructionContext.Instructions.Count(i => i.EffectsFunc != null) > 1;
                    bool noChangeRequired = !abilityActivation.Ability.RequiresChangeInGameState();
                    var rootContext = ec.ContextStack.First();
                    bool insideChoice = rootContext is ModeSelectionContext ||
                                        rootContext is OptionSelectionContext ||
                                        rootContext is NestedCostContext;
                    Asserts.True(hasValidTargets || multipleEffectInstructions || noChangeRequired || insideChoice,
                        $"No valid targets in ability {abilityActivation} of type {abilityActivation.Ability.AbilityType}. Could be an NCIGS violation");

                    // With no partial targets, the instruction skips to its checkpoint and
                    // produces no effects.
                    if (!hasPartialTargets)
                    {
                        instructionContext.CurrentInstructionState = InstructionState.AwaitingCheckpoint;
                        return;
                    }

                    instructionContext.RemainingResolutionTimeChoices = instruction.Choices.ToList();
                    instruction.OnBeginFunc?.Invoke(abilityActivation.Data);

                    // A prechosen target fills the first generator of the first instruction.
                    // ChooseTargets already advances; the second AdvanceCurrentInstruction acts
                    // only if the instruction is still in a Dormant or Awaiting state.
                    if (instructionContext.InstructionIndex == 0 && ec.AbilityActivation.Data.PrechosenTarget != null)
                    {
                        ChooseTargets(new List<CardInstance> {abilityActivation.Data.PrechosenTarget});
                    }

                    AdvanceCurrentInstruction();
                    return;
                }
                // Update must not run while targets or choices are pending; GetWaitState reports
                // these waits first.
                case InstructionState.AwaitingTargets:
                case InstructionState.AwaitingChoices:
                    throw new InvalidOperationException("We should never try to be updating the instruction context here. GetWaitState() should always catch it and break out the Update loop");
                // Effects activate in list order. If one ends the match, the rest are left
                // unactivated, because EndGame has already collapsed the stack.
                case InstructionState.Imminent:
                    foreach (var effect in instructionContext.ImminentEffects)
                    {
                        effect.OnActivate();
                        if (GetMatchState() == MatchState.Ended)
                        {
                            return;
                        }
                    }

                    instructionContext.ImminentEffects.Clear();
                    instructionContext.CurrentInstructionState = InstructionState.AwaitingCheckpoint;
                    return;
                // Suppressed instructions skip the checkpoint. Game-invoked effects, which have no
                // instruction definition, always get one. A checkpoint that pushes a reaction
                // window pauses this context until that window is popped, because Update acts only
                // on the top machine.
                case InstructionState.AwaitingCheckpoint:
                    if (instruction == null || !instruction.ShouldSupressCheckpoint)
                    {
                        Checkpoint();
                    }

                    instructionContext.CurrentInstructionState = InstructionState.Checkpoint;
                    return;
                // The checkpoint state picks the next instruction. Game-invoked effects have no
                // next instruction and resolve directly.
                case InstructionState.Checkpoint:
                {
                    if (instruction == null)
                    {
                        Asserts.True(ec.AbilityActivation.Ability == null);
                        instructionContext.CurrentInstructionState = InstructionState.Resolved;
                        return;
                    }

                    int jumpIndex = -1;
                    if (instruction.NextInstructionFunc != null)
                    {
                        // A non-empty label jumps to the matching instruction, and an unknown
                        // label jumps to Count, which ends the list. For example, in a list of 4,
                        // an unknown label sets the index to 4 and resolves the list, while a
                        // label found at index 1 loops back to it.
                        string nextInstructionLabel = instruction.NextInstructionFunc(abilityActivation.Data);
                        if (!string.IsNullOrEmpty(nextInstructionLabel))
                        {
                            int labelIndex = instructionContext.Instructions.FindIndex(i => i.Label == nextInstructionLabel);
                            jumpIndex = labelIndex == -1 ? instructionContext.Instructions.Count : labelIndex;
                        }
                    }

                    if (jumpIndex == -1)
                    {
                        instructionContext.InstructionIndex++;
                    }
                    else
                    {
                        instructionContext.InstructionIndex = jumpIndex;
                    }

                    if (instructionContext.InstructionIndex < instructionContext.Instructions.Count)
                    {
                        instructionContext.CurrentInstructionState = InstructionState.Dormant;
                        return;
                    }

                    Asserts.True(ec.ContextStack.Last() == instructionContext);
                    instructionContext.CurrentInstructionState = InstructionState.Resolved;
                    return;
                }
                default:
                    return;
            }
        }

        /// <summary>
        /// Works in a fixed order: every target generator first, then the resolution-time choices
        /// one at a time, then execution. The state stays AwaitingTargets until TargetIndex reaches
        /// the generator count.
        /// </summary>
        private void AdvanceCurrentInstruction()
        {
            ExecutionContext ec = GetCurrentStateMachine<ExecutionContext>();
            InstructionContext ic = GetCurrentInstructionContextOrNull();
            InstructionDefinition instruction = ec.GetExecutingInstruction();

            if (instruction.TargetGenerators != null && ic.TargetIndex < instruction.TargetGenerators.Length)
            {
                Asserts.True(ic.CurrentInstructionState == InstructionState.Dormant ||
                             ic.CurrentInstructionState == InstructionState.AwaitingTargets);
                ic.CurrentInstructionState = InstructionState.AwaitingTargets;
                return;
            }

            // Each choice builds its request from current data. A simple-option request with every
            // option disabled skips the instruction to its checkpoint, so no effects are produced.
            if (ic.RemainingResolutionTimeChoices.Count > 0)
            {
                Asserts.True(ic.CurrentInstructionState == InstructionState.Dormant ||
                             ic.CurrentInstructionState == InstructionState.AwaitingTargets ||
                             ic.CurrentInstructionState == InstructionState.AwaitingChoices);
                ResolutionTimeChoice choice = ic.RemainingResolutionTimeChoices.First();
                DecisionRequest request = choice.ChoiceFunc(ec.AbilityActivation.Data);
                var simpleOptionRequest = request as SelectSimpleOptionRequest;
                if (simpleOptionRequest != null && ContainerExtensions.AllFalse(simpleOptionRequest.EnabledOptions))
                {
                    ic.CurrentInstructionState = InstructionState.AwaitingCheckpoint;
                    return;
                }

                ic.CurrentDecision = request;
                ic.CurrentDecisionName = ic.RemainingResolutionTimeChoices[0].ChoiceName;
                ic.CurrentResolutionTimeChoice = choice;
                ic.RemainingResolutionTimeChoices.RemoveAt(0);
                ic.CurrentInstructionState = InstructionState.AwaitingChoices;
                return;
            }

            // Execution happens only from a waiting or dormant state, so a repeated call after the
            // instruction became Imminent does nothing.
            if (ic.CurrentInstructionState == InstructionState.Dormant ||
                ic.CurrentInstructionState == InstructionState.AwaitingTargets ||
                ic.CurrentInstructionState == InstructionState.AwaitingChoices)
            {
                ExecuteCurrentInstruction(ic, ec);
            }
        }

        /// <summary>
        /// Produces either effects or resolution-time actions, never both, then marks the
        /// instruction Imminent and looks for replacements and interrupts. An instruction with
        /// neither still becomes Imminent, with no effects.
        /// </summary>
        private void ExecuteCurrentInstruction(InstructionContext ic, ExecutionContext ec)
        {
            AbilityActivation activation = ec.AbilityActivation;
            InstructionDefinition instruction = ic.Instructions[ic.InstructionIndex];
            bool hasEffects = instruction.EffectsFunc != null;
            bool hasRtas = instruction.ResolutionTimeActionsFunc != null;
            Asserts.True(!hasEffects || !hasRtas, "Should only have effects OR RTAs in an instruction. Not Both");

            if (hasEffects)
            {
                foreach (var effect in instruction.EffectsFunc(activation.Data))
                {
                    CardInstance sourceCard;
                    // Effects of a delayed trigger are sourced to the card that created the
                    // delayed trigger, not to the activation's own source card.
                    if (activation.Ability.DelayedTriggerCreationData != null)
                    {
                        sourceCard = activation.Ability.DelayedTriggerCreationData.SourceCard;
                    }
                    else
                    {
                        sourceCard = activation.Data.SourceCard;
                    }

                    effect.Initialize(mGameSession, sourceCard, activation);
                    ic.ImminentEffects.Add(effect);
                }
            }
            else if (hasRtas)
            {
                ic.ResolutionTimeActions = instruction.ResolutionTimeActionsFunc(activation.Data).ToList();
                ic.ResolutionTimeActionsPlayer = instruction.ResolutionTimeActionsPlayer;
                ic.ResolutionTimeActionsPrompt = instruction.ResolutionTimeActionsPrompt;
                // A PlayerSide.None RTA player means the ability's controller chooses. Each RTA
                // keeps its source activation so that later finalizers can call RtaChosen.
                if (ic.ResolutionTimeActionsPlayer == PlayerSide.None)
                {
                    ic.ResolutionTimeActionsPlayer = activation.Controller;
                }

                foreach (var rta in ic.ResolutionTimeActions)
                {
                    rta.AbilityActivationSource = activation;
                }
            }

            ic.CurrentInstructionState = InstructionState.Imminent;
            ReplacementAndInterrupts(ec);
        }

        /// <summary>
        /// Adjusts damage amounts, appends replacement effects, and then collects interrupt
        /// triggers. If any apply, it pushes an InterruptWindow above the execution context;
        /// otherwise the next Update activates the imminent effects.
        /// </summary>
        private void ReplacementAndInterrupts(ExecutionContext executionContext)
        {
            AbilityActivation activation = executionContext.AbilityActivation;
            InstructionContext ic = executionContext.GetTopInstructionContext();
            var replacementEffects = new List<RulesEffect>();

            foreach (var imminentEffect in ic.ImminentEffects)
            {
                foreach (var stateEffect in mGameState.GetStateEffects())
                {
                    var damageEffect = imminentEffect as DamageEffect;
                    if (damageEffect != null)
                    {
                        // Each state effect's modifier is added to both the expected and the
                        // actual amount. For example, two state effects giving +1 turn 2 damage
                        // into 4.
                        damageEffect.ExpectedAmount += stateEffect.GetDamageModifier(activation.Data.SourceCard, damageEffect.mType);
                        damageEffect.ActualAmount += stateEffect.GetDamageModifier(activation.Data.SourceCard, damageEffect.mType);
                    }
                }

                foreach (var card in mGameState.ActiveCardInstances)
                {
                    foreach (var replacement in card.CardRules.GetReplacementEffects())
                    {
                        List<RulesEffect> replacedEffects;
                        replacement.EffectReplacementFunc(replacement, imminentEffect, out replacedEffects);
                        if (replacedEffects != null)
                        {
                            replacementEffects.AddRange(replacedEffects);
                            foreach (var replacedEffect in replacedEffects)
                            {
                                replacedEffect.Initialize(mGameSession, card, null);
                            }
                        }
                    }
                }
            }

            // Replacements are appended only after every imminent effect has been checked, so
            // replacements produced in this pass are not fed back into the same pass.
            ic.ImminentEffects.AddRange(replacementEffects);

            bool hasInterrupts = false;
            var interruptTriggers = new List<AbilityActivation>();

            // Triggered interrupts from active abilities, and delayed interrupt triggers, join the
            // window as pending activations when their relevance function matches the imminent
            // effects.
            foreach (var card in mGameState.AllCardInstances)
            {
                foreach (var ability in card.CardRules.GetTriggeredInterruptAbilities())
                {
                    if (IsAbilityActive(card, ability))
                    {
                        var abilityData = new AbilityInvocationData(mGameState, this);
                        abilityData.SourceCard = card;
                        abilityData.SourceAbility = ability;
                        if (ability.AbilityRelevanceFunc(abilityData, ic.ImminentEffects))
                        {
                            hasInterrupts = true;
                            interruptTriggers.Add(CreateTriggeredAbilityActivationInstance(ability, abilityData));
                        }
                    }
                }
            }

            foreach (var delayedTrigger in mGameState.DelayedTriggers.Where(t => t.IsInterrupt))
            {
                var abilityData = new AbilityInvocationData(mGameState, this);
                abilityData.SourceCard = delayedTrigger.DelayedTriggerCreationData.SourceCard;
                abilityData.SourceAbility = delayedTrigger;
                if (delayedTrigger.AbilityRelevanceFunc(abilityData, ic.ImminentEffects))
                {
                    hasInterrupts = true;
                    interruptTriggers.Add(CreateTriggeredAbilityActivationInstance(delayedTrigger, abilityData));
                }
            }

            // Paid interrupts are checked only when no triggered interrupt applies. One that is
            // relevant, meets its conditions and is payable opens the window without adding any
            // pending trigger.
            if (!hasInterrupts)
            {
                foreach (var card in mGameState.AllCardInstances)
                {
                    foreach (var ability in card.CardRules.GetPaidInterruptAbilities())
                    {
                        if (IsAbilityActive(card, ability))
                        {
                            var abilityData = new AbilityInvocationData(mGameState, this);
                            abilityData.SourceCard = card;
                            abilityData.SourceAbility = ability;
                            bool relevant = ability.AbilityRelevanceFunc(abilityData, ic.ImminentEffects);
                            bool meetsConditions = ability.MeetsAbilityConditions(abilityData);
                            Costs cost = mGameSession.GameState.GetModifiedCostForPaidAbility(ability, card);
                            if (ability.IsInterrupt && relevant && meetsConditions &&
                                mGameSession.GameState.CanPayCosts(card, cost, SpendingType.Use, ability.Controller, ability, null))
                            {
                                hasInterrupts = true;
                                break;
                            }
                        }
                    }

                    if (hasInterrupts)
                        break;
                }
            }

            if (hasInterrupts)
            {
                var interruptWindow = new InterruptWindow();
                interruptWindow.ExecutionContext = executionContext;
                interruptWindow.PendingTriggers = interruptTriggers;
                // The active player gets priority first. PassPreventionWindow hands priority to
                // the opponent and then pops the window.
                interruptWindow.PriorityPlayer = GetActivePlayer();
                PushStateMachine(interruptWindow);
                return;
            }

            PrintIndented("No interrupt abilities available");
        }

        /// <summary>
        /// Applies one replacement effect to one context's imminent effects; the results are
        /// initialized with the replacement's source card and appended.
        /// </summary>
        private void ApplyInstantReplacementEffect(ExecutionContext executionContext, ReplacementEffect replacementEffect)
        {
            InstructionContext ic = executionContext.GetTopInstructionContext();
            var replacementEffects = new List<RulesEffect>();
            foreach (var imminentEffect in ic.ImminentEffects)
            {
                List<RulesEffect> replacedEffects;
                replacementEffect.EffectReplacementFunc(replacementEffect, imminentEffect, out replacedEffects);
                if (replacedEffects != null)
                {
                    replacementEffects.AddRange(replacedEffects);
                    foreach (var replacedEffect in replacedEffects)
                    {
                        replacedEffect.Initialize(mGameSession, replacementEffect.SourceCard, null);
                    }
                }
            }

            ic.ImminentEffects.AddRange(replacementEffects);
        }

        /// <summary>
        /// Copies this engine's state onto context.TimingEngine, remapping stack machines, waiting
        /// triggers and the new current through the conversion context. The EffectCosts list is
        /// rebuilt with ToList, and the scalar flags are copied as they are.
        /// </summary>
        public void Convert(ConversionContext context)
        {
            TimingEngine target = context.TimingEngine;
            target.mGameSession = context.GameSession;
            target.mRulesInterface = context.RulesInterface;
            target.mGameState = context.GameState;
            target.mStateStack = new List<RulesStateMachine>(mStateStack.Count);
            foreach (var stateMachine in mStateStack)
            {
                target.mStateStack.Add(context.GetRulesStateMachine<RulesStateMachine>(stateMachine));
            }

            target.mWaitingTriggers = context.GetAbilityActivationList(mWaitingTriggers);
            target.PendingCosts = PendingCosts;
            target.PendingCosts.EffectCosts = PendingCosts.EffectCosts?.ToList();
            target.X = X;
            target.NewCurrent = context.GetCardInstance(NewCurrent);
            target.TrashCurrentDueToAgendaScoreOrSteal = TrashCurrentDueToAgendaScoreOrSteal;
            target.SkipDiscard = SkipDiscard;
        }

        #endregion

        #region Match

        /// <summary>
        /// Pushes the Match that must sit at the bottom of the stack; the following Update calls
        /// run the match setup states.
        /// </summary>
        public void StartMatch()
        {
            Match match = new Match();
            PushStateMachine(match);
        }

        #endregion

        #region Run

        /// <summary>
        /// Requires a Run on top. Clearing the decision before EndRun ends the JackOut wait.
        /// </summary>
        public void JackOut()
        {
            GetCurrentStateMachine<Run>().AwaitingJackOutDecision = false;
            EndRun();
        }

        /// <summary>
        /// The next Update on the Run finds its step Executing, runs a checkpoint, and then moves
        /// on to Movement_MoveToNextPosition.
        /// </summary>
        public void ContinueRun()
        {
            GetCurrentStateMachine<Run>().AwaitingJackOutDecision = false;
        }

        /// <summary>
        /// Pushes a run targeting the server, remembering the initial target and the ability that
        /// started it, if any; Update then walks its steps.
        /// </summary>
        public void StartRun(Server target, AbilityActivation abilitySource = null)
        {
            Run run = new Run();
            run.AbilitySource = abilitySource;
            run.CurrentTarget = target;
            run.InitialTarget = target;
            run.Timestamp = mGameState.GetNextTimestamp();
            
            PushStateMachine(run);
        }

        /// <summary>
        /// The index refers to GetFinalSubroutines, the same order GetBrokenSubroutines reports.
        /// Broken subroutines are left out when the encounter builds its subroutine window.
        /// </summary>
        public void BreakSubroutine(int index, RulesEffect effectSource)
        {
            var encounter = GetTopmostStateMachineOfType<Encounter>();
            var subroutine = encounter.EncounteredIce.GetFinalSubroutines()[index];
            Asserts.True(!encounter.BrokenSubroutines.Contains(subroutine), "This subroutine is already broken");
            encounter.BrokenSubroutines.Add(subroutine);
            
            FireTrigger(new TriggerParameters{ TriggerType = EventTrigger.OnSubroutineBroken, EffectSource = effectSource, SubjectCard = encounter.EncounteredIce, SubjectAbility = subroutine});
        }

        /// <summary>
        /// The card is recorded in the breach and the breach is set to AccessingSingleCard before
        /// the access is pushed, so when the access pops, the breach's next Update checks whether
        /// access is finished.
        /// </summary>
        public void BeginCardAccess(IndividualCardAccess cardAccess)
        {
            var breach = GetTopmostStateMachineOfType<Breach>();
            if (breach != null)
            {
                breach.State = BreachState.AccessingSingleCard;
                breach.CardsAccessed.Add(cardAccess.Card);
            }
            
            PushStateMachine(cardAccess);
            
            mGameSession.AIKnowledgeEventStream?.CardSeen(
                cardAccess.Card, 
                cardAccess.Card.Zone, 
                cardAccess.Card.Server, 
                cardAccess.Card.GetIndexInZone());
        }
        
        //Breach cycle with no run associated with it.
        public void BreachServer(Server server, Run sourceRun, bool includeRoot)
        {
            // Update treats the breach's None state as its start, firing OnBreach. With no source
            // run, the breach stands alone.
            Breach breach = new Breach();
            breach.Server = server;
            breach.SourceRun = sourceRun;
            breach.IncludeRoot = includeRoot;
            PushStateMachine(breach);
        }

        //Yuck!  We want to see if we can remove this.
        public void AccessActionChosen()
        {
            // Clearing AwaitingChoice ends the AccessAction wait; the access then checkpoints and
            // pops on later Updates.
            GetTopmostStateMachineOfType<IndividualCardAccess>().AwaitingChoice = false;
        }

        /// <summary>
        /// Removes the topmost access wherever it sits in the stack and checkpoints. A breach
        /// below, already in AccessingSingleCard, then checks whether access is finished.
        /// </summary>
        public void ForceEndAccess()
        {
            var currentAccess = GetTopmostStateMachineOfType<IndividualCardAccess>();

            Asserts.True(currentAccess != null, "Tried to end access when no access was occurring");

            RemoveStateMachine(currentAccess);

            Checkpoint();
        }

        /// <summary>
        /// Pops every machine above the Match without any cleanup triggers. Update and the Imminent
        /// effect loop check for MatchState.Ended and stop.
        /// </summary>
        public void EndGame(PlayerSide winningPlayer, MatchEndReason reason)
        {
            mGameSession.EnqueueGameLogEvent($"{winningPlayer} wins ({reason})");
            GetTopmostStateMachineOfType<Match>().MatchEndReason = reason;

            while (!(mStateStack.Last() is Match))
            {
                mStateStack.RemoveAt(mStateStack.Count - 1);
            }

            GetCurrentStateMachine<Match>().State = MatchState.Ended;
            GetCurrentStateMachine<Match>().Winner = winningPlayer;
        }
        #endregion
        #region Movement
        //Just for the odd return-to-outermost ICE cases.
        public void CleanUpEncounterOrApproachDueToUninstall(CardInstance cardBeingUninstalled)
        {
            // Asserts that the uninstalled card is the approached or the encountered ice. It
            // removes the topmost paid window and aborts an encounter with that ice, then sends
            // the run to the pass-ice movement step.
            CardInstance encounteredIce = GetEncounteredIce();
            CardInstance approachedIce = GetApproachedIce();
            
            Asserts.True(encounteredIce == cardBeingUninstalled || approachedIce == cardBeingUninstalled, "Should only be calling this on ice that is being approached or encountered");

            PaidAbilityWindow paw = GetTopmostStateMachineOfType<PaidAbilityWindow>();
            RemoveStateMachine(paw);
            
            //We need to abort the encounter because we collapsed the executioncontexts that were waiting on it.
            if (encounteredIce == cardBeingUninstalled)
            {
                AbortEncounter();
            }
            

            AdvanceRunToMovementPhase();
        }

        /// <summary>
        /// Does nothing without a run or once the run has succeeded or is ending. Setting
        /// IceRemainingInRun to the ice count makes the next approach meet the outermost ice: with
        /// 2 ice it becomes 2, and Ice[1] is approached. Waiting makes the next Update run this
        /// step rather than move past it.
        /// </summary>
        public void MoveRunnerToOutermostPosition(Server server)
        {
            var run = GetTopmostStateMachineOfType<Run>();
            if (run == null)
                return;
            if (run.GetPhase() == RunPhase.Success || run.GetPhase() == RunPhase.RunEnds)
                return;
            
            if (run.CurrentTarget.Ice.Any())
            {
                mGameState.IceRemainingInRun = run.CurrentTarget.Ice.Count;
                run.StepState = Run.RunStepState.Waiting;
                run.CurrentStep = RunState.ApproachIce_Trigger_ApproachIce;
            }
            else
            {
                mGameState.IceRemainingInRun = 0;
                run.StepState = Run.RunStepState.Waiting;
                run.CurrentStep = RunState.Movement_Trigger_PassIce;
            }
        }

        //This feels unforgivably hacky.
        public void FollowMovedEncounteredIce()
        {
            // Finds the server now holding the encountered ice and sets IceRemainingInRun to its
            // index plus one, so the run position matches. For example, ice moved to index 0 gives
            // 1, the innermost position. First throws if no server holds the ice.
            Encounter encounter = GetTopmostStateMachineOfType<Encounter>();
            CardInstance movedIce = encounter.EncounteredIce;
            Server newServer = mGameState.Servers.First(s => s.Ice.Contains(movedIce));
            int newIndex = newServer.Ice.IndexOf(movedIce);
            mGameState.IceRemainingInRun = newIndex + 1;
            GetTopmostStateMachineOfType<Run>().CurrentTarget = newServer;
        }

        //Sets the target of the current run to the server specified.
        public void SetRunTarget(Server newTarget)
        {
            // Changes only the current target; InitialTarget keeps the server the run began on.
            GetTopmostStateMachineOfType<Run>().CurrentTarget = newTarget;
        }

        /// <summary>
        /// Removes the single BreachServerEffect from the imminent instruction so the breach does
        /// not happen; Single throws if there is no such effect or more than one.
        /// </summary>
        public void ReplaceBreach()
        {
            RulesEffect replacableEffect = GetImminentEffects().Single(e => e is BreachServerEffect);
            RemoveImminentEffect(replacableEffect);
        }
        
        #endregion

        #region Encounter

        public void BeginEncounter(CardInstance ice)
        {
            // Triggers fire before the encounter is pushed and wait in the list. The encounter
            // starts with NeedsCheckpoint set, so its first Update runs a checkpoint that turns
            // them into a reaction window above it.
            FireDirectTrigger(ice, EventTrigger.OnEncounter);
            FireTrigger(EventTrigger.OnOtherEncountered, ice);

            Encounter encounter = new Encounter();
            encounter.SourceRun = GetTopmostStateMachineOfType<Run>();
            encounter.EncounteredIce = ice;
            encounter.State = EncounterState.EncounterIceTrigger;
            encounter.NeedsCheckpoint = true;
            PushStateMachine(encounter);

            mGameSession.AIKnowledgeEventStream?.CardSeen(
                ice, 
                ice.Zone, 
                ice.Server, 
                ice.GetIndexInZone());
            
            mGameState.TurnHistory.AddIceEncounteredRecord(ice, encounter);
        }

        /// <summary>
        /// In the trigger state, the topmost reaction window is removed. While subroutines resolve,
        /// the subroutine window is removed if present. Cleanup then fires the encounter-end
        /// triggers and removes the encounter.
        /// </summary>
        public void AbortEncounter()
        {
            Encounter enc = GetTopmostStateMachineOfType<Encounter>();
            if (enc.State == EncounterState.EncounterIceTrigger)
            {
                var trigger = GetTopmostStateMachineOfType<ReactionWindow>();
                RemoveStateMachine(trigger);
            }

            if (enc.State == EncounterState.ResolveUnbrokenSubroutines)
            {
                var maybeSubroutineWindow = GetTopmostStateMachineOfType<ReactionWindow>();
                if (maybeSubroutineWindow != null)
                {
                    Asserts.True(maybeSubroutineWindow.IsSubroutineWindow);
                    RemoveStateMachine(maybeSubroutineWindow);
                }
            }

            EndEncounterCleanup();
        }

        #endregion

        #region Advance

        //Hack we needs this to backtrack (for example, return to approach encounter instead of movement). Might be 
        //useful elsewhere in the future as well.
        public void AdvanceRunToMovementPhase()
        {
            
            // Setting Waiting makes the next Update run the pass-ice step directly instead of
            // asking GetNextRunStep.
            var run = GetTopmostStateMachineOfType<Run>();
            run.StepState = Run.RunStepState.Waiting;
            run.CurrentStep = RunState.Movement_Trigger_PassIce;
        }

        #endregion

        #region End Actions

        /// <summary>
        /// Ends every encounter, each firing its end triggers. It then walks down from the top to
        /// the Run, removing paid windows and subroutine windows and ending breaches while keeping
        /// execution contexts. Finally the run waits at RunEnds_CloseWindows. A Run must be on the
        /// stack.
        /// </summary>
        public void EndRun()
        {
            //Clean up the encounter, if we're in one
            while (GetTopmostStateMachineOfType<Encounter>() != null)
            {
                EndEncounterCleanup();
            }

            int i = mStateStack.Count - 1;

            while (true)
            {
                var currentSm = mStateStack[i];

                // Walking downward keeps each RemoveStateMachineAtIndex from shifting entries not
                // yet visited.
                if (currentSm is PaidAbilityWindow)
                {
                    RemoveStateMachineAtIndex(i);
                }
                else if (currentSm is ReactionWindow maybeSub)
                {
                    if (maybeSub.IsSubroutineWindow)
                    {
                        RemoveStateMachineAtIndex(i);
                    }
                }
                else if (currentSm is Run)
                {
                    break;
                }
                //These could come up during a corp-invoked run with "set attacker position to server"
                else if (currentSm is ExecutionContext)
                {
                }
                else if (currentSm is Breach)
                {
                    EndBreach();
                }
                else
                {
                    Asserts.Fail($"Unexpected State machine while tearing down run: {currentSm}");
                }

                i--;
            }

            Run run = GetTopmostStateMachineOfType<Run>();
            run.StepState = Run.RunStepState.Waiting;
            run.CurrentStep = RunState.RunEnds_CloseWindows;
        }

        //Just clean up. Doesn't require player input.
        public void CleanUpRun()
        {
            // Resets the run's ice position and bad publicity credits. It then removes the Run,
            // which may only have execution contexts and non-subroutine reaction windows above it.
            // The run-end triggers fire after that, the run-scoped rules are dropped, and a
            // checkpoint follows.
            var run = GetTopmostStateMachineOfType<Run>();
            //Ehh. we probably need tidier cleanup than this.
            mGameState.IceRemainingInRun = 0;
            mGameState.RunnerBadPublicityCredits = 0;

            int i = mStateStack.Count - 1;

            while (true)
            {
                var currentSm = mStateStack[i];

                if (currentSm is ReactionWindow maybeSub)
                {
                    if (maybeSub.IsSubroutineWindow)
                    {
                        Asserts.Fail("This should already be gone");
                    }
                }
                else if (currentSm is Run)
                {
                    RemoveStateMachineAtIndex(i);
                    break;
                }
                else if (currentSm is ExecutionContext)
                {
                }
                else if (currentSm is Breach)
                {
                    Asserts.Fail("This should already be gome");
                }
                else
                {
                    Asserts.Fail($"Unexpected State machine while tearing down run: {currentSm}");
                }

                i--;
            }

            // A run that never reached its server, and still has a target, is recorded and
            // announced as unsuccessful here. Because the Run is already off the stack,
            // FireTrigger finds it through SubjectRun.
            if (!run.ReachedServer && run.CurrentTarget != null)
            {
                //We could streamline this a bit by having an unsuccessful run end ahead of time, but that seems like less readable code.
                run.SuccessState = RunSuccessState.Unsuccessful;
                mGameState.TurnHistory.AddRunEndRecord(run, run.CurrentTarget, RunSuccessState.Unsuccessful);
                FireTrigger(EventTrigger.OnUnsuccessfulRunEnded, run);
            }

            if (run.SuccessState == RunSuccessState.Successful)
            {
                FireTrigger(EventTrigger.OnSuccessfulRunEnded, run);
            }
            //OK: OnRunEnded
            FireTrigger(EventTrigger.OnRunEnded, run);
            // Run-scoped triggers and states are dropped only after the run-end triggers are
            // queued.
            mGameState.RemoveScopedTriggers(RulesScope.Run);
            mGameState.RemoveScopedStates(RulesScope.Run);
            Checkpoint();
        }

        #endregion

        #region Action Phase

        public void EndActionPhase()
        {
            //Clean up in case we're in the middle of something.
            while (true)
            {
                // Removes everything above the Turn without running any cleanup, then checkpoints
                // and sends the turn to the end-of-action-phase state for its side.
                var top = mStateStack.Last();
                if (top is Turn)
                    break;
                RemoveStateMachine(top);
            }

            //Checkpoint
            Checkpoint();

            //Move to the done state
            var curTurn = GetCurrentStateMachine<Turn>();
            if (curTurn.ActivePlayer == PlayerSide.Corporation)
            {
                curTurn.State = TurnState.CorpEndActionPhaseCheckpoint;
            }
            else
            {
                curTurn.State = TurnState.RunnerEndActionPhaseCheckpoint;
            }
        }

        #endregion

        #region Paid Ability

        //We need this bit of cleanliness to happen through update
        public void PassPriority()
        {
            // Acts only when a paid window is on top; in any other state, nothing happens.
            var maybePaw = mStateStack.Last() as PaidAbilityWindow;
            if (maybePaw != null)
            {
                maybePaw.PassPriority();
            }
        }

        #endregion

        #region Prevention

        public void PassPreventionWindow()
        {
            // Asserts that the priority player has no relevant mandatory trigger left, then drops
            // every pending trigger that player controls. When the active player passes, the
            // opponent gets priority; when the opponent passes, the window pops and the imminent
            // instruction below resolves on the next Update.
            InterruptWindow window = GetCurrentStateMachine<InterruptWindow>();
            //If we've passed priority to the other player, we don't have any outstanding mandatory triggers for the original player's priority right (we'd still have them for our priority)
            Asserts.True(window.PendingTriggers.Where(pt =>
                    pt.Controller == window.PriorityPlayer && pt.Ability.AbilityRelevanceFunc(pt.Data, GetImminentEffects()))
                .All(instance => instance.Optional), "Passing with mandatory triggers remaining");

            window.PendingTriggers.RemoveAll(pt => pt.Controller == window.PriorityPlayer);

            if (window.PriorityPlayer == GetActivePlayer())
            {
                window.PriorityPlayer = window.PriorityPlayer.GetOpponent();
            }
            else //pass complete
            {
                PopStateMachine<InterruptWindow>();
            }
        }

        #endregion

        #region Reaction window

        //This is returning us to the timing window after something (that happened outside the window) causes us to want to, for example,
        //Replace a use of a card with a different ability.
        public void RefreshTimingWindow()
        {
            // Refreshes the topmost paid window, but only when no interrupt window exists anywhere
            // on the stack.
            if (GetTopmostStateMachineOfType<InterruptWindow>() == null)
            {
                var maybePaw = GetTopmostStateMachineOfType<PaidAbilityWindow>();
                if (maybePaw != null)
                {
                    maybePaw.RefreshTimingWindow();
                }
            }
        }

        /// <summary>
        /// In a reaction window, a choice of -1 passes priority; any other value is an activation
        /// id. Interrupt windows take only ids, and First throws if the id is not pending. The
        /// chosen trigger is removed from the window and executed above it.
        /// </summary>
        public void PickNextAbilityToResolve(int choice)
        {
            var maybeReactionWindow = mStateStack.Last() as ReactionWindow;
            if (maybeReactionWindow != null)
            {
                if(choice == -1)
                {
                    maybeReactionWindow.PassPriority();
                }
                else
                {
                    var nextInstance = maybeReactionWindow.GetActivatableInstancesForPriorityPlayer().First(instance => instance.AbilityActivationId == choice);
                    maybeReactionWindow.RemoveInstance(nextInstance);
                    ElevateTrigger(nextInstance);
                }
            }
            else
            {
                var maybeInterruptWindow = mStateStack.Last() as InterruptWindow;
                if (maybeInterruptWindow != null)
                {
                    var nextInstance = maybeInterruptWindow.PendingTriggers.First(instance => instance.AbilityActivationId == choice);
                    maybeInterruptWindow.PendingTriggers.Remove(nextInstance);
                    ElevateTrigger(nextInstance);
                }
                else
                {
                    Asserts.Fail("Should either have a reaction or interrupt window when picking triggers");
                }
            }
        }

        #endregion

        #region Action Window

        //yuck! Sorry!
        public void ActionTaken()
        {
            // Marks the topmost action window even if it is not on top. Update pops it, and fires
            // OnActionFinished, once it is back on top.
            GetTopmostStateMachineOfType<ActionWindow>().ActionTaken = true;
        }

        #endregion

        #region Mulligan

        //Only one player mulligans at a time, and the in-order-state is maintained by the state machine.
        public void MulliganChoiceSubmitted()
        {
            // Moves from the Corp mulligan to the Runner mulligan, then fires
            // OnBeforeFirstCorpTurn and sets the state in which Update pushes the first Corp turn.
            // The trigger waits for a later checkpoint.
            Match match = GetCurrentStateMachine<Match>();
            if (match.State == MatchState.NEW_CorpMulligan)
            {
                match.State = MatchState.NEW_RunnerMulligan;
            }
            else if (match.State == MatchState.NEW_RunnerMulligan)
            {
                FireTrigger(EventTrigger.OnBeforeFirstCorpTurn);
                match.State = MatchState.BeforeFirstCorpTurn;
            }
        }

        #endregion
        
        #region Discard

        public void DiscardMade()
        {
            // The turn state does not change, so the next Update checks the hand limit again and
            // waits for another discard if the hand is still over it.
            GetCurrentStateMachine<Turn>().AwaitingDiscard = false;
        }

        #endregion

        private void CreatePaidAbilityTimingWindow()
        {
            // Pushes a fresh paid-ability window; Update checkpoints and steps it until it pops.
            PaidAbilityWindow window = new PaidAbilityWindow();
            PushStateMachine(window);
        }

        private void EndEncounterCleanup()
        {
            // Fires the end triggers before dropping encounter-scoped rules and removing the
            // topmost encounter; the triggers wait for the next checkpoint.
            CardInstance cardBeingEncountered = GetTopmostStateMachineOfType<Encounter>().EncounteredIce;
            FireTrigger(EventTrigger.OnOtherEncounterEnded, cardBeingEncountered);
            FireDirectTrigger(cardBeingEncountered, EventTrigger.OnEncounterEnd);
            //ehh.....
            mGameState.RemoveScopedTriggers(RulesScope.Encounter);
            mGameState.RemoveScopedStates(RulesScope.Encounter);
            RemoveStateMachine(GetTopmostStateMachineOfType<Encounter>());
        }

        private void EndBreach()
        {
            // Fires OnBreachEnd, removes the breach, drops breach-scoped rules, resets the access
            // counters to 0, and reports the accessed cards to the AI knowledge stream.
            Breach breach = GetTopmostStateMachineOfType<Breach>();
            Asserts.True(breach != null);
            FireTrigger(new TriggerParameters{TriggerType = EventTrigger.OnBreachEnd, SubjectServer = breach.Server});
            RemoveStateMachine(breach);
            mGameState.RemoveScopedTriggers(RulesScope.Breach);
            mGameState.RemoveScopedStates(RulesScope.Breach);

            mGameState.TotalNumberOfAccesses = 0;
            mGameState.RandomAccessLimit = 0;
            mGameState.RandomAccessesUsed = 0;
            
            mGameSession.AIKnowledgeEventStream?.BreachEnded(breach.CardsAccessed);
        }

        void ElevateTrigger(AbilityActivation nextInstance)
        {
            // Optional triggers are recorded as used abilities in the turn history before they
            // run. Every elevated trigger is executed in a new context pushed above its window.
            if (nextInstance.Ability?.IsOptionalTrigger ?? false)
            {
                bool installed = nextInstance.Data.SourceCard.IsInstalled();
                mGameState.TurnHistory.AddAbilityUsedRecord(nextInstance.Data.SourceCard, nextInstance.Ability, installed, GetTopRunStructureOrNull());
            }
            BeginExecutionContext(nextInstance);
        }

        /// <summary>
        /// The controller is the side of the card that created a delayed trigger, or else the side
        /// of the source card.
        /// </summary>
        public AbilityActivation CreateTriggeredAbilityActivationInstance(Ability triggeredAbility, AbilityInvocationData data)
        {
            var retval = new AbilityActivation();
            retval.Ability = triggeredAbility;
            retval.Data = data;
            retval.AbilityActivationId = mGameState.GetNextId();
            
            if (triggeredAbility.DelayedTriggerCreationData != null)
            {
                retval.Controller = triggeredAbility.DelayedTriggerCreationData.SourceCard.Info.Side;
            }
            else
            {
                retval.Controller = data.SourceCard.Info.Side;
            }
            
            return retval;
        }

        /// <summary>
        /// Gathers every activation in reaction windows, in executing contexts and in the waiting
        /// list. A new waiting trigger is added only if none of these has the same source card and
        /// ability, so a state-based trigger spawned at each checkpoint does not pile up.
        /// </summary>
        public void TryToAddStaticTriggerActivation(Ability ta, AbilityInvocationData data)
        {
            var allTriggerInstances = new List<AbilityActivation>();

            foreach (var sm in mStateStack)
            {
                var maybeReactionWindow = sm as ReactionWindow;
                if (maybeReactionWindow != null)
                {
                    List<AbilityActivation> allSourceInstances = maybeReactionWindow.GetAllInstances();
                    allTriggerInstances.AddRange(allSourceInstances);
                }
                
                var maybeExecutionContext = sm as ExecutionContext;
                if (maybeExecutionContext != null)
                {
                    allTriggerInstances.Add(maybeExecutionContext.AbilityActivation);
                }
            }

            allTriggerInstances.AddRange(mWaitingTriggers);

            Asserts.True(allTriggerInstances.All(existing => existing != null && existing.Data != null));
            
            //Hmm.... for preventions we should really be checking if each instance is relevant to the triggers in question.
            if (!allTriggerInstances.Any(existing => existing.Data.SourceCard == data.SourceCard && existing.Ability == ta))
            {
                var newTrigger = new AbilityActivation();

                newTrigger.Ability = ta;
                newTrigger.Data = data;
                newTrigger.Controller = data.SourceCard.Info.Side;
                newTrigger.AbilityActivationId = mGameState.GetNextId();

                AddWaitingTrigger(newTrigger);
            }
        }

        //It's called waiting b/c we'll process this whenever we do our next checkpoint. Active triggers (that are in a reaction window)
        //are treated the same, but where we've already met the queue conditions (for example).
        void AddWaitingTrigger(AbilityActivation triggerInstance)
        {
            // Triggers queued here wait until the next Checkpoint moves them into a reaction
            // window.
            PrintIndented("Trigger Occurs: " + triggerInstance);
            mWaitingTriggers.Add(triggerInstance);
        }

        /// <summary>
        /// Fires only the given card's abilities, not every card's.
        /// </summary>
        public void FireDirectTrigger(CardInstance card, EventTrigger trigger)
        {
            FireCardTrigger(card, new TriggerParameters{TriggerType = trigger});
        }

        public void FireDirectTrigger(CardInstance card, TriggerParameters triggerParams)
        {
            FireCardTrigger(card, triggerParams);
        }

        /// <summary>
        /// Queues each of the card's final triggered abilities that is active, listens for this
        /// trigger type, and passes all of its condition functions; an ability with no conditions
        /// passes.
        /// </summary>
        void FireCardTrigger(CardInstance card, TriggerParameters triggerParams)
        {
            foreach (var ability in card.GetFinalTriggeredAbilities())
            {
                if (IsAbilityActive(card, ability) &&
                    ability.Triggers.Contains(triggerParams.TriggerType))
                {
                    var abilityData = new AbilityInvocationData(mGameState, this);
                    abilityData.SourceCard = card;
                    abilityData.SourceAbility = ability;
                    abilityData.TriggerParameters = triggerParams;
                    if (ability.TriggerConditionFuncs.All(func => func.Invoke(abilityData)))
                    {
                        var inst = CreateTriggeredAbilityActivationInstance(ability, abilityData);
                        AddWaitingTrigger(inst);
                    }
                }
            }
        }
        
        /// <summary>
        /// For delayed trigger abilities, whose source card comes from their creation data. Returns
        /// true when an instance was queued, so FireTrigger can drop FireOnce triggers.
        /// </summary>
        public bool FireAbilityTrigger(Ability dta, TriggerParameters triggerParams)
        {
            bool wasMet = false;
            if (dta.Triggers.Contains(triggerParams.TriggerType))
            {
                var abilityData = new AbilityInvocationData(mGameState, this);
                abilityData.SourceCard = dta.DelayedTriggerCreationData.SourceCard;
                abilityData.SourceAbility = dta;
                abilityData.TriggerParameters = triggerParams;
                if (dta.TriggerConditionFuncs.All(func => func.Invoke(abilityData)))
                {
                    wasMet = true;
                    var newInst = CreateTriggeredAbilityActivationInstance(dta, abilityData);
                    AddWaitingTrigger(newInst);
                }
            }
            
            return wasMet;
        }

        public void FireTrigger(EventTrigger trigger)
        {
            FireTrigger(trigger, PlayerSide.None, null);
        }
    
        public void FireTrigger(EventTrigger trigger, CardInstance card)
        {
            FireTrigger(trigger, PlayerSide.None, card);
        }

        public void FireTrigger(EventTrigger trigger, PlayerSide player)
        {
            FireTrigger(trigger, player, null);
        }

        public void FireTrigger(EventTrigger trigger, Run run)
        {
            FireTrigger(trigger, PlayerSide.None, null, run);
        }

        /// <summary>
        /// Builds trigger parameters with no effect source and fires them at every card and delayed
        /// trigger.
        /// </summary>
        public void FireTrigger(EventTrigger trigger, PlayerSide player, CardInstance subjectCard, Run run = null)
        {
            TriggerParameters triggerParams = new TriggerParameters();
            triggerParams.TriggerType = trigger;
            triggerParams.EffectSource = null;
            triggerParams.SubjectCard = subjectCard;
            triggerParams.SubjectRun = run;
            triggerParams.Player = player;
            FireTrigger(triggerParams);
        }

        /// <summary>
        /// Every card's abilities are offered first, then delayed triggers, then the linked ability
        /// of the run's source ability.
        /// </summary>
        public void FireTrigger(TriggerParameters triggerParams)
        {
            foreach (var card in mGameState.AllCardInstances)
            {
                FireCardTrigger(card, triggerParams);
            }

            // Walks backward so removing a FireOnce trigger at i does not skip the entry after it.
            for (int i = mGameState.DelayedTriggers.Count - 1; i >= 0; --i)
            {
                var dta = mGameState.DelayedTriggers[i];

                if (FireAbilityTrigger(dta, triggerParams))
                {
                    if (dta.DelayedTriggerPersistence == TriggerPersistence.FireOnce)
                    {
                        mGameState.DelayedTriggers.RemoveAt(i);
                    }
                }
            }

            // Uses the run on the stack, or else the run named in the parameters, which covers
            // run-end triggers fired after CleanUpRun has removed the Run.
            Run run = GetTopRunStructureOrNull();
            if (run == null)
                run = triggerParams.SubjectRun;

            var linkedAbility = run?.AbilitySource?.Ability?.AbilityLinkedToThis;

            //This shouldn't really be necessary since IsAbilityActive should always be true for a linked ability
            if (linkedAbility != null && linkedAbility.Triggers.Contains(triggerParams.TriggerType))
            {
                var abilityData = new AbilityInvocationData(mGameState, this);
                //This works b/c we only have linked abilities for cards, not for icons so far. If we ever make a linked ability that's sourced
                //to a server's icon, this needs updating.
                abilityData.SourceCard = run.AbilitySource.Data.SourceCard;
                abilityData.SourceAbility = linkedAbility;
                abilityData.TriggerParameters = triggerParams;

                if (linkedAbility.TriggerConditionFuncs.All(func => func.Invoke(abilityData)))
                {
                    var inst = CreateTriggeredAbilityActivationInstance(linkedAbility, abilityData);
                    AddWaitingTrigger(inst);
                }
            }
        }

        /// <summary>
        /// Indents four spaces per stack level, and prints only when console logging is enabled.
        /// </summary>
        void PrintIndented(string str)
        {
            if (mLogStackChangesToConsole)
            {
                Console.WriteLine(new string(' ', mStateStack.Count * 4) + str);
            }
        }

        void PushStateMachine(RulesStateMachine stateMachine)
        {
            // Each machine gets the session for its own diagnostics before it is added on top.
            stateMachine.GameSessionForDiagnostics = mGameSession;
            PrintIndented("--> " + stateMachine);
            mStateStack.Add(stateMachine);
        }

        void PopStateMachine<T>()
        {
            // Asserts that the top is of type T before removing the last entry.
            Asserts.True(mStateStack.Last() is T, $"Expected to pop type {typeof(T)} off stack, but found {mStateStack.Last().GetType()} instead");
            string str = "<-- " + mStateStack.Last();
            mStateStack.RemoveAt(mStateStack.Count - 1);
            PrintIndented(str);
        }

        void RemoveStateMachineAtIndex(int index)
        {
            string str = "<-- " + mStateStack.Last();
            mStateStack.RemoveAt(index);
            PrintIndented(str);
        }

        /// <summary>
        /// Removes the first stack entry equal to the argument, wherever it sits.
        /// </summary>
        void RemoveStateMachine(RulesStateMachine stateMachine)
        {
            string str = "<-- " + mStateStack.Last();
            mStateStack.Remove(stateMachine);
            PrintIndented(str);
        }

        /// <summary>
        /// Searches from the top down and returns null when no machine of type T is present.
        /// </summary>
        T GetTopmostStateMachineOfType<T>() where T : RulesStateMachine
        {
            for (int i = mStateStack.Count - 1; i >= 0; --i)
            {
                if (mStateStack[i] is T)
                {
                    return (T) mStateStack[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Asserts that the stack is not empty and that its top is of type T.
        /// </summary>
        T GetCurrentStateMachine<T>() where T : RulesStateMachine
        {
            RulesStateMachine top = mStateStack.LastOrDefault();
            Asserts.True(top != null, "Top state machine should not be null");
            Asserts.True(top is T, $"Top state machine should be of type {typeof(T)}");
            return top as T;
        }

        //Returns true if there's some reason to wait. False otherwise.
        public bool Checkpoint()
        {
            // Applies state-based rules in a fixed order: subroutine modification and state-based
            // triggers, currents, expiring state effects, taking the waiting triggers, the
            // agenda-point win check, illegal hosting, empty remote servers, and last a reaction
            // window for the taken triggers. Returns true only when that window was pushed.
            var retval = false;

            PrintIndented("chk");

            // A deferred query that each foreach runs again, so the second loop sees the active
            // cards as they are after the first loop's modifications.
            var activeInstances = mGameState.AllCardInstances.Where(c => c.IsActive);
            // The id generator is visible to card rules only for the duration of the subroutine
            // modification, and is cleared right after.
            CardRules.IdGeneratorOfGameAtWork = mGameState.IdGenerator;
            foreach (var ai in activeInstances)
            {
                ai.CardRules.DoHackySubroutineModification(ai);
            }
            CardRules.IdGeneratorOfGameAtWork = null;
            foreach (var ai in activeInstances)
            {
                ai.CardRules.SpawnStateBasedTriggers(ai);
            }
            //YUCK 
            if (TrashCurrentDueToAgendaScoreOrSteal || NewCurrent != null)
            {
                var currentsInPlay = mGameState.AllCardInstances.Where(c => 
                    c.Zone == CardInstanceZoneType.EventOpPlayZone && 
                    c.Info.SubTypes.Contains(Subtype.Current)).ToList();

                //Always trash old currents first
                if (NewCurrent != null)
                {
                    Asserts.True(!TrashCurrentDueToAgendaScoreOrSteal);
                    Asserts.True(currentsInPlay.Contains(NewCurrent));
                    currentsInPlay.Remove(NewCurrent);
                    NewCurrent = null;
                }

                TrashCurrentDueToAgendaScoreOrSteal = false;
                //For now assert. I don't want to make any statements about trashing order, but not really ready for this so
                //assert to see when it comes up.
                Asserts.True(currentsInPlay.Count <= 1); 
                if (currentsInPlay.Count > 0)
                {
                    //Funcky edge case, might have to rethink for things that play currents. 
                    //I don't really want to add another TrashReason, so this might be the right solution.
                    mRulesInterface.TrashCardsDirect(new List<CardInstance>{currentsInPlay.Single()}, null, TrashReason.CurrentExpired);
                }
            }
            
            //This doesn't really need to be state-based in the sense of upcoming checkpoints, but it does
            //need to happen whenver we're evaluating the game state
            foreach (var ai in mGameState.AllCardInstances)
            {
                // Walks backward so RemoveAt does not skip effects; each expired effect marks the
                // state effects dirty.
                for (int i = ai.StateEffects.Count - 1; i >= 0; --i)
                {
                    if (ai.StateEffects[i].StateBasedExpirationFunc != null)
                    {
                        //We snapshot the specific ability used.
                        AbilityInvocationData abilityData = new AbilityInvocationData(mGameState, this);
                        abilityData.SourceCard = ai;
                        abilityData.SourceAbility = ai.StateEffects[i].AbilityActivationSource.Ability;
                        if (ai.StateEffects[i].StateBasedExpirationFunc(abilityData))
                        {
                            ai.StateEffects.RemoveAt(i);
                            mGameSession.GameState.MarkStateEffectDirty();
                        }
                    }
                }
            }

            // The list is swapped out here, so triggers fired later in this checkpoint, such as by
            // the trashing below, go into the new list and wait for the next checkpoint.
            List<AbilityActivation> triggeredInstances = mWaitingTriggers;
            mWaitingTriggers = new List<AbilityActivation>();

            foreach (var inst in triggeredInstances)
            {
                PrintIndented("Trigger Pending: " + inst);
            }

            // The Corp is checked first, so if both sides reach their winning totals the Corp
            // wins. After a win the method returns false and the taken triggers are dropped.
            if (mGameState.CorpScore >= mGameState.GetWinningTotal(PlayerSide.Corporation))
            {
                EndGame(PlayerSide.Corporation, MatchEndReason.CorpWinViaAgendaPoints);
            }
            else if (mGameState.RunnerScore >= mGameState.GetWinningTotal(PlayerSide.Runner))
            {
                EndGame(PlayerSide.Runner, MatchEndReason.RunnerWinViaAgendaPoints);
            }

            if (GetMatchState() == MatchState.Ended)
            {
                return false;
            }

            var forTrash = new List<CardInstance>();

            // Hosted cards whose host relationship is no longer valid are collected, then trashed
            // together.
            foreach (var card in mGameState.AllCardInstances)
            {
                if (card.IsInPlayArea())
                {
                    foreach (var hosted in card.HostChildren)
                    {
                        if (!mGameState.IsValidHostRelationship(hosted, card))
                        {
                            forTrash.Add(hosted);
                        }
                    }
                }
            }

            foreach (var illegallyHosted in forTrash)
            {
                PrintIndented("Trashing " + illegallyHosted + " due to illegal hosting");
            }
            mRulesInterface.TrashCardsDirect(forTrash, null, TrashReason.IllegalHost);

            // Walks backward because destroyed remotes are removed from the list. A remote with no
            // root cards and no ice is destroyed, unless a pending Corp install targets that same
            // server.
            for (int i = mGameState.RemoteServers.Count - 1; i >= 0; --i)
            {
                RemoteServer remoteServer = mGameState.RemoteServers[i];
                if (remoteServer.Root.Count == 0 && remoteServer.Ice.Count == 0)
                {
                    //This will come up if you play a card into a new remote server AFTER an action
                    //Very rare edge case, but I think we should allow people to play cards after a remote is destroyed.
                    //And then immediately replace the remote
                    var ap = GetActionProcedure();
                    bool pendingNewRemote = false;
                    if (ap != null && ap.PendingAction != null && 
                        ap.PendingAction.Type == PlayerActionType.InstallCorp && 
                        ap.PendingAction.Server == remoteServer)
                    {
                        pendingNewRemote = true;
                    }

                    if (!pendingNewRemote)
                    {
                        mGameState.RemoteServers.Remove(remoteServer);
                        remoteServer.Destroyed = true;
                        var run = GetTopmostStateMachineOfType<Run>();
                        if (run != null && run.CurrentTarget == remoteServer)
                        {
                            //Hacky. Sorry. trash/breach remote, then... no more card instances.
                            int runIndex = mStateStack.IndexOf(run);
                            // Skip(runIndex) includes the run itself. If a paid window sits at or
                            // above it, ending waits for the run's next Update, which lets queued
                            // triggers resolve first; otherwise the run ends now.
                            bool upcomingPaidAbilities = mStateStack.Skip(runIndex).Any(s=> s is PaidAbilityWindow);
                            
                            if (upcomingPaidAbilities)
                            {
                                //We don't want to end the run immediately because if this corp card is also generating triggers we might
                                //want to resolve them first. If we force a checkpoint, both sides choose an order to resolve their triggers.
                                run.EndOnNextUpdate = true; 
                            }
                            else
                            {
                                EndRun();    
                            }
                        }
                    }
                }
            }
            

            // The window starts with the active player and with NeedsCheckpoint set, so its first
            // Update runs one more checkpoint before any trigger resolves.
            if (triggeredInstances.Count > 0)
            {
                var reactionWindow = new ReactionWindow(GetActivePlayer(), triggeredInstances);
                reactionWindow.NeedsCheckpoint = true;
                PushStateMachine(reactionWindow);
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Runs one run step. A later Update checkpoints and then asks GetNextRunStep for the step
        /// after it. States not listed here do nothing when executed.
        /// </summary>
        void ExecuteRunStep(RunState step)
        {
            Run run = GetCurrentStateMachine<Run>();
            
            CardInstance maybeIceExists = null;
            // Once the first ice has been approached, the current ice is Ice[IceRemainingInRun -
            // 1] while that index is in range; otherwise it is null.
            if (run.HasApproachedFirstIce)
            {
                int remainingIce = mGameState.IceRemainingInRun;
                if (run.CurrentTarget.Ice.Count >= remainingIce && remainingIce > 0)
                {
                    maybeIceExists = run.CurrentTarget.Ice[remainingIce - 1];
                }
            }

            switch (step)
            {
                case RunState.Initiation_Announce:
                    // The runner's bad publicity credits for this run equal the total bad
                    // publicity at initiation.
                    mGameState.RunnerBadPublicityCredits = mGameState.GetTotalBadPublicity();
                    FireTrigger(EventTrigger.OnRunBegin, run);
                    mGameState.TurnHistory.AddRunStartRecord(run, run.CurrentTarget, null);
                    break;
                case RunState.ApproachIce_Trigger_ApproachIce:
                    // The first approach starts the ice count at the server's ice total, so the
                    // outermost ice, the last in the list, is approached first.
                    if (!run.HasApproachedFirstIce)
                    {
                        mGameState.IceRemainingInRun = run.CurrentTarget.Ice.Count;
                        maybeIceExists = run.CurrentTarget.Ice[mGameState.IceRemainingInRun - 1];
                        run.HasApproachedFirstIce = true;
                    }

                    FireDirectTrigger(maybeIceExists, EventTrigger.OnApproached);
                    FireTrigger(EventTrigger.OnOtherApproached, maybeIceExists);
                    break;
                case RunState.ApproachIce_Window_RezIce:
                    CreatePaidAbilityTimingWindow();
                    break;
                case RunState.RunnerEncountersIce:
                    BeginEncounter(maybeIceExists);
                    break;
                case RunState.Movement_Trigger_PassIce:
                    if (maybeIceExists != null)
                    {
                        FireTrigger(EventTrigger.OnIcePassed, maybeIceExists);
                        mGameState.TurnHistory.AddIcePassedRecord(maybeIceExists);
                    }
                    // OnAllIcePassed fires when at most one position remains, meaning the ice just
                    // passed was the innermost. For example, with 2 ice it fires at the second
                    // pass, when the count is 1.
                    if (mGameState.IceRemainingInRun <= 1)
                        FireTrigger(EventTrigger.OnAllIcePassed, run);
                    break;
                case RunState.Movement_PaidAbility1:
                    CreatePaidAbilityTimingWindow();
                    break;
                case RunState.Movement_JackOut:
                    run.AwaitingJackOutDecision = true;
                    break;
                case RunState.Movement_MoveToNextPosition:
                    // Moving inward lowers the count, never below 0. With 2 ice the count goes 2
                    // to 1 to 0, and the server is approached after the second paid window.
                    if (mGameState.IceRemainingInRun > 0)
                        mGameState.IceRemainingInRun -= 1;
                    break;
                case RunState.Movement_PaidAbility2:
                    CreatePaidAbilityTimingWindow();
                    break;
                case RunState.Movement_Trigger_ApproachServer:
                    FireTrigger(EventTrigger.OnServerApproached, run);
                    mGameState.TurnHistory.AddServerApproachedRecord(run, run.CurrentTarget);
                    break;
                case RunState.Success_DeclareSuccessfulRun:

                    // A run started by an ability whose source card rules are SneakdoorBeta, and
                    // aimed at Archives, is moved to HQ when success is declared.
                    if (run.AbilitySource?.Data.SourceCard.CardRules is SneakdoorBeta && run.CurrentTarget is Archives)
                    {
                        run.CurrentTarget = mGameState.HQ;
                    }

                    // ReachedServer is set even when the run cannot be declared successful, so
                    // CleanUpRun does not also mark it unsuccessful.
                    run.ReachedServer = true;
                    if (mGameState.CanRunBeDeclaredSuccessful(run))
                    {
                        run.SuccessState = RunSuccessState.Successful;
                        FireTrigger(EventTrigger.OnSuccessfulRun, run);
                    }

                    mGameState.TurnHistory.AddRunEndRecord(run, run.CurrentTarget, run.SuccessState);
                    break;

                case RunState.Success_Breach:
                {
                    // The breach is a game-invoked effect with root included, so interrupts can
                    // see it and ReplaceBreach can remove it before it resolves.
                    CreateGameInvokedEffects(new BreachServerEffect(run.CurrentTarget, run, true));
                    break;
                }
                case RunState.RunEnds_Complete:
                    CleanUpRun();
                    break;
            }
        }

        /// <summary>
        /// Step table. A run on a server without ice goes straight to the pass-ice movement steps.
        /// After the rez window, a rezzed ice is encountered; otherwise it is passed.
        /// RunEnds_Complete leads to None, and any state not listed throws.
        /// </summary>
        RunState GetNextRunStep(RunState currentStep)
        {
            Run run = GetCurrentStateMachine<Run>();
            
            CardInstance maybeIceExists = null;
            int remainingIce = mGameState.IceRemainingInRun;
            if (run.CurrentTarget.Ice.Count >= remainingIce && remainingIce > 0)
            {
                maybeIceExists = run.CurrentTarget.Ice[remainingIce - 1];
            }

            switch (currentStep)
            {
                case RunState.Initiation_Announce:
                {
                    if (run.CurrentTarget.Ice.Any())
                        return RunState.ApproachIce_Trigger_ApproachIce;
                    return RunState.Movement_Trigger_PassIce;
                }

                case RunState.ApproachIce_Trigger_ApproachIce:
                    return RunState.ApproachIce_Window_RezIce;
                case RunState.ApproachIce_Window_RezIce:
                    // Relies on the approached ice being in range at this point.
                    if (maybeIceExists.CardState == CardState.Rezzed) return RunState.RunnerEncountersIce;

                    return RunState.Movement_Trigger_PassIce;
                case RunState.RunnerEncountersIce:
                    return RunState.Movement_Trigger_PassIce;
                case RunState.Movement_Trigger_PassIce:
                    return RunState.Movement_PaidAbility1;
                case RunState.Movement_PaidAbility1:
                    return RunState.Movement_JackOut;
                case RunState.Movement_JackOut:
                    return RunState.Movement_MoveToNextPosition;
                case RunState.Movement_MoveToNextPosition:
                    return RunState.Movement_PaidAbility2;
                case RunState.Movement_PaidAbility2:
                    // More ice left loops back to an approach; otherwise the run approaches the
                    // server.
                    if (mGameState.IceRemainingInRun > 0)
                        return RunState.ApproachIce_Trigger_ApproachIce;
                    return RunState.Movement_Trigger_ApproachServer;


                case RunState.Movement_Trigger_ApproachServer:
                    return RunState.Success_DeclareSuccessfulRun;

                case RunState.Success_DeclareSuccessfulRun:
                    return RunState.Success_Breach;

                case RunState.Success_Breach:
                    return RunState.RunEnds_CloseWindows;

                case RunState.Success_BreachReplacement:
                    return RunState.RunEnds_CloseWindows;

                case RunState.RunEnds_CloseWindows:
                    return RunState.RunEnds_LoseUnspentBadPubCredits;

                case RunState.RunEnds_LoseUnspentBadPubCredits:
                    return RunState.RunEnds_UnsuccessfulIfNecessary;

                case RunState.RunEnds_UnsuccessfulIfNecessary:
                    return RunState.RunEnds_Complete;

                case RunState.RunEnds_Complete:
                    return RunState.None;
            }

            throw new Exception();
        }

        /// <summary>
        /// Advances the top machine by one step; the callers repeat this while GetWaitState is
        /// null. Every block tests the machine captured at entry, so a machine pushed during this
        /// call waits for the next call.
        /// </summary>
        public void Update()
        {
            RulesStateMachine currentStateMachine = mStateStack.Last();
            Match match = currentStateMachine as Match;
            if (match != null)
            {
                switch (match.State)
                {
                    case MatchState.StartOfTheGame:
                    {
                        // Each identity's pregame setup runs before the starting hands are drawn,
                        // and the Corp mulligans first.
                        mGameState.CorpId.CardRules.DoPregameSetup(mGameState.CorpId);
                        mGameState.RunnerId.CardRules.DoPregameSetup(mGameState.RunnerId);
                        //do pregame setup will take care of any ID-based changes that need to happen.
                        mRulesInterface.DrawStartingHand(PlayerSide.Corporation);
                        mRulesInterface.DrawStartingHand(PlayerSide.Runner);
                        match.State = MatchState.NEW_CorpMulligan;
                        break;
                    }
                    //We enter here if we've already mulliganed.
                    case MatchState.BeforeFirstCorpTurn:
                    {
                        // Reached after both mulligans; the first Turn goes above the Match.
                        Turn firstTurn = new Turn(PlayerSide.Corporation);
                        PushStateMachine(firstTurn);
                        match.State = MatchState.InProgress;
                        break;
                    }
                }
            }

            Turn turn = currentStateMachine as Turn;
            if (turn != null)
            {
                var state = turn.State;
                switch (state)
                {
                    case TurnState.CorpTurnInitialize:
                    {
                        mGameState.TurnNumber++;
                        mGameState.CorpClicksSpent = 0;
                        mGameState.CorpClicksLost = 0;
                        // The Corp's click pool is 3 plus the pending modifier, which is then
                        // reset. For example, a modifier of -1 gives 2 clicks for this turn only.
                        mGameState.CorpClickPool = 3 + mGameState.CorpModifyAllottedClicksNextTurn;
                        mGameState.CorpModifyAllottedClicksNextTurn = 0;
                        CreatePaidAbilityTimingWindow();
                        turn.State = TurnState.CorpPreTurnBeginsWindow;
                        break;
                    }
                    case TurnState.CorpPreTurnBeginsWindow:
                    {
                        // Recurring credits are topped up to the maximum but never reduced: a card
                        // with a maximum of 2 holding 0 gets 2, while one holding 3 keeps 3.
                        foreach (var ci in mGameState.AllCardInstances)
                        {
                            if (ci.IsActive && ci.Info.Side == PlayerSide.Corporation && ci.CardRules.MaxRecurringCredits(ci) > 0)
                            {
                                ci.Credits = Math.Max(ci.CardRules.MaxRecurringCredits(ci), ci.Credits);
                            }
                        }

                        //OK : OnCorpTurnStart
                        FireTrigger(EventTrigger.OnCorpTurnBegin);
                        // Every Lockdown card in the event/operation play zone is trashed at the
                        // start of the Corp's turn.
                        var currentsInPlay = mGameState.AllCardInstances.Where(c => 
                            c.Zone == CardInstanceZoneType.EventOpPlayZone && 
                            c.Info.SubTypes.Contains(Subtype.Lockdown)).ToList();
                        mRulesInterface.TrashCardsDirect(currentsInPlay, null, TrashReason.LockdownExpired);
                        
                        Checkpoint();
                        turn.State = TurnState.CorpTurnBeginsCheckpoint;
                        break;
                    }

                    case TurnState.CorpTurnBeginsCheckpoint:
                        // The Corp's turn draw is a game-invoked effect, so interrupts and
                        // replacements can act on it.
                        CreateGameInvokedEffects(new DrawCardsEffect(PlayerSide.Corporation, 1));
                        Checkpoint();
                        turn.State = TurnState.CorpDrawCheckpoint;
                        break;
                    case TurnState.CorpDrawCheckpoint:
                        CreatePaidAbilityTimingWindow();
                        turn.State = TurnState.CorpActionPhaseTimingWindow;
                        break;
                    case TurnState.CorpActionPhaseTimingWindow:
                    {
                        // Each action window is followed by a paid window in CorpAction, which
                        // returns here; the loop ends when no clicks remain.
                        if (mGameState.GetRemainingClicks(PlayerSide.Corporation) > 0)
                        {
                            ActionWindow newActionWindow = new ActionWindow();
                            PushStateMachine(newActionWindow);
                            turn.State = TurnState.CorpAction;
                        }
                        else
                        {
                            Checkpoint();
                            turn.State = TurnState.CorpEndActionPhaseCheckpoint;
                        }

                        break;
                    }
                    case TurnState.CorpAction:
                        CreatePaidAbilityTimingWindow();
                        turn.State = TurnState.CorpActionPhaseTimingWindow;
                        break;
                    case TurnState.CorpEndActionPhaseCheckpoint:
                    {
                        if (SkipDiscard)
                        {
                            CreatePaidAbilityTimingWindow();
                            turn.State = TurnState.CorpPreEndOfTurnWindow;
                            SkipDiscard = false;
                        }
                        else
                        {
                            turn.State = TurnState.CorpDiscardAndCheckpoint;
                        }

                        break;
                    }
                    case TurnState.CorpDiscardAndCheckpoint:
                    {
                        // Over the hand limit, the turn waits for discards without changing state,
                        // so each DiscardMade leads to another check.
                        if (mGameState.IsOverHandLimit(PlayerSide.Corporation))
                        {
                            turn.AwaitingDiscard = true;
                        }
                        else
                        {
                            CreatePaidAbilityTimingWindow();
                            turn.State = TurnState.CorpPreEndOfTurnWindow;
                        }

                        break;
                    }
                    case TurnState.CorpPreEndOfTurnWindow:
                        // Unspent clicks count as spent at turn end. For example, with a final
                        // count of 3, 1 spent and 2 remaining, 3 are recorded.
                        if (mGameState.CorpClicksSpent != mGameState.GetFinalClickCount(PlayerSide.Corporation))
                            mGameState.CorpClicksSpent += mGameState.GetRemainingClicks(PlayerSide.Corporation);

                        //OK : OnCorpTurnEnd
                        FireTrigger(EventTrigger.OnCorpTurnEnd);

                        Checkpoint();
                        turn.State = TurnState.CorpEndOfTurnCheckpoint;
                        break;

                    case TurnState.CorpEndOfTurnCheckpoint:
                        //Clean up next-turn scoped state effects.
                        mGameState.UpdateNextTurnScopedStates(PlayerSide.Corporation);
                        // Turn-end cleanup runs before the Corp Turn is popped and the Runner's
                        // Turn is pushed.
                        mGameState.RemoveScopedStates(RulesScope.Run);
                        mGameState.RemoveScopedStates(RulesScope.Turn);
                        mGameState.RemoveScopedTriggers(RulesScope.Turn);
                        mGameState.MoveRecordsToLastTurn();
                        mGameSession.GameState.MarkedServer = null;
                        PopStateMachine<Turn>();
                        Turn runnerTurn = new Turn(PlayerSide.Runner);
                        PushStateMachine(runnerTurn);
                        break;

                    case TurnState.RunnerTurnInitialize:
                        mGameState.TurnNumber++;
                        mGameState.RunnerClicksSpent = 0;
                        mGameState.RunnerClicksLost = 0;
                        // The Runner's click pool is 4 plus the pending modifier, which is then
                        // reset.
                        mGameState.RunnerClickPool = 4 + mGameState.RunnerModifyAllottedClicksNextTurn;
                        mGameState.RunnerModifyAllottedClicksNextTurn = 0;
                        CreatePaidAbilityTimingWindow();
                        turn.State = TurnState.RunnerPreTurnBeginsWindow;
                        break;
                    case TurnState.RunnerPreTurnBeginsWindow:
                    {
                        foreach (var ci in mGameState.AllCardInstances)
                        {
                            if (ci.IsActive && ci.Info.Side == PlayerSide.Runner && ci.CardRules.MaxRecurringCredits(ci) > 0)
                            {
                                ci.Credits = Math.Max(ci.CardRules.MaxRecurringCredits(ci), ci.Credits);
                            }
                        }

                        //OK : OnRunnerTurnStarts
                        FireTrigger(EventTrigger.OnRunnerTurnBegin);
                        CreatePaidAbilityTimingWindow();
                        turn.State = TurnState.RunnerActionPhaseTimingWindow;
                        break;
                    }
                    case TurnState.RunnerTurnBegins:
                        turn.State = TurnState.RunnerActionPhaseTimingWindow;
                        break;
                    case TurnState.RunnerActionPhaseTimingWindow:
                    {
                        if (mGameState.GetRemainingClicks(PlayerSide.Runner) > 0)
                        {
                            ActionWindow newActionWindow = new ActionWindow();
                            PushStateMachine(newActionWindow);
                            turn.State = TurnState.RunnerAction;
                        }
                        else
                        {
                            Checkpoint();
                            turn.State = TurnState.RunnerEndActionPhaseCheckpoint;
                        }

                        break;
                    }
                    case TurnState.RunnerAction:
                        CreatePaidAbilityTimingWindow();
                        turn.State = TurnState.RunnerActionPhaseTimingWindow;
                        break;

                    case TurnState.RunnerEndActionPhaseCheckpoint:
                    {
                        if (SkipDiscard)
                        {
                            CreatePaidAbilityTimingWindow();
                            turn.State = TurnState.RunnerPreEndOfTurnWindow;
                            SkipDiscard = false;
                        }
                        else
                        {
                            turn.State = TurnState.RunnerDiscard;
                        }

                        break;
                    }
                    case TurnState.RunnerDiscard:
                    {
                        // A negative hand size at discard time ends the game as a Corp win by
                        // flatline.
                        if (mGameState.GetHandSize(PlayerSide.Runner) < 0)
                        {
                            EndGame(PlayerSide.Corporation, MatchEndReason.CorpWinViaFlatline);
                        }
                        else if (mGameState.IsOverHandLimit(PlayerSide.Runner))
                        {
                            turn.AwaitingDiscard = true;
                        }
                        else
                        {
                            CreatePaidAbilityTimingWindow();
                            turn.State = TurnState.RunnerPreEndOfTurnWindow;
                        }

                        break;
                    }
                    case TurnState.RunnerPreEndOfTurnWindow:
                        if (mGameState.RunnerClicksSpent != mGameState.GetFinalClickCount(PlayerSide.Runner))
                            mGameState.RunnerClicksSpent += mGameState.GetRemainingClicks(PlayerSide.Runner);

                        //OK: OnRunnerTurnEnds
                        FireTrigger(EventTrigger.OnRunnerTurnEnd);
                        

                        Checkpoint();
                        turn.State = TurnState.RunnerEndOfTurn;
                        break;

                    case TurnState.RunnerEndOfTurn:
                        //Clean up next-turn scoped state effects.
                        mGameState.UpdateNextTurnScopedStates(PlayerSide.Runner);
                        mGameState.RemoveScopedStates(RulesScope.Run);
                        mGameState.RemoveScopedStates(RulesScope.Turn);
                        mGameState.RemoveScopedTriggers(RulesScope.Turn);
                        mGameState.MoveRecordsToLastTurn();
                        mGameSession.GameState.MarkedServer = null;
                        PopStateMachine<Turn>();
                        Turn corpTurn = new Turn(PlayerSide.Corporation);
                        PushStateMachine(corpTurn);
                        break;
                }
            }

            PaidAbilityWindow paw = currentStateMachine as PaidAbilityWindow;
            if (paw != null)
            {
                if (paw.NeedsCheckpoint)
                {
                    // The checkpoint's result becomes NeedsCheckpoint. A checkpoint that pushed a
                    // reaction window leaves the flag set, so another checkpoint runs once that
                    // window is popped.
                    paw.NeedsCheckpoint = Checkpoint();
                }

                if (!paw.NeedsCheckpoint)
                {
                    //We fizzled
                    if (paw.DestinationState == PriorityState.None)
                    {
                        // A window with no destination priority state is popped; otherwise it
                        // takes its next step.
                        PopStateMachine<PaidAbilityWindow>();
                    }
                    else
                    {
                        paw.Step();
                    }
                }
            }

            ExecutionContext maybeEffectScript = currentStateMachine as ExecutionContext;
            if (maybeEffectScript != null)
            {
                UpdateExecutionContext(maybeEffectScript);
            }

            ActionWindow actionWindow = currentStateMachine as ActionWindow;
            if (actionWindow != null)
            {
                // The window pops once an action was taken, and OnActionFinished is queued for the
                // active player.
                if (actionWindow.ActionTaken)
                {
                    PopStateMachine<ActionWindow>();
                    FireTrigger(EventTrigger.OnActionFinished ,GetActivePlayer());
                }
            }

            ReactionWindow maybeReactionWindow = currentStateMachine as ReactionWindow;
            if (maybeReactionWindow != null)
            {
                // Triggers from abilities that have stopped being active are dropped first, and
                // pending checkpoints run before any resolution.
                maybeReactionWindow.DestroyTriggersFromInactiveAbilities();
                if (maybeReactionWindow.NeedsCheckpoint)
                {
                    maybeReactionWindow.NeedsCheckpoint = false;
                    Checkpoint();
                }
                else if (maybeReactionWindow.NeedsPostSubroutineCheckpoint)
                {
                    maybeReactionWindow.NeedsPostSubroutineCheckpoint = false;
                    Checkpoint();
                }
                else if (maybeReactionWindow.GetPriorityPlayer() == PlayerSide.None)
                {
                    // No priority player left means both sides are done, so the window pops.
                    PopStateMachine<ReactionWindow>();
                }
                else
                {
                    Asserts.True(maybeReactionWindow.GetAllInstances().Count > 0, "We should always have instances here");
                    var playerInstances = maybeReactionWindow.GetActivatableInstancesForPriorityPlayer();
                    if (playerInstances.Count == 0)
                    {
                        maybeReactionWindow.PassPriority();
                    }
                    else
                    {
                        // GetWaitState lets Update run here only when auto-pick is possible, so
                        // the first trigger is taken. Subroutine windows get a checkpoint after
                        // each subroutine through NeedsPostSubroutineCheckpoint.
                        Asserts.True(CanAutomaticallyPickFirstTrigger(maybeReactionWindow, playerInstances), "We should only be in this update if auto pick is possible");
                        var nextInstance = playerInstances[0];
                        maybeReactionWindow.RemoveInstance(nextInstance);
                        ElevateTrigger(nextInstance);

                        if (maybeReactionWindow.IsSubroutineWindow)
                        {
                            maybeReactionWindow.NeedsPostSubroutineCheckpoint = true;
                        }
                    }
                }
            }

            var maybeInterruptWindow = currentStateMachine as InterruptWindow;
            if (maybeInterruptWindow != null)
            {
                // GetWaitState lets Update reach an interrupt window only when it holds exactly
                // one mandatory trigger, so Single finds it.
                var instances = maybeInterruptWindow.PendingTriggers;
                var next = instances.Single();
                instances.Remove(next);
                ElevateTrigger(next);
            }


            var maybeRun = currentStateMachine as Run;
            if (maybeRun != null)
            {
                // A deferred end from Checkpoint comes first. Otherwise steps cycle: Waiting runs
                // the current step, Executing runs a checkpoint, and Checkpoint moves to the next
                // step and runs it. For example, Initiation_Announce runs, the next Update
                // checkpoints, and the one after that approaches ice.
                if (maybeRun.EndOnNextUpdate)
                {
                    maybeRun.EndOnNextUpdate = false;
                    EndRun();
                }
                else if (maybeRun.StepState == Run.RunStepState.Checkpoint)
                {
                    maybeRun.CurrentStep = GetNextRunStep(maybeRun.CurrentStep);
                    maybeRun.StepState = Run.RunStepState.Executing;
                    ExecuteRunStep(maybeRun.CurrentStep);
                }
                else if (maybeRun.StepState == Run.RunStepState.Waiting)
                {
                    maybeRun.StepState = Run.RunStepState.Executing;
                    ExecuteRunStep(maybeRun.CurrentStep);
                }
                else if (maybeRun.StepState == Run.RunStepState.Executing)
                {
                    maybeRun.StepState = Run.RunStepState.Checkpoint;
                    Checkpoint();
                }
            }

            var maybeEncounter = currentStateMachine as Encounter;
            if (maybeEncounter != null)
            {
                var state = maybeEncounter.State;
                switch (state)
                {
                    case EncounterState.EncounterIceTrigger:
                        // The first Update runs the checkpoint for the encounter triggers; the
                        // next opens the paid window.
                        if (maybeEncounter.NeedsCheckpoint)
                        {
                            Checkpoint();
                            maybeEncounter.NeedsCheckpoint = false;
                        }
                        else
                        {
                            CreatePaidAbilityTimingWindow();
                            maybeEncounter.State = EncounterState.EncounteredIcePaidAbility;
                        }

                        break;
                    case EncounterState.EncounteredIcePaidAbility:
                        var encounteredSubroutines = maybeEncounter.EncounteredIce.GetFinalSubroutines();
                        List<AbilityActivation> subroutineActivations = new List<AbilityActivation>();
                        // Unbroken subroutines become activations in ice order. SubroutineIndex
                        // keeps the position among all final subroutines, counting broken ones, so
                        // it matches BreakSubroutine's index.
                        for (int i = 0; i < encounteredSubroutines.Count; ++i)
                        {
                            if (!maybeEncounter.BrokenSubroutines.Contains(encounteredSubroutines[i]))
                            {
                                var aa = new AbilityActivation();
                                aa.Ability = encounteredSubroutines[i];
                                aa.Controller = PlayerSide.Corporation;
                                aa.AbilityActivationId = mGameState.GetNextId();

                                var abilityData = new AbilityInvocationData(mGameState, this);
                                abilityData.SourceAbility = encounteredSubroutines[i];
                                abilityData.SourceCard = maybeEncounter.EncounteredIce;
                                aa.Data = abilityData;
                                aa.SubroutineIndex = i;

                                subroutineActivations.Add(aa);
                            }
                        }


                        // The subroutine window gives the Runner priority. The Corp controls each
                        // subroutine, and the window resolves them without asking.
                        var rw = new ReactionWindow(PlayerSide.Runner, subroutineActivations);
                        rw.IsSubroutineWindow = true;
                        PushStateMachine(rw);
                        maybeEncounter.State = EncounterState.ResolveUnbrokenSubroutines;
                        break;
                    case EncounterState.ResolveUnbrokenSubroutines:
                        EndEncounterCleanup();
                        Checkpoint();
                        break;
                }
            }

            var maybeBreach = currentStateMachine as Breach;
            if (maybeBreach != null)
            {
                switch (maybeBreach.State)
                {
                    case BreachState.None:
                        FireTrigger(new TriggerParameters{TriggerType = EventTrigger.OnBreach, SubjectServer = maybeBreach.Server, SubjectRun = maybeBreach.SourceRun});
                        Checkpoint();
                        maybeBreach.State = BreachState.WhenBreachCheckpoint;
                        break;
                    case BreachState.WhenBreachCheckpoint:
                        // Root cards do not count when the breach excludes root. For example, 3
                        // accesses with 1 root card and IncludeRoot false leave 2.
                        mGameState.TotalNumberOfAccesses = mGameState.GetTotalNumberOfCardsToAccess(maybeBreach.Server);
                        mGameState.RandomAccessLimit = mGameState.CalculateRandomAccessLimit(maybeBreach.Server);
                        //Root doesn't count toward total number of accesses if the breach doesn't include root
                        if (!maybeBreach.IncludeRoot)
                        {
                            mGameState.TotalNumberOfAccesses -= maybeBreach.Server.Root.Count;
                        }
                        mGameState.TurnHistory.AddBreachRecord(maybeBreach.Server);

                        // Breaching Archives turns every card in its discard face up and reports
                        // each one as seen.
                        if (maybeBreach.Server == mGameState.Archives)
                        {
                            foreach (CardInstance ci in mGameState.Archives.Discard)
                            {
                                ci.SetCardState(CardState.FaceUp);
                                mGameSession.AIKnowledgeEventStream?.CardSeen(
                                    ci,
                                    CardInstanceZoneType.Archives,
                                    ci.Server,
                                    ci.GetIndexInZone());
                            }
                        }

                        //If we've already accessed all accessible cards
                        if (!IsAccessFinished())
                        {
                            maybeBreach.State = BreachState.ChooseCard;
                        }
                        else
                        {
                            EndBreach();
                        }

                        break;
                    case BreachState.AccessingSingleCard:
                        if (!IsAccessFinished())
                        {
                            maybeBreach.State = BreachState.ChooseCard;
                        }
                        else
                        {
                            EndBreach();
                        }

                        break;
                }
            }

            IndividualCardAccess cardAccess = currentStateMachine as IndividualCardAccess;
            if (cardAccess != null)
            {
                var state = cardAccess.State;
                switch (state)
                {
                    // Access triggers and the history record come first, then a checkpoint, then
                    // the wait for the Runner's access action. After AccessActionChosen, a further
                    // checkpoint runs before the access pops.
                    case IndividualAccessState.None:
                        FireDirectTrigger(cardAccess.Card, EventTrigger.OnAccessed);
                        FireTrigger(EventTrigger.OnOtherAccessed, cardAccess.Card);

                        mGameState.TurnHistory.AddCardAccessedRecord(cardAccess.Card);
                        
                        Checkpoint();
                        cardAccess.State = IndividualAccessState.WhenAccessIndividualCheckpoint;
                        break;
                    case IndividualAccessState.WhenAccessIndividualCheckpoint:
                        cardAccess.AwaitingChoice = true;
                        cardAccess.State = IndividualAccessState.ChooseAction;
                        break;
                    case IndividualAccessState.ChooseAction:
                        Checkpoint();
                        cardAccess.State = IndividualAccessState.ChooseActionCheckpoint;
                        break;
                    case IndividualAccessState.ChooseActionCheckpoint:
                        PopStateMachine<IndividualCardAccess>();
                        mGameSession.AIKnowledgeEventStream?.AccessEnded(cardAccess.Card);
                        break;
                }
            }

            ActionProcedure actionProcedure = currentStateMachine as ActionProcedure;

            if (actionProcedure != null)
            {
                if (actionProcedure.PendingAction?.Type == PlayerActionType.PlayEventOrOp)
                {
                    CardInstance pendingEventOrOp = actionProcedure.PendingAction.Card1;

                    // Costs are paid, the play has been finalized, and the play checkpoint is
                    // done; the play abilities start resolving.
                    if (actionProcedure.ActionProcedureState == ActionProcedureState.EventOrOpCheckpoint)
                    {
                        actionProcedure.ActionProcedureState = ActionProcedureState.Resolving;
                    }
                    else if (actionProcedure.ActionProcedureState == ActionProcedureState.Resolving)
                    {
                        // One play ability starts per Update; each is checked for activity just
                        // before it runs, and gets the procedure's prechosen target and X.
                        if (actionProcedure.PendingPlayAbilities.Any())
                        {
                            var ability = actionProcedure.PendingPlayAbilities.First();
                            actionProcedure.PendingPlayAbilities.RemoveAt(0);

                            if (IsAbilityActive(pendingEventOrOp, ability))
                            {
                                AbilityInvocationData data = new AbilityInvocationData(mGameSession.GameState,
                                    mGameSession.TimingEngine);
                                data.SourceCard = pendingEventOrOp;
                                data.SourceAbility = ability;
                                data.PrechosenTarget = actionProcedure.PendingPrechosenTarget;
                                data.X = X;
                                mGameSession.TimingEngine.CreatePlayAbilityActivationInstance(ability, data);
                            }
                        }
                        else
                        {

                            //Very gross to have to include this check

                            Asserts.NotNull(pendingEventOrOp);
                            // After the last play ability, the card is trashed only if it is still
                            // in the play zone and is not a Lockdown or Current. A Terminal card
                            // also ends the action phase.
                            bool wasInPlayArea =
                                pendingEventOrOp.Zone == CardInstanceZoneType.EventOpPlayZone;
                            bool persistentEventOrOp = pendingEventOrOp.Info.SubTypes.Contains(Subtype.Lockdown) ||
                                                       pendingEventOrOp.Info.SubTypes.Contains(Subtype.Current);
                            if (wasInPlayArea && !persistentEventOrOp)
                            {
                                mRulesInterface.TrashCardsDirect(
                                    new List<CardInstance> {pendingEventOrOp},
                                    null,
                                    TrashReason.EventOrOpFinished);
                            }

                            if (pendingEventOrOp.GetFinalSubtypes().Contains(Subtype.Terminal))
                            {
                                EndActionPhase();
                            }

                            // The procedure is removed by reference and X is reset for the next
                            // action.
                            mStateStack.Remove(actionProcedure);
                            X = 0;
                        }
                    }
                    else
                    {
                        Asserts.True(
                            actionProcedure.ActionProcedureState ==
                            ActionProcedureState.CostsPaidCheckpoint);
                        FinalizePlayEventOrOp();
                    }
                }
                else
                {
                    // Other actions reach Update only after costs are paid and checkpointed.
                    // Removing by reference leaves any machine the finalizer pushed, such as a Run
                    // or an execution context, on top.
                    Asserts.True(actionProcedure.ActionProcedureState == ActionProcedureState.CostsPaidCheckpoint);
                    CompletePendingAction();
                    mStateStack.Remove(actionProcedure);
                    X = 0;
                }
            }

            //It seems like this is only necessary if a NEW reaction window appears. Which should eventually checkpoint, and do this.
            foreach (var sm in mStateStack)
            {
                var stackedReactionWindow = sm as ReactionWindow;
                if (stackedReactionWindow != null)
                {
                    stackedReactionWindow.DestroyTriggersFromInactiveAbilities();
                }
            }
        }

        /// <summary>
        /// Each assignment builds a new EffectCosts list from the given costs with ToList, and a
        /// null list stays null. With no action procedure, only PendingCosts is set.
        /// </summary>
        public void SetPendingCosts(ref Costs costs, ActionProcedure actionProcedure)
        {
            PendingCosts = costs;
            PendingCosts.EffectCosts = costs.EffectCosts?.ToList();
            
            if (actionProcedure != null)
            {
                actionProcedure.ComputedCost = costs;
                actionProcedure.ComputedCost.EffectCosts = costs.EffectCosts?.ToList();
            }
        }

        /// <summary>
        /// The steal cost depends on the accessed card. Paying it completes the steal through
        /// CompletePendingAction.
        /// </summary>
        public void BeginSteal()
        {
            ActionProcedure actionWindow = new ActionProcedure();
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            actionWindow.PendingActionPlayer = PlayerSide.Runner;
            actionWindow.PendingAccessAction = AccessAction.Steal;
            Costs cost = mGameSession.GameState.GetStealCost(mGameSession.GameState.AccessedCard);
            SetPendingCosts(ref cost, actionWindow);
            PushStateMachine(actionWindow);
            PayUntilInput();
        }

        /// <summary>
        /// The trash cost comes from the accessed card's final trash costs; the basic trash ability
        /// runs once it is paid.
        /// </summary>
        public void BeginBasicAccessTrash(Ability basicTrash)
        {
            ActionProcedure actionWindow = new ActionProcedure();
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            actionWindow.PendingActionPlayer = PlayerSide.Runner;
            actionWindow.PendingAccessAction = AccessAction.Trash;
            actionWindow.PendingAction = new AvailableAction();
            actionWindow.PendingAction.Ability = basicTrash;
            actionWindow.PendingAction.Type = PlayerActionType.Activate;
            Costs cost = mGameSession.GameState.GetFinalCardAccessTrashCosts(mGameSession.GameState.AccessedCard);
            SetPendingCosts(ref cost, actionWindow);
            PushStateMachine(actionWindow);
            PayUntilInput();
        }

        /// <summary>
        /// A basic draw costs one click and uses the draw ability for the acting side.
        /// </summary>
        public void BeginBasicDraw(AvailableAction action, PlayerSide side, Ability corpDraw, Ability runnerDraw)
        {
            //I know this is a hack but I'll live with it for now. Yuck.
            ActionProcedure actionWindow = new ActionProcedure();
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = side;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            actionWindow.PendingAction.Ability = side == PlayerSide.Corporation ? corpDraw : runnerDraw;
            actionWindow.PendingAction.Type = PlayerActionType.Activate;

            Costs cost = Costs.ONE_CLICK;
            SetPendingCosts(ref cost, actionWindow);
            PushStateMachine(actionWindow);
            PayUntilInput();
        }

        /// <summary>
        /// No cost is set, so PendingCosts holds whatever is already there; PayUntilInput resets it
        /// to Costs.NONE after each payment.
        /// </summary>
        public void BeginWish(AvailableAction action, PlayerSide side, Ability corpWish, Ability runnerWish)
        {
            //I know this is a hack but I'll live with it for now. Yuck.
            ActionProcedure actionWindow = new ActionProcedure();
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = side;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            actionWindow.PendingAction.Ability = side == PlayerSide.Corporation ? corpWish : runnerWish;
            actionWindow.PendingAction.Type = PlayerActionType.Activate;
            //This works b/c this is not a Resolution-Time action. There could be a state machine problem if we ever want to do this for one, 
            //But the RTA will be removed before the wish comes back.
            PushStateMachine(actionWindow);
            PayUntilInput();
        }

        /// <summary>
        /// The purge ability is tied to the Corp and uses the PURGE cost.
        /// </summary>
        public void BeginBasicPurge(AvailableAction action, Ability purgeVirusCounters)
        {
            //I know this is a hack but I'll live with it for now. Yuck.
            ActionProcedure actionWindow = new ActionProcedure();
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = PlayerSide.Corporation;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            actionWindow.PendingAction.Ability = purgeVirusCounters;
            actionWindow.PendingAction.Type = PlayerActionType.Activate;

            Costs cost = Costs.PURGE;
            SetPendingCosts(ref cost, actionWindow);
            //This works b/c this is not a Resolution-Time action. There could be a state machine problem if we ever want to do this for one, 
            //But the RTA will be removed before purge comes back.
            PushStateMachine(actionWindow);
            PayUntilInput();
        }

        /// <summary>
        /// The tag-shaking ability is tied to the Runner and uses the SHAKE_TAG cost.
        /// </summary>
        public void BeginBasicShakeTag(AvailableAction action, Ability shakeTag)
        {
            //I know this is a hack but I'll live with it for now. Yuck.
            ActionProcedure actionWindow = new ActionProcedure();
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = PlayerSide.Runner;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            actionWindow.PendingAction.Ability = shakeTag;
            actionWindow.PendingAction.Type = PlayerActionType.Activate;

            Costs cost = Costs.SHAKE_TAG;
            SetPendingCosts(ref cost, actionWindow);
            //This works b/c this is not a Resolution-Time action. There could be a state machine problem if we ever want to do this for one, 
            //But the RTA will be removed before the wish comes back.
            PushStateMachine(actionWindow);
            PayUntilInput();
        }

        //Huge hack b/c the prechosen target goes away when we swap out the original action for the new one.  Also hits "ModifyCost" 
        //twice because we get the cost once up here through the action's ID, and once inside ActionProcedureState.AwaitingCosts
        public void BeginBasicTagTrash(AvailableAction action, Ability tagTrash)
        {
            // The target card becomes the prechosen target for the trash ability, and the cost is
            // the final tag-trash cost for that card.
            ActionProcedure actionWindow = new ActionProcedure();
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = PlayerSide.Corporation;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            actionWindow.PendingAction.Ability = tagTrash;
            actionWindow.PendingAction.Type = PlayerActionType.Activate;
            actionWindow.PendingPrechosenTarget = action.Card1;
            Costs costz = mGameState.GetFinalTagTrashCost(action.Card1);
            SetPendingCosts(ref costz, actionWindow);
            //This works b/c this is not a Resolution-Time action. There could be a state machine problem if we ever want to do this for one, 
            //But the RTA will be removed before the wish comes back.
            PushStateMachine(actionWindow);
            PayUntilInput();
        }

        /// <summary>
        /// A basic install, one without an RTA source, pays its click at once. A program goes to
        /// AwaitingTrash when other programs are installed, excluding its own host chain, so the
        /// Runner may trash one; otherwise costs are paid.
        /// </summary>
        public void BeginRunnerInstall(AvailableAction action)
        {
            //Hmm, we should really make all non-basic actions pay an additional card here. Since virals have ETMI.
            if (action.AbilityActivationSource == null)
            {
                mGameSession.RulesInterface.PayNonCreditCosts(action.Card1, Costs.ONE_CLICK, PlayerSide.Runner, null);
            }

            ActionProcedure actionWindow = new ActionProcedure();
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = PlayerSide.Runner;
            Costs cost = mGameSession.GameState.GetInstallRunnerCardActionCost(action);
            SetPendingCosts(ref cost, actionWindow);
            PushStateMachine(actionWindow);
            if (action.Card1.IsProgram)
            {
                var installedPrograms = mGameSession.GameState.InstalledPrograms();
                // Walks from the chosen host up through its host parents, removing each one from
                // the list of installed programs.
                for (CardInstance hostParent = action.Card2; hostParent != null; hostParent = hostParent.HostParent)
                {
                    installedPrograms.Remove(hostParent);
                }

                if (installedPrograms.Any())
                {
                    actionWindow.ActionProcedureState = ActionProcedureState.AwaitingTrash;
                }
                else
                {
                    actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
                    PayUntilInput();
                }
            }
            else
            {
                actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
                PayUntilInput();
            }
        }

        /// <summary>
        /// Installing ice on a server that already has ice lets the Corp choose ice to trash first;
        /// otherwise the cost for that server is computed and paid.
        /// </summary>
        public void BeginIceInstall(AvailableAction action)
        {
            //Hmm, we should really make all non-basic actions pay an additional card here. Since virals have ETMI.
            if (action.AbilityActivationSource == null)
            {
                mGameSession.RulesInterface.PayNonCreditCosts(action.Card1, Costs.ONE_CLICK, PlayerSide.Corporation, null);
            }
            
            ActionProcedure actionWindow = new ActionProcedure();
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = PlayerSide.Corporation;
            PushStateMachine(actionWindow);
            if (action.Server != null && action.Server.Ice.Count > 0)
            {
                actionWindow.ActionProcedureState = ActionProcedureState.AwaitingTrash;
            }
            else
            {    
                Costs cost = mGameSession.GameState.GetIceInstallActionCost(actionWindow.PendingAction, actionWindow.PendingAction.Server);
                SetPendingCosts(ref cost, actionWindow);
                actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
                PayUntilInput();
            }
        }

        /// <summary>
        /// Root cards that clash with the new card must be trashed: an asset or agenda clashes with
        /// an asset or agenda, and a Region with a Region. If other root cards remain, the Corp may
        /// choose more trashes. For example, an asset and an upgrade in root when installing an
        /// agenda gives 2 &gt; 1, so AwaitingTrash.
        /// </summary>
        public void BeginServerInstall(AvailableAction action)
        {
            if (action.AbilityActivationSource == null)
            {
                mGameSession.RulesInterface.PayNonCreditCosts(action.Card1, Costs.ONE_CLICK, PlayerSide.Corporation, null);
            }

            ActionProcedure actionWindow = new ActionProcedure();
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = PlayerSide.Corporation;
            PushStateMachine(actionWindow);
            if (action.Server != null)
            {
                foreach (var ci in action.Server.Root)
                {
                    bool assetReplacement = (ci.Info.Type == CardType.Asset ||
                                             ci.Info.Type == CardType.Agenda) &&
                                            (action.Card1.Info.Type == CardType.Asset ||
                                             action.Card1.Info.Type == CardType.Agenda);
                    
                    bool regionReplacement = ci.Info.SubTypes.Contains(Subtype.Region) && action.Card1.Info.SubTypes.Contains(Subtype.Region);
                    if (assetReplacement || regionReplacement)
                    {
                        actionWindow.PendingInstallTrashes.Add(ci);
                    }
                }

                if (action.Server.Root.Count > actionWindow.PendingInstallTrashes.Count)
                {
                    actionWindow.ActionProcedureState = ActionProcedureState.AwaitingTrash;
                }
                else
                {

                    // When every root card must go, they are trashed at once and costs are paid.
                    mGameSession.RulesInterface.TrashCardsDirect(actionWindow.PendingInstallTrashes, null, TrashReason.CorpInstall);
                    actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
                    PayUntilInput();
                }
            }
            else
            {    
                actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
                PayUntilInput();
            }
        }

        public void BeginPlayEventOrOp(AvailableAction action, PlayerSide side)
        {
            if (action.AbilityActivationSource == null)
            {
                mGameSession.RulesInterface.PayNonCreditCosts(action.Card1, Costs.ONE_CLICK, side, null);
            }
            
            ActionProcedure actionWindow = new ActionProcedure();
            PushStateMachine(actionWindow);
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = side;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;

            //Some cards NEED this to create virus counters. there can't really be any situation
            //where this does something we don't want.
            mGameSession.RulesInterface.MoveCardInstanceToZoneBack(action.Card1.InstanceID, CardInstanceZoneType.EventOpPlayZone);
            // The card moves to the play zone before its cost is computed, as the comment above it
            // explains.
            Costs cost = mGameSession.GameState.GetEventOrOpPlayActionCost(action);
            SetPendingCosts(ref cost, actionWindow);
            PayUntilInput();
        }

        /// <summary>
        /// Advancing uses the fixed ADVANCE cost; the finalizer rejects RTA sources.
        /// </summary>
        public void BeginAdvance(AvailableAction action, PlayerSide side)
        {
            ActionProcedure actionWindow = new ActionProcedure();
            PushStateMachine(actionWindow);
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = side;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            Costs cost = Costs.ADVANCE;
            SetPendingCosts(ref cost, actionWindow);
            PayUntilInput();
        }

        public void BeginRez(AvailableAction action, PlayerSide side)
        {
            ActionProcedure actionWindow = new ActionProcedure();
            PushStateMachine(actionWindow);
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = side;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            // The rez cost comes from the game state for this action.
            Costs cost = mGameSession.GameState.GetRezActionCost(action);
            SetPendingCosts(ref cost, actionWindow);
            PayUntilInput();
        }

        public void BeginScore(AvailableAction action, PlayerSide side)
        {
            ActionProcedure actionWindow = new ActionProcedure();
            PushStateMachine(actionWindow);
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = side;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            Costs cost = mGameSession.GameState.GetScoreCost(action.Card1);
            SetPendingCosts(ref cost, actionWindow);
            PayUntilInput();
        }

        public void BeginRunInitiation(AvailableAction action)
        {
            if (action.AbilityActivationSource == null)
            {
                // A basic run pays its click with no card involved.
                mGameSession.RulesInterface.PayNonCreditCosts(null, Costs.ONE_CLICK, PlayerSide.Runner, null);
            }

            ActionProcedure actionWindow = new ActionProcedure();
            PushStateMachine(actionWindow);
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = PlayerSide.Runner;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            Costs cost = mGameSession.GameState.GetRunActionCost(action, action.Server);
            SetPendingCosts(ref cost, actionWindow);
            PayUntilInput();
        }

        //These exist because paid abilities do a similar ping-pong as basic actions to wait for payment either from "the other player" or as
        //an immediate result of the paid ability being played.
        public void BeginActivate(AvailableAction action, PlayerSide side)
        {
            // Paid abilities use the modified cost for the action; X and the prechosen target are
            // read when the ability is finalized.
            ActionProcedure actionWindow = new ActionProcedure();
            PushStateMachine(actionWindow);
            actionWindow.PendingAction = action;
            actionWindow.PendingActionPlayer = side;
            actionWindow.ActionProcedureState = ActionProcedureState.AwaitingCosts;
            Costs cost = mGameSession.GameState.GetModifiedCostForPaidAbilityAction(action);
            SetPendingCosts(ref cost, actionWindow);
            PayUntilInput();
        }
       
        /// <summary>
        /// Pays everything that needs no input. Pending credits or X credits return at once,
        /// leaving the credit payment path to finish later.
        /// </summary>
        public void PayUntilInput()
        {
            var ap = mStateStack.Last() as ActionProcedure;
            //Try to auto pay credits
            if (PendingCosts.Credits > 0)
            {
                return;
            }

            if (PendingCosts.XCredits)
            {
                return;
            }


            var waitState = GetWaitState();
            
            //
            //Check Paying Nested Costs.
            //
            bool nestedCost = waitState != null && waitState.Reason == WaitReason.PayNestedCost;
            // Nested costs are detected through the wait state. Then only the first effect cost is
            // handled per call: one without a selection function activates its effects now,
            // marking trashes as costs, while one with a selection function returns and waits.
            AbilityActivation executingAbility = nestedCost ? GetExecutingAbilityActivation() : null;
            Costs.EffectCost effectCost = PendingCosts.EffectCosts?.FirstOrDefault();
            if (effectCost != null)
            {
                //If we're doing an order-1 or order-2 thing we need to wait for a choice from the player
                if (effectCost.SelectionFunc == null)
                {
                    var context = CreateEffectCostContextForPendingActionOrAbilityInProgress(executingAbility?.Data);
                    
                    foreach (var effect in effectCost.EffectsFunc(context, null))
                    {   
                        effect.Initialize(mGameSession, context.SourceCard);

                        if (effect is TrashEffect trashEffect)
                            trashEffect.mReason = TrashReason.Cost;
                        
                        effect.OnActivate();
                    }
                }
                else
                {
                    //Eh, we could be waiting for them to mulligan or another input.
                    return;
                }
            }

            //Order-3 handling.
            if (nestedCost)
            {
                // The nested cost is paid with the executing ability's card and the waiting
                // player, X is copied into its data, and its IfPaid branch is pushed.
                var executingAB = GetExecutingAbilityActivation();
                executingAB.Data.X = X;
                Asserts.True(PendingCosts.Credits == 0, "Credit payment should go through the credit source path");
                mGameSession.RulesInterface.PayNonCreditCosts(executingAB.Data.SourceCard, PendingCosts, waitState.Player, executingAB.Ability);
                PaidNestedCost();
                X = 0;
            }
            else
            {
                bool wasInstalled = false;
                Ability abilityKeyword = null;
                // For activations, the ability and whether its card was installed are noted before
                // payment, since paying may move the card.
                if (ap.PendingAction?.Type == PlayerActionType.Activate)
                {
                    abilityKeyword = ap.PendingAction.Ability;
                    wasInstalled = ap.PendingAction.Card1?.IsInstalled() ?? false;
                }

                Asserts.True(PendingCosts.Credits == 0, "Credit payment should go through the credit source path");
                

                //NONE payments do not get routed through update. As in, they directly complete the basic action.
                mGameSession.RulesInterface.PayNonCreditCosts(ap.PendingAction?.Card1, PendingCosts, ap.PendingActionPlayer, abilityKeyword);

                // Activations fire OnAbilityUsed and record ability use once the costs are paid.
                if (ap.PendingAction?.Type == PlayerActionType.Activate)
                {
                    //OK: OnAbilityUsed
                    FireTrigger(new TriggerParameters{
                        TriggerType = EventTrigger.OnAbilityUsed, 
                        SubjectCard = ap.PendingAction.Card1, 
                        SubjectAbility = ap.PendingAction.Ability,
                        SubjectCardWasInstalledWhenActivated = wasInstalled});
                    mGameState.TurnHistory.AddAbilityUsedRecord(
                        ap.PendingAction.Card1, 
                        ap.PendingAction.Ability, 
                        wasInstalled, 
                        GetTopRunStructureOrNull());
                }

                // Update finalizes the action once this state is reached. A checkpoint runs here
                // only when the computed cost is not none.
                ap.ActionProcedureState = ActionProcedureState.CostsPaidCheckpoint;


                //a bit gross. Effects that pay clicks will need to do these anyway even though they didnt trigger updates.
                if (!ap.ComputedCost.IsNone())
                {
                    Checkpoint();
                }

            }

            
            PendingCosts = Costs.NONE;
        }

        /// <summary>
        /// A steal or a basic access trash is handled before the action type is checked. A steal
        /// ends the access choice and runs the steal as a game-invoked move; returning an accessed
        /// card only ends the choice.
        /// </summary>
        private void CompletePendingAction()
        {
            var action = mStateStack.Last() as ActionProcedure;
            var actionType = action.PendingAction?.Type ?? PlayerActionType.None;

            if (action.PendingAccessAction == AccessAction.Steal)
            {
                mGameSession.EnqueueGameLogEvent("Runner steals " + mGameSession.GameState.AccessedCard.Info.Title);
                //The reason the breach doesn't end after resolving the steal, is that it needs some self-cleanup anyway if a subroutine was placed on the card being stolen while
                //above the waiting-for-final decision.
                AccessActionChosen();
                MoveCardsEffect effect = MoveCardsEffect.CreateSteal(mGameSession.GameState.AccessedCard);
                CreateGameInvokedEffects(effect);
                return;
            }

            if (action.PendingAccessAction == AccessAction.Trash)
            {
                FinalizeAccessTrash();
                return;
            }

            switch (actionType)
            {
                case PlayerActionType.Rez:
                    FinalizeRez();
                    break;
                case PlayerActionType.Score:
                    FinalizeScore();
                    break;
                case PlayerActionType.Run:
                    FinalizeRun();
                    break;
                case PlayerActionType.ReturnAccessedCard:
                    AccessActionChosen();
                    break;
                case PlayerActionType.Activate:
                    FinalizeAbilityActivation();
                    break;
                case PlayerActionType.PlayEventOrOp:
                    Asserts.Unreachable();
                    break;
                case PlayerActionType.InstallRunner:
                    if (action.PendingAction.Card1.Info.Side == PlayerSide.Runner)
                        FinalizeRunnerInstall();
                    else
                        Asserts.Unreachable();
                    break;
                case PlayerActionType.InstallCorp:
                    if (action.PendingAction.Card1.Info.Type == CardType.ICE)
                        FinalizeIceInstall();
                    else
                        FinalizeServerInstall();
                    break;
                case PlayerActionType.Advance:
                    FinalizeAdvance();
                    break;
                default:
                    Asserts.Unreachable();
                    break;
            }
        }

        /// <summary>
        /// Null when the top machine is not an ActionProcedure.
        /// </summary>
        public ActionProcedure GetActionProcedure()
        {
            return mStateStack.Last() as ActionProcedure;
        }

        //Hm. This is gross, but kinda' makes sense
        private void FinalizeRez()
        {
            // After rezzing, a basic rez refreshes the paid window, while one started by a
            // resolution-time action reports the choice back through RtaChosen.
            var action = GetCurrentStateMachine<ActionProcedure>().PendingAction;
            //No prerez effects
            mGameSession.RulesInterface.RezCard(action.Card1);
            mGameSession.EnqueueGameLogEvent("Corp rezzes " + action.Card1.Info.Title);

            if (action?.AbilityActivationSource == null)
            {
                RefreshTimingWindow();
            }
            else
            {
                if (action.AbilityActivationSource != null)
                {
                    RtaChosen(action);
                }
            }
        }

        //This is gross, but kinda' makes sense.
        private void FinalizeScore()
        {
            // Scoring runs as a game-invoked move, so interrupts can act on it before the next
            // Update.
            var action = GetCurrentStateMachine<ActionProcedure>().PendingAction;
            CreateGameInvokedEffects(MoveCardsEffect.CreateScore(action.Card1));
            mGameSession.EnqueueGameLogEvent("Corp scores " + action.Card1.Info.Title);

            if (action?.AbilityActivationSource == null)
            {
                RefreshTimingWindow();
            }
            else
            {
                if (action.AbilityActivationSource != null)
                {
                    RtaChosen(action);
                }
            }
        }

        //This is gross, but kinda' makes sense.
        private void FinalizeRun()
        {
            // A basic run counts as the turn's action before the Run is pushed. The Run then sits
            // above this procedure, and Update removes the procedure by reference.
            var action = GetCurrentStateMachine<ActionProcedure>().PendingAction;
            mGameSession.EnqueueGameLogEvent($"Runner starts run on {action.Server}");
            if (action?.AbilityActivationSource == null)
            {
                ActionTaken();
                mGameSession.GameState.TurnHistory.AddActionTakenRecord(action);
            }
            else
            {
                if (action.AbilityActivationSource != null)
                {
                    RtaChosen(action);
                }
            }

            StartRun(action.Server, action.AbilityActivationSource);
        }

        //This is gross, but kinda' makes sense.
        private void FinalizeAccessTrash()
        {
            // Ends the access choice, then runs the trash ability as a paid activation with X and
            // the prechosen target.
            var action = GetCurrentStateMachine<ActionProcedure>();
            AbilityInvocationData data = new AbilityInvocationData(mGameSession.GameState, this);
            data.SourceCard = action.PendingAction.Card1;
            data.SourceAbility = action.PendingAction.Ability;
            data.X = X;
            data.PrechosenTarget = action.PendingPrechosenTarget;
            mGameSession.EnqueueGameLogEvent("Runner trashes " + mGameSession.GameState.AccessedCard.Info.Title + " (basic)");
            AccessActionChosen();
            CreatePaidAbilityActivationInstance(action.PendingAction.Ability, data);
        }

        /// <summary>
        /// An ability costing at least one click counts as the turn's action. A clickless one
        /// refreshes the paid window, unless it is an access ability or carries the Dev_Wish tag.
        /// </summary>
        private void FinalizeAbilityActivation()
        {
            var action = GetCurrentStateMachine<ActionProcedure>();
            AvailableAction pendingAction = action.PendingAction;
            AbilityInvocationData data = new AbilityInvocationData(mGameSession.GameState, this);
            data.SourceCard = pendingAction.Card1;
            data.SourceAbility = pendingAction.Ability;
            data.X = X;
            data.PrechosenTarget = action.PendingPrechosenTarget;
            CreatePaidAbilityActivationInstance(pendingAction.Ability, data);
            if (pendingAction.Ability.AbilityType != AbilityType.Basic)
            {
                mGameSession.EnqueueGameLogEvent($"{action.PendingActionPlayer} uses paid ability of {pendingAction.Card1.Info.Title}");
            }
            if (action.ComputedCost.Clicks >= 1)
            {
                ActionTaken();
                mGameSession.GameState.TurnHistory.AddActionTakenRecord(pendingAction);
            }
            else if (!data.SourceAbility.IsAccessAbility && !pendingAction.Ability.Tags.Contains(AbilityTag.Dev_Wish))
            {
                RefreshTimingWindow();
            }
        }

        /// <summary>
        /// Adds the card's recurring credits to what it holds, logs the play, and counts a basic
        /// play as the action. Card2 becomes the host for a valid hosted install; otherwise it
        /// becomes the prechosen target for the play abilities.
        /// </summary>
        private void FinalizePlayEventOrOp()
        {
            var action = GetCurrentStateMachine<ActionProcedure>();
            AvailableAction pendingAction = action.PendingAction;
            CardInstance pendingEventOrOp = pendingAction.Card1;
            pendingEventOrOp.Credits += pendingEventOrOp.CardRules.MaxRecurringCredits(pendingEventOrOp);
            mGameSession.EnqueueGameLogEvent($"{action.PendingActionPlayer} plays {pendingAction.Card1.Info.Title}");
            if (pendingAction?.AbilityActivationSource == null)
            {
                ActionTaken();
                mGameSession.GameState.TurnHistory.AddActionTakenRecord(pendingAction);
            }
            else
            {
                if (pendingAction.AbilityActivationSource != null)
                {
                    RtaChosen(pendingAction);
                }
            }

            CardInstance cardWasHosted = null;
            //It's a hosted card install. 
            if (pendingAction.Card2 != null && mGameState.IsValidHostedInstall(pendingAction.Card1, pendingAction.Card2))
            {
                cardWasHosted = pendingAction.Card2;
            }
            else
            {
                action.PendingPrechosenTarget = pendingAction.Card2;
            }

            if (cardWasHosted != null)
            {
                mGameSession.GameState.HostCard(cardWasHosted.InstanceID, pendingEventOrOp.InstanceID);
                // A hosted event or operation moves to the hosted-condition zone, which keeps it
                // out of the play-zone trash after its play abilities resolve.
                if (pendingEventOrOp.Info.Type == CardType.Event || pendingEventOrOp.Info.Type == CardType.Operation)
                {
                    pendingEventOrOp.SetZone(CardInstanceZoneType.HostedConditionCounter);
                }
            }

            // The asserted precondition is that no other current was played since the last
            // checkpoint; that checkpoint then trashes the older current.
            if (pendingEventOrOp.Info.SubTypes.Contains(Subtype.Current))
            {
                Asserts.True(mGameSession.TimingEngine.NewCurrent == null, "Somehow we played 2 currents before a checkpoint");
                mGameSession.TimingEngine.NewCurrent = pendingEventOrOp;
            }

            //OK: OnPlay
            mGameSession.TimingEngine.FireDirectTrigger(pendingEventOrOp, EventTrigger.OnPlay);
            //OK: OnOtherPlayed
            mGameSession.TimingEngine.FireTrigger(EventTrigger.OnOtherPlayed, pendingEventOrOp);
            // The play abilities are queued here, and the play checkpoint runs before any of them
            // start.
            mGameState.TurnHistory.AddEventOpRecord(pendingEventOrOp.Info);

            action.PendingPlayAbilities = new List<Ability>(pendingEventOrOp.CardRules.GetPlayAbilities());
            action.ActionProcedureState = ActionProcedureState.EventOrOpCheckpoint;
            Checkpoint();
        }

        /// <summary>
        /// basicInstall is true when the action has an AbilityActivationSource. In that case the
        /// log omits the click tag, names the source card, and RtaChosen is called; otherwise the
        /// install counts as the turn's action.
        /// </summary>
        private void FinalizeRunnerInstall()
        {
            var action = GetCurrentStateMachine<ActionProcedure>();
            bool basicInstall = action.PendingAction.AbilityActivationSource != null;
            mGameSession.RulesInterface.MoveCardWithSideEffects(
                action.PendingAction.Card1,
                action.PendingAction.Card1,
                CardInstanceZoneType.Rig,
                CardMoveType.Install,
                null,
                0,
                action.PendingAction.Card2);

            var basicLog = basicInstall ? "" : "[C] ";
            var costLog = action.ComputedCost.Credits.ToString();
            var abilityLog = basicInstall ? action.PendingAction.AbilityActivationSource.Data.SourceCard.Info.Title : "Basic";
            mGameSession.EnqueueGameLogEvent($"{basicLog}Runner installs {action.PendingAction.Card1.Info.Title} for ${costLog} ({abilityLog})");

            foreach (var trash in action.PendingInstallTrashes)
            {
                mGameSession.EnqueueGameLogEvent($"...trashing {trash.Info.Title}" );
            }
            
            mGameSession.GameState.TurnHistory.AddInstallRecord(action.PendingAction.Card1, null, action.PendingAction.AbilityActivationSource);
            if (basicInstall)
            {
                if (action.PendingAction.AbilityActivationSource != null)
                {
                    RtaChosen(action.PendingAction);
                }
            }
            else
            {
                ActionTaken();
                mGameSession.GameState.TurnHistory.AddActionTakenRecord(action.PendingAction);
            }
        }

        private void FinalizeIceInstall()
        {
            var action = GetCurrentStateMachine<ActionProcedure>();
            AvailableAction pendingAction = action.PendingAction;
            bool basicInstall = pendingAction?.AbilityActivationSource != null;
            Server server = pendingAction.Server;
            CardInstance card = pendingAction.Card1;
            if (server == null)
            {
                server = mGameSession.RulesInterface.CreateNewRemoteServer();
            }

            // A DestinationIndex of -1 appends the ice at the end of the list, the outermost
            // position given how runs approach. For example, with 2 ice it lands at index 2.
            var desinationIndex = pendingAction.DestinationIndex == -1 ? server.Ice.Count : pendingAction.DestinationIndex;
            mGameSession.RulesInterface.MoveCardWithSideEffects(card, card, CardInstanceZoneType.CorpInstalled, CardMoveType.Install, server, desinationIndex, null, false, null, pendingAction.DestinationIndex != -1);
            var basicLog = basicInstall ? "" : "[C] ";
            var abilityLog = basicInstall ? pendingAction.AbilityActivationSource.Data.SourceCard.Info.Title : "Basic";
            var costLog = action.ComputedCost.Credits.ToString();

            mGameSession.EnqueueGameLogEvent($"{basicLog}Corp installs ice protecting {server} for ${costLog} ({abilityLog})");

            foreach (var trash in action.PendingInstallTrashes)
            {
                mGameSession.EnqueueGameLogEvent($"...trashing {trash.Info.Title}" );
            }
            
            mGameSession.GameState.TurnHistory.AddInstallRecord(card, server, pendingAction.AbilityActivationSource);

            if (!basicInstall)
            {
                ActionTaken();
                mGameSession.GameState.TurnHistory.AddActionTakenRecord(pendingAction);    
            }
            else
            {
                if (pendingAction.AbilityActivationSource != null)
                {
                    RtaChosen(pendingAction);
                }
            }
        }

        private void FinalizeServerInstall()
        {
            var action = GetCurrentStateMachine<ActionProcedure>();
            AvailableAction pendingAction = action.PendingAction;
            bool basicInstall = pendingAction?.AbilityActivationSource != null;
            Server server = pendingAction.Server;
            CardInstance card = pendingAction.Card1;
            if (server == null)
            {
                server = mGameSession.RulesInterface.CreateNewRemoteServer();
            }
            // Server installs always go to index 0 of the server, creating a new remote when the
            // action names none.
            mGameSession.RulesInterface.MoveCardWithSideEffects(card, card, CardInstanceZoneType.CorpInstalled, CardMoveType.Install, server, 0);
            var basicLog = basicInstall ? "" : "[C] ";
            var abilityLog = basicInstall ? pendingAction.AbilityActivationSource.Data.SourceCard.Info.Title : "Basic";
            mGameSession.EnqueueGameLogEvent($"{basicLog}Corp installs card in {server} ({abilityLog})");

            foreach (var trash in action.PendingInstallTrashes)
            {
                mGameSession.EnqueueGameLogEvent($"...trashing {trash.Info.Title}" );
            }
            
            mGameSession.GameState.TurnHistory.AddInstallRecord(card, server, pendingAction.AbilityActivationSource);

            if (!basicInstall)
            {
                ActionTaken();
                mGameSession.GameState.TurnHistory.AddActionTakenRecord(pendingAction);
            }
            else
            {
                if (pendingAction.AbilityActivationSource != null)
                {
                    RtaChosen(pendingAction);
                }
            }
        }

        /// <summary>
        /// Advancing places one token, fires OnAdvancingCard, and always counts as the turn's
        /// action.
        /// </summary>
        private void FinalizeAdvance()
        {
            var action = GetCurrentStateMachine<ActionProcedure>();
            AvailableAction pendingAction = action.PendingAction;
            Asserts.True(pendingAction?.AbilityActivationSource == null, "We don't support resolution-time advance actions");
            
            mGameSession.RulesInterface.PlaceAdvancementToken(pendingAction.Card1, 1);
            FireTrigger(EventTrigger.OnAdvancingCard, pendingAction.Card1);
            mGameSession.EnqueueGameLogEvent("[C] Corp clicks to advance " + pendingAction.Card1.GetAnonymizedName()); 
            mGameSession.GameState.TurnHistory.AddAdvanceRecord(pendingAction.Card1, null);
            ActionTaken();
            mGameSession.GameState.TurnHistory.AddActionTakenRecord(pendingAction);
        }

        /// <summary>
        /// The conceding side's opponent wins, with Concede recorded as the end reason.
        /// </summary>
        public void Concede(PlayerSide side)
        {
            EndGame(side.GetOpponent(), MatchEndReason.Concede);
        }

    }
}
