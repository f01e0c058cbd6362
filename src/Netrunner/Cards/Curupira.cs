/*
 * Defines a barrier breaker that earns power counters by fully breaking ice and can spend 3 of
 * them to bypass an encountered barrier.
 */
using System;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Curupira : CardRules
    {
        public override void OnInstantiate()
        {
            // The ability is Optional, so the Runner may decline it. The bypass resolves only when
            // 3 power counters are paid, and the trigger checks the encountered card's final
            // subtypes.
            Instruction_NestedCost(
              AddTriggeredAbility(EventTrigger.OnOtherEncountered)
                .Optional()
                .TriggerCondition(data =>
                    data.TriggerParameters.SubjectCard.GetFinalSubtypes().Contains(Subtype.Barrier)),
              data => new Costs()
                    {PowerCounters = 3})
              .IfPaid()
              .Instruction()
              .Effects(dtData => new BypassEffect());

            // Counters come from fully breaking any ice, not only barriers.
            Instruction_PlaceCountersOnThis(
               TriggerCondition_CardFullyBrokeIce(AddTriggeredAbility(EventTrigger.OnSubroutineBroken)),
               CounterType.Power, 1);


            StandardIcebreakingAbility(1, 1, Subtype.Barrier);
            StandardPumpAbility(1, 1, RulesScope.Encounter);
        }
    }
}
