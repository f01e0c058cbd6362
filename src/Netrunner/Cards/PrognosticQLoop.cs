using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Prognostic Q-Loop: an optional peek at the top 2 stack cards on the first run of
    /// the turn, and a once-per-turn 1 credit reveal-and-install.
    /// </summary>
    public class PrognosticQLoop : CardRules
    {
        /// <summary>
        /// The install choice always includes a pass action, so an empty stack or a non-program,
        /// non-hardware top card still leaves one legal choice.
        /// </summary>
        public override void OnInstantiate()
        {
            // If this is the first run you have made this turn, when you make a run, look at the top 2 cards of your stack.
            AddTriggeredAbility(EventTrigger.OnRunBegin)
                .TriggerCondition(data => data.GameState.TurnHistory.None<RunStartRecord>())
                .Optional()
                .Instruction()
                .Effects(data => new LookAtCardEffect(data.GameState.StackTop(2), PlayerSide.Runner));

            // 1[credit]: Reveal the top card of your stack, then you may install it if it is a program or hardware. Use this ability only once per turn.
            AddPaidAbility(Costs.FromCredits(1))
                .Instruction()
                .Effects(data => new RevealEffect(PlayerSide.Runner, data.GameState.StackTop(1)))
                .Instruction()
                .ResolutionTimeActions(data => data.GameState.StackTop(1).Where(ci => ci.IsProgramOrHardware).Select(ci => new AvailableAction { Type = PlayerActionType.InstallRunner, Card1 = ci })
                    .Append(new AvailableAction { Type = PlayerActionType.PassPriority }).ToArray())
                .OncePerTurn();
        }
    }
}
