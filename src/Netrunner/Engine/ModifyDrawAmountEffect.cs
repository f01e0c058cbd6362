/*
 * Raises the draw amount of the imminent draw effect by a modification that must be positive.
 */
namespace Netrunner.Engine
{
    public class ModifyDrawAmountEffect : RulesEffect
    {
        int mModification;

        public ModifyDrawAmountEffect(int modification)
        {
            mModification = modification;
        }

        public override void OnActivate()
        {
            Asserts.True(mModification > 0, "Negative card draw requires some extra work (min check, removing whole effect, etc...)");

            DrawCardsEffect imminentEffect = mGameSession.TimingEngine.FindImminentEffect<DrawCardsEffect>();
            // The increase is still capped by any draw limit, because the draw effect computes its
            // remaining draws when it activates.
            imminentEffect.mDrawAmount += mModification;
        }
    }
}
