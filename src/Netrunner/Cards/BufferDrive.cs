/*
 * Offers two abilities. The first is an optional group-trash trigger that moves one trashed card
 * that came from the stack or grip back to the stack, and only when TurnHistory holds no earlier
 * trash from those zones. The second removes this card from the game to move any heap card to the
 * stack. The trigger takes its targets from GetTrashedCardsThatCameFromStackOrGrip and its gate
 * from IsFirstTimeOneOrMoreCardsFromStackOrGripTrashed.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class BufferDrive : CardRules
    {
        public override void OnInstantiate()
        {
            CardDefinitionUtilities.Targets_RunnerPicksOneOf(AddTriggeredAbility(EventTrigger.OnGroupTrashed)
                .TriggerCondition(IsFirstTimeOneOrMoreCardsFromStackOrGripTrashed).Optional()
                .Instruction(), GetTrashedCardsThatCameFromStackOrGrip)
                .Effects(data => new MoveCardsEffect(data.GetTarget(), CardInstanceZoneType.Stack, false));
            
            // This ability's cost removes this card from the game, the Runner picks any card in
            // the heap, and the move passes true where the trigger above passes false.
            CardDefinitionUtilities.Targets_RunnerPicksOneOf(AddPaidAbility(Costs.REMOVE_THIS_FROM_GAME).Instruction(),
                    data => data.GameState.Heap)
                .Effects(data => new MoveCardsEffect(data.GetTarget(), CardInstanceZoneType.Stack, true));
        }

        private IEnumerable<CardInstance> GetTrashedCardsThatCameFromStackOrGrip(AbilityInvocationData data)
        {
            var retList = new List<CardInstance>();
            // OriginalCardList and SubjectCardList are read by the same index: the zone is checked
            // on the original entry, while the card returned is the matching subject entry, so
            // both lists must be the same length.
            for (int i = 0; i < data.TriggerParameters.OriginalCardList.Count; ++i)
            {
                if (data.TriggerParameters.OriginalCardList[i].LastZone == CardInstanceZoneType.Grip
                    || data.TriggerParameters.OriginalCardList[i].LastZone == CardInstanceZoneType.Stack)
                {
                    retList.Add(data.TriggerParameters.SubjectCardList[i]);
                }
            }

            return retList;

        }
        private bool IsFirstTimeOneOrMoreCardsFromStackOrGripTrashed(AbilityInvocationData data)
        {
            // Any TrashRecord this turn whose card last sat in grip or stack makes this false, and
            // the trigger then does not fire.
            bool isFirstTime = data.GameState.TurnHistory.Any<TrashRecord>(tr => tr.TrashedCard.LastZone == CardInstanceZoneType.Grip || tr.TrashedCard.LastZone == CardInstanceZoneType.Stack) == false;
            
            bool oneOrMoreFromStackOrGrip = data.TriggerParameters.OriginalCardList.Any(c => c.Zone == CardInstanceZoneType.Grip)
                           || data.TriggerParameters.OriginalCardList.Any(c => c.Zone == CardInstanceZoneType.Stack);

            return isFirstTime && oneOrMoreFromStackOrGrip;
        }
    }
}
