namespace Netrunner.Engine
{
    /// <summary>
    /// An extra cost with player-facing text, attached to a spending type.
    /// </summary>
    public class AdditionalCost
    {
        //User-visible details.
        public string mText;
        public SpendingType mType;

        public Costs Costs_New;

        public AdditionalCost(string text, SpendingType type, Costs costs)
        {
            mText = text;
            mType = type;
            Costs_New = costs;
        }
    }

    public class NestedCost
    {
        //A list that the player will select from which corresponds to something they can pay. Allows storing multiple costs as options
        //of which to select one.
        public Costs[] CostOptions;
        public PlayerSide Side;
        public SpendingType SpendingType;
    }
}
