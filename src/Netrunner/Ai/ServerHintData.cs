/*
 * Base hint data that attaches one server to the game state; the server may be null.
 */
using Netrunner.Engine;

namespace Netrunner.Ai {
    public class ServerHintData : CardStrategyHintData{
        public Server Server { get; }

        public ServerHintData(CGameState gameState, Server server) : base(gameState)
        {
            Server = server;
        }
    }
}
