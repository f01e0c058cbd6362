using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    /// <summary>
    /// Unlike Expose, this effect requires the instigator to provide a list of cards they already know about.
    /// 
    /// Use this effect when the instigator requires knowledge of a selection of cards that they don't otherwise
    /// know about ie:
    /// 1. Tesseract look at 5 cards from R&D.
    /// 2. Ronin - names a card and looks at hq.
    /// </summary>
    public class RevealEffect : RulesEffect
    {
        /// <summary>
        /// The caller's list is kept, not copied.
        /// </summary>
        private List<CardInstance> mTargets;

        public RevealEffect(PlayerSide instigator, CardInstance target)
        {
            InstigatorOverride = instigator;
            mTargets = new List<CardInstance>() { target };
        }

        public RevealEffect(PlayerSide instigator, List<CardInstance> targets)
        {
            InstigatorOverride = instigator;
            mTargets = targets;
        }

        public override void OnActivate()
        {
            foreach (CardInstance card in mTargets)
            {
                mGameSession.AIKnowledgeEventStream?.CardSeen(card, card.Zone, card.Server, card.GetIndexInZone());
                mGameSession.EnqueueGameLogEvent($"Revealed: {card.Info.Title}");

                card.CorpVisibilityOverride = true;
                card.RunnerVisibilityOverride = true;
            }

            if (mTargets.Any())
            {
                // A copy goes to the trigger so handlers can't change the target list.
                mGameSession.TimingEngine.FireTrigger(new TriggerParameters() { TriggerType = EventTrigger.OnCardsRevealed, SubjectCardList = new List<CardInstance>(mTargets), EffectSource = this });
                mGameSession.GameState.TurnHistory.AddCardsRevealedRecord(this.Instigator, mTargets, this);
            }
        }
    }
}
