/*
 * Packs search settings (who searches, how many cards at most, which zone and a filter) into
 * SearchParams and starts the search through the rules interface.
 */
namespace Netrunner.Engine
{
  public class SearchEffect : RulesEffect
  {
    private SearchParams mSearchParams;
    public SearchEffect( PlayerSide searchPlayer, int maxCardsToFind, CardInstanceZoneType searchZone, SearchFilterFuncType filterFunc)
    {
      mSearchParams = new SearchParams()
      {
        MaxCardsToFind = maxCardsToFind,
        FilterFunc = filterFunc,
        SearchPlayer = searchPlayer,
        SearchZone = searchZone,
      };
    }

    public override void OnActivate()
    {
      mGameSession.RulesInterface.StartSearch(mSearchParams);
    }

    /// <summary>
    /// The filter is given the invocation data and a candidate card, and returns whether that card
    /// qualifies.
    /// </summary>
    public delegate bool SearchFilterFuncType(AbilityInvocationData data, CardInstance card);
    
    public class SearchParams
    {
      public PlayerSide SearchPlayer;
      public int MaxCardsToFind;
      public CardInstanceZoneType SearchZone;
      public SearchFilterFuncType FilterFunc;
    }
  }
}
