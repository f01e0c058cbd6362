/*
 * Starts with 6 power counters and has a sentry break paid with one counter. A second sentry break
 * is paid by trashing this card.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Revolver : CardRules
    {
        public override void OnInstantiate()
        {
            Instruction_PlaceCountersOnThis(AddTriggeredAbility(EventTrigger.OnInstall), CounterType.Power, 6);

            StandardIcebreakingAbility(Costs.ONE_POWER_COUNTER, 1, new[] { Subtype.Sentry });
            StandardIcebreakingAbility(Costs.TRASH, 1, new[] { Subtype.Sentry });
            StandardPumpAbility(2, 3, RulesScope.Encounter);
        }
    }
}
