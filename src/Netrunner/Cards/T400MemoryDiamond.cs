/*
 * Adds two static abilities while installed: one more memory unit and one more Runner maximum hand
 * size.
 */
using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class T400MemoryDiamond : CardRules
    {
        public override void OnInstantiate()
        {
            // Constant: +1 MU
            AddStaticAbility(card => new MemoryModifierState(1));

            // Constant: +1 max hand size
            AddStaticAbility(card => new HandSizeModifierStateEffect(1, PlayerSide.Runner));
        }
    }
}
