using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Hippocampic Mechanocytes: hand size follows its power counters.
    /// </summary>
    public class HippocampicMechanocytes : CardRules
    {
        /// <summary>
        /// Counters are placed before the damage, so the hand size is already 2 higher when the
        /// meat damage is dealt.
        /// </summary>
        public override void OnInstantiate()
        {
            // When you install this card, place 2 power counters on it. Then suffer 1 meat damage.
            AddTriggeredAbility(EventTrigger.OnInstall)
                .Instruction()
                .Effects(data => new RulesEffect[]
                { 
                    new MoveCounterEffect(2, CounterType.Power, null, data.SourceCard),
                    new DamageEffect(1, DamageType.Meat, true),
                });

            // Your maximum hand size is increased by the number of power counters on this card.
            AddStaticAbility(card => new HandSizeModifierStateEffect(pd => pd.SideToModify == PlayerSide.Runner ? pd.CardSource.PowerCounters : 0));
        }
    }
}
