/*
 * When another card is encountered, the Runner may pay a cost that removes this card from the
 * game. If it is paid, a run-scoped strength state is attached to the encountered ice.
 */
using System.Collections.Generic;
using Netrunner.Engine;
using UnityEngine;

namespace Netrunner.Cards
{
    public class DevilCharm : CardRules
    {
        public override void OnInstantiate()
        {
            var paidAbilityCost = new Costs.EffectCost()
            {
                EffectsFunc = (effectCostData, cards) =>
                    new List<RulesEffect>()
                    {
                        MoveCardsEffect.CreateRemoveFromGame(effectCostData.SourceCard)
                    }
            };
            
            
            CardDefinitionUtilities.Instruction_NestedEffectCost(
                AddTriggeredAbility(
                        EventTrigger.OnOtherEncountered).Optional(), paidAbilityCost)
                .IfPaid().Instruction().Effects(data =>
                {
                    // The delta applies only when CardSource equals CardToModify, so the attached
                    // ice gets -6 and every other card gets 0. Ice of strength 4 is modified by
                    // -6.
                    return new StateCreationEffect( new ModifyCardStrengthState(pData => 
                        pData.CardSource == pData.CardToModify ? -6 : 0
                    ), RulesScope.Run, data.GameState.EncounteredIce);
                });
        }
    }
}
