/*
 * Under threat 4 it gets -2 strength. The modifier returns 0 for any card other than its source,
 * so only this card is affected.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Shibboleth : CardRules
    {
        public override void OnInstantiate()
        {
            Threat(AddStaticAbility(card => new ModifyCardStrengthState(pData => pData.CardSource == pData.CardToModify ? -2 : 0)), 4);

            StandardIcebreakingAbility(1, 1, Subtype.CodeGate);
            StandardPumpAbility(2, 2, RulesScope.Encounter);
        }
    }
}
