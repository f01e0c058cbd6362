/*
 * Exposes unrezzed cards to the Runner. Each one is announced to the AI knowledge stream and the
 * log, fires an exposed trigger, and becomes visible to the Runner.
 */
using System.Collections.Generic;

namespace Netrunner.Engine
{
    public class ExposeEffect : RulesEffect
    {
        /// <summary>
        /// Public so prevention effects can remove targets before activation.
        /// </summary>
        public List<CardInstance> mTargets;

        public ExposeEffect(CardInstance target) : this(new List<CardInstance>() { target })
        {
        }

        public ExposeEffect(List<CardInstance> targets)
        {
            mTargets = targets;
        }

        public override void OnActivate()
        {
            bool anyExposed = false;
            foreach (CardInstance card in mTargets)
            {
                // Cards in any other state are skipped, but they stay in mTargets, so they still
                // appear in the revealed trigger and in both history records.
                if (card.CardState == CardState.Unrezzed)
                {
                    mGameSession.AIKnowledgeEventStream?.CardSeen(card, card.Zone, card.Server, card.GetIndexInZone());
                    mGameSession.EnqueueGameLogEvent($"Runner exposes {card.Info.Title}");

                    mGameSession.TimingEngine.FireTrigger(EventTrigger.OnExposed, card);
                    anyExposed = true;

                    card.RunnerVisibilityOverride = true;
                }
            }

            // Fires once for the whole effect, listing every target.
            if (anyExposed)
            {
                mGameSession.TimingEngine.FireTrigger(new TriggerParameters() { TriggerType = EventTrigger.OnCardsRevealed, SubjectCardList = new List<CardInstance>(mTargets), EffectSource = this });
            }

            mGameSession.GameState.TurnHistory.AddExposeRecord(mTargets, this);
            mGameSession.GameState.TurnHistory.AddCardsRevealedRecord(PlayerSide.Runner, mTargets, this);
        }
    }
}
