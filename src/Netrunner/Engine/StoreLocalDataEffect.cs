/*
 * Stores a named value on a card for a given duration; with no duration given it uses
 * RulesScope.None.
 */
namespace Netrunner.Engine
{
  public class StoreLocalDataEffect : RulesEffect
  {
    private CardInstance mCard;
    private string mVariableName;
    private object mData;
    private RulesScope mDuration;

    public StoreLocalDataEffect( CardInstance card, string variableName, object data, RulesScope duration = RulesScope.None)
    {
      mCard = card;
      mVariableName = variableName;
      mData = data;
      mDuration = duration;
    }

    public override void OnActivate()
    {
      mCard.StoreLocalData(mVariableName, mData, mDuration);
    }
  }
}
