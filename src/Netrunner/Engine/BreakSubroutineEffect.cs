/*
 * Breaks one subroutine by passing its index, with this effect as the source, to the rules
 * interface.
 */
namespace Netrunner.Engine
{
    public class BreakSubroutineEffect : RulesEffect
    {
        public readonly int SubroutineIndex;

        public BreakSubroutineEffect(int index)
        {
            SubroutineIndex = index;
        }

        public override void OnActivate()
        {
            mGameSession.RulesInterface.BreakSubroutine(SubroutineIndex, this);
        }
    }
}
