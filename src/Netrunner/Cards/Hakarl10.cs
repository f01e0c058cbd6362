/*
 * Defines ice with an optional rez ability that fires only when it is rezzed on the server being
 * run. The Corporation pays by derezzing one of its other rezzed installed cards. For the rest of
 * the turn, the Runner then cannot use paid abilities on bioroid cards.
 */
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Hakarl10 : CardRules
    { 
        public override void OnInstantiate()
        {
            // CanBePaidFunc and SelectionFunc use the same filter: a rezzed installed card other
            // than this one. Exactly one is chosen and derezzed.
            Costs.EffectCost clearOtherCorpCardCost = new Costs.EffectCost
            {
                CanBePaidFunc = effectCostData =>
                    effectCostData.GameState.GetInstalledCorpCards().Any(c => c != effectCostData.SourceCard && c.IsRezzed),
                Min = 1,
                Max = 1,
                SelectionFunc = effectCostData => effectCostData.GameState.GetInstalledCorpCards().Where(c => c != effectCostData.SourceCard && c.IsRezzed).ToList(),
                EffectsFunc = (effectCostData, cards) => new System.Collections.Generic.List<RulesEffect> { new DerezEffect(cards[0]) }
            };
                
                
            // The prohibition checks three things together: the acting player is the Runner, the
            // ability is of the Paid type, and the card is a bioroid.
            CardDefinitionUtilities.Instruction_NestedEffectCost(AddTriggeredAbility(EventTrigger.OnRez).Optional().TriggerCondition(data => data.GameState.CurrentServer == data.SourceCard.Server),
                    clearOtherCorpCardCost).IfPaid()
                    .Instruction()
                    .Effects(data =>
                    new StateCreationEffect(
                        new CannotUseAbilityState(pData =>
                            pData.PlayerSide == PlayerSide.Runner
                            && pData.DesiredAbility.AbilityType == AbilityType.Paid
                            && pData.DesiredCard.IsBioroid), 
                    RulesScope.Turn)
                    );
        }
    }
}
