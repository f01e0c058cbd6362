using System.Linq;
using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Swift: +1 MU and a click on the first run event of the turn.
    /// </summary>
    public class Swift : CardRules
    {
        /// <summary>
        /// The history check must see no earlier run event this turn; if the played event is
        /// already recorded, the condition fails.
        /// </summary>
        public override void OnInstantiate()
        {
            // Constant: +1 MU.
            AddStaticAbility(card => new MemoryModifierState(1));

            // The first time you play a run event during your turn, gain [click].
            AddTriggeredAbility(EventTrigger.OnOtherPlayed)
                .TriggerCondition(data => data.TriggerParameters.SubjectCard.IsRunEvent && data.GameState.TurnHistory.None<EventOpRecord>(eor => eor.EventOpCardInfo.SubTypes.Contains(Subtype.Run)))
                .Instruction()
                .Effects(data => new GainClicksEffect(PlayerSide.Runner, 1));
        }
    }
}
