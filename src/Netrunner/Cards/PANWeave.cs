using System.Linq;
using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for PAN Weave: 1 meat damage on install, then a 1 credit drain on the first successful
    /// HQ run each turn.
    /// </summary>
    public class PANWeave : CardRules
    {
        /// <summary>
        /// The runner gains only if the resolution history records the Corp losing more than 0, so
        /// a Corp at 0 credits gives nothing.
        /// </summary>
        public override void OnInstantiate()
        {
            // When you install this card, suffer 1 meat damage.
            AddTriggeredAbility(EventTrigger.OnInstall)
                .Instruction_Damage(1, DamageType.Meat);

            // The first time each turn you make a successful run on HQ, the Corp loses 1[credit]. If they do, gain 1[credit].
            AddTriggeredAbility(EventTrigger.OnSuccessfulRun)
                .TriggerCondition(data => !data.GameState.TurnHistory.SuccessfulHQRun() && data.GameState.CurrentServer is HQ)
                .Instruction()
                .Effects(data => new LoseCreditsEffect(PlayerSide.Corporation, 1))
                .Instruction()
                .InstructionCondition(data => data.ResolutionHistory.Any<LoseCreditsRecord>(r => r.Player == PlayerSide.Corporation && r.AmountLost > 0))
                .Effects(data => new GainCreditsEffect(PlayerSide.Runner, 1));
        }
    }
}
