/*
 * Gives +1 memory and, when another card that is an event is trashed while TurnHistory holds no
 * TrashRecord of an event card, has the Runner draw 1 card.
 */
using Netrunner.Engine;
using UnityEngine;

namespace Netrunner.Cards
{
    public class Aniccam : CardRules
    {
        public override void OnInstantiate()
        {
            AddStaticAbility(card => new MemoryModifierState(1) );

            AddTriggeredAbility(EventTrigger.OnOtherTrashed)
                .TriggerCondition(data => 
                    data.TriggerParameters.SubjectCard.Info.Type == CardType.Event
                        && data.GameState.TurnHistory.None<TrashRecord>(tr => tr.TrashedCard.Info.Type == CardType.Event))
                .Instruction()
                .Effects(data => new DrawCardsEffect(PlayerSide.Runner, 1));
        }
    }
}
