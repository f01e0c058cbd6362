/*
 * Deals one core damage when installed, and takes a strength bonus equal to the game's core damage
 * total. For example, 2 core damage gives +2.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Begemot : CardRules
    {
        public override void OnInstantiate()
        {
            Instruction_Damage(AddTriggeredAbility(EventTrigger.OnInstall), 1, DamageType.Core);

            StaticAbility_ModifyOwnStrength(pData => pData.GameState.CoreDamage);
            StandardIcebreakingAbility(1, 0, Subtype.Barrier);
        }
    }
}
