/*
 * Defines a barrier breaker whose break cost drops by one for each cybernetic card in the rig.
 */
using System;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Tremolo : CardRules
    {
        public override void OnInstantiate()
        {
            var icebreakingAbility = StandardIcebreakingAbility(3, 2, Subtype.Barrier);

            // A reference-equality check limits the discount to the ability returned above. For
            // example, two cybernetic cards in the rig turn a cost of 3 into 1.
            AddStaticAbility(card =>
                    new ModifyAbilityCostState(pd =>
                        pd.AbilityToModify != icebreakingAbility
                             ? 0
                             : -pd.GameState.Rig.Count(c => c.GetFinalSubtypes().Contains(Subtype.Cybernetic))));

            StandardPumpAbility(2, 2, RulesScope.Encounter);
        }
    }
}
