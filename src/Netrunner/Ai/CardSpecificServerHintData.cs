using Netrunner.Engine;

namespace Netrunner.Ai {
    /// <summary>
    /// Hint input about one card within a given server.
    /// </summary>
    public class CardSpecificServerHintData : ServerHintData, ICardSpecificHintData, IServerHintData
    {
        public CardInstance ThisCard { get; }
        

        public CardSpecificServerHintData(CGameState gameState, CardInstance thisCard, Server server) : base(
            gameState, server) {
            ThisCard = thisCard;
        }
    }
}
