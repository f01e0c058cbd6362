/*
 * Adds two optional successful-run triggers whose credit costs can be paid only from
 * Stealth-subtype sources: 1 credit after a run on HQ, 2 after a run on R&D. Each trigger creates
 * a run-scoped state that raises accesses on that server by 1.
 */
using System.Linq;
using Netrunner.Engine;
using UnityEngine;

namespace Netrunner.Cards
{
    public class MuSafecracker : CardRules
    {
        public override void OnInstantiate()
        {
            CardDefinitionUtilities.Instructions_NestedCostCredits_Effect(
                AddTriggeredAbility(EventTrigger.OnSuccessfulRun)
                    .Optional().AbilityCondition(data => data.GameState.CurrentServer is HQ)
                    .CreditSourceRestriction(card => card.GetFinalSubtypes().Contains(Subtype.Stealth)),
                1,
                (dtData) => new StateCreationEffect(ModifyAccessAmountState.AgainstHQ(1), RulesScope.Run, null));
            
            // Same shape as the HQ trigger, but the server test is RnD and the cost argument is 2.
            CardDefinitionUtilities.Instructions_NestedCostCredits_Effect(
                AddTriggeredAbility(EventTrigger.OnSuccessfulRun)
                    .Optional().AbilityCondition(data => data.GameState.CurrentServer is RnD)
                    .CreditSourceRestriction(card => card.GetFinalSubtypes().Contains(Subtype.Stealth)),
                2,
                (dtData) => new StateCreationEffect(ModifyAccessAmountState.AgainstRnD(1), RulesScope.Run, null));
        }
    }
}
