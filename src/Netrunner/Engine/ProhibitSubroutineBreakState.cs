/*
 * Turns a card-supplied predicate into a state effect that can veto breaking a subroutine. On each
 * check it packs the ice, the breaker and the subroutine into one PredicateData, together with the
 * effect's owner, source activation and game state, and returns the predicate's answer.
 */
using System;

namespace Netrunner.Engine
{
    /// <summary>
    /// Stops subroutines from being broken. The predicate sees the ice, the breaking card and the
    /// subroutine; true prohibits the break.
    /// </summary>
    public class ProhibitSubroutineBreakState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance IceWithSubroutine;
            public CardInstance CardWithBreakingAbility;
            public Ability SubroutineToBreak;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        public Func<PredicateData, bool> mProhibitPredicate;
        public ProhibitSubroutineBreakState(Func<PredicateData, bool> prohibitPredicate)
        {
            mProhibitPredicate = prohibitPredicate;
        }

        public override bool ProhibitSubroutineBreak(CardInstance ice, CardInstance icebreaker, Ability subroutineToBreak)
        {
            // A new PredicateData is built on every call, so the predicate never sees data left
            // from an earlier check.
            var pData = new PredicateData()
            {
                IceWithSubroutine = ice,
                CardWithBreakingAbility = icebreaker,
                SubroutineToBreak = subroutineToBreak,
                CardSource = Owner,
                SourceAbility = AbilityActivationSource,
                GameState = GameState
            };
            return mProhibitPredicate(pData);
        }
    }
}
