/*
 * Defines ice with an optional rez ability that fires only when it is rezzed on the server being
 * run. Paying gives the Runner 2 credits. In return, for the rest of the run the Runner can break
 * at most one of this ice's printed subroutines. Its three subroutines give a tag, deal 2 net
 * damage, and let the Corporation draw 2.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Cards
{
    public class UnsmilingTsarevna : CardRules
    {
        public override void OnInstantiate()
        {
            // The cost has no selection; its only effect is the Runner gaining 2 credits.
            Ability tsarevnaRezAbility = CardDefinitionUtilities.Instruction_NestedEffectCost(AddTriggeredAbility(EventTrigger.OnRez)
                .Optional()
                .TriggerCondition(data => data.GameState.CurrentServer == data.SourceCard.Server),
                new Costs.EffectCost
                { 
                EffectsFunc = (effectCostData, cards) => new System.Collections.Generic.List<RulesEffect> { new GainCreditsEffect(PlayerSide.Runner, 2) }
            }).IfPaid().Instruction();
            
            tsarevnaRezAbility.Effects(data => 
                    new StateCreationEffect(
                        new MaxSubBreaksFromSetState(pData =>
                            {
                                // Returning null sets no limit, so other ice are unaffected.
                                if (pData.IceWithSubroutine != pData.CardSource) return null;
                                
                                // Intersecting current with printed subroutines limits only the
                                // printed subroutines still on the card; subroutines added from
                                // elsewhere stay outside the set.
                                List<Ability> subroutinesToBreakLimit = pData.CardSource.GetFinalSubroutines().Intersect(pData.CardSource.CardRules.GetPrintedSubroutines()).ToList();
                                
                                // Example: with three printed subroutines present, the Runner may
                                // break one of them.
                                return new List<MaxSubBreaksFromSet>
                                {
                                    new MaxSubBreaksFromSet {MaxToBreak = 1, SubsInSet = subroutinesToBreakLimit}
                                };
                            }), RulesScope.Run, data.SourceCard));
            
            AddSubroutineAbility("Give the Runner 1 tag.").Instruction().Effects(data => new TagsEffect(1));
            
            Subroutine_Damage(2, DamageType.Net, true);

            AddSubroutineAbility().Instruction().Choice(data => new SelectSimpleOptionRequest
            {
                DecidingPlayer = PlayerSide.Corporation,
                Minimum = 1,
                Maximum = 1,
                Options = new List<string> { "Draw 2", "Decline" },
                EnabledOptions = new List<bool> { true, true }
            }).Effects(data =>
            {
                // Option index 0 is "Draw 2"; choosing "Decline" returns null, so no effect is
                // applied.
                if (data.GetSimpleOptionChoice() == 0)
                    return new DrawCardsEffect(PlayerSide.Corporation, 2);

                return null;
            });        
        }        
    }
}
