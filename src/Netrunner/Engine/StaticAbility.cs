using System;

namespace Netrunner.Engine
{
    //A static ability represents a state effect that is automatically applied always to a source card and also identifies
    //how to spawn the effect.
    //All static abilities are expected to have a mandatory state effect attached to them, though the availability can be changed.
    //We don't generically limit it to only Constant failure types because some effects would otherwise get unnecessary calls we could skip otherwise.
    public class StaticAbility
    {
        public Func<CardInstance, StateEffect> StateEffectGenerator;
        public StateEffect StateEffect;
        public bool AlwaysActive;
        public Func<CardInstance, bool> OnlyActiveIfFunc;

        /// <summary>
        /// Returns this so it can be chained onto the constructor.
        /// </summary>
        public StaticAbility OnlyActiveIf(Func<CardInstance, bool> onlyActiveIfFunc)
        {
            OnlyActiveIfFunc = onlyActiveIfFunc;
            return this;
        }
    }
}
