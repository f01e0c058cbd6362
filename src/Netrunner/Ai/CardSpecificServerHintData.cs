/*
 * Combines a card with a server so hints can weigh that card in the context of one server. The
 * helpers it exposes are created anew on each read.
 */
using System.Collections.Generic;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai {
    public class CardSpecificServerHintData : ServerHintData, ICardSpecificHintData, IServerHintData
    {
        public CardInstance ThisCard { get; }
        

        public CardSpecificServerHintData(CGameState gameState, CardInstance thisCard, Server server) : base(
            gameState, server) {
            ThisCard = thisCard;
        }

        public HintProbabilities Probabilities => new HintProbabilities(GameState, Server);

        /// <summary>
        /// Returns null rather than building a cache when no server was supplied; the cache is
        /// scoped to the card's side.
        /// </summary>
        public HintServerCache ServerCacheOrNull => Server == null ? null : new HintServerCache(GameState, Server, ThisCard.Info.Side);

        public AvailableActionsHintData AvailableActionsHintData =>
            new AvailableActionsHintData(GameState, new List<(AvailableActionModel, AvailableAction)>()) { Player = ThisCard.Info.Side };
    }
}
