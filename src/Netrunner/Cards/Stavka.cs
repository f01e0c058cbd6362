/*
 * Defines ice with an optional rez ability: trash one other installed corp card to give this ice
 * +5 strength for the run.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Stavka : CardRules
    {
        public override void OnInstantiate()
        {
            // The Count > 0 check matches the Any test in the ability condition, so the ability is
            // offered only when the cost can be paid.
            Costs.EffectCost trashOtherCorpCardCost = new Costs.EffectCost
            {
                CanBePaidFunc = effectCostData =>
                  effectCostData.GameState.GetInstalledCorpCards().Count(ci => ci != effectCostData.SourceCard) > 0,
                Min = 1,
                Max = 1, 
                SelectionFunc = effectCostData => effectCostData.GameState.GetInstalledCorpCards().FindAll(ci => ci != effectCostData.SourceCard), 
                EffectsFunc = (effectCostData, cards) => new List<RulesEffect> { new TrashEffect(cards[0], false) }
            };
            
            CardDefinitionUtilities.Instruction_NestedEffectCost(
                AddTriggeredAbility(EventTrigger.OnRez).Optional().AbilityCondition(data => data.GameState.GetInstalledCorpCards().Any(card => card != data.SourceCard)), trashOtherCorpCardCost).IfPaid().Instruction()
                    .Effects(data => StateCreationEffect.CreateStrengthMod(RulesScope.Run, 5, data.SourceCard));
        }        
    }
}
