/*
 * Exercises the client side of the game against the shipped card data. It covers a FakeHost round
 * trip of JSON requests and responses, and the conversion of a server GameStateModel into linked
 * ClientGameState objects. It also covers the AutoPass decisions for the Runner, and
 * NetworkClient's length-prefixed framing over a real loopback socket. Each test builds its own
 * host, model, request or socket; the only shared values are the static card database and the Pass
 * action. Messages travel as JSON text, so the tests deserialize what the host emits and serialize
 * their answers in the same shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Netrunner.Client;
using Netrunner.Protocol;
using Newtonsoft.Json;
using Xunit;

public class ClientTests
{
    /// <summary>
    /// One catalogue for the whole class. The conversion and AutoPass helpers pick titles from it
    /// by card type with First, so it must hold at least one card of each type they ask for, or
    /// First throws.
    /// </summary>
    static readonly CardDatabase Db = Shipped.Db;

    // Formatted as EntryPoint sends it: indented, defaults left out.
    static string ResponseJson(DecisionResponse response)
    {
        // Type carries the full runtime class name from GetType(), because the parameter's
        // declared type is only the base DecisionResponse.
        var message = new ClientToServerMessage
        {
            Response = new ClientToServerResponse { Type = response.GetType().ToString(), Response = response }
        };
        // DefaultValueHandling.Ignore leaves out every field that holds its default, so a zero,
        // false or null value is absent from the text rather than written out.
        return JsonConvert.SerializeObject(message, Formatting.Indented,
            new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore });
    }

    [Fact]
    public void FakeHost_SendsRequestAsJson_TakesResponse_SendsNextState()
    {
        // Both decks are found by file name with Single, which throws if the shipped set has none,
        // or several, of that name.
        var decks = Shipped.Decks();
        var runnerDeck = decks.RunnerDecks.Single(d => d.Filename == "DevRunnerToolbox");
        var corpDeck = decks.CorpDecks.Single(d => d.Filename == "DevCorpIceWall");
        var host = new FakeHost(runnerDeck.GetTitleList(), corpDeck.GetTitleList(), Db, false);
        host.Start();

        // Single asserts that Start queued exactly one message: the Corp's opening
        // SelectSimpleOptionRequest, with at least one game state that lists cards.
        var first = JsonConvert.DeserializeObject<ServerToClientMessage>(host.RetrieveMessages().Single());
        Assert.Equal("Netrunner.Protocol.SelectSimpleOptionRequest", first.Request.Type);
        Assert.Equal(PlayerSide.Corporation, first.Request.Side);
        Assert.NotEmpty(first.GameStates.First().Cards);

        // Answers the Corp's opening request by choosing its first option, index 0.
        host.Send(ResponseJson(new SelectSimpleOptionResponse { ChosenIndices = new List<int> { 0 } }));

        // Without a Runner mulligan the host keeps the Runner's hand: that state comes without a
        // request, and the Corp's first turn follows.
        var next = host.RetrieveMessages().Select(JsonConvert.DeserializeObject<ServerToClientMessage>).ToList();
        // Two messages come back: first a state with no request attached, then the Corp's turn
        // request.
        Assert.Equal(2, next.Count);
        Assert.Null(next[0].Request);
        Assert.Equal("Netrunner.Protocol.AvailableActionsRequest", next[1].Request.Type);
        Assert.Equal(PlayerSide.Corporation, next[1].Request.Side);
        // A further retrieval finds nothing, so no message follows the turn request until it is
        // answered.
        Assert.Empty(host.RetrieveMessages());
    }

    /// <summary>
    /// Takes the title of the catalogue's first card of the given type. The host parameter defaults
    /// to -1, which the conversion test uses for cards that hang on no other card.
    /// </summary>
    static CardInstanceModel CardModel(int id, CardType type, CardInstanceZoneType zone, int host = -1)
    {
        return new CardInstanceModel { InstanceId = id, Title = Db.GetAllCards().First(c => c.Type == type).Title, Zone = zone, HostParent = host };
    }

    [Fact]
    public void Conversion_LinksRunServerEncounterAndHosts_ListsSupersededIdsAsTheirCard()
    {
        // A minimal state. ICE 3 has two subroutines and protects the only remote server, 13.
        // Program 4 is hosted on that ICE. Id 9 has been replaced by 4, and a run on server 13 is
        // encountering card 3.
        var model = new GameStateModel
        {
            Cards = new List<CardInstanceModel>
            {
                CardModel(1, CardType.Identity, CardInstanceZoneType.CorpId),
                CardModel(2, CardType.Identity, CardInstanceZoneType.RunnerId),
                new CardInstanceModel { InstanceId = 3, Title = Db.GetAllCards().First(c => c.Type == CardType.ICE).Title,
                    Zone = CardInstanceZoneType.CorpInstalled, Subroutines = new List<string> { "a", "b" } },
                CardModel(4, CardType.Program, CardInstanceZoneType.Rig, host: 3),
                CardModel(9, CardType.Program, CardInstanceZoneType.Grip),
            },
            IdChanges = new Dictionary<int, int> { { 9, 4 } },
            CorpId = 1, RunnerId = 2, HQId = 10, RnDId = 11, ArchivesId = 12,
            RemoteIds = new List<int> { 13 },
            RemoteIce = new List<List<int>> { new List<int> { 3 } },
            RemoteInstalled = new List<List<int>> { new List<int>() },
            RunServer = 13, BreachedServer = -1, EncounteredCardId = 3,
            AllAccessedCardIds = new List<int> { 9 },
            RunState = RunState.RunnerEncountersIce, EncounterState = EncounterState.EncounteredIcePaidAbility,
        };

        // ModelToClientState turns the integer ids of the model into object references: host
        // links, the run server, the encountered card and the accessed cards.
        var state = ClientGameStateConversion.ModelToClientState(model, Db);

        // Server 13 is entry 0 of RemoteIds, so the run server is remote index 0. Its ICE list
        // holds the very object that is EncounteredCard.
        Assert.Equal(ServerType.Remote, state.RunServer.ServerType);
        Assert.Equal(0, state.RunServer.RemoteServerIndex);
        Assert.Same(state.EncounteredCard, state.RunServer.Ice.Single());
        // One flag per subroutine string of the encountered ICE, two here, none broken yet.
        Assert.Equal(new[] { false, false }, state.BrokenSubroutines);
        Assert.Same(state.EncounteredCard, state.GetCardInstanceById(4).HostParent);
        Assert.Same(state.GetCardInstanceById(4), state.EncounteredCard.HostChildren.Single());
        // IdChanges maps 9 to 4, so id 9 no longer finds a card of its own. The accessed id 9 is
        // listed as card 4 instead.
        Assert.Null(state.GetCardInstanceById(9));
        // BreachedServer is -1, so there is no BreachServer.
        Assert.Null(state.BreachServer);
        // HQ, R&D, Archives and the single remote make four servers. No card sits in the Heap
        // zone, so Heap is empty.
        Assert.Equal(4, state.Servers.Count);
        Assert.Empty(state.Heap);
        Assert.Same(state.GetCardInstanceById(4), state.AllAccessedCards.Single());
    }

    /// <summary>
    /// A state in which the Runner is waited on in a timing window. The given cards are registered
    /// by instance id so that actions can refer to them.
    /// </summary>
    static ClientGameState RunnerWindow(params ClientCardInstance[] cards)
    {
        var state = new ClientGameState { WaitReason = WaitReason.TimingWindow, WaitPlayer = PlayerSide.Runner };
        foreach (var card in cards)
        {
            state.ClientCardMap[card.InstanceId] = card;
        }
        return state;
    }

    /// <summary>
    /// AutoPass answers with this very instance, which Assert.Same checks.
    /// </summary>
    static readonly AvailableActionModel Pass = new AvailableActionModel { Type = PlayerActionType.PassPriority };

    [Fact]
    public void AutoPass_PassesEmptyWindow_PaysFromPoolBeforeTemporaryCredits()
    {
        // With default settings, a window that offers only a pass is answered with that pass.
        var settings = new AutoPassSettings();
        var passOnly = new AvailableActionsRequest { Actions = new List<AvailableActionModel> { Pass } };
        var passed = (AvailableActionsResponse)AutoPass.GetAutoResponse(new AutoPassRequest(settings, RunnerWindow(), passOnly));
        Assert.Same(Pass, passed.ChosenAction);

        // 3 credits are due, from 2 temporary credits and a pool of 5. The pool alone covers it,
        // so the single chosen source is 3 from the pool, and the temporary credits stay unused.
        var payment = new SelectCreditSourcesRequest
        {
            AmountToPay = 3,
            LegalSources = new List<CreditSource>
            {
                new CreditSource { Type = CreditSourceType.Temp, Amount = 2 },
                new CreditSource { Type = CreditSourceType.Pool, Amount = 5 },
            }
        };
        var paid = (SelectCreditSourcesResponse)AutoPass.GetAutoResponse(new AutoPassRequest(settings, RunnerWindow(), payment));
        Assert.Equal(CreditSourceType.Pool, paid.ChosenSources.Single().Type);
        Assert.Equal(3, paid.ChosenSources.Single().Amount);
    }

    [Fact]
    public void AutoPass_LeavesRunnerCardAbilityAndFullControlToPlayer()
    {
        // Card 5 is a Connection. Its Activate ability is offered beside the pass, so AutoPass
        // returns null and the decision goes to the player.
        var resource = new ClientCardInstance { InstanceId = 5, Subtypes = new List<Subtype> { Subtype.Connection } };
        var ability = new AvailableActionModel { Type = PlayerActionType.Activate, Card1Id = 5 };
        var request = new AvailableActionsRequest { Actions = new List<AvailableActionModel> { Pass, ability } };
        Assert.Null(AutoPass.GetAutoResponse(new AutoPassRequest(new AutoPassSettings(), RunnerWindow(resource), request)));

        var passOnly = new AvailableActionsRequest { Actions = new List<AvailableActionModel> { Pass } };
        // FullControlAlways sends even a pass-only window to the player.
        var fullControl = new AutoPassSettings { FullControlAlways = true };
        Assert.Null(AutoPass.GetAutoResponse(new AutoPassRequest(fullControl, RunnerWindow(), passOnly)));
    }

    /// <summary>
    /// Prefixes the payload with its length as a 4-byte big-endian integer. The length counts UTF-8
    /// bytes, not characters, so "ü" gets length 2.
    /// </summary>
    static byte[] Frame(string text)
    {
        var payload = Encoding.UTF8.GetBytes(text);
        var length = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(payload.Length));
        return length.Concat(payload).ToArray();
    }

    /// <summary>
    /// Polls every 10 ms, up to 200 times, which is about two seconds, until count messages have
    /// arrived. It returns whatever it has by then, so a short list fails the caller's Assert.Equal
    /// instead of hanging.
    /// </summary>
    static List<string> WaitForMessages(NetworkClient client, int count)
    {
        var received = new List<string>();
        for (int i = 0; i < 200 && received.Count < count; i++)
        {
            received.AddRange(client.RetrieveMessages());
            Thread.Sleep(10);
        }
        return received;
    }

    [Fact]
    public void NetworkClient_SplitsAndJoinsFramesAcrossReads()
    {
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new NetworkClient();
        var connected = new ManualResetEventSlim();
        client.Connected += connected.Set;
        client.DirectConnectNonBlocking("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        // Blocks until the client's non-blocking connect reaches the listener. The test then waits
        // for the client's own Connected event before writing.
        using var server = listener.AcceptTcpClient();
        Assert.True(connected.Wait(5000));
        var stream = server.GetStream();

        // Two messages in one write, then one message over three writes.
        stream.Write(Frame("{\n  \"a\": 1\n}").Concat(Frame("ü")).ToArray());
        // The third frame is split after 2 and after 7 bytes, once inside the 4-byte length and
        // once inside the payload. The pauses make separate reads likely.
        var third = Frame("{\"third\": true}");
        foreach (var part in new[] { third[..2], third[2..7], third[7..] })
        {
            stream.Write(part);
            stream.Flush();
            Thread.Sleep(50);
        }
        // All three messages arrive in order. The first two are separated out of one write, the
        // third is joined from three, and the non-ASCII payload decodes back.
        Assert.Equal(new[] { "{\n  \"a\": 1\n}", "ü", "{\"third\": true}" }, WaitForMessages(client, 3));

        // Indented JSON goes out whole, behind its length.
        client.Send("{\n  \"x\": 2\n}");
        // The client must write exactly the framed bytes. ReadExactly blocks until that many bytes
        // have arrived.
        var expected = Frame("{\n  \"x\": 2\n}");
        var sent = new byte[expected.Length];
        stream.ReadExactly(sent);
        Assert.Equal(expected, sent);

        client.Disconnect();
        listener.Stop();
    }

    [Fact]
    public void NetworkClient_ReportsFailedConnection()
    {
        // Opening and closing a listener yields a port that was just free and that now has nothing
        // listening.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // A refused port, and an empty address that cannot even be tried.
        foreach (var host in new[] { "127.0.0.1", "" })
        {
            var client = new NetworkClient();
            var failed = new ManualResetEventSlim();
            var connected = false;
            client.ConnectFailed += failed.Set;
            client.Connected += () => connected = true;
            client.DirectConnectNonBlocking(host, closedPort);

            // For both hosts ConnectFailed must fire within 5 seconds, and Connected must never
            // fire.
            Assert.True(failed.Wait(5000));
            Assert.False(connected);
        }
    }
}
