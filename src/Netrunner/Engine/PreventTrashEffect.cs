/*
 * Protects chosen cards by removing them, matched by reference, from the targets of the first
 * imminent trash effect before it resolves.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public class PreventTrashEffect : RulesEffect
    {
        List<CardInstance> mCardsToPreventFromBeingTrashed;

        public PreventTrashEffect(List<CardInstance> idsToPreventFromBeingTrashed)
        {
            mCardsToPreventFromBeingTrashed = idsToPreventFromBeingTrashed;
        }

        public override void OnActivate()
        {
            TrashEffect trashEffect = mGameSession.TimingEngine.GetImminentEffects().FirstOrDefault((e) => e is TrashEffect) as TrashEffect;
            foreach (CardInstance cardToPreventBeingTrashed in mCardsToPreventFromBeingTrashed)
            {
                // RemoveAll drops every occurrence, so a card listed twice is fully spared; cards
                // that are not targeted change nothing.
                trashEffect.mTargets.RemoveAll((CardInstance ci) => ci == cardToPreventBeingTrashed);
            }
        }
    }
}
