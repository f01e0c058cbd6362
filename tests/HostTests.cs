using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Netrunner.Ai;
using Netrunner.Client;
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class HostTests
{
    /// <summary>
    /// Job 1, the start: the host's scene runs EntryPoint, which loads the catalogue and the deck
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
        Assert.True(Player.RunUntil(thenShown), thenShown + " did not show after " + line);
    }

    static object FieldOf(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// Job 7: a button of the action list answers the mulligan; BackQuote turns the view to the
    /// Runner, whose prompt is the opponent's, and back.
    /// </summary>
    [Fact]
    public void Decisions_ActionListAnswers_BackQuoteSwitchesView()
    {
        Start(LocalGame);
        Assert.True(Player.RunUntil("Mulligan?"));
        Do("click Keep Hand", "Take an action");
        Do("key BackQuote", "Waiting for opponent to take an action");
        Do("key BackQuote", "Take an action");
        Player.Reset();
    }

    /// <summary>
    /// Job 2: over the hand limit the Corp discards by clicking a hand card: the console moves the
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
    /// Job 8: a settings dropdown writes the auto-pass settings; under full control the Corp stops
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
    /// Job 9: conceding from the settings panel ends the match for the deciding side's opponent,
    /// and leaving the game returns to the front end.
    /// </summary>
    [Fact]
    public void Concede_ShowsWinner_LeaveGameReturnsToFrontEnd()
    {
        Start();
        Assert.True(Player.RunUntil("Choose Corp deck", 200));
        foreach (var line in new[] { "click Choose Corp deck", "click Dev Corp: Ice Wall", "click Choose Runner deck", "click Dev Runner: Toolbox" })
        {
            Player.Do(line);
            Player.Frame();
        }
        Do("click Local game", "Mulligan?");
        Do("click Settings", "Concede");
        Do("click Concede", "Runner wins");
        Do("click Leave game", "Choose Corp deck");
        Assert.DoesNotContain("Runner wins", Player.Screen);
        Player.Reset();
    }

    /// <summary>
    /// Job 11: the recording of a game, written by the host, plays back with the same seed and
    /// decks to the same state.
    /// </summary>
    [Fact]
    public void Replay_RecordedGamePlaysBackToTheSameState()
    {
        var file = Path.GetTempFileName();
        var builder = Start(LocalGame.Concat(new[] { "--record", file }).ToArray());
        Assert.True(Player.RunUntil("Mulligan?"));
        Do("click Keep Hand", "Take an action");
        Do("click Draw", "LocalStatPanel/DeckText: \"23\"");
        var stack = FakeHost.Instance.GetGameSession().GameState.Stack.Select(c => c.Info.Title).ToList();
        builder.SaveRecording();

        Start("--mode", "HostServerInProcess", "--replay", file);
        Assert.True(Player.RunUntil("LocalStatPanel/DeckText: \"23\""));
        Assert.Equal(stack, FakeHost.Instance.GetGameSession().GameState.Stack.Select(c => c.Info.Title).ToList());
        Player.Reset();
        File.Delete(file);
    }

    /// <summary>
    /// Job 11: in test mode the game is played with the test generator settings' decks and written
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
    /// Job 12: the StartupMode and deck-name fields start a game with no clicks; a mode named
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
}
