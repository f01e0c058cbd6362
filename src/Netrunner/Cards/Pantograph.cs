using Netrunner.Cards;
using Netrunner.Engine;
using System.Linq;

namespace Netrunner.Cards
{
    /// <summary>
    /// Rules for Pantograph: +1 MU, then 1 credit and an optional grip install after any score or
    /// steal.
    /// </summary>
    public class Pantograph : CardRules
    {
        public override void OnInstantiate()
        {
            // Constant: +1 MU
            AddStaticAbility(card => new MemoryModifierState(1));

            // Whenever an agenda is scored or stolen, gain 1[credit]. Then you may install 1 card from your grip.
            AddTriggeredAbility(new[] { EventTrigger.OnOtherStolen, EventTrigger.OnOtherScored })
                .Instruction()
                .Effects(data => new GainCreditsEffect(PlayerSide.Runner, 1))
                .Instruction()
                .ResolutionTimeActions(PantographRTA);

            // Every grip card is offered, plus a pass so an empty grip still gives one choice.
            AvailableAction[] PantographRTA(AbilityInvocationData data)
            {
                return data.GameState.Grip.Select(ci => new AvailableAction { Type = PlayerActionType.InstallRunner, Card1 = ci })
                    .Append(new AvailableAction { Type = PlayerActionType.PassPriority}).ToArray();
            }
        }
    }
}
