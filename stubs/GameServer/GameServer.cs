// Stand-in for the game's remote server, which cannot be had here. It listens on a local TCP
// address, speaks the game's own protocol (Netrunner.Protocol) in NetworkClient's framing, pairs
// clients into matches and runs each match in the game's own GameSession.
// Usage: GameServer <address> <port> [server version, default 0.4]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Netrunner.Client;
using Netrunner.Engine;
using Netrunner.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    class Client
    {
        public int Id;
        public NetworkStream Stream;
        public string[] RunnerDeck;
        public string[] CorpDeck;
        public Match Match;
        public PlayerSide Side;
    }

    class Match
    {
        public GameSession Session;
        public Client Corp;
        public Client Runner;
    }

    static class Program
    {
        // Every client thread handles its messages under this one lock, so matches and sessions
        // see one message at a time.
        static readonly object sLock = new object();
        static readonly Dictionary<string, Client> sFriendHosts = new Dictionary<string, Client>();
        static readonly Random sRandom = new Random();
        static CardDatabase sCardDatabase;
        static string sServerVersion = "0.4";
        static Client sWaitingForMatch;
        static int sNextClientId = 1;

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: GameServer <address> <port> [server version]");
                return 2;
            }
            if (args.Length > 2)
            {
                sServerVersion = args[2];
            }

            sCardDatabase = new CardDatabase(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "cards.json")));
            var listener = new TcpListener(IPAddress.Parse(args[0]), int.Parse(args[1]));
            listener.Start();
            Console.WriteLine($"Listening on {args[0]}:{args[1]}, server version {sServerVersion}");

            while (true)
            {
                var client = new Client { Stream = listener.AcceptTcpClient().GetStream() };
                lock (sLock)
                {
                    client.Id = sNextClientId++;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(Client client)
        {
            Console.WriteLine($"Client {client.Id} connected");
            Send(client, new ServerToClientMessage
            {
                ConnectionInfoMsg = new ConnectionInfoMessage { ClientId = client.Id, ServerVersion = sServerVersion }
            });
            try
            {
                while (true)
                {
                    var message = JsonConvert.DeserializeObject<ClientToServerMessage>(NetworkClient.ReadMessage(client.Stream));
                    lock (sLock)
                    {
                        Handle(client, message);
                    }
                }
            }
            catch (IOException)
            {
                lock (sLock)
                {
                    if (sWaitingForMatch == client)
                    {
                        sWaitingForMatch = null;
                    }
                    foreach (var code in sFriendHosts.Where(kv => kv.Value == client).Select(kv => kv.Key).ToList())
                    {
                        sFriendHosts.Remove(code);
                    }
                }
                Console.WriteLine($"Client {client.Id} left");
            }
        }

        static void Handle(Client client, ClientToServerMessage message)
        {
            if (message.RequestMatchMsg != null)
            {
                client.RunnerDeck = message.RequestMatchMsg.RunnerDeckList;
                client.CorpDeck = message.RequestMatchMsg.CorpDeckList;
                if (sWaitingForMatch == null)
                {
                    sWaitingForMatch = client;
                    Console.WriteLine($"Client {client.Id} waits for a match");
                    return;
                }
                var corp = sWaitingForMatch;
                sWaitingForMatch = null;
                StartMatch(corp, client);
            }
            else if (message.RequestFriendMatchMsg != null)
            {
                client.RunnerDeck = message.RequestFriendMatchMsg.RunnerDeckList;
                client.CorpDeck = message.RequestFriendMatchMsg.CorpDeckList;
                string code;
                do
                {
                    code = new string(Enumerable.Range(0, 4).Select(_ => (char)('A' + sRandom.Next(26))).ToArray());
                } while (sFriendHosts.ContainsKey(code));
                sFriendHosts[code] = client;
                Console.WriteLine($"Client {client.Id} hosts friend match {code}");
                Send(client, new ServerToClientMessage
                {
                    FriendMatchWaitingMessage = new FriendMatchWaitingMessage { FriendMatchCode = code }
                });
            }
            else if (message.JoinFriendMatchMsg != null)
            {
                client.RunnerDeck = message.JoinFriendMatchMsg.RunnerDeckList;
                client.CorpDeck = message.JoinFriendMatchMsg.CorpDeckList;
                var code = message.JoinFriendMatchMsg.FriendMatchCode ?? "";
                if (!sFriendHosts.Remove(code, out var host))
                {
                    Console.WriteLine($"Client {client.Id} gave unknown friend code '{code}'");
                    Send(client, new ServerToClientMessage
                    {
                        ErrorMessage = new ErrorMessage { Text = $"No friend match with code '{code}'" }
                    });
                    return;
                }
                // The host waits for a Runner to join, so the host plays the Corp.
                StartMatch(host, client);
            }
            else if (message.Response != null && client.Match != null)
            {
                // Only the side the open request is for may answer it.
                var session = client.Match.Session;
                if (session.GetCurrentRequest()?.DecidingPlayer != client.Side)
                {
                    return;
                }
                var type = typeof(DecisionResponse).Assembly.GetType(message.Response.Type);
                if (type == null || !typeof(DecisionResponse).IsAssignableFrom(type))
                {
                    throw new InvalidCastException($"Unexpected response type {message.Response.Type}");
                }
                session.SubmitResponse((DecisionResponse)((JObject)message.Response.Response).ToObject(type));
            }
            else if (message.ConcedeMsg != null && client.Match?.Session.GetCurrentRequest() != null)
            {
                client.Match.Session.Concede(client.Side);
            }
        }

        static void StartMatch(Client corp, Client runner)
        {
            var match = new Match
            {
                Corp = corp,
                Runner = runner,
                Session = new GameSession(runner.RunnerDeck.ToList(), corp.CorpDeck.ToList(), sCardDatabase)
            };
            corp.Match = runner.Match = match;
            corp.Side = PlayerSide.Corporation;
            runner.Side = PlayerSide.Runner;

            var matchId = Guid.NewGuid();
            Console.WriteLine($"Match {matchId}: client {corp.Id} is the Corp, client {runner.Id} the Runner");
            foreach (var client in new[] { corp, runner })
            {
                Send(client, new ServerToClientMessage
                {
                    MatchCreatedMsg = new MatchCreatedMessage { MatchId = matchId, AssignedSide = client.Side }
                });
            }

            match.Session.MessageCreated += message => Relay(match, message);
            match.Session.StartGame(true);
        }

        /// <summary>
        /// Both sides get the states, the log and the end of the match; only the deciding side gets
        /// the request.
        /// </summary>
        static void Relay(Match match, ServerToClientMessage message)
        {
            var request = message.Request;
            foreach (var client in new[] { match.Corp, match.Runner })
            {
                message.Request = request?.Side == client.Side ? request : null;
                Send(client, message);
            }
            message.Request = request;
            if (message.MatchEndedMessage != null)
            {
                Console.WriteLine($"Match ended: {message.MatchEndedMessage.Winner} wins ({message.MatchEndedMessage.Reason})");
            }
        }

        static void Send(Client client, ServerToClientMessage message)
        {
            try
            {
                NetworkClient.WriteMessage(client.Stream, JsonConvert.SerializeObject(message));
            }
            catch (IOException)
            {
                // The client has gone; its own thread reports it.
            }
        }
    }
}
