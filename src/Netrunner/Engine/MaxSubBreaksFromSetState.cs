using System;
using System.Collections.Generic;

namespace Netrunner.Engine
{
    /// <summary>
    /// Limits how many subroutines of a set can be broken on a piece of ice. A null result from
    /// the func leaves the ice unlimited.
    /// </summary>
    public class MaxSubBreaksFromSetState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance IceWithSubroutine;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        private Func<PredicateData, List<MaxSubBreaksFromSet>> mFunc;
        public MaxSubBreaksFromSetState(Func<PredicateData, List<MaxSubBreaksFromSet>> func)
        {
            mFunc = func;
        }

        public override List<MaxSubBreaksFromSet> GetMaxSubBreaksFromSet(CardInstance ice)
        {
            var pData = new PredicateData() { IceWithSubroutine = ice, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mFunc(pData);
        }
    }
}
