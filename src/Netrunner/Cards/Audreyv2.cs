/*
 * Builds a breaker that runs on virus counters. It gains one counter whenever the Runner trashes
 * the card being accessed. Each use of its break ability spends one counter, and it pumps by
 * trashing a card from the grip.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Audreyv2 : CardRules
    {
        public override void OnInstantiate()
        {
            // Both conditions must hold: the trashed card must be the accessed card, and the trash
            // must be attributed to the Runner side.
            var virusTracker = AddTriggeredAbility(EventTrigger.OnOtherTrashed)
              .TriggerCondition(data => data.TriggerParameters.OriginalCard == data.GameState.AccessedCard)
              .TriggerCondition(data => data.TriggerParameters.IsTrashBySide(PlayerSide.Runner));

            Instruction_PlaceCountersOnThis(virusTracker, CounterType.Virus, 1);

            StandardIcebreakingAbility(new Costs { VirusCounters = 1}, 2);
            var powerPumpCost = new Costs
            {
                EffectCosts = new List<Costs.EffectCost>
                {
                    new Costs.EffectCost
                    {
                      // Any() makes the pump unpayable when the grip is empty. With Min and Max at
                      // 1, the selection holds a single card, so cards[0] is that card.
                      CanBePaidFunc = data => data.GameState.Grip.Any(),
                      Min = 1,
                      Max = 1,
                      SelectionFunc = data => data.GameState.Grip,
                      EffectsFunc = (data, cards)
                        => new List<RulesEffect>{new TrashEffect(cards[0])}
                    }
                }
            };

            StandardPumpAbility(powerPumpCost, 3, RulesScope.Encounter);
        }
    }
}
