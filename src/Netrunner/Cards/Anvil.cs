/*
 * Defines an ice card that gives the Corporation an optional trade when it is encountered, plus
 * two subroutines. When the ability is used, the Corporation trashes one of its other installed
 * cards. In return, the Runner cannot break this ice's printed subroutines for the rest of the
 * run. The ability's condition and the cost both exclude Anvil itself.
 */
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Anvil : CardRules
    {
        public override void OnInstantiate()
        {
            // Exactly one card is chosen and trashed. SelectionFunc uses the same filter as
            // CanBePaidFunc, so whenever the cost counts as payable there is at least one card to
            // pick.
            Costs.EffectCost trashOtherCorpCardCost = new Costs.EffectCost
            {
                CanBePaidFunc = effectCostData => effectCostData.GameState.GetInstalledCorpCards().Any(ci => ci != effectCostData.SourceCard),
                Min = 1,
                Max = 1, 
                SelectionFunc = effectCostData => effectCostData.GameState.GetInstalledCorpCards().FindAll(ci => ci != effectCostData.SourceCard), 
                EffectsFunc = (effectCostData, cards) => new System.Collections.Generic.List<RulesEffect> { new TrashEffect(cards[0], false) }
            };
                                        
            // The AbilityCondition repeats the cost's CanBePaidFunc check, so the optional ability
            // is only offered when there is another card to trash.
            CardDefinitionUtilities.Instruction_NestedEffectCost(
                AddTriggeredAbility(EventTrigger.OnEncounter)
                    .Optional()
                    .AbilityCondition(data => data.GameState.GetInstalledCorpCards().Any(card => card != data.SourceCard)),//there's another corp card that could be paid
                trashOtherCorpCardCost)
                    .IfPaid()//OK SO WE TECHNICALLY KNOW the cost is paid
                    .Instruction()
                    .Effects(data => new StateCreationEffect(new ProhibitSubroutineBreakState(pData => 
                        pData.IceWithSubroutine == pData.CardSource//on this piece of ice
                        && pData.IceWithSubroutine.CardRules.GetPrintedSubroutines().Contains(pData.SubroutineToBreak)//this subroutine
                    ), RulesScope.Run, data.SourceCard)); //want this ability to live as long as the run

            AddSubroutineAbility("Gain 1credit. The Runner loses 1.")
                .Instruction()
                .Effects(data => new RulesEffect[]
                {
                    new GainCreditsEffect(PlayerSide.Corporation, 1),
                    new LoseCreditsEffect(PlayerSide.Runner, 1)
                });            
            
            // The Runner picks the target from the cards in the Rig, and that card is trashed.
            CardDefinitionUtilities.Targets_RunnerPicksOneOf(AddSubroutineAbility("The Runner trashes 1 of their installed cards.").Instruction(), data => data.GameState.Rig.ToList()).Effects(data => new TrashEffect(data.GetTarget()));
        }
    }
}
