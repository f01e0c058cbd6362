/*
 * Ice with two subroutines: the Corporation gains 2 credits, then end the run.
 */
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Maskirovka : CardRules
    {
        public override void OnInstantiate()
        {
            AddSubroutineAbility("Gain 2{credit}.").Instruction().Effects(data => new GainCreditsEffect(PlayerSide.Corporation, 2));
                    
            
            Subroutine_EndTheRun();            
        }
    }
}
