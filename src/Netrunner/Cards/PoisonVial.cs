using System.Linq;
using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Poison Vial: 3 power counters, spent to break 2 subroutines, trashed when empty.
    /// </summary>
    public class PoisonVial : CardRules
    {
        public override void OnInstantiate()
        {
            // Install: Load with 3 power counters.
            LoadCounters(EventTrigger.OnInstall, 3, CounterType.Power);

            // When the last power counter is removed, trash this hardware.
            WhenCountersEmpty_Trash(CounterType.Power);

            // Spend a power counter: Break up to two subroutines. Use this ability only if you have already broken a subroutine during this encounter.
            AddPaidAbility(Costs.ONE_POWER_COUNTER)
                .Description("Break up to 2 subroutines. Use this ability only if you have already broken a subroutine during this encounter.")
                .Tag(AbilityTag.Icebreaking)
                .IcebreakingConditions()
                .AbilityCondition(BrokeSubThisEncounter)
                .IcebreakingInstruction(2)
                .AutoBreak(2);
        }

        /// <summary>
        /// Uses the latest ice encounter this turn and looks for any subroutine broken after it by
        /// timestamp.
        /// </summary>
        private bool BrokeSubThisEncounter(AbilityInvocationData data)
        {
            // Last throws if no encounter is recorded this turn, so this relies on the icebreaking
            // conditions being checked first.
            var thisEncounter = data.GameState.TurnHistory.OfType<IceEncounteredRecord>().Last();
            return data.GameState.TurnHistory.Any<SubroutineBrokenRecord>(r => r.Timestamp > thisEncounter.Timestamp);
        }
    }
}
