/*
 * Adds credits directly to a given card, with no log or history record.
 */
namespace Netrunner.Engine
{
  public class PlaceCreditsOnCardEffect : RulesEffect
  {
    private int mAmount;
    private CardInstance mDestination;
    public PlaceCreditsOnCardEffect( int amount, CardInstance destination)
    {
      mAmount = amount;
      mDestination = destination;
    }

    public override void OnActivate()
    {
      mDestination.Credits += mAmount;
    }
  }
}
