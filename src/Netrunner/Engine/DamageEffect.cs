/*
 * Deals damage of one type to the Runner by trashing random cards from the grip. If the grip
 * cannot cover the damage, the game ends as a Corporation flatline. ExpectedAmount keeps the
 * requested damage. ActualAmount starts equal to it and can be lowered by other effects before
 * resolution, so the turn history records both. Preventable damage is cancelled outright when any
 * state effect prevents all damage of its type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public class DamageEffect : RulesEffect
    {
        public int ExpectedAmount;
        /// <summary>
        /// Amount that will actually be dealt; PreventDamageEffect lowers this before OnActivate
        /// runs.
        /// </summary>
        public int ActualAmount;
        public DamageType mType;

        public DamageEffect(int amount, DamageType type) : this(amount, type, true)
        {
        }

        public bool mIsPreventable = true;
        public DamageEffect(int amount, DamageType type, bool isPreventable)
        {
            this.mType = type;
            this.ExpectedAmount = amount;
            this.ActualAmount = amount;
            this.mIsPreventable = isPreventable;

            if (isPreventable)
            {
                this.Text = string.Format("Deal {0} {1} damage.", amount, type);
            }
            else
            {
                this.Text = string.Format("Deal {0} {1} damage. This damage cannot be prevented.", amount, type);
            }
        }

        public override void OnActivate()
        {
            if (mIsPreventable)
            {
                foreach (StateEffect stateEffect in mGameSession.GameState.GetStateEffects())
                {
                    // One state effect that prevents all damage of this type is enough. The record
                    // then logs the expected amount with zero dealt and no cards.
                    if (stateEffect.PreventAllDamage(mType))
                    {
                        mGameSession.GameState.TurnHistory.AddDamageRecord(mType, ExpectedAmount, 0, this, new List<CardInstance>());
                        return;
                    }
                }
            }

            mGameSession.EnqueueGameLogEvent($"Runner takes {ActualAmount} {mType} Damage");

            var trashedCards = new List<CardInstance>();

            // Resolution
            var runnerHand = mGameSession.GameState.Grip.ToList();
            // The flatline check comes before any discard. With 2 cards in the grip, 3 damage ends
            // the game with nothing trashed, while 2 damage trashes the whole grip and play
            // continues.
            if (ActualAmount > runnerHand.Count)
            {
                mGameSession.TimingEngine.EndGame(PlayerSide.Corporation, MatchEndReason.CorpWinViaFlatline);
                return;
            }

            for (int i = 0; i < ActualAmount; i++)
            {
                // Picks a random index among the cards still in the local copy; removing each pick
                // means no card is chosen twice.
                int toDiscard = mGameSession.GameState.RNG.Next(0, runnerHand.Count);

                mGameSession.EnqueueGameLogEvent($"Runner discards {runnerHand[toDiscard].Info.Title} for {mType} Damage");

                trashedCards.Add(runnerHand[toDiscard]);
                runnerHand.RemoveAt(toDiscard);
            }
            // All discarded cards are trashed together in one call, after every random pick is
            // made.
            mGameSession.RulesInterface.TrashCardsDirect(trashedCards, this, TrashReason.Damage);

            switch (mType)
            {
                // Only core damage has a lasting extra effect: the running total grows and the
                // core damage trigger fires.
                case DamageType.Core:
                    if (ActualAmount > 0)
                    {
                        mGameSession.GameState.CoreDamage += ActualAmount;
                        mGameSession.TimingEngine.FireTrigger(EventTrigger.OnCoreDamage);
                    }
                    break;
                default:
                    break;
            }

            mGameSession.GameState.TurnHistory.AddDamageRecord(mType, ExpectedAmount, ActualAmount, this, trashedCards);
        }

        public override bool WillChangeGameState()
        {
            if (mIsPreventable)
            {
                foreach (StateEffect stateEffect in mGameSession.GameState.GetStateEffects())
                {
                    if (stateEffect.PreventAllDamage(mType))
                    {
                        return false;
                    }
                }
            }
            
            // This check reads ExpectedAmount, not ActualAmount.
            if (ExpectedAmount <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
