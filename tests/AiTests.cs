/*
 * Checks the AI strategies against a real local game. Most tests build a game from the first
 * shipped Runner and Corp decks through a FakeHost. The play test reads each decision request back
 * from the host's JSON messages and hands it to the deciding side's AsyncAi. It waits for that
 * AI's answer and sends the answer back as JSON, until no request is left. The other tests call a
 * strategy's GetResponse on hand-built requests and check the choice against the request's bounds.
 * They also test the weighted search directly and check that the knowledge stream follows a card
 * moved within R&D.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Netrunner.Ai;
using Netrunner.Client;
using Netrunner.Engine;
using Netrunner.Protocol;
using Newtonsoft.Json;
using Xunit;

public class AiTests
{
    static readonly CardDatabase Db = Shipped.Db;

    static FakeHost StartLocalGame()
    {
        var decks = Shipped.Decks();
        var host = new FakeHost(decks.RunnerDecks.First().GetTitleList(), decks.CorpDecks.First().GetTitleList(), Db, true);
        // The host is started before the first read, so the opening request is already among its
        // messages.
        host.Start();
        return host;
    }

    // As EntryPoint does: the AI gets the request read back from the host's message, and its
    // answer goes back as the JSON text the client sends.
    static DecisionRequest ReadRequest(FakeHost host)
    {
        DecisionRequest request = null;
        // Of all messages queued since the last read, only the last one carrying a request is
        // kept. If none carries one, the method returns null, which is what ends the play loop.
        foreach (var message in host.RetrieveMessages().Select(JsonConvert.DeserializeObject<ServerToClientMessage>))
        {
            if (message.Request != null)
            {
                // The payload is deserialized untyped, so it is re-serialized and read again as
                // the concrete class. That class is found by the type name the message carries, in
                // the assembly that defines DecisionRequest.
                request = (DecisionRequest)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(message.Request.Request), typeof(DecisionRequest).Assembly.GetType(message.Request.Type));
            }
        }
        return request;
    }

    static void Send(FakeHost host, DecisionResponse response)
    {
        var message = new ClientToServerMessage { Response = new ClientToServerResponse { Type = response.GetType().ToString(), Response = response } };
        // DefaultValueHandling.Ignore drops fields left at their default values from the JSON
        // text.
        host.Send(JsonConvert.SerializeObject(message, Formatting.Indented, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }));
    }

    [Fact]
    public void AiAgainstAi_PlaysToAWinner()
    {
        var host = StartLocalGame();
        var state = host.GetGameSession().GameState;
        var corp = new AsyncAi(new CorpStrategy(Db, state));
        var runner = new AsyncAi(new RunnerStrategy(Db, state));
        // Each pass re-reads the host, so the loop runs until a read finds no pending request.
        for (var request = ReadRequest(host); request != null; request = ReadRequest(host))
        {
            // Both AIs share one game state; the request's deciding player alone picks which one
            // answers.
            var ai = request.DecidingPlayer == PlayerSide.Corporation ? corp : runner;
            ai.StartThinking(request);
            while (!ai.IsDone()) Thread.Sleep(1);
            Send(host, ai.CalculatedResponse);
        }

        Assert.Equal(MatchState.Ended, state.MatchState);
        // A finished game must name a reason, and that reason must not be a draw.
        Assert.NotEqual(MatchEndReason.None, state.MatchEndReason);
        Assert.NotEqual(MatchEndReason.Draw, state.MatchEndReason);
    }

    [Fact]
    public void CorpRandomBreak_NeverTakesMoreThanMaxBreaksFromSet()
    {
        var host = StartLocalGame();
        var corp = new CorpStrategy(Db, host.GetGameSession().GameState);
        var request = new SelectSubroutinesRequest
        {
            DecidingPlayer = PlayerSide.Corporation,
            Cards = new List<int> { 7 },
            OptionsPerCard = new List<List<int>> { new List<int> { 0, 1, 2, 3 } },
            Minimum = 0,
            Maximum = 4,
            MaxBreakSet = new List<int> { 0, 1 },
            MaxBreaksFromSet = 1
        };

        // The choice is random, so it is repeated 200 times. No draw may take both of indices 0
        // and 1 from MaxBreakSet.
        for (int i = 0; i < 200; i++)
        {
            var response = (SelectSubroutinesResponse)corp.GetResponse(request);
            Assert.True(response.ChosenIndices.Count(index => request.MaxBreakSet.Contains(index)) <= 1);
        }
    }

    [Fact]
    public void RandomWeightedChoice_FindsTheFittingSelectionWhenTheDrawSkipsPastIt()
    {
        var host = StartLocalGame();
        var state = host.GetGameSession().GameState;
        // A sum of exactly 4 from weights 3, 2, 2: once the 3 is drawn, both 2s would pass 4.
        var request = new ChooseCardsRequest { OptionIds = new List<int> { 1, 2, 3 }, MaxToChoose = 3, Constraints = new List<WeightedConstraint> { new WeightedConstraint { Category = "Test", MinimumSum = 4, MaximumSum = 4, Weights = new List<int> { 3, 2, 2 } } } };
        for (int i = 0; i < 30; i++)
        {
            request.DecidingPlayer = PlayerSide.Corporation;
            // The only fitting subset is ids 2 and 3 (2 + 2 = 4), and the result is sorted before
            // comparing. Fresh strategies of both sides are checked on every pass.
            Assert.Equal(new List<int> { 2, 3 }, ((ChooseCardsResponse)new CorpStrategy(Db, state).GetResponse(request)).ChosenCards.OrderBy(id => id));
            request.DecidingPlayer = PlayerSide.Runner;
            Assert.Equal(new List<int> { 2, 3 }, ((ChooseCardsResponse)new RunnerStrategy(Db, state).GetResponse(request)).ChosenCards.OrderBy(id => id));
        }
    }

    [Fact]
    public void RunnerServerChoice_StaysInsideTheOfferedServers()
    {
        var host = StartLocalGame();
        var state = host.GetGameSession().GameState;
        var runner = new RunnerStrategy(Db, state);
        // The best scanned server is not among the options.
        runner.GetCardStrategyHints().ServerList[state.HQ] = new StrategyServerCache { Potential = 5 };
        runner.GetCardStrategyHints().ServerList[state.RnD] = new StrategyServerCache { Potential = 1 };
        // Only R&D and Archives are offered; Archives has no hint entry at all.
        var request = new SelectServerRequest { DecidingPlayer = PlayerSide.Runner, OptionIds = new List<int> { state.RnD.InstanceID, state.Archives.InstanceID } };

        var response = (SelectServerResponse)runner.GetResponse(request);

        Assert.Equal(state.RnD.InstanceID, response.Choice);
    }

    [Fact]
    public void SearchCardCombinations_StayWithinTheRequestBounds()
    {
        // Weights 5, 2, 2 for a sum of 3 to 4: the heavy card alone is over the maximum.
        var weighted = WeightAlgorithms.MinimalCombinations(3, 4, new List<int> { 1, 2, 3 }, new List<int> { 5, 2, 2 });
        // Sums must fall between 3 and 4 inclusive. Weight 5 is over 4 alone, a single 2 is under
        // 3, and 5 + 2 = 7 is over 4. So ids 2 and 3 must form the single result.
        Assert.Equal(new List<int> { 2, 3 }, Assert.Single(weighted));
        // With both bounds at zero, exactly one combination is found: the empty one.
        Assert.Empty(Assert.Single(WeightAlgorithms.UnweightedCombinations(0, 0, new List<int> { 1, 2 })));
    }

    [Fact]
    public void Knowledge_FollowsASlotMovedInsideOneZone_AndSumsTypes()
    {
        var host = StartLocalGame();
        var state = host.GetGameSession().GameState;
        var knowledge = new AiKnowledgeStream(state);
        var deck = state.RnD.Deck;
        var card = deck[3];
        // Only the card in slot 3 of R&D is reported as seen.
        knowledge.CardSeen(card, CardInstanceZoneType.RnD, state.RnD, 3);
        Assert.False(knowledge.IsCardKnown(deck[0]));

        // The seen card goes to the top of R&D, as the engine reports it after moving it.
        deck.RemoveAt(3);
        deck.Insert(0, card);
        // The move is reported from slot 3 to slot 0 of the same R&D server.
        knowledge.CardMoved(card, card, CardInstanceZoneType.RnD, CardInstanceZoneType.RnD, 3, state.RnD, 0, state.RnD, null);

        Assert.True(knowledge.IsCardKnown(deck[0]));
        Assert.False(knowledge.IsCardKnown(deck[1]));
        // Slot 3 now holds the card that was in slot 2, so knowledge must not stay tied to the old
        // slot number.
        Assert.False(knowledge.IsCardKnown(deck[3]));
        // An unknown card's chances over all card types add up to one.
        Assert.InRange(knowledge.GetCardTypeProbabilities(deck[5]).Values.Sum(), 0.95f, 1.05f);
    }
}
