/*
 * Marks one piece of ice on install and lets the Runner trash this card to break up to 2
 * subroutines, but only while encountering the marked ice. Using that ability registers a
 * run-scoped, fire-once delayed trigger that, after a successful run, optionally shuffles a
 * Boomerang from the heap into the stack.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using UnityEngine;

namespace Netrunner.Cards
{
    public class Boomerang : CardRules
    {
        public override void OnInstantiate()
        {
            // On install the Runner picks one ice from all ice in the game, and it is stored under
            // "marked_ice" on this card; the paid ability below reads the same key.
            CardDefinitionUtilities.Targets_RunnerPicksOneOf(AddTriggeredAbility(EventTrigger.OnInstall).Instruction(), data => data.GameState.GetAllIce())
                .Effects(data => new StoreLocalDataEffect(data.SourceCard, "marked_ice", data.GetTarget(), RulesScope.None));
            // Heap.Find runs when the delayed trigger's effect is built at run end, not when the
            // ability is used, so it sees the heap as it is then. The trigger is skipped unless
            // SuccessState is Successful.
            CardDefinitionUtilities.IcebreakingInstruction(
                AddPaidAbility(Costs.TRASH)
                    .Description(
                        "Break up to 2 subroutines. When this run ends, if it is successful, you may shuffle a copy of Boomerang from your heap into your stack.")
                    .AbilityCondition(
                        data => data.SourceCard.HasLocalData("marked_ice") && data.GameState.EncounteredIce == data.SourceCard.RetrieveLocalData<CardInstance>("marked_ice"))
                    .Tag(AbilityTag.Icebreaking), 2).Instruction().RegisterDelayedTrigger(RulesScope.Run,
                () => CreateDelayedTrigger(EventTrigger.OnRunEnded, TriggerPersistence.FireOnce)
                    .TriggerCondition(dtData => dtData.TriggerParameters.SubjectRun.SuccessState == RunSuccessState.Successful)
                    .Optional()
                    .Effects(dtData => new ShuffleCardsIntoZoneEffect(dtData.GameState.Heap.Find(ci => ci.Info.Title == "Boomerang"),
                        CardInstanceZoneType.Stack)));
        }
    }
}
