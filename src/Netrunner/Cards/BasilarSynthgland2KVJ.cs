using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Basilar Synthgland 2KVJ: 2 core damage on install in return for 1 extra click.
    /// </summary>
    public class BasilarSynthgland2KVJ : CardRules
    {
        public override void OnInstantiate()
        {
            // When you install this hardware, suffer 2 core damage.
            AddTriggeredAbility(EventTrigger.OnInstall)
                .Instruction_Damage(2, DamageType.Core);

            // your maximum [click] is 1 higher
            AddStaticAbility(card => new ClickModifierStateEffect(1, PlayerSide.Runner));
        }
    }
}
