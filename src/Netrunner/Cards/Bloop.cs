/*
 * Defines a Harmonic-themed ice whose rezzing has an extra cost: derezzing another rezzed Harmonic
 * ice. Its three subroutines deal 1 core damage, then trash a program twice.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Bloop : CardRules
    {
        public override void OnInstantiate()
        {
            // The filter requires a card other than this one that is rezzed ice with the Harmonic
            // subtype. CanBePaidFunc and SelectionFunc share that filter, so a payable cost always
            // has a card to derez.
            Costs.EffectCost clearOtherHarmonicCost = new Costs.EffectCost
            {
                CanBePaidFunc = effectCostData =>
                 effectCostData.GameState.GetInstalledCorpCards().Any(c => c != effectCostData.SourceCard && c.IsRezzed && c.GetFinalSubtypes().Contains(Subtype.Harmonic) && c.IsIce),
                Min = 1,
                Max = 1,
                SelectionFunc = effectCostData => effectCostData.GameState.GetInstalledCorpCards().Where(c => c != effectCostData.SourceCard && c.IsRezzed && c.GetFinalSubtypes().Contains(Subtype.Harmonic) && c.IsIce).ToList(),
                EffectsFunc = (effectCostData, cards) => new System.Collections.Generic.List<RulesEffect> { new DerezEffect(cards[0]) }
            };
                
            // Attached as an additional cost on the Rez spending type.
            AddAdditionalCost("Not in NRDB.", SpendingType.Rez, new Costs { EffectCosts = new List<Costs.EffectCost>
            {
                clearOtherHarmonicCost
            } });
            
            
            Subroutine_Damage(1, DamageType.Core, true);
            
            Subroutine_TrashOneProgram();   
            // This is a second, separate subroutine, so two programs can be trashed in total.
            Subroutine_TrashOneProgram();   
        }

    }
}
