using Netrunner.Engine;

namespace Netrunner.Ai
{
    // this is a class to capture the data about a decision of: (1) choosing a card from a list of cards and (2) placing the card in a server
    public class CardComparisonData
    {
        /// <summary>
        /// The card chosen from the list and the server it would be placed in.
        /// </summary>
        public CardInstance Card;
        public Netrunner.Engine.Server Server;
        /// <summary>
        /// The cost of placing it, and the worth used to compare it with other options.
        /// </summary>
        public Costs Cost;
        public int Value;

        public CardComparisonData(CardInstance card, Netrunner.Engine.Server server, Costs cost, int value)
        {
            this.Card = card;
            this.Server = server;
            this.Cost = cost;
            this.Value = value;
        }
    }
}
