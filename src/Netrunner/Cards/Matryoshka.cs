/*
 * Defines a breaker that hosts other copies of itself. A click hosts a grip card titled Matryoshka
 * on it face up, and each use of its X-credit break ability turns one hosted card face down. At
 * the start of every Runner turn, all hosted cards flip face up again. The face-up hosted cards
 * therefore act as a supply that limits breaking each turn.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Matryoshka : CardRules
    {
        public override void OnInstantiate()
        {
            // Runs without a prompt and turns every hosted child face up, restoring the supply
            // spent the previous turn.
            AddTriggeredAbility(EventTrigger.OnRunnerTurnBegin)
              .AutoTrigger(AutoTriggerStep.Noninteractive)
              .Instruction()
              .Effects(data => new TurnFaceUpEffect(data.SourceCard.HostChildren));

            // Only grip cards with this exact title are offered as targets, and the chosen card is
            // hosted on this card face up.
            Targets_RunnerPicksOneOf(AddPaidAbility(Costs.ONE_CLICK)
                .Instruction(), data => data.GameState.Grip.Where(c => c.Info.Title == "Matryoshka"))
              .Effects(data => new HostCardEffect(data.GetTarget(), data.SourceCard, false, CardState.FaceUp));

            // The cost is payable only while some hosted card is face up. Paying turns the first
            // face-up child face down and ignores the selected cards.
            Costs.EffectCost turnFaceDownEffectCost = new Costs.EffectCost {
                CanBePaidFunc = (effectCostData) => effectCostData.SourceCard.HostChildren.Any(c => c.CardState == CardState.FaceUp),
                EffectsFunc = (effectCostData, cards) =>
                {
                    return new List<RulesEffect> { new TurnFaceDownEffect(effectCostData.SourceCard.HostChildren.First(c => c.CardState == CardState.FaceUp)) };
                }
            };

            // No subtype is passed to the conditions. X credits set how many unbroken subroutines
            // may be picked, and each index becomes a break effect.
            Interface(IcebreakingConditions(
                    AddPaidAbility(new Costs() { XCredits = true, EffectCosts = new List<Costs.EffectCost> { turnFaceDownEffectCost } })
                        .Description("Break X subroutines.")
                        .Tag(AbilityTag.Icebreaking)
                        ))
              .Instruction()
              .Choice("Subroutine", data => GenerateUnbrokenSubroutineChoice(data.X).Invoke(data))
              .Effects(data =>
                          data.GetTypedDecision<SelectSubroutinesResponse>("Subroutine")
                            .ChosenIndices.Select(index => new BreakSubroutineEffect(index)).ToArray());
            
            StandardPumpAbility(1, 1, RulesScope.Encounter);
        }
    }
}
