using System.Collections.Generic;

namespace Netrunner.Engine
{
    /// <summary>
    /// Exposes unrezzed cards; rezzed or face-up targets are skipped but still recorded.
    /// </summary>
    public class ExposeEffect : RulesEffect
    {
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
            foreach (CardInstance card in mTargets)
            {
                if (card.CardState == CardState.Unrezzed)
                {
                    mGameSession.AIKnowledgeEventStream?.CardSeen(card, card.Zone, card.Server, card.GetIndexInZone());
                    mGameSession.EnqueueGameLogEvent($"Runner exposes {card.Info.Title}");

                    mGameSession.TimingEngine.FireTrigger(EventTrigger.OnExposed, card);
                    // Fires once for each unrezzed card, each time listing every target, not only
                    // this card.
                    mGameSession.TimingEngine.FireTrigger(new TriggerParameters() { TriggerType = EventTrigger.OnCardsRevealed, SubjectCardList = new List<CardInstance>(mTargets), EffectSource = this });

                    card.RunnerVisibilityOverride = true;
                }
            }

            // The records take the full target list, even cards that were not exposed.
            mGameSession.GameState.TurnHistory.AddExposeRecord(mTargets, this);
            mGameSession.GameState.TurnHistory.AddCardsRevealedRecord(PlayerSide.Runner, mTargets, this);
        }
    }
}
