/*
 * Starts with 4 power counters and pays for each pump with one counter, so without other counter
 * sources it can pump four times.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Propeller : CardRules
    {
        public override void OnInstantiate()
        {
            Instruction_PlaceCountersOnThis(AddTriggeredAbility(EventTrigger.OnInstall), CounterType.Power, 4);

            StandardIcebreakingAbility(1, 1, Subtype.Barrier);
            StandardPumpAbility(Costs.ONE_POWER_COUNTER, 2, RulesScope.Encounter);
        }
    }
}
