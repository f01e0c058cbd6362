/*
 * Gives +1 memory, lowers trash costs by 1 through ModifyTrashCostState, and gains the Runner 1
 * credit when the trashed card is the one being accessed and TurnHistory has no access-reason
 * trash yet.
 */
using Netrunner.Engine;
using UnityEngine;

namespace Netrunner.Cards
{
    public class Demolisher : CardRules
    {
        public override void OnInstantiate()
        {
            AddStaticAbility(card => new MemoryModifierState(1));

            AddStaticAbility(card => new ModifyTrashCostState(pData => -1));
            
            AddTriggeredAbility(EventTrigger.OnOtherTrashed)
                .TriggerCondition(data => 
                    data.TriggerParameters.OriginalCard == data.GameState.AccessedCard
                    && data.GameState.TurnHistory.None<TrashRecord>(tr => tr.Reason == TrashReason.Access))
                .Instruction()
                .Effects(data => new GainCreditsEffect(PlayerSide.Runner, 1));
        }
    }
}
