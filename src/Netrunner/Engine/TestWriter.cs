using System.Collections.Generic;
using Netrunner.Protocol;
using Newtonsoft.Json;

namespace Netrunner.Engine
{
    /// <summary>
    /// Writes the game as test code while it is played: a setup with the decks and seed, then one
    /// line per response a player submitted. Automatic responses are written as comments, since
    /// GameSession.SubmitResponse makes them again by itself. Each line goes to the log.
    /// </summary>
    public class TestWriter
    {
        private GameSession mGameSession;
        private bool mWroteSetup;

        public TestWriter(GameSession gameSession)
        {
            mGameSession = gameSession;
        }

        public void Submit(DecisionResponse response, bool isAutomatic)
        {
            if (!mWroteSetup)
            {
                mWroteSetup = true;
                Emit("var runnerDeck = new List<string> { " + QuoteAll(mGameSession.RunnerDeckList) + " };");
                Emit("var corpDeck = new List<string> { " + QuoteAll(mGameSession.CorpDeckList) + " };");
                Emit("var session = new GameSession(runnerDeck, corpDeck, cardDatabase);");
                Emit($"session.RandomSeed = {mGameSession.RandomSeed};");
                Emit($"session.GameState.RandomSeed = {mGameSession.RandomSeed};");
                Emit($"session.GameState.RNG = new System.Random({mGameSession.RandomSeed});");
                Emit("session.StartGame(true);");
            }

            WaitState waitState = mGameSession.TimingEngine.GetWaitState();
            string json = JsonConvert.SerializeObject(response).Replace("\"", "\"\"");
            string call = $"session.SubmitResponse(JsonConvert.DeserializeObject<{response.GetType().FullName}>(@\"{json}\")); // {waitState}";
            Emit(isAutomatic ? "// automatic: " + call : call);
        }

        public void Emit(string text)
        {
            Utilities.Log("[Test] " + text);
        }

        private static string QuoteAll(List<string> titles)
        {
            var quoted = new List<string>();
            foreach (string title in titles)
            {
                quoted.Add("\"" + title.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
            }
            return string.Join(", ", quoted);
        }
    }
}
