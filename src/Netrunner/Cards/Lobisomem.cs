/*
 * Builds a code gate breaker that banks power counters: one on install and one each time it fully
 * breaks a code gate. It spends one counter plus X credits to break X barrier subroutines.
 */
using System;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Lobisomem : CardRules
    {
        public override void OnInstantiate()
        {
            Instruction_PlaceCountersOnThis(AddTriggeredAbility(EventTrigger.OnInstall), CounterType.Power, 1);

            // The code gate check sits inside the trigger passed to the full-break condition, so
            // fully breaking a barrier adds no counter.
            Instruction_PlaceCountersOnThis(TriggerCondition_CardFullyBrokeIce(
                AddTriggeredAbility(EventTrigger.OnSubroutineBroken)
                        .TriggerCondition(data => data.TriggerParameters.SubjectCard.GetFinalSubtypes().Contains(Subtype.CodeGate)))
                , CounterType.Power, 1);
            
            StandardIcebreakingAbility(1, 1, Subtype.CodeGate);
            StandardPumpAbility(1, 2, RulesScope.Encounter);

            // The choice offers X unbroken subroutines, and each chosen index becomes its own
            // break effect. For example, X = 2 with indices 0 and 2 yields two
            // BreakSubroutineEffects.
            IcebreakingConditions(
                Interface(AddPaidAbility(new Costs { XCredits = true, PowerCounters = 1})
                    .Description("Break X barrier subroutines."))
                    .Tag(AbilityTag.Icebreaking),
                new []{Subtype.Barrier}).Instruction().Choice("Subroutine", data => GenerateUnbrokenSubroutineChoice(data.X).Invoke(data))
                 .Effects(data =>
                          data.GetTypedDecision<SelectSubroutinesResponse>("Subroutine")
                            .ChosenIndices.Select(index => new BreakSubroutineEffect(index)).ToArray());
        }
    }
}
