using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    /// <summary>
    /// Base of everything on the TimingEngine's stack. The flow of most machines lives in
    /// TimingEngine.Update; the machines hold the state it works on.
    /// </summary>
    public abstract class RulesStateMachine
    {
        public GameSession GameSessionForDiagnostics;

        /// <summary>
        /// Copies this machine for the session held by the context. The copy is registered before
        /// its references are remapped, so anything pointing back at this machine finds the copy.
        /// </summary>
        public RulesStateMachine Convert(ConversionContext context)
        {
            RulesStateMachine converted = (RulesStateMachine)MemberwiseClone();
            context.AddRulesStateMachine(this, converted);
            converted.GameSessionForDiagnostics = context.GameSession;
            PostConvert(converted, context);
            return converted;
        }

        protected virtual void PostConvert(RulesStateMachine converted, ConversionContext context) { }

        public override string ToString()
        {
            return GetType().Name;
        }
    }

    public class Match : RulesStateMachine
    {
        public MatchState State = MatchState.StartOfTheGame;
        public MatchEndReason MatchEndReason;
        public PlayerSide Winner;

        public override string ToString()
        {
            return $"Match ({State})";
        }
    }

    public class Turn : RulesStateMachine
    {
        public PlayerSide ActivePlayer;
        public TurnState State;
        public bool AwaitingDiscard;

        public Turn(PlayerSide activePlayer)
        {
            ActivePlayer = activePlayer;
            State = activePlayer == PlayerSide.Corporation ? TurnState.CorpTurnInitialize : TurnState.RunnerTurnInitialize;
        }

        public override string ToString()
        {
            return $"Turn ({ActivePlayer}, {State})";
        }
    }

    public class ActionWindow : RulesStateMachine
    {
        public bool ActionTaken;
    }

    /// <summary>
    /// Priority passing in a paid ability window. The active player gets priority first. "Open"
    /// means the opponent has not passed since the last thing happened, so a pass hands priority
    /// over; "Closed" means the opponent already passed, so a pass closes the window. Each pass
    /// leaves the window without priority until TimingEngine.Update has run its checkpoint, then
    /// Step moves priority on, or Update pops the window when it closes.
    /// </summary>
    public class PaidAbilityWindow : RulesStateMachine
    {
        public PriorityState State = PriorityState.None;
        public PriorityState DestinationState = PriorityState.ActiveOpen;
        public bool NeedsCheckpoint = true;

        public void PassPriority()
        {
            switch (State)
            {
                case PriorityState.ActiveOpen:
                    DestinationState = PriorityState.InactiveClosed;
                    break;
                case PriorityState.InactiveOpen:
                    DestinationState = PriorityState.ActiveClosed;
                    break;
                default:
                    DestinationState = PriorityState.None;
                    break;
            }

            State = PriorityState.None;
            NeedsCheckpoint = true;
        }

        /// <summary>
        /// Something was done in the window by the player holding priority, so the opponent must
        /// get a chance to respond again before the window can close.
        /// </summary>
        public void RefreshTimingWindow()
        {
            if (State == PriorityState.ActiveClosed)
                State = PriorityState.ActiveOpen;
            else if (State == PriorityState.InactiveClosed)
                State = PriorityState.InactiveOpen;
        }

        public void Step()
        {
            State = DestinationState;
        }

        public override string ToString()
        {
            return $"PaidAbilityWindow ({State})";
        }
    }

    /// <summary>
    /// Pending triggers resolved one player at a time, the first priority player first. Passing
    /// declines all of the priority player's remaining triggers and hands priority to the
    /// opponent; once no triggers remain nobody holds priority and the window is popped.
    /// </summary>
    public class ReactionWindow : RulesStateMachine
    {
        public bool IsSubroutineWindow;
        public bool NeedsCheckpoint;
        public bool NeedsPostSubroutineCheckpoint;

        private List<AbilityActivation> mInstances;
        private PlayerSide mPriorityPlayer;

        public ReactionWindow(PlayerSide firstPriority, List<AbilityActivation> instances)
        {
            mPriorityPlayer = firstPriority;
            mInstances = instances.ToList();
        }

        public PlayerSide GetPriorityPlayer()
        {
            return mInstances.Count == 0 ? PlayerSide.None : mPriorityPlayer;
        }

        /// <summary>
        /// The priority player's triggers, less the optional ones that cannot be used now: those
        /// that would not change the game state, and those whose first step is a cost of their
        /// own that the player cannot pay (choosing such a trigger means paying that cost).
        /// </summary>
        public List<AbilityActivation> GetActivatableInstancesForPriorityPlayer()
        {
            PlayerSide priorityPlayer = GetPriorityPlayer();
            return mInstances.Where(instance => instance.Controller == priorityPlayer && IsActivatable(instance)).ToList();
        }

        private static bool IsActivatable(AbilityActivation instance)
        {
            if (!instance.Optional)
                return true;
            if (!instance.Ability.MeetsHalfAssedNCIGSConditions(instance.Data))
                return false;
            NestedCostNode firstCost = instance.Ability.Instructions.FirstOrDefault()?.NestedCost;
            if (firstCost == null || firstCost.IsMandatory)
                return true;
            NestedCost cost = firstCost.NestedCostGenerator(instance.Data);
            return cost.Side != instance.Controller ||
                   instance.Data.GameState.CanPayCosts(instance.Data.SourceCard, cost.CostOptions.Single(), cost.SpendingType, cost.Side, instance.Ability, instance.Data);
        }

        public List<AbilityActivation> GetAllInstances()
        {
            return mInstances;
        }

        public void RemoveInstance(AbilityActivation instance)
        {
            mInstances.Remove(instance);
        }

        public void PassPriority()
        {
            mInstances.RemoveAll(instance => instance.Controller == mPriorityPlayer);
            // Whatever remains belongs to the opponent.
            mPriorityPlayer = mInstances.Count > 0 ? mInstances[0].Controller : PlayerSide.None;
        }

        /// <summary>
        /// Drops the triggers of card abilities that are no longer active, e.g. because their
        /// card left play. Delayed and linked triggers belong to no installed card and stay.
        /// </summary>
        public void DestroyTriggersFromInactiveAbilities()
        {
            TimingEngine timingEngine = GameSessionForDiagnostics.TimingEngine;
            mInstances.RemoveAll(instance =>
                instance.Ability != null &&
                instance.Ability.DelayedTriggerCreationData == null &&
                !instance.Ability.IsLinkedAbility &&
                instance.Data.SourceCard != null &&
                !timingEngine.IsAbilityActive(instance.Data.SourceCard, instance.Ability));
        }

        protected override void PostConvert(RulesStateMachine converted, ConversionContext context)
        {
            ((ReactionWindow)converted).mInstances = context.GetAbilityActivationList(mInstances);
        }

        public override string ToString()
        {
            return $"ReactionWindow ({mPriorityPlayer}, {mInstances.Count} pending{(IsSubroutineWindow ? ", subroutines" : "")})";
        }
    }

    public class InterruptWindow : RulesStateMachine
    {
        public ExecutionContext ExecutionContext;
        public List<AbilityActivation> PendingTriggers = new List<AbilityActivation>();
        public PlayerSide PriorityPlayer;

        protected override void PostConvert(RulesStateMachine converted, ConversionContext context)
        {
            var window = (InterruptWindow)converted;
            window.ExecutionContext = context.GetRulesStateMachine(ExecutionContext);
            window.PendingTriggers = context.GetAbilityActivationList(PendingTriggers);
        }
    }

    /// <summary>
    /// Pays for and resolves one action or access action.
    /// </summary>
    public class ActionProcedure : RulesStateMachine
    {
        public AvailableAction PendingAction;
        public PlayerSide PendingActionPlayer;
        public ActionProcedureState ActionProcedureState;
        public AccessAction? PendingAccessAction;
        public List<CardInstance> PendingInstallTrashes = new List<CardInstance>();
        public List<Ability> PendingPlayAbilities;
        public CardInstance PendingPrechosenTarget;
        public Costs ComputedCost;

        protected override void PostConvert(RulesStateMachine converted, ConversionContext context)
        {
            var procedure = (ActionProcedure)converted;
            procedure.PendingAction = PendingAction?.Convert(context);
            procedure.PendingInstallTrashes = context.GetCardInstanceList(PendingInstallTrashes);
            procedure.PendingPlayAbilities = PendingPlayAbilities?.ToList();
            procedure.PendingPrechosenTarget = context.GetCardInstance(PendingPrechosenTarget);
            procedure.ComputedCost.EffectCosts = ComputedCost.EffectCosts?.ToList();
        }

        public override string ToString()
        {
            return $"ActionProcedure ({PendingActionPlayer}, {PendingAction?.Type}, {ActionProcedureState})";
        }
    }

    public class Run : RulesStateMachine
    {
        /// <summary>
        /// Each run step takes three Updates: execute it, checkpoint, then choose the next step.
        /// </summary>
        public enum RunStepState
        {
            Waiting,
            Executing,
            Checkpoint
        }

        public Server CurrentTarget;
        public Server InitialTarget;
        public AbilityActivation AbilitySource;
        public ulong Timestamp;
        public RunState CurrentStep = RunState.Initiation_Announce;
        public RunStepState StepState = RunStepState.Waiting;
        public bool AwaitingJackOutDecision;
        public bool EndOnNextUpdate;
        public bool HasApproachedFirstIce;
        public bool ReachedServer;
        public RunSuccessState SuccessState;

        public RunPhase GetPhase()
        {
            switch (CurrentStep)
            {
                case RunState.Initiation_Announce:
                    return RunPhase.Initiation;
                case RunState.ApproachIce_Trigger_ApproachIce:
                case RunState.ApproachIce_Window_RezIce:
                    return RunPhase.ApproachIce;
                case RunState.RunnerEncountersIce:
                    return RunPhase.EncounterIce;
                case RunState.Movement_Trigger_PassIce:
                case RunState.Movement_PaidAbility1:
                case RunState.Movement_JackOut:
                case RunState.Movement_MoveToNextPosition:
                case RunState.Movement_PaidAbility2:
                case RunState.Movement_Trigger_ApproachServer:
                    return RunPhase.Movement;
                case RunState.Success_DeclareSuccessfulRun:
                case RunState.Success_Breach:
                case RunState.Success_BreachReplacement:
                    return RunPhase.Success;
                case RunState.RunEnds_CloseWindows:
                case RunState.RunEnds_LoseUnspentBadPubCredits:
                case RunState.RunEnds_UnsuccessfulIfNecessary:
                case RunState.RunEnds_Complete:
                    return RunPhase.RunEnds;
                default:
                    return RunPhase.None;
            }
        }

        protected override void PostConvert(RulesStateMachine converted, ConversionContext context)
        {
            var run = (Run)converted;
            run.CurrentTarget = context.GetServer(CurrentTarget);
            run.InitialTarget = context.GetServer(InitialTarget);
            run.AbilitySource = context.GetAbilityActivation(AbilitySource);
        }

        public override string ToString()
        {
            return $"Run ({CurrentTarget}, {CurrentStep}, {StepState})";
        }
    }

    public class Encounter : RulesStateMachine
    {
        public CardInstance EncounteredIce;
        public Run SourceRun;
        public EncounterState State;
        public bool NeedsCheckpoint;
        public List<Ability> BrokenSubroutines = new List<Ability>();

        protected override void PostConvert(RulesStateMachine converted, ConversionContext context)
        {
            var encounter = (Encounter)converted;
            encounter.EncounteredIce = context.GetCardInstance(EncounteredIce);
            encounter.SourceRun = context.GetRulesStateMachine(SourceRun);
            encounter.BrokenSubroutines = BrokenSubroutines.ToList();
        }

        public override string ToString()
        {
            return $"Encounter ({EncounteredIce}, {State})";
        }
    }

    public class Breach : RulesStateMachine
    {
        public Server Server;
        public Run SourceRun;
        public bool IncludeRoot;
        public BreachState State;
        public List<CardInstance> CardsAccessed = new List<CardInstance>();

        protected override void PostConvert(RulesStateMachine converted, ConversionContext context)
        {
            var breach = (Breach)converted;
            breach.Server = context.GetServer(Server);
            breach.SourceRun = context.GetRulesStateMachine(SourceRun);
            breach.CardsAccessed = context.GetCardInstanceList(CardsAccessed);
        }

        public override string ToString()
        {
            return $"Breach ({Server}, {State})";
        }
    }

    public class IndividualCardAccess : RulesStateMachine
    {
        public CardInstance Card;
        public BeginAccessEffect SourceEffect;
        public IndividualAccessState State;
        public bool AwaitingChoice;

        protected override void PostConvert(RulesStateMachine converted, ConversionContext context)
        {
            var access = (IndividualCardAccess)converted;
            access.Card = context.GetCardInstance(Card);
            access.SourceEffect = (BeginAccessEffect)context.GetRulesEffect(SourceEffect);
        }

        public override string ToString()
        {
            return $"IndividualCardAccess ({Card}, {State})";
        }
    }
}
