/*
 * Defines a trash ability that offers each program in the heap as an install paying 3 credits
 * less, plus a pass option. It also attaches an additional use cost of trashing exactly one
 * installed program chosen from the rig.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Simulchip : CardRules
    {
        public override void OnInstantiate()
        {
            // As a local function, this builds the action list from the heap at resolution time,
            // and the appended pass lets the runner install nothing.
            AvailableAction[] SimulchipRTA(AbilityInvocationData data)
            {
                // CreditCostModifier of -3 carries the discount on each offered action; for
                // example, a 5-credit program is offered for 2.
                return data.GameState.Heap.Where(ci => ci.IsProgram).Select(ci => new AvailableAction { Type = PlayerActionType.InstallRunner, Card1 = ci, CreditCostModifier = -3 })
                    .Append(new AvailableAction { Type = PlayerActionType.PassPriority }).ToArray();
            }

            // If no installed programs have been trashed this turn, you must trash 1 installed program as an additional cost to use this hardware.
            AddAdditionalCost("If no installed programs have been trashed this turn, you must trash 1 installed program as an additional cost to use this hardware.", SpendingType.Use, new Costs
            {
                EffectCosts = new List<Costs.EffectCost>()
                {
                    new Costs.EffectCost
                    {
                        // With no program in the rig, this reports the additional cost as
                        // unpayable.
                        CanBePaidFunc = data => data.GameState.Rig.Any(ci => ci.IsProgram),
                        Min = 1,
                        Max = 1,
                        SelectionFunc = data => data.GameState.Rig.FindAll(ci => ci.IsProgram),
                        EffectsFunc = (data, cards) => new List<RulesEffect>{ new TrashEffect(cards) }
                    }
                }
            });

            // [trash]: Install 1 program from your heap, paying 3[credit] less.
            AddPaidAbility(Costs.TRASH)
                .Description("Install 1 program from your heap, paying 3{credit} less.")
                .Instruction()
                .ResolutionTimeActions(SimulchipRTA);
        }
    }
}
