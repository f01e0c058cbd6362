/*
 * Charges up the first time each turn it fully breaks a piece of ice, and otherwise uses standard
 * sentry break and pump abilities.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Orca : CardRules
    {
        public override void OnInstantiate()
        {
            var taiaTracker = TriggerCondition_FirstTimeCardFullyBrokeIceThisTurn(AddTriggeredAbility(EventTrigger.OnSubroutineBroken));

            Instruction_ChargeUp(taiaTracker);


            StandardIcebreakingAbility(2, 2, Subtype.Sentry);
            StandardPumpAbility(2, 3, RulesScope.Encounter);
        }
    }
}
