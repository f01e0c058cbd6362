using Netrunner.Engine;

namespace Netrunner.Ai
{
    /// <summary>
    /// Hint input about one card, exposed through ICardSpecificHintData.
    /// </summary>
    public class CardSpecificHintData : CardStrategyHintData, ICardSpecificHintData
    {
        public CardInstance ThisCard { get; }

        /// <summary>
        /// Purpose stays NotSpecified unless the caller sets it.
        /// </summary>
        public CardSpecificHintData(CGameState gameState, CardInstance thisCard) : base(gameState) {
            ThisCard = thisCard;
        }
    }
}
