/*
 * Creates a new card from card info and moves it into its side's hand zone.
 */
using System;

namespace Netrunner.Engine
{
  public class WishEffect : RulesEffect
  {
    private CardInfo mCardInfo;
    public WishEffect( CardInfo cardInfo)
    {
      mCardInfo = cardInfo;
    }

    public override void OnActivate()
    {
      // The instance, with new ids, is created before the identity check below.
      var card = new CardInstance(mCardInfo, mGameSession.TimingEngine, mGameSession.GameState, 
        mGameSession.GameState.GetNextId(), mGameSession.GameState.GetNextCardIndex());

      if( card.Info.Type == CardType.Identity)
      {
        // Identities are refused by throwing, so the created card is never moved.
        throw new Exception("Don't wish for identities");
      }

      // Runner cards go to the Grip; any other side's cards go to HQ.
      mGameSession.RulesInterface.MOVE_CARD_INTERNAL(card, 
        card.Info.Side == PlayerSide.Runner ? CardInstanceZoneType.Grip : CardInstanceZoneType.HQ);
    }
  }
}
