using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Marrow: +1 MU, +3 hand size, 1 core damage on install, and sabotage 1 on every
    /// Corp score.
    /// </summary>
    public class Marrow : CardRules
    {
        public override void OnInstantiate()
        {
            // Constant: +1 MU, +3 Max hand size.
            AddStaticAbility(card => new MemoryModifierState(1));
            // The +3 is applied before the install damage triggers.
            AddStaticAbility(card => new HandSizeModifierStateEffect(3, PlayerSide.Runner));

            // When you install this card, suffer 1 core damage.
            AddTriggeredAbility(EventTrigger.OnInstall).Instruction_Damage(1, DamageType.Core);

            // Whenever the Corp scores an agenda, sabotage 1.
            AddTriggeredAbility(EventTrigger.OnOtherScored)
                .Instruction_Sabotage(1);
        }
    }
}
