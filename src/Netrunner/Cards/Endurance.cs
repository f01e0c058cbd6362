using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Endurance: +2 MU, power counters, and a 2-counter icebreaker ability.
    /// </summary>
    public class Endurance : CardRules
    {
        /// <summary>
        /// Starts with 3 counters, so it can break once at install, and a first successful run
        /// brings it to 4.
        /// </summary>
        public override void OnInstantiate()
        {
            // Constant: +2 MU
            AddStaticAbility(card => new MemoryModifierState(2));

            // Install: Place 3 power counters
            AddTriggeredAbility(EventTrigger.OnInstall).Instruction_PlaceCountersOnThis(CounterType.Power, 3);

            // When you make a successful run, if you have not made a successful run this turn, place 1 power counter.
            AddTriggeredAbility(EventTrigger.OnSuccessfulRun)
                .TriggerCondition(data => !data.GameState.TurnHistory.SuccessfulRun())
                .Instruction()
                .Instruction_PlaceCountersOnThis(CounterType.Power, 1);

            // 2 Power Counters; break 2 subroutines
            AddPaidAbility(new Costs { PowerCounters = 2 })
                .Description("Break up to 2 subroutines.")
                .Tag(AbilityTag.Icebreaking)
                .IcebreakingConditions()
                .IcebreakingInstruction(2)
                .AutoBreak(2);
        }
    }
}
