using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Ghosttongue: 1 core damage on install, and events cost 1 credit less.
    /// </summary>
    public class Ghosttongue : CardRules
    {
        public override void OnInstantiate()
        {
            // When you install this hardware, suffer 1 core damage.
            AddTriggeredAbility(EventTrigger.OnInstall)
                .Instruction_Damage(1, DamageType.Core);

            // Events you play cost 1[credit] less
            AddStaticAbility(card => new ModifyCardCostState(pd => pd.CardToModify.Info.Type == CardType.Event ? -1 : 0));
        }
    }
}
