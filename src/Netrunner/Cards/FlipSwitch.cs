/*
 * Defines three abilities, each paid by trashing this card: jack out, remove 1 tag, or, as an
 * interrupt, set a trace's base strength to 0. The active-player conditions are opposite, so the
 * first two and the third are never offered at the same time.
 */
using System.Linq;
using Netrunner.Engine;
using UnityEngine;

namespace Netrunner.Cards
{
    public class FlipSwitch : CardRules
    {
        public override void OnInstantiate()
        {
            // Jacking out requires an active run; the jack-out and tag abilities are blocked
            // while the Corporation is active.
            AddPaidAbility(Costs.TRASH)
                .Description("Jack out.")
                .AbilityCondition(data => data.GameState.GetActivePlayer() != PlayerSide.Corporation)
                .AbilityCondition(data => data.GameState.RunState != RunState.None)
                .Instruction()
                .Effects(data => new JackoutEffect());
            
            // Offered only while at least one tag exists, so it never resolves with Tags at 0.
            AddPaidAbility(Costs.TRASH)
                .Description("Remove 1 tag.")
                .AbilityCondition(data => data.GameState.GetActivePlayer() != PlayerSide.Corporation)
                .AbilityCondition(data => data.GameState.Tags > 0)
                .Instruction()
                .Effects(data => new RemoveTagEffect(1));
            
            // RelevanceCondition offers this interrupt only when the pending effects include a
            // TraceEffect.
            AddPaidInterruptAbility(Costs.TRASH)
                .Description("Reduce the base trace strength of a trace to 0.")
                .AbilityCondition(data => data.GameState.GetActivePlayer() == PlayerSide.Corporation)
                .RelevanceCondition((data, effects) => effects.Any(e => e is TraceEffect))
                .Instruction()
                .Effects(data => new ReduceTraceStrengthTo0Effect());
        }
    }
}
