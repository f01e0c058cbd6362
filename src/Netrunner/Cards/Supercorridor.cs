using Netrunner.Cards;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Supercorridor: +2 MU, +1 hand size, and an optional 2 credit gain at turn end.
    /// </summary>
    public class Supercorridor : CardRules
    {
        public override void OnInstantiate()
        {
            // Constant: +2 MU, +1 max hand size.
            AddStaticAbility(card => new MemoryModifierState(2));
            // The credit check runs when the runner's turn ends, so equal totals of 0 and 0 also
            // qualify.
            AddStaticAbility(card => new HandSizeModifierStateEffect(1, PlayerSide.Runner));

            // At the end of your turn, if you have the same number of [credit] as the Corp, you may gain 2[credit]
            AddTriggeredAbility(EventTrigger.OnRunnerTurnEnd)
                .TriggerCondition(data => data.GameState.RunnerCredits == data.GameState.CorpCredits)
                .Instruction()
                .Optional()
                .Effects(data => new GainCreditsEffect(PlayerSide.Runner, 2));
        }
    }
}
