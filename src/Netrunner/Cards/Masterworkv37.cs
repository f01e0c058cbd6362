using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    // Masterwork (v37)
    // Memory +1
    // The first time each turn you install a piece of hardware, draw 1 card.
    // At the beginning of each run, you may install a hardware from your grip, paying {credit} more to install it. 
    public class Masterworkv37 : CardRules
    {
        public override void OnInstantiate()
        {
            AddStaticAbility(card => new MemoryModifierState(1));

            // The history check excludes this install, so only the first hardware installed each
            // turn draws.
            AddTriggeredAbility(EventTrigger.OnOtherInstalled)
                .TriggerCondition(data => data.TriggerParameters.SubjectCard.Info.Type == CardType.Hardware && data.GameState.TurnHistory.None<InstallRecord>(ir => ir.InstalledCard.Info.Type == CardType.Hardware))
                .Instruction().Effects(data => new DrawCardsEffect(PlayerSide.Runner, 1));
            
            // Each grip hardware is offered at 1 credit more; PassPriority lets the runner
            // decline.
            AvailableAction[] Masterworkv37RTA(AbilityInvocationData data)
            {
                return data.GameState.Grip.Where(ci => ci.Info.Type == CardType.Hardware).Select(
                        ci => new AvailableAction()
                    { Type = PlayerActionType.InstallRunner, Card1 = ci, CreditCostModifier = 1 })
                    .Append(new AvailableAction() { Type = PlayerActionType.PassPriority }).ToArray();
            }
            
            AddTriggeredAbility(EventTrigger.OnRunBegin).Instruction().Optional().ResolutionTimeActions(Masterworkv37RTA);
        }
    }
}
