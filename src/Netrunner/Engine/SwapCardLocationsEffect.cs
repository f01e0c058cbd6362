/*
 * Swaps the positions of two cards by passing both to the rules interface's swap call.
 */
namespace Netrunner.Engine
{
    public class SwapCardLocationsEffect : RulesEffect
    {
        CardInstance mCardA;
        CardInstance mCardiB;

        public SwapCardLocationsEffect(CardInstance a, CardInstance b)
        {
            mCardA = a;
            mCardiB = b;
        }

        public override void OnActivate()
        {
            mGameSession.RulesInterface.SwapCardLocations(mCardA, mCardiB);
        }
    }
}
