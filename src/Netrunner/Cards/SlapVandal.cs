/*
 * Defines a breaker that must be hosted on ice and breaks one subroutine for 1 credit, once per
 * encounter.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.CardDefinitionUtilities;
using static Netrunner.Engine.StateManipulation;

namespace Netrunner.Cards
{
    public class SlapVandal : CardRules
    {
        public override bool CanBeInstalledToHost(CardInstance target)
        {
            return target.IsIce;
        }

        public override void OnInstantiate()
        {
            RequiresHost = true;
            // OncePerEncounter wraps the paid ability, and no subtype restriction is passed to the
            // conditions here.
            IcebreakingInstruction(IcebreakingConditions(
                OncePerEncounter(AddPaidAbility(Costs.FromCredits(1)))
                    .Description("Break 1 subroutine on host ice. Use this ability only once per encounter.")
                    .Tag(AbilityTag.Icebreaking)),
                1);
        }
    }
}
