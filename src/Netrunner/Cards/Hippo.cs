/*
 * When every subroutine on the last ice of the current server's Ice list is broken, the Runner may
 * remove this card from the game to trash that ice.
 */
using System.Linq;
using Netrunner.Engine;
using UnityEngine;

namespace Netrunner.Cards
{
    public class Hippo : CardRules
    {
        public override void OnInstantiate()
        {
            CardDefinitionUtilities.Instruction_NestedCost(
                AddTriggeredAbility(EventTrigger.OnSubroutineBroken)
                    .TriggerCondition(data => 
                        data.GameState.AllSubroutinesBroken()
                        && data.GameState.CurrentServer != null
                        && data.TriggerParameters.SubjectCard == data.GameState.CurrentServer.Ice.Last()
                        && data.GameState.TurnHistory.Any<AllSubroutinesBrokenRecord>(s => s.WasOutermost) == false)
                    .Optional(),
                
                (data) => Costs.REMOVE_THIS_FROM_GAME).IfPaid().Instruction().Effects(
                    data => new TrashEffect(data.TriggerParameters.SubjectCard));
        }
    }
}
