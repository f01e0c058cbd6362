/*
 * Defines ice whose optional rez ability fires only when it is rezzed on the server being run. The
 * Corporation pays by trashing a card from HQ. It then chooses a Rig card whose abilities cannot
 * break subroutines for the rest of the run. The ice also has one end-the-run subroutine.
 */
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Hafrun : CardRules
    { 
        public override void OnInstantiate()
        {
            Ability hafrunMainRezAbility = CardDefinitionUtilities.Instruction_NestedCost(AddTriggeredAbility(EventTrigger.OnRez).Optional().TriggerCondition(data => data.GameState.CurrentServer == data.SourceCard.Server),
                data => new Costs { EffectCosts = new System.Collections.Generic.List<Costs.EffectCost>
                {
                    new Costs.EffectCost
                    {
                        // Needs at least one card in HQ. Min and Max of 1 limit the selection to
                        // one card, and the whole selection list goes to TrashEffect.
                        CanBePaidFunc = effectCostData => effectCostData.GameState.HQ.Hand.Count >= 1,
                        Min = 1,
                        Max = 1,                           
                        SelectionFunc = effectCostData => effectCostData.GameState.HQ.Hand,
                        EffectsFunc = (effectCostData, cards) => new System.Collections.Generic.List<RulesEffect> { new TrashEffect(cards, false) }
                    }
                }})
                .IfPaid().Instruction();

            // main ability's target
            CardDefinitionUtilities.Targets_CorpPicksOneOf(hafrunMainRezAbility,
                data => data.GameState.Rig.ToList())
                .Effects(data => new StateCreationEffect(new ProhibitSubroutineBreakState(pData => pData.CardWithBreakingAbility == data.GetTarget()), RulesScope.Run));

            // **** SUBROUTINES
            Subroutine_EndTheRun();
        }

    }
}
