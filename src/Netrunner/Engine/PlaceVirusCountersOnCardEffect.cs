/*
 * Adds virus counters directly to a given card, with no Text or turn history record.
 */
namespace Netrunner.Engine
{
  public class PlaceVirusCountersOnCardEffect : RulesEffect
  {
    private int mAmount;
    private CardInstance mDestination;
    public PlaceVirusCountersOnCardEffect( int amount, CardInstance destination)
    {
      mAmount = amount;
      mDestination = destination;
    }

    public override void OnActivate()
    {
      mDestination.VirusCounters += mAmount;
    }
  }
}
