/*
 * Defines ice that costs less to rez for each rezzed code gate the Corporation has installed. Its
 * subroutines deal 2 net damage and end the run.
 */
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Ivik : CardRules
    {
        public override void OnInstantiate()
        {       
            // The discount applies only when the card being priced is this one. Example: three
            // rezzed code gates installed gives a cost change of -3.
            AddStaticAbility_AlwaysActive(card => new ModifyCardCostState(pData =>
                                                                    pData.CardSource != pData.CardToModify ? 0 
                                                                        : -pData.GameState.GetInstalledCorpCards()
                                                                            .Where(c => c.GetFinalSubtypes().Contains(Subtype.CodeGate) && c.CardState == CardState.Rezzed).Count()));
            
            Subroutine_Damage(2, DamageType.Net, true);
            Subroutine_EndTheRun();
        }
    }
}
