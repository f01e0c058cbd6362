/*
 * Derezzes the given card through the rules interface when the effect resolves.
 */
namespace Netrunner.Engine
{
    public class DerezEffect : RulesEffect
    {
        CardInstance mCard;
        public DerezEffect(CardInstance card)
        {
            mCard = card;
        }

        public override void OnActivate()
        {
            mGameSession.RulesInterface.DerezCard(mCard);
        }
    }
}
