/*
 * Defines a sentry breaker whose own abilities become cheaper once a Runner-attributed trash of a
 * rig card has happened this turn.
 */
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Boitata : CardRules
    {
        public override void OnInstantiate()
        {
            // The modifier applies only when the ability belongs to this card and the turn history
            // holds any Runner-attributed trash whose card last sat in the rig. For example, a
            // cost of 2 becomes 1.
            AddStaticAbility(card => new ModifyAbilityCostState(pd =>
                    pd.CardSource == pd.CardWithAbilityToModify
                    && pd.GameState.TurnHistory.Any<TrashRecord>(tr => tr.IsAttributedToPlayer(PlayerSide.Runner) && tr.TrashedCard.LastZone == CardInstanceZoneType.Rig)
                        ? -1
                        : 0));

            StandardIcebreakingAbility(2, 2, Subtype.Sentry);
            StandardPumpAbility(3, 3, RulesScope.Encounter);
        }
    }
}
