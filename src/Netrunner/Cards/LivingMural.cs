/*
 * Defines a breaker that may only be hosted on ice. When installed, it gains temporary strength
 * under threat 4. It breaks sentry subroutines only in its host's server.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.CardDefinitionUtilities;
using static Netrunner.Engine.StateManipulation;

namespace Netrunner.Cards
{
    public class LivingMural : CardRules
    {
        public override bool CanBeInstalledToHost(CardInstance target)
        {
            return target.IsIce;
        }

        public override void OnInstantiate()
        {
            RequiresHost = true;

            // The +3 strength is scoped to the turn, so it lapses when the turn ends.
            Threat(AddTriggeredAbility(EventTrigger.OnInstall), 4)
              .Instruction()
              .Effects(data => StateCreationEffect.CreateStrengthMod(RulesScope.Turn, 3, data.SourceCard));

            // The condition compares the host ice's server with the encountered ice's server, so a
            // sentry encountered in another server leaves the ability unusable.
            IcebreakingInstruction(IcebreakingConditions(AddPaidAbility(Costs.FromCredits(1))
                  .Description("Break 1 subroutine on a sentry protecting this server.")
                  .Tag(AbilityTag.Icebreaking), Subtype.Sentry)
                  .AbilityCondition(data => data.SourceCard.HostParent.Server == data.GameState.EncounteredIce.Server),
                1).AutoBreak(1);
            StandardPumpAbility(1, 2, RulesScope.Encounter);
        }
    }
}
