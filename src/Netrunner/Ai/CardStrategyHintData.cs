/*
 * Base of these hint data types: it holds the game state and a purpose that starts as NotSpecified
 * and that subclasses may overwrite.
 */
using Netrunner.Engine;

namespace Netrunner.Ai {
    public class CardStrategyHintData : ICardStrategyHintData {
        public CGameState GameState { get; }
        public CardStrategyHints.For ForPurpose { get; set; }

        public CardStrategyHintData(CGameState gameState) {
            GameState = gameState;
            ForPurpose = CardStrategyHints.For.NotSpecified;
        }
    }
}
