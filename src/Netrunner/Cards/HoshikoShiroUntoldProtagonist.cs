using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Hoshiko Shiro: Untold Protagonist, a dual-faced Runner identity. Each face flips
    /// the identity at the end of the Runner's turn: the front only after a turn with an access.
    /// </summary>
    public class HoshikoShiroUntoldProtagonist : CardRules
    {
        public override void OnInstantiate()
        {
            // The other face shares this card's Info; the card instance sets it up next.
            FlipSideRules = new FlippedFace();

            // At the end of your turn, if you accessed a card this turn, flip this identity.
            AddTriggeredAbility(EventTrigger.OnRunnerTurnEnd)
                .TriggerCondition(data => data.GameState.TurnHistory.Any<CardAccessedRecord>())
                .Instruction()
                .Effects(data => new FlipDualFaceCardEffect(data.SourceCard));
        }

        public class FlippedFace : CardRules
        {
            public override void OnInstantiate()
            {
                // At the end of your turn, flip this identity.
                AddTriggeredAbility(EventTrigger.OnRunnerTurnEnd)
                    .Instruction()
                    .Effects(data => new FlipDualFaceCardEffect(data.SourceCard));
            }
        }
    }
}
