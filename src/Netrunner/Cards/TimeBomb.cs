using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Time Bomb: gains a counter each runner turn, then trashes itself and sabotages 3
    /// once it holds 3.
    /// </summary>
    public class TimeBomb : CardRules
    {
        /// <summary>
        /// The count is checked before adding, so install gives 1, then 2, then 3, and the fourth
        /// turn start fires with no extra counter.
        /// </summary>
        public override void OnInstantiate()
        {
            // This hardware may be installed only if you made a successful central run this turn.
            AddInstallCondition(data => data.GameState.TurnHistory.SuccessfulCentralRun());

            // Install: Place 1 power counter
            AddTriggeredAbility(EventTrigger.OnInstall).Instruction_PlaceCountersOnThis(CounterType.Power, 1);

            // At the start of every new runner turn, place 1 power counter.
            AddTriggeredAbility(EventTrigger.OnRunnerTurnBegin)
                .Instruction().Goto(data => data.SourceCard.PowerCounters >= 3 ? "trash_and_sabotage" : "counter") // Before placing a power counter, check if there are already 3 and hop to the matching step.

                // Once there are 3 counters, trash this hardware and sabotage 3.
                .Instruction().Label("trash_and_sabotage")
                .Choice_Sabotage(3)
                .Effects(data => new RulesEffect[] { new TrashEffect(data.SourceCard), data.Effect_Sabotage(3) }) // After trashing, do the sabotage effect.
                .Goto(data => "end") // Then jump to the end.

                .Instruction_PlaceCountersOnThis(CounterType.Power, 1).Label("counter"); // Only if we didn't hit the sabotage effect, place a counter
        }
    }
}
