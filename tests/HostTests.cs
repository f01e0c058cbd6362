using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Netrunner.Ai;
using Netrunner.Client;
using Netrunner.Protocol;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class HostTests
{
    /// <summary>
    /// The start: the host's scene runs EntryPoint, which loads the catalogue and the deck
    /// folders, and the front end's deck chooser lists every Corp deck found.
    /// </summary>
    [Fact]
    public void Start_FrontEndListsTheShippedDecks()
    {
        Player.Reset();
        var builder = new SceneBuilder();
        Player.LoadScene(builder.Build);

        Assert.True(Player.RunUntil("Choose Corp deck", 200));
        Player.Do("click Choose Corp deck");
        Player.Frame();

        var repository = (DeckRepository)typeof(EntryPoint)
            .GetField("mDeckRepository", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(builder.EntryPoint);
        Assert.NotEmpty(repository.CorpDecks);
        foreach (var deck in repository.CorpDecks)
            Assert.Contains("\"" + deck.Name + "\"", Player.Screen);
        Assert.DoesNotContain("\"" + repository.RunnerDecks[0].Name + "\"", Player.Screen);
        Player.Reset();
    }

    static readonly string[] LocalGame = { "--mode", "HostServerInProcess", "--corp", "DevCorpIceWall", "--runner", "Dev Runner: Toolbox" };

    static SceneBuilder Start(params string[] args)
    {
        Player.Reset();
        var builder = new SceneBuilder(args);
        Player.LoadScene(builder.Build);
        return builder;
    }

    static void Do(string line, string thenShown)
    {
        Player.Do(line);
        Assert.True(Player.RunUntil(thenShown), thenShown + " did not show after " + line + "\n" + Player.Screen);
    }

    static object FieldOf(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// A button of the action list answers the mulligan; BackQuote turns the view to the
    /// Runner, whose prompt is the opponent's, and back. The Corp's unrezzed ice shows the Corp its
    /// name and the Runner only its back.
    /// </summary>
    [Fact]
    public void Decisions_ActionListAnswers_BackQuoteSwitchesView()
    {
        Start(LocalGame);
        Assert.True(Player.RunUntil("Mulligan?"));
        Do("click Keep Hand", "Take an action");
        Do("toggle Show all options", "to HQ");
        var install = Regex.Match(Player.Screen, "\"(Install (.+) \\((\\d+)\\) to HQ)\"");
        var ice = install.Groups[2].Value + "(" + install.Groups[3].Value + ")";
        Do("click " + install.Groups[1].Value, "[object] Card: " + ice);
        Do("key BackQuote", "Waiting for opponent to take an action");
        Assert.Contains("[object] Card: CardBack(" + install.Groups[3].Value + ")", Player.Screen);
        Assert.DoesNotContain(ice, Player.Screen);
        Do("key BackQuote", "Take an action");
        Player.Reset();
    }

    /// <summary>
    /// Over the hand limit the Corp discards by clicking a hand card: the console moves the
    /// mouse onto it and presses, the hand's own picking answers, and the turn passes on.
    /// </summary>
    [Fact]
    public void HandLimit_CorpDiscardsByClickingHandCard()
    {
        Start(LocalGame);
        Assert.True(Player.RunUntil("Mulligan?"));
        Do("click Keep Hand", "Take an action");
        foreach (var credits in new[] { "6", "7", "8" })
        {
            Do("click Credit", "LocalStatPanel/CreditText: \"" + credits + "\"");
            Assert.True(Player.RunUntil(credits == "8" ? "Over hand limit. Discard" : "Take an action"));
        }
        var card = Regex.Match(Player.Screen, @"\[object\] (Hand: (?!CardBack).*)").Groups[1].Value;
        Do("click " + card, "Corporation discards for end of turn");
        Assert.True(Player.RunUntil("Waiting for opponent to take an action"));
        Assert.DoesNotContain(card, Player.Screen);
        Player.Reset();
    }

    /// <summary>
    /// A settings dropdown writes the auto-pass settings; under full control the Corp stops
    /// in the window after its action, which auto-pass passes otherwise, and Space passes it on to
    /// the Runner.
    /// </summary>
    [Fact]
    public void FullControl_StopsInWindowAutoPassPasses_SpacePasses()
    {
        var builder = Start(LocalGame);
        Assert.True(Player.RunUntil("Mulligan?"));
        Do("click Keep Hand", "Take an action");
        Do("click Settings", "Concede");
        Player.Do("select StopToRezBeforeAccess 0");
        Assert.Equal(StopType.Never, builder.EntryPoint.AutoPassSettings.StopToRezBeforeAccess);
        Player.Do("click Close");
        Player.Do("click Full control");
        Do("click Credit", "Activate paid abilities");
        Do("key Space", "Waiting for opponent");
        Player.Reset();
    }

    /// <summary>
    /// Deck jobs in the deck manager: a deck is created, chosen and edited in the editor and saved
    /// to the deck folder, a new repository reads it back and the choice is the edited deck;
    /// deleting removes the file and the choice, and a generated
    /// deck is selected and shown, its cards without rules marked, so no game starts with it.
    /// </summary>
    [Fact]
    public void DeckManager_CreateEditDeleteAndGenerate()
    {
        var folder = Path.Combine(Application.streamingAssetsPath, "Decks", "Corp");
        var file = Path.Combine(folder, "Test Walls.txt");
        try
        {
            var builder = Start();
            Assert.True(Player.RunUntil("Manage decks", 200));
            Do("click Manage decks", "Create");
            Do("click Create", "Select an Identity");
            Do("click Dev Corp: Baseline Systems", "Available Cards");
            Player.Do("type Name Test Walls");
            foreach (var line in Enumerable.Repeat(new[] { "click Echo", "click Dev Agenda" }, 8).SelectMany(l => l))
            {
                Player.Do(line);
                Player.Frame();
            }
            Do("click Save", "DeckWidget(Clone) \"Test Walls\"");
            Do("click Back", "Choose Corp deck");
            Do("click Choose Corp deck", "Test Walls");
            Do("click Test Walls", "Corp: Test Walls");
            Do("click Manage decks", "Create");
            Do("click Test Walls", "Edit");
            Do("click Edit", "8 Echo");
            Player.Do("click Anvil");
            Player.Frame();
            Do("click Save", "DeckWidget(Clone) \"Test Walls\"");

            var repository = new DeckRepository(Shipped.Db);
            repository.ScanForDecksInPaths(new[] { folder });
            var saved = repository.CorpDecks.Single(d => d.Filename == "Test Walls");
            Assert.Equal("Dev Corp: Baseline Systems", saved.Identity.Title);
            Assert.Equal(new[] { "Anvil", "Dev Agenda", "Echo" }, saved.NonIdCards.Select(c => c.Title).Distinct().OrderBy(t => t));
            Assert.Equal(17, saved.NonIdCards.Count);
            Do("click Back", "Corp: Test Walls");
            Assert.Contains("Anvil", ((FrontEndController)FieldOf(builder.EntryPoint, "mFrontEndUI")).CorpDeck.NonIdCards.Select(c => c.Title));

            Do("click Manage decks", "Create");
            Do("click Test Walls", "Delete");
            Do("click Delete", "Are you sure");
            Player.Do("click Confirm");
            Player.Frame();
            Assert.False(File.Exists(file));
            Assert.DoesNotContain("Test Walls", Player.Screen);
            Do("click Back", "Corp: (pick a deck)");
            Assert.Contains("\"Local game\" (disabled)", Player.Screen);

            Do("click Manage decks", "Create");

            Do("click Generate Corp deck", "Corp: Randomly Generated Corp Deck [Unsupported]");
            Assert.Contains("\"Local game\" (disabled)", Player.Screen);
        }
        finally
        {
            File.Delete(file);
            Player.Reset();
        }
    }

    /// <summary>
    /// Deck import: the dialog fetches a decklist by its URL from the decklist API (the stand-in,
    /// through the address setting), marks a card without rules as unsupported and saves the deck;
    /// an unknown id shows "Deck not found".
    /// </summary>
    [Fact]
    public void Import_FetchesDecklistByUrl_MarksUnsupportedCards_UnknownIdIsNotFound()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var address = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        new System.Threading.Thread(() => DeckApi.Main(new[] { address + "/" })) { IsBackground = true }.Start();
        var file = Path.Combine(Application.streamingAssetsPath, "Decks", "Corp", "5e2d8f41-7a3c-4b96-8d10-c4f7a9e2b356.txt");
        try
        {
            Start("--decklist-api", address);
            Assert.True(Player.RunUntil("Manage decks", 200));
            Do("click Manage decks", "Import");
            Do("click BottomBar_Manage/ImportButton", "Url");
            // Save shows only once a deck has been imported.
            Assert.DoesNotContain("SaveButton", Player.Screen);
            Player.Do("type Url https://decks.example/en/decklist/5e2d8f41-7a3c-4b96-8d10-c4f7a9e2b356/funded-walls");
            Player.Frame();
            Do("click ImportDialog/ImportButton", "3 Hedge Fund [Unsupported]");
            Player.Frame();
            Assert.Contains("9 Dev Agenda\\n", Player.Screen);
            Do("click SaveButton", "\"Dev Corp: Funded Walls\" [Unsupported]");
            Assert.True(File.Exists(file));

            Do("click BottomBar_Manage/ImportButton", "Url");
            Player.Do("type Url https://decks.example/en/decklist/11111111-2222-3333-4444-555555555555");
            Player.Frame();
            Do("click ImportDialog/ImportButton", "Deck not found");
        }
        finally
        {
            File.Delete(file);
            Player.Reset();
        }
    }

    /// <summary>
    /// In a game the AIs play, conceding ends the match for the other side, and
    /// leaving the game returns to the front end and saves the game's recording; started with that
    /// replay's name, the game plays back with the same seed and decks to the same state. The
    /// Corp's ice adds subroutines at run time, as it does in the AIs' copies of the game.
    /// </summary>
    [Fact]
    public void ConcedeAndLeave_SavesReplayOfAnAiGame_ThatPlaysBackToTheSameState()
    {
        var folder = Path.Combine(Application.persistentDataPath, "Replays");
        var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        var deck = Path.Combine(Application.streamingAssetsPath, "Decks", "Corp", "Test Envelopments.txt");
        File.WriteAllText(deck, "$Test Envelopments\nDev Corp: Baseline Systems\n18 Envelopment\n6 Dev Agenda\n");
        string file = null;
        try
        {
            Start("--mode", "HeadToHeadAis", "--corp", "Test Envelopments", "--runner", "Dev Runner: Toolbox");
            Assert.True(Player.RunUntil("LocalStatPanel"));
            var state = FakeHost.Instance.GetGameSession().GameState;
            for (int i = 0; i < 6000 && state.TurnNumber < 4; i++)
                Player.RunUntil("\u0000", 1);
            Do("click Settings", "Concede");
            Do("click Concede", " wins\"");
            var left = Fingerprint(state);
            Do("click Leave game", "Choose Corp deck");
            file = Assert.Single(Directory.GetFiles(folder).Except(before));

            var builder = Start("--mode", "HostServerInProcess", "--replay", Path.GetFileNameWithoutExtension(file));
            for (int i = 0; i < 6000 && builder.EntryPoint.ReplayToPlayBack?.ResponseStrings.Any() != false; i++)
                Player.Frame();
            Assert.Equal(left, Fingerprint(FakeHost.Instance.GetGameSession().GameState));

            Start("--mode", "HostServerInProcess", "--replay", "no-such-name");
            Assert.True(Player.RunUntil("Error: No replay named \"no-such-name\"", 200));
        }
        finally
        {
            File.Delete(deck);
            if (file != null)
                File.Delete(file);
            Player.Reset();
        }
    }

    // Every card's id and zone, and the stack's order: a game played on with other ids differs.
    static string Fingerprint(Netrunner.Engine.CGameState state) =>
        state.TurnNumber + " " + string.Join(",", state.AllCardInstances.Select(c => c.InstanceID + ":" + c.Zone)) + " " +
        string.Join(",", state.Stack.Select(c => c.Info.Title));

    /// <summary>
    /// In test mode the game is played with the test generator settings' decks and written
    /// out as test code.
    /// </summary>
    [Fact]
    public void TestMode_PlaysSettingsDecks_WritesTestCode()
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Start("--mode", "HostServerInProcess", "--test-mode", "true",
                "--test-corp", "Dev Corp: Baseline Systems\n" + string.Join("\n", Enumerable.Repeat("Echo", 30)),
                "--test-runner", "Dev Runner: Baseline\n" + string.Join("\n", Enumerable.Repeat("Pennyshaver", 30)));
            Assert.True(Player.RunUntil("Mulligan?"));
            Do("click Keep Hand", "Take an action");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal(30, FakeHost.Instance.GetGameSession().CorpDeckList.Count(t => t == "Echo"));
        Assert.Contains("[Test] session.StartGame(true);", output.ToString());
        Assert.Contains("[Test] session.SubmitResponse(JsonConvert.DeserializeObject<Netrunner.Protocol.SelectSimpleOptionResponse>", output.ToString());
        Player.Reset();
    }

    /// <summary>
    /// The StartupMode and deck-name fields start a game with no clicks; a mode named
    /// after the AI's side makes the human the other side.
    /// </summary>
    [Fact]
    public void StartupMode_StartsGameAgainstNamedAiWithoutClicks()
    {
        var builder = Start("--mode", "HostServerWithRunnerAI", "--corp", "DevCorpIceWall", "--runner", "Dev Runner: Toolbox");
        Assert.True(Player.RunUntil("Mulligan?"));
        Assert.NotNull(FieldOf(builder.EntryPoint, "mRunnerAI"));
        Assert.Null(FieldOf(builder.EntryPoint, "mCorpAI"));
        Player.Reset();
    }

    /// <summary>
    /// Starts the stand-in server on a free localhost port; the caller kills it.
    /// </summary>
    static Process StartServer(out int port)
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var server = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "GameServer.dll"), "127.0.0.1", port.ToString() })
        {
            RedirectStandardOutput = true
        });
        AwaitLog(server, "Listening");
        return server;
    }

    static void AwaitLog(Process server, string text)
    {
        string line;
        do
            line = server.StandardOutput.ReadLine();
        while (line != null && !line.Contains(text));
        Assert.NotNull(line);
    }

    /// <summary>
    /// The other player: a NetworkClient that sends one matchmaking message once the server has
    /// greeted it, and keeps every message it receives.
    /// </summary>
    class Peer
    {
        readonly NetworkClient mClient = new NetworkClient();
        readonly List<ServerToClientMessage> mReceived = new List<ServerToClientMessage>();

        public Peer(int port, ClientToServerMessage request)
        {
            mClient.DirectConnectNonBlocking("127.0.0.1", port);
            Assert.Equal("0.4", Await(m => m.ConnectionInfoMsg).ServerVersion);
            Send(request);
        }

        public void Send(ClientToServerMessage message) => mClient.Send(JsonConvert.SerializeObject(message, Formatting.Indented));

        public T Await<T>(Func<ServerToClientMessage, T> pick) where T : class
        {
            for (int i = 0; i < 1000; i++)
            {
                mReceived.AddRange(mClient.RetrieveMessages().Select(JsonConvert.DeserializeObject<ServerToClientMessage>));
                var found = mReceived.Select(pick).FirstOrDefault(x => x != null);
                if (found != null)
                    return found;
                Player.Frame();
                System.Threading.Thread.Sleep(10);
            }
            throw new TimeoutException();
        }
    }

    static string[] Titles(string deckName) =>
        Shipped.Decks().CorpDecks.Concat(Shipped.Decks().RunnerDecks).Single(d => d.Name == deckName).GetTitleList().ToArray();

    /// <summary>
    /// The game connects to the server and waits; a second client's request pairs them, the
    /// first as the Corp. The game's Corp gets the mulligan, and keeping it hands the Runner its own.
    /// </summary>
    [Fact]
    public void RemoteMatch_PairsTwoClientsAsCorpAndRunner_EachGetsItsFirstDecision()
    {
        using var server = StartServer(out int port);
        try
        {
            Start("--mode", "ConnectToLocalServer", "--port", port.ToString(), "--corp", "DevCorpIceWall", "--runner", "Dev Runner: Toolbox");
            Assert.True(Player.RunUntil("Waiting for a match"));
            AwaitLog(server, "waits for a match");
            var runner = new Peer(port, new ClientToServerMessage
            {
                RequestMatchMsg = new RequestMatchMessage { CorpDeckList = Titles("Dev Corp: Ice Wall"), RunnerDeckList = Titles("Dev Runner: Toolbox") }
            });
            Assert.Equal(PlayerSide.Runner, runner.Await(m => m.MatchCreatedMsg).AssignedSide);
            Assert.True(Player.RunUntil("Mulligan?"));
            Player.Do("click Keep Hand");
            Assert.Equal(PlayerSide.Runner, runner.Await(m => m.Request).Side);
        }
        finally
        {
            server.Kill();
            Player.Reset();
        }
    }

    /// <summary>
    /// A client hosts a friend match and gets its code; the game joining with a wrong code
    /// shows the server's error, and with the code it is matched as the Runner, while the host
    /// gets the Corp's first decision.
    /// </summary>
    [Fact]
    public void FriendMatch_JoinedWithTheHostsCode_AWrongCodeShowsTheServersError()
    {
        using var server = StartServer(out int port);
        try
        {
            var host = new Peer(port, new ClientToServerMessage
            {
                RequestFriendMatchMsg = new RequestFriendMatchMessage { CorpDeckList = Titles("Dev Corp: Ice Wall"), RunnerDeckList = Titles("Dev Runner: Toolbox") }
            });
            var code = host.Await(m => m.FriendMatchWaitingMessage).FriendMatchCode;
            Start();
            Assert.True(Player.RunUntil("Choose Corp deck", 200));
            foreach (var line in new[] { "click Choose Corp deck", "click Dev Corp: Ice Wall", "click Choose Runner deck", "click Dev Runner: Toolbox", "type Port " + port, "type FriendCode WRONG" })
            {
                Player.Do(line);
                Player.Frame();
            }
            Do("click Join friend game", "Error: No friend match with code 'WRONG'");
            Assert.Contains("\"Join friend game\"\n", Player.Screen + "\n"); // enabled again
            Player.Do("type FriendCode " + code);
            Player.Frame();
            Player.Do("click Join friend game");
            Assert.Equal(PlayerSide.Corporation, host.Await(m => m.Request).Side);
            Assert.True(Player.RunUntil("Waiting for opponent to mulligan"), Player.Screen);
        }
        finally
        {
            server.Kill();
            Player.Reset();
        }
    }
}
