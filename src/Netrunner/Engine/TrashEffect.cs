/*
 * Trashes a list of cards, skipping any card that a state effect prohibits from being trashed. A
 * chain of constructors funnels into the full one, which defaults to preventable, no trash reason
 * and no instigator override. The target list is public so other effects can remove cards from it
 * before activation. WillChangeGameState mirrors the prohibition check used at activation.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public class TrashEffect : RulesEffect
    {
        public bool IsPreventable { get; private set; }
        //Trashed Cards
        public List<CardInstance> mTargets;
        public TrashReason mReason;

        /// <summary>
        /// MemberwiseClone leaves the clone sharing this list, so it is replaced with the matching
        /// card instances of the converted session.
        /// </summary>
        protected override void PostConvert(RulesEffect converted, ConversionContext context)
        {
            TrashEffect trashEffect = converted as TrashEffect;
            trashEffect.mTargets = context.GetCardInstanceList(mTargets);
        }

        public TrashEffect(CardInstance target) : this(new List<CardInstance>() { target })
        {
        }

        public TrashEffect(CardInstance target, PlayerSide playerSourceOverride) : this(new List<CardInstance>() { target }, true, TrashReason.None, playerSourceOverride)
        {
        }

        public TrashEffect(CardInstance target, bool isPreventable) : this(new List<CardInstance>() { target }, isPreventable)
        {
        }
        public TrashEffect(CardInstance target, bool isPreventable, TrashReason reason) : this(new List<CardInstance>() { target }, isPreventable, reason, PlayerSide.None)
        {
        }

        public TrashEffect(List<CardInstance> targets) : this(targets, true, TrashReason.None, PlayerSide.None)
        {
        }

        public TrashEffect(List<CardInstance> targets, PlayerSide playerSourceOverride) : this(targets, true, TrashReason.None, playerSourceOverride)
        {
        }

        public TrashEffect(List<CardInstance> targets, bool isPreventable) : this(targets, isPreventable, TrashReason.None, PlayerSide.None)
        {
        }

        public TrashEffect(List<CardInstance> targets, bool isPreventable, TrashReason reason, PlayerSide instigatorOverride)
        {
            mTargets = targets.ToList(); //Copy list so that we don't accidentally alter it.
            mReason = reason;
            IsPreventable = isPreventable;
            InstigatorOverride = instigatorOverride;
        }

        public override void OnActivate()
        {
            List<CardInstance> trashableCards = new List<CardInstance>();

            foreach (CardInstance card in mTargets)
            {
                bool canTrashCard = true;
                // One prohibiting state effect is enough to spare the card.
                foreach (StateEffect stateEffect in mGameSession.GameState.GetStateEffects())
                {
                    if (stateEffect.ProhibitTrash(card))
                    {
                        canTrashCard = false;
                        break;
                    }
                }

                if (canTrashCard)
                {
                    trashableCards.Add(card);
                }
            }

            // This call is made even if every card was spared, passing an empty list.
            mGameSession.RulesInterface.TrashCardsDirect(trashableCards, this, mReason);
        }

        /// <summary>
        /// Returns true as soon as one target can be trashed; an empty target list, or one where
        /// every card is prohibited, gives false.
        /// </summary>
        public override bool WillChangeGameState()
        {
            foreach (CardInstance card in mTargets)
            {
                bool cardWillBeTrashed = true;
                foreach (StateEffect stateEffect in mGameSession.GameState.GetStateEffects())
                {
                    if (stateEffect.ProhibitTrash(card))
                    {
                        cardWillBeTrashed = false;
                        break;
                    }
                }

                if (cardWillBeTrashed)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
