/*
 * Defines a code gate breaker whose pump adds strength equal to the number of installed
 * icebreakers for the current encounter.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Cards
{
    public class Unity : CardRules
    {
        public override void OnInstantiate()
        {
            StandardIcebreakingAbility(1, 1, Subtype.CodeGate);

            // The bonus is computed inside the lambda from the state it is given and applies only
            // to the card that owns the ability. For example, three installed icebreakers give +3.
            AddPaidAbility(Costs.FromCredits(1))
              .Description("+1 strength for each installed icebreaker")
              .Tag(AbilityTag.Pump)
              .Instruction()
              .Effects(data
                => new StateCreationEffect(
                  new ModifyCardStrengthState(
                      pData => pData.SourceAbility.Data.SourceCard == pData.CardToModify
                          ? pData.GameState.InstalledIcebreakers().Count
                          : 0),
                  RulesScope.Encounter));
        }
    }
}
