/*
 * Adds bad publicity to the game through the rules interface when the effect resolves.
 */
namespace Netrunner.Engine
{
    public class BadPublicityEffect : RulesEffect
    {
        public int mAmount;

        public BadPublicityEffect(int amount)
        {
            mAmount = amount;
        }

        public override void OnActivate()
        {
            // A zero or negative amount makes no call.
            if (mAmount > 0)
            {
                mGameSession.RulesInterface.AddBadPublicity(mAmount);
            }
        }
    }
}
