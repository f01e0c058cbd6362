/*
 * Defines ice with an optional rez ability, used when it is rezzed on the server being run. The
 * Runner gains 2 credits, and one of the Runner's resources loses all abilities. It also has one
 * end-the-run subroutine.
 */
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Klevetnik : CardRules
    {
        public override void OnInstantiate()
        {
            // This cost has no selection; "paying" it just gives the Runner 2 credits.
            Ability klevetnikRezAbility = CardDefinitionUtilities.Instruction_NestedEffectCost(AddTriggeredAbility(EventTrigger.OnRez)
                .Optional()
                .TriggerCondition(data => data.GameState.CurrentServer == data.SourceCard.Server),
                new Costs.EffectCost
                { 
                EffectsFunc = (effectCostData, cards) => new System.Collections.Generic.List<RulesEffect> { new GainCreditsEffect(PlayerSide.Runner, 2) }
            }).IfPaid().Instruction();
                        
            // Only resources in the Rig are offered. The ability loss lasts until the NextCorpTurn
            // scope ends.
            CardDefinitionUtilities.Targets_CorpPicksOneOf(klevetnikRezAbility, data => data.GameState.Rig.Where(c => c.Info.Type == CardType.Resource).ToList()).Effects(data => new StateCreationEffect(new LoseAllAbilitiesState(pData => pData.Candidate == data.GetTarget()), RulesScope.NextCorpTurn));
            
            Subroutine_EndTheRun();
        }
    }
}
