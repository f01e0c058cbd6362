/*
 * Anchors hint queries on one card. Each summary property builds a fresh helper from the game
 * state and either the card itself or its side. Nothing is cached, so every read reflects the
 * state at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public class CardSpecificHintData : CardStrategyHintData, ICardSpecificHintData
    {
        public CardInstance ThisCard { get; }

        public CardSpecificHintData(CGameState gameState, CardInstance thisCard) : base(gameState) {
            ThisCard = thisCard;
        }

        public HintCardInGame GetCardInGame() => new HintCardInGame(GameState, ThisCard);

        public HintTrashSummary OurTrashHints => new HintTrashSummary(GameState, ThisCard);

        public HintGripSummary GripHints => new HintGripSummary(GameState, ThisCard.Info.Side);

        public HintCorpSummary CorpHints => new HintCorpSummary(GameState, ThisCard.Info.Side);

        public HintRunnerSummary RunnerHints => new HintRunnerSummary(GameState);

        public HintRunSummary HintsIfRunning => new HintRunSummary(GameState, ThisCard);

        /// <summary>
        /// An uninstalled card has no server, so the probabilities helper receives null in that
        /// case.
        /// </summary>
        public HintProbabilities Probabilities =>
            new HintProbabilities(GameState, ThisCard.IsInstalled() ? GameState.GetServerByCardInstance(ThisCard) : null);

        /// <summary>
        /// The servers that can be run and whose ice the Runner is more likely than not to pass.
        /// </summary>
        public List<Server> ServersICanReach =>
            GameState.Servers.Where(server => GameState.CanRun(server) && HintFacts.ChanceOfReachingServer(GameState, server) >= 0.5).ToList();

        /// <summary>
        /// Starts with an empty action list. Player is set to the card's side, so AvailableCards
        /// reports that side instead of falling back to the active player.
        /// </summary>
        public AvailableActionsHintData AvailableActionsHintData =>
            new AvailableActionsHintData(GameState, new List<(AvailableActionModel, AvailableAction)>()) { Player = ThisCard.Info.Side };
    }
}
