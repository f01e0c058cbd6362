/*
 * Ice that gains 3 strength while it sits on the Archives server and has one 3 net damage
 * subroutine.
 */
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Bathynomus : CardRules
    {
        public override void OnInstantiate()
        {            
            StaticAbility_ModifyOwnStrength(pData => pData.CardSource.Server == pData.GameState.Archives ? 3 : 0);
            
            Subroutine_Damage(3, DamageType.Net, true);
        }
    
    }
}
