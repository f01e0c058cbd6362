using System.Collections.Generic;

namespace Netrunner.Engine
{
    /// <summary>
    /// Rewrites a pending rules effect when it is about to happen.
    /// </summary>
    public class ReplacementEffect
    {
        public enum ReplacementResult
        {
            /// <summary>
            /// NoChange gives the same result as returning effectToModify unchanged.
            /// </summary>
            NoChange, //Safe optimization cause returning effectToModify will have this effect.
            RemoveOriginal,
            ModifyOriginal
        }
        //Purposefully, you cannot modify the triggering timings.
        public delegate ReplacementResult ReplacementDelegate(ReplacementEffect thisEffect, RulesEffect effectToModify, out List<RulesEffect> newEffects);
        public ReplacementDelegate EffectReplacementFunc;

        //Ability this effect comes from.
        public Ability SourceAbility;

        //Card this effect comes from.
        public CardInstance SourceCard;
    }
}
