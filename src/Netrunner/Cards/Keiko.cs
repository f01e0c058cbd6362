/*
 * Gives +2 memory and two triggers that each gain 1 credit: one for spending credits from a
 * Companion card, one for installing a Companion. Both share
 * HasNotSpentCreditsFromOrInstalledCompanion, so either kind of event already in TurnHistory
 * blocks both triggers.
 */
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Cards
{
    public class Keiko : CardRules
    {
        public override void OnInstantiate()
        {
            AddStaticAbility(card => new MemoryModifierState(2));

            // When you spend credits from a companion card ability or when you install a companion, gain 1{credit}. 
            AddTriggeredAbility(EventTrigger.OnCreditsSpentFromCard)
                .TriggerCondition(data => (data.TriggerParameters.SubjectCard?.GetFinalSubtypes()?.Contains(Subtype.Companion) ?? false) && HasNotSpentCreditsFromOrInstalledCompanion(data))
                .Instruction().Effects(data => new GainCreditsEffect(PlayerSide.Runner, 1));

            AddTriggeredAbility(EventTrigger.OnOtherInstalled)
                .TriggerCondition(data => 
                    data.TriggerParameters.SubjectCard.GetFinalSubtypes().Contains(Subtype.Companion) && HasNotSpentCreditsFromOrInstalledCompanion(data))
                .Instruction().Effects(data => new GainCreditsEffect(PlayerSide.Runner, 1));
        }


        /// <summary>
        /// Returns true only when TurnHistory has neither an InstallRecord nor a SpendCreditsRecord
        /// tied to a Companion. For example, after a Companion is installed, spending from it later
        /// that turn gains nothing.
        /// </summary>
        private bool HasNotSpentCreditsFromOrInstalledCompanion(AbilityInvocationData data)
        {
            bool hasInstalledCompanionThisTurn = data.GameState.TurnHistory.Any<InstallRecord>(r => r.InstalledCard.GetFinalSubtypes().Contains(Subtype.Companion));
            // Through ?? false, a record with a null Source or null subtypes counts as not coming
            // from a Companion.
            bool hasSpentCreditsFromCompanionThisTurn = data.GameState.TurnHistory.Any<SpendCreditsRecord>(r => r.Source?.GetFinalSubtypes()?.Contains(Subtype.Companion) ?? false);

            return !hasInstalledCompanionThisTurn && !hasSpentCreditsFromCompanionThisTurn;
        }
    }
}
