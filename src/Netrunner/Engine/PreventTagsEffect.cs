/*
 * Reduces the imminent tags effect by up to a fixed amount. With 3 tags pending and amount 2, one
 * tag remains.
 */
using System;

namespace Netrunner.Engine
{
    public class PreventTagsEffect : RulesEffect
    {
        private int mAmount;

        public PreventTagsEffect(int amount)
        {
            mAmount = amount;
        }

        public override void OnActivate()
        {
            int amountToPrevent = mAmount;
            TagsEffect tagsEffect = mGameSession.TimingEngine.FindImminentEffect<TagsEffect>();
            int tagsToPrevent = Math.Min(tagsEffect.ActualAmount, amountToPrevent);
            amountToPrevent -= tagsToPrevent;
            tagsEffect.ActualAmount -= tagsToPrevent;
        }
    }
}
