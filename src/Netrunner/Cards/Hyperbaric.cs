/*
 * Gains a power counter on install and one for each 2-credit use of its paid ability. Its own
 * strength rises by its counter count, so 3 counters give +3.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Hyperbaric : CardRules
    {
        public override void OnInstantiate()
        {
            Instruction_PlaceCountersOnThis(
                AddTriggeredAbility(EventTrigger.OnInstall),
                CounterType.Power, 1);

            StaticAbility_ModifyOwnStrength(pData => pData.CardSource.PowerCounters);
            StandardIcebreakingAbility(1, 1, Subtype.CodeGate);
            Instruction_PlaceCountersOnThis(
                AddPaidAbility(Costs.FromCredits(2)), CounterType.Power, 1);
        }
    }
}
