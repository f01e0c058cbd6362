using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Netrunner.Client
{
    /// <summary>
    /// Runs the game session in process behind the same text messages a remote server sends, so the
    /// client parses a local game exactly as a networked one. It sends no connection or
    /// match-created messages: the client is in the match as soon as Start returns.
    /// </summary>
    public class FakeHost : IClientConnection
    {
        /// <summary>
        /// The host of the latest local game; the AIs read its session.
        /// </summary>
        public static FakeHost Instance;

        private readonly GameSession mGameSession;
        /// <summary>
        /// Without a Runner mulligan, the host keeps the Runner's opening hand itself and the
        /// request is never shown.
        /// </summary>
        private readonly bool mRunnerHasMulligan;
        private bool mRunnerHandToKeep;
        private bool mConnected = true;
        private readonly List<string> mOutgoing = new List<string>();
        private readonly object mLock = new object();

        public FakeHost(List<string> runnerDeck, List<string> corpDeck, CardDatabase cardDatabase, bool runnerHasMulligan)
        {
            mGameSession = new GameSession(runnerDeck, corpDeck, cardDatabase);
            mGameSession.MessageCreated += OnMessageCreated;
            mRunnerHasMulligan = runnerHasMulligan;
            Instance = this;
        }

        public GameSession GetGameSession()
        {
            return mGameSession;
        }

        public void Start()
        {
            mGameSession.StartGame(true);
            KeepRunnerHandIfAsked();
        }

        private void OnMessageCreated(ServerToClientMessage message)
        {
            if (!mRunnerHasMulligan && message.Request != null && message.Request.Side == PlayerSide.Runner &&
                mGameSession.TimingEngine.GetMatchState() == MatchState.NEW_RunnerMulligan)
            {
                message.Request = null;
                mRunnerHandToKeep = true;
            }

            var text = JsonConvert.SerializeObject(message);
            lock (mLock)
            {
                mOutgoing.Add(text);
            }
        }

        private void KeepRunnerHandIfAsked()
        {
            if (mRunnerHandToKeep)
            {
                mRunnerHandToKeep = false;
                mGameSession.SubmitResponse(new SelectSimpleOptionResponse { ChosenIndices = new List<int> { 0 } });
            }
        }

        public void Send(string str)
        {
            var message = JsonConvert.DeserializeObject<ClientToServerMessage>(str);
            if (message.Response != null)
            {
                var type = Type.GetType(message.Response.Type);
                if (type == null || !typeof(DecisionResponse).IsAssignableFrom(type))
                {
                    throw new InvalidCastException($"Unexpected response type {message.Response.Type}");
                }
                mGameSession.SubmitResponse((DecisionResponse)((JObject)message.Response.Response).ToObject(type));
                KeepRunnerHandIfAsked();
            }

            // Both sides play through this one connection, so a concession is taken to come from
            // the side now deciding. After the match has ended there is none, and it is dropped.
            var request = mGameSession.GetCurrentRequest();
            if (message.ConcedeMsg != null && request != null)
            {
                mGameSession.Concede(request.DecidingPlayer);
            }
        }

        public List<string> RetrieveMessages()
        {
            lock (mLock)
            {
                var messages = mOutgoing.ToList();
                mOutgoing.Clear();
                return messages;
            }
        }

        public bool IsConnected()
        {
            return mConnected;
        }

        public void Disconnect()
        {
            mGameSession.MessageCreated -= OnMessageCreated;
            mConnected = false;
        }
    }
}
