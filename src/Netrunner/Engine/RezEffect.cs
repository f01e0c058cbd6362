/*
 * Rezzes the given card through the rules interface when the effect resolves.
 */
namespace Netrunner.Engine
{
    public class RezEffect : RulesEffect
    {
        CardInstance mCard;
        public RezEffect(CardInstance card)
        {
            mCard = card;
        }

        public override void OnActivate()
        {
            mGameSession.RulesInterface.RezCard(mCard);
        }
    }
}
