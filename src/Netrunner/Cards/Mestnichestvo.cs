/*
 * Advanceable ice. On encounter, the Corporation may spend one advancement token from it to make
 * the Runner lose 3 credits.
 */
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Mestnichestvo : CardRules
    {
        public override void OnInstantiate()
        {
            StaticAbility_CanBeAdvanced();
            
            
            CardDefinitionUtilities.Instructions_NestedCost_Effect(AddTriggeredAbility(EventTrigger.OnEncounter)
                .Optional(), data => new Costs { AdvancementTokens = 1 }, data => new LoseCreditsEffect(PlayerSide.Runner, 3));
            
            // The same 3-credit loss as a subroutine, with no cost.
            AddSubroutineAbility().Instruction().Effects(data => new LoseCreditsEffect(PlayerSide.Runner, 3));   


            Subroutine_EndTheRun();
        }
    }
}
