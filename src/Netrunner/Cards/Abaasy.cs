/*
 * Defines a code gate breaker with standard break and pump abilities. The first time each turn it
 * fully breaks a piece of ice, it offers a trade: trash one card from the grip to draw one card.
 */
using System.Collections.Generic;
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Abaasy : CardRules
    {
        public override void OnInstantiate()
        {
            // The cost picks exactly one grip card, since Min and Max are both 1. It cannot be
            // paid when the grip is empty.
            var discardEffectCost = new Costs.EffectCost
            {
              CanBePaidFunc = data => data.GameState.Grip.Count >= 1,
              Min = 1,
              Max = 1,
              SelectionFunc = data => data.GameState.Grip,
              EffectsFunc = (data, cards)
                => new List<RulesEffect> { new TrashEffect(cards, false) }
            };

            // The draw hangs off IfPaid, so it resolves only after the trash cost has been paid.
            Instruction_NestedEffectCost(
              TriggerCondition_FirstTimeCardFullyBrokeIceThisTurn(
                AddTriggeredAbility(EventTrigger.OnSubroutineBroken)),
              discardEffectCost)
              .IfPaid()
              .Instruction()
              .Effects(data
                => new DrawCardsEffect(PlayerSide.Runner, 1));


            StandardIcebreakingAbility(1, 1, Subtype.CodeGate);
            StandardPumpAbility(2, 2, RulesScope.Encounter);
        }
    }
}
