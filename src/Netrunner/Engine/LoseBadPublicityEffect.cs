namespace Netrunner.Engine
{
    /// <summary>
    /// Proactively lose bad publicity (different from an effect that removes bad publicity)
    /// </summary>
    public class LoseBadPublicityEffect : RulesEffect
    {
        /// <summary>
        /// Removes bad publicity of the Corp's own accord, through the same rules call as
        /// RemoveBadPublicityEffect but with no check on the amount.
        /// </summary>
        private int mAmountToLose;

        public LoseBadPublicityEffect(int amount)
        {
            mAmountToLose = amount;
        }

        public override void OnActivate()
        {
            mGameSession.RulesInterface.RemoveBadPublicity(mAmountToLose);
        }
    }
}
