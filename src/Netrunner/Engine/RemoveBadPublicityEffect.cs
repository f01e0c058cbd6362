/*
 * Removes bad publicity through the rules interface when the effect resolves.
 */
namespace Netrunner.Engine
{
    public class RemoveBadPublicityEffect : RulesEffect
    {
        public int mAmount;

        public RemoveBadPublicityEffect(int amount)
        {
            mAmount = amount;
        }

        public override void OnActivate()
        {
            // A zero or negative amount skips the call.
            if (mAmount > 0)
            {
                mGameSession.RulesInterface.RemoveBadPublicity(mAmount);
            }
        }
    }
}
