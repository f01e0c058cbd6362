/*
 * Raises by 1 the cost of every card whose final subtypes include code gate, whichever card that
 * is, and carries standard code gate break and pump abilities.
 */
using System;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class CatsCradle : CardRules
    {
        public override void OnInstantiate()
        {
            AddStaticAbility(card => new ModifyCardCostState(pData => pData.CardToModify.GetFinalSubtypes().Contains(Subtype.CodeGate) ? 1 : 0));

            StandardIcebreakingAbility(1, 1, Subtype.CodeGate);
            StandardPumpAbility(1, 1, RulesScope.Encounter);
        }
    }
}
