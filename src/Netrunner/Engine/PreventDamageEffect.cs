/*
 * Reduces the first imminent preventable damage effect whose type is listed, either by a fixed
 * amount or, with -1, entirely.
 */
using System;
using System.Linq;

namespace Netrunner.Engine
{
    public class PreventDamageEffect : RulesEffect
    {
        private DamageType[] mPreventableTypes;
        /// <summary>
        /// -1 means prevent all damage.
        /// </summary>
        int mAmount = -1;

        public PreventDamageEffect(int amount, params DamageType[] preventableTypes)
        {
            mAmount = amount;
            mPreventableTypes = preventableTypes;
        }

        public PreventDamageEffect(params DamageType[] preventableTypes)
        {
            mAmount = -1;
            mPreventableTypes = preventableTypes;
        }

        public override void OnActivate()
        {
            int amounToPrevent = mAmount;

            DamageEffect damageEffect = mGameSession.TimingEngine.GetImminentEffects().FirstOrDefault(e =>
                e is DamageEffect d && mPreventableTypes.Contains(d.mType) && d.mIsPreventable
            ) as DamageEffect;
            // With amount 2 against 3 damage, 2 is prevented and 1 remains. With -1, the Min
            // result is replaced by the full amount.
            int amountPrevented = Math.Min(damageEffect.ActualAmount, amounToPrevent);
            if (mAmount == -1)
            {
                amountPrevented = damageEffect.ActualAmount;
            }
            amounToPrevent -= amountPrevented;
            damageEffect.ActualAmount -= amountPrevented;
        }
    }
}
