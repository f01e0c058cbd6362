/*
 * Defines a breaker that removes cards from the game. Cards uninstalled from it leave play
 * entirely, and it removes itself whenever another card is scored or stolen.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using static Netrunner.Engine.StateManipulation;
using static Netrunner.Engine.CardDefinitionUtilities;

namespace Netrunner.Cards
{
    public class Nanuq : CardRules
    {
        public override void OnInstantiate()
        {
            // Matches uninstalls whose original card is this card, then removes the subject card
            // from the game.
            AddTriggeredAbility(EventTrigger.OnCardUninstalled)
              .TriggerCondition(data => data.TriggerParameters.OriginalCard == data.SourceCard)
              .Instruction()
              .Effects(data => MoveCardsEffect.CreateRemoveFromGame(data.TriggerParameters.SubjectCard));

            // The scored and stolen triggers carry no conditions, so any such event removes this
            // card.
            AddTriggeredAbility(EventTrigger.OnOtherScored)
                .Instruction()
                .Effects(data => MoveCardsEffect.CreateRemoveFromGame(data.SourceCard));

            AddTriggeredAbility(EventTrigger.OnOtherStolen)
                .Instruction()
                .Effects(data => MoveCardsEffect.CreateRemoveFromGame(data.SourceCard));

            StandardIcebreakingAbility(2, 2);
            StandardPumpAbility(1, 1, RulesScope.Encounter);
        }
    }
}
