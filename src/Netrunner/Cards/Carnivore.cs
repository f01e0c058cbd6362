/*
 * Defines the Carnivore card with a static +1 memory ability and a paid ability usable during
 * access, at most once per turn. Its cost is trashing exactly two grip cards, and its effect
 * trashes the card being accessed.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Carnivore : CardRules
    {
        public override void OnInstantiate()
        {
            // Constant: +1 MU.
            AddStaticAbility(card => new MemoryModifierState(1));

            // Once per turn, when you access a card, you may trash 2 cards from your grip to trash it.
            var trashEffect = AddPaidAbility(new Costs { EffectCosts = new List<Costs.EffectCost> {
                new Costs.EffectCost
                {
                    // Min and Max both 2 demand exactly two cards, and CanBePaidFunc rejects the
                    // cost when the grip holds fewer, for example one card.
                    Min = 2,
                    Max = 2,
                    CanBePaidFunc = data => data.GameState.Grip.Count >= 2,
                    SelectionFunc = data => data.GameState.Grip,
                    EffectsFunc = (data, cards) => new List<RulesEffect>{ new TrashEffect(cards) }
                }
            }})
                .Description("Trash the card you are accessing. Use this ability only once per turn.")
                .Access()
                .Instruction();
            // AccessedCard is read inside a lambda, so it comes from the game state when the
            // effect is built rather than when the card is set up.
            trashEffect.Effects(data => new TrashEffect(data.GameState.AccessedCard)).OncePerTurn();
        }
    }
}
