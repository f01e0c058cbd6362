/*
 * Gives +1 memory and a damage-prevention interrupt whose cost is trashing one card the Runner
 * picks from the rig. CanBePaidFunc makes the cost unpayable when the rig is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using UnityEngine;

namespace Netrunner.Cards
{
    public class Heartbeat : CardRules
    {
        public override void OnInstantiate()
        {
            AddStaticAbility(card => new MemoryModifierState(1));

            var discardRezzedImmortalCost = new Costs.EffectCost()
            {
                CanBePaidFunc = (effectCostData) => effectCostData.GameState.Rig.Any(),
                Min = 1,
                Max = 1,
                SelectionFunc = (effectCostData) => effectCostData.GameState.Rig,
                EffectsFunc = (effectCostData, cards) =>
                    new List<RulesEffect>() { new TrashEffect(cards[0], false) }
            };
            // Because Min and Max are both 1, cards[0] is the only chosen card when the cost's
            // effects are built.
            PaidInterruptAbility_PreventDamage(new Costs()
            { EffectCosts = new List<Costs.EffectCost>() { discardRezzedImmortalCost } }, 1);
        }
    }
}
