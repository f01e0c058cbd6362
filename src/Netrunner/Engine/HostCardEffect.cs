namespace Netrunner.Engine
{
    /// <summary>
    /// Hosts one card on another, unhosting it first from any current host.
    /// </summary>
    public class HostCardEffect : RulesEffect
    {
        private CardInstance mHostedCard;
        private CardInstance mHostCard;
        private bool mStayInZone;
        private CardState mHostedState;

        /// <summary>
        /// If stayInZone is false, it will be added to the NonInstalledHosted zone. If CardState is set, override the cardState of the hosted card to the passed in value, otherwise it will remain as is.
        /// </summary>
        public HostCardEffect(CardInstance ciHostedCard, CardInstance ciHostCard, bool stayInZone, CardState hostedState = CardState.None)
        {
            mHostedCard = ciHostedCard;
            mHostCard = ciHostCard;
            mStayInZone = stayInZone;
            mHostedState = hostedState;
        }

        public override void OnActivate()
        {
            // The move to NonInstalledHosted comes before rehosting, so the card changes zone
            // first.
            if (!mStayInZone)
            {
                mGameSession.RulesInterface.MoveCardInstanceToZoneBack(mHostedCard.InstanceID, CardInstanceZoneType.NonInstalledHosted);
            }

            // Without this, a card moved between hosts would be listed under both.
            mHostedCard.HostParent?.HostChildren?.Remove(mHostedCard); //if the card is already hosted, have it be unhosted first

            mHostCard.HostChildren.Add(mHostedCard);
            mHostedCard.HostParent = mHostCard;

            if (mHostedState != CardState.None)
                mHostedCard.SetCardState(mHostedState);
        }
    }
}
