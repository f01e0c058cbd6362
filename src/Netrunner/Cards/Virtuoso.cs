using System.Linq;
using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Virtuoso: identifies a mark each turn and rewards the first successful run on it.
    /// </summary>
    public class Virtuoso : CardRules
    {
        /// <summary>
        /// Exactly one branch runs: on HQ it adds 1 access for this run only; otherwise a one-time
        /// trigger breaches HQ when the run ends.
        /// </summary>
        public override void OnInstantiate()
        {
            // At the start of your turn, identify your mark.
            AddTriggeredAbility(EventTrigger.OnRunnerTurnBegin)
                .AutoTrigger(AutoTriggerStep.Noninteractive)
                .Instruction()
                .Effects(data => new IdentifyMarkEffect());

            // The first time each turn you make a successful run on your mark: if it is HQ, access 1 additional card; otherwise, breach HQ when the run ends.
            AddTriggeredAbility(EventTrigger.OnSuccessfulRun)
                .TriggerCondition(HasNotSuccessfullyRunMarkAndRunIsOnMark)
                .Instruction()
                .InstructionCondition(data => data.GameState.CurrentServer is HQ)
                .Effects(data => new StateCreationEffect(ModifyAccessAmountState.AgainstHQ(1), RulesScope.Run))
                .Instruction()
                .InstructionCondition(data => !(data.GameState.CurrentServer is HQ))
                .Effects(data => new SpawnDelayedTriggerEffect(RulesScope.Run, data, CreateVirtuosoDelayedTrigger));
        }

        /// <summary>
        /// The trigger fires once at run end and breaches HQ.
        /// </summary>
        private Ability CreateVirtuosoDelayedTrigger()
        {
            return CreateDelayedTrigger(EventTrigger.OnRunEnded, TriggerPersistence.FireOnce)
                // When the run ends, breach HQ.
                .Instruction()
                .Effects(data => new BreachServerEffect(data.GameState.HQ));
        }

        /// <summary>
        /// The run must be on the mark with no earlier successful completed run on it this turn.
        /// The current run has not ended, so it is not yet counted.
        /// </summary>
        private bool HasNotSuccessfullyRunMarkAndRunIsOnMark(AbilityInvocationData data)
        {
            return data.GameState.CurrentServer == data.GameState.MarkedServer
                && !data.GameState.TurnHistory.Any<RunEndRecord>(r => r.SuccessState == RunSuccessState.Successful && r.FinalTarget == data.GameState.MarkedServer);
        }
    }
}
