/*
 * An interrupt paid by removing this card from the game that applies PreventEtrEffect. It is
 * usable only when TurnHistory shows a successful HQ run this turn.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class LuckyCharm : CardRules
    {
        public override void OnInstantiate()
        {
            AddPaidInterruptAbility(Costs.REMOVE_THIS_FROM_GAME)
                .Description("Prevent a Corp card ability from ending the run. Use this ability only if you made a successful run on HQ this turn.")
                .RelevanceCondition(IsCorpControlledEtr)
                .AbilityCondition(data => data.GameState.TurnHistory.SuccessfulHQRun())
                .Instruction()
                .Effects(data => new PreventEtrEffect());
        }

        /// <summary>
        /// Relevant only if a pending EndTheRunEffect comes from an ability whose controller is the
        /// Corporation; an end-the-run controlled by the Runner does not qualify.
        /// </summary>
        private bool IsCorpControlledEtr(AbilityInvocationData data, List<RulesEffect> effects)
        {
            return effects.Any(e => e is EndTheRunEffect && e.AbilitySource.Controller == PlayerSide.Corporation);
        }
    }
}
