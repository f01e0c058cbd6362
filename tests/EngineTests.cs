/*
 * Drives a seeded game through the engine's request and response loop: each step reads
 * GetCurrentRequest and answers it with SubmitResponse. The helpers build on one another: Act
 * finds an offered action through FindAction, Click first passes windows with PassToClick, and
 * RunHq plays a whole run on top of Click. Every test starts with StartGame and answers the Corp's
 * mulligan and then the Runner's with Keep before any click. The tests check the turn sequence and
 * an HQ run, and the priority rules of a PaidAbilityWindow and a ReactionWindow built on their
 * own. They also check that a session made by CreateCopy plays on apart from the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;
using Xunit;

public class EngineTests
{
    /// <summary>
    /// One card database, shared by every session these tests start.
    /// </summary>
    static readonly CardDatabase Db = Shipped.Db;

    // The shipped decks, with a fixed seed so the shuffles are the same on every run.
    static GameSession StartGame()
    {
        var decks = Shipped.Decks();
        var session = new GameSession(decks.RunnerDecks.First().GetTitleList(), decks.CorpDecks.First().GetTitleList(), Db);
        // The seed is set on the session, on the game state and as a new Random, so the shuffles
        // done in StartGame(true) repeat on every run.
        session.RandomSeed = 7;
        session.GameState.RandomSeed = 7;
        session.GameState.RNG = new Random(7);
        session.StartGame(true);
        return session;
    }

    /// <summary>
    /// Fails unless the engine is asking for an action, and returns null when no action of that
    /// type is offered. A serverId of -1 matches an action on any server.
    /// </summary>
    static AvailableActionModel FindAction(GameSession session, PlayerActionType type, int serverId = -1)
    {
        var request = Assert.IsType<AvailableActionsRequest>(session.GetCurrentRequest());
        return request.Actions.FirstOrDefault(a => a.Type == type && (serverId == -1 || a.ServerId == serverId));
    }

    static void Act(GameSession session, PlayerActionType type, int serverId = -1)
    {
        var action = FindAction(session, type, serverId);
        // On failure the message names the wait state and every offered action type, which shows
        // where the flow stopped.
        Assert.True(action != null, type + " not offered at " + session.TimingEngine.GetWaitState() + ": " + string.Join(", ", ((AvailableActionsRequest)session.GetCurrentRequest()).Actions.Select(a => a.Type)));
        session.SubmitResponse(new AvailableActionsResponse { ChosenAction = action });
    }

    /// <summary>
    /// Answers the mulligan prompt with one option index; the first test uses index 1 to take a
    /// mulligan.
    /// </summary>
    static void Keep(GameSession session, int choice = 0)
    {
        Assert.IsType<SelectSimpleOptionRequest>(session.GetCurrentRequest());
        session.SubmitResponse(new SelectSimpleOptionResponse { ChosenIndices = new List<int> { choice } });
    }

    // Passes every timing window, and discards down to hand size, until the given side is asked
    // to spend a click.
    static void PassToClick(GameSession session, PlayerSide side)
    {
        // Each pass moves on by at most one window or prompt, so 20 steps bound the search and
        // stop an endless loop.
        for (int i = 0; i < 20; i++)
        {
            var wait = session.TimingEngine.GetWaitState();
            if (wait.Reason == WaitReason.Click && wait.Player == side)
                return;
            if (session.GetCurrentRequest() is ChooseCardsRequest discard)
                session.SubmitResponse(new ChooseCardsResponse { ChosenCards = discard.OptionIds.Take(discard.MinToChoose).ToList() });
            else
                Act(session, PlayerActionType.PassPriority);
        }
        Assert.Fail("never reached a click for " + side);
    }

    // Each action is followed by a paid ability window, so every click first passes to it.
    static void Click(GameSession session, PlayerSide side, PlayerActionType type, int serverId = -1)
    {
        PassToClick(session, side);
        Act(session, type, serverId);
    }

    [Fact]
    public void Game_StartsMulligansAndPlaysTurnsWithClicksAndARun()
    {
        var session = StartGame();
        var state = session.GameState;
        // The stack size is kept so the check after the mulligan can show the old hand went back
        // into the stack.
        int stack = state.Stack.Count;
        Assert.Equal(PlayerSide.Corporation, session.GetCurrentRequest().DecidingPlayer);
        Keep(session);
        Assert.Equal(PlayerSide.Runner, session.GetCurrentRequest().DecidingPlayer);
        var firstHand = state.Grip.ToList();
        Keep(session, 1); // the Runner takes a mulligan: a new hand of five
        Assert.Equal(5, state.Grip.Count);
        Assert.Equal(stack, state.Stack.Count);
        Assert.NotEqual(firstHand, state.Grip);

        PassToClick(session, PlayerSide.Corporation);
        Assert.Equal(6, state.HQ.Hand.Count); // mandatory draw
        // The Runner, who cannot see HQ, is shown a card's place there instead of its title.
        Assert.Equal("HQ card 1", state.HQ.Hand[0].GetDisplayedNameForPlayer(PlayerSide.Runner));
        Assert.Equal(state.HQ.Hand[0].Info.Title, state.HQ.Hand[0].GetDisplayedNameForPlayer(PlayerSide.Corporation));
        // Two credit clicks and one draw: credits go up by 2, and the hand goes from 6 to 7.
        int corpCredits = state.CorpCredits;
        Click(session, PlayerSide.Corporation, PlayerActionType.ClickForCredit);
        Click(session, PlayerSide.Corporation, PlayerActionType.ClickForCredit);
        Click(session, PlayerSide.Corporation, PlayerActionType.ClickToDraw);
        Assert.Equal(corpCredits + 2, state.CorpCredits);
        Assert.Equal(7, state.HQ.Hand.Count);

        PassToClick(session, PlayerSide.Runner);
        Assert.Equal(5, state.HQ.Hand.Count); // discarded down to hand size
        int runnerCredits = state.RunnerCredits;
        Click(session, PlayerSide.Runner, PlayerActionType.ClickForCredit);
        Click(session, PlayerSide.Runner, PlayerActionType.ClickToDraw);
        // The Runner clicked once for a credit and once to draw, so the grip goes from 5 to 6 and
        // credits rise by 1.
        Assert.Equal(runnerCredits + 1, state.RunnerCredits);
        Assert.Equal(6, state.Grip.Count);

        var steps = new List<RunState>();
        Assert.NotNull(RunHq(session, steps));
        // Distinct collapses repeated polls of one state, so this checks the order of the run's
        // steps, not how many times each was seen.
        Assert.Equal(new[] { RunState.Movement_PaidAbility1, RunState.Movement_JackOut, RunState.Movement_PaidAbility2, RunState.Success_Breach },
            steps.Distinct().ToArray());
        Assert.Equal(RunSuccessState.Successful, state.TurnHistory.Where<RunEndRecord>(r => true).Single().SuccessState);
        // Credit, draw and run used three of the Runner's four clicks.
        Assert.Equal(1, state.GetRemainingClicks(PlayerSide.Runner));
        Click(session, PlayerSide.Runner, PlayerActionType.ClickForCredit);
        PassToClick(session, PlayerSide.Corporation);
        // The Runner's last click ends its turn, so the Corp opens turn 3 with its three clicks.
        Assert.Equal(3, state.TurnNumber);
        Assert.Equal(3, state.GetRemainingClicks(PlayerSide.Corporation));
    }

    // Runs HQ (no ice), continues at the jack-out decision and accesses one card, stealing it if
    // it is an agenda. Returns the accessed card; the run steps seen on the way go to steps.
    static CardInstance RunHq(GameSession session, List<RunState> steps = null)
    {
        CardInstance accessed = null;
        // The run targets HQ by its InstanceID, passed as the action's server id.
        Click(session, PlayerSide.Runner, PlayerActionType.Run, session.GameState.HQ.InstanceID);
        // Stops when the run state returns to None. The 30-step cap turns a run that never ends
        // into the assertion failure below.
        for (int i = 0; i < 30 && session.TimingEngine.GetRunState() != RunState.None; i++)
        {
            steps?.Add(session.TimingEngine.GetRunState());
            var request = session.GetCurrentRequest();
            // Continues at the jack-out decision and picks the next HQ card when asked, so the run
            // goes on to access.
            if (request is JackOutOrContinueDecisionRequest)
                session.SubmitResponse(new JackOutOrContinueDecisionResponse { Choice = JackOutDecision.Continue });
            else if (request is ChooseNextAccessRequest)
                session.SubmitResponse(new ChooseNextAccessResponse { ChoiceType = NextAccessChoiceType.NextHQ });
            else if (session.TimingEngine.GetWaitState().Reason == WaitReason.AccessAction)
            {
                accessed = session.GameState.AccessedCard;
                Assert.Equal(CardInstanceZoneType.HQ, accessed.Zone);
                // Steals when the engine offers it, which the header ties to agendas, and
                // otherwise returns the card to HQ.
                Act(session, FindAction(session, PlayerActionType.StealAccessedCard) != null ? PlayerActionType.StealAccessedCard : PlayerActionType.ReturnAccessedCard);
            }
            else
                Act(session, PlayerActionType.PassPriority);
        }
        Assert.Equal(RunState.None, session.TimingEngine.GetRunState());
        // Null when the run ended without reaching an access action.
        return accessed;
    }

    [Fact]
    public void PaidAbilityWindow_ActivePlayerThenOpponentPass_ClosesTheWindow()
    {
        var session = StartGame();
        Keep(session);
        Keep(session);
        // The first window of the Corp's turn: the active player holds priority first.
        Assert.Equal(WaitReason.TimingWindow, session.TimingEngine.GetWaitState().Reason);
        Assert.Equal(PlayerSide.Corporation, session.TimingEngine.GetWaitState().Player);
        // The active player holds priority first, with the window open.
        Assert.Equal(PriorityState.ActiveOpen, session.TimingEngine.GetPriorityState());
        Assert.Equal(5, session.GameState.HQ.Hand.Count);
        Act(session, PlayerActionType.PassPriority);
        Assert.Equal(PlayerSide.Runner, session.TimingEngine.GetWaitState().Player);
        Assert.Equal(PriorityState.InactiveClosed, session.TimingEngine.GetPriorityState());
        Act(session, PlayerActionType.PassPriority);
        // Both passed: the window closed, the turn went on to the draw and its next window.
        Assert.Equal(6, session.GameState.HQ.Hand.Count);
        Assert.Equal(PlayerSide.Corporation, session.TimingEngine.GetWaitState().Player);
        Assert.Equal(PriorityState.ActiveOpen, session.TimingEngine.GetPriorityState());

        // Something done by the player holding priority reopens the window for the opponent.
        var window = new PaidAbilityWindow { NeedsCheckpoint = false, State = PriorityState.InactiveClosed };
        window.RefreshTimingWindow();
        Assert.Equal(PriorityState.InactiveOpen, window.State);
        window.PassPriority();
        // After the pass, Step hands priority back to the active player, and the window stays
        // closed.
        window.Step();
        Assert.Equal(PriorityState.ActiveClosed, window.State);
        window.PassPriority();
        // A pass with the window closed sets the destination to None, which the test reads as the
        // window closing.
        Assert.Equal(PriorityState.None, window.DestinationState);
    }

    [Fact]
    public void ReactionWindow_PassingDeclinesTheRemainingTriggers_AndInactiveTriggersAreDropped()
    {
        var session = StartGame();
        var state = session.GameState;
        var ice = state.AllCardInstances.First(c => c.CardRules is Netrunner.Cards.Envelopment);
        var program = state.AllCardInstances.First(c => c.CardRules is Netrunner.Cards.Endurance);
        // Puts the ice into the HQ server's installed zone at index 0 and rezzes it, so its
        // trigger counts as active. The Runner's program is left where it is.
        session.RulesInterface.MOVE_CARD_INTERNAL(ice, CardInstanceZoneType.CorpInstalled, state.HQ, 0, null, false);
        session.RulesInterface.RezCard(ice);
        // Each activation uses the card's first triggered ability, with the given side as its
        // controller.
        AbilityActivation Trigger(CardInstance card, PlayerSide controller) => new AbilityActivation
        {
            Ability = card.CardRules.GetTriggeredAbilities().First(),
            Data = new AbilityInvocationData(state, session.TimingEngine) { SourceCard = card },
            Controller = controller,
        };
        var corpFirst = Trigger(ice, PlayerSide.Corporation);
        var corpSecond = Trigger(ice, PlayerSide.Corporation);
        var runnerInactive = Trigger(program, PlayerSide.Runner); // Endurance is not installed
        var window = new ReactionWindow(PlayerSide.Corporation, new List<AbilityActivation> { corpFirst, corpSecond, runnerInactive })
        {
            GameSessionForDiagnostics = session
        };

        // The Corp holds priority first, so only its own two activations can be used; the Runner's
        // is not listed.
        Assert.Equal(new[] { corpFirst, corpSecond }, window.GetActivatableInstancesForPriorityPlayer());
        window.RemoveInstance(corpFirst);
        // Removing the first activation stands for having used it. Passing then declines the
        // Corp's other activation and gives priority to the Runner.
        window.PassPriority();
        Assert.DoesNotContain(corpSecond, window.GetAllInstances());
        Assert.Equal(PlayerSide.Runner, window.GetPriorityPlayer());
        Assert.Equal(new[] { runnerInactive }, window.GetActivatableInstancesForPriorityPlayer());

        // The Runner's trigger comes from a card that is not installed, so it is dropped. With
        // nothing left, no player holds priority.
        window.DestroyTriggersFromInactiveAbilities();
        Assert.Empty(window.GetAllInstances());
        Assert.Equal(PlayerSide.None, window.GetPriorityPlayer());
    }

    [Fact]
    public void CreateCopy_ContinuesTheSameGameIndependently()
    {
        var session = StartGame();
        Keep(session);
        Keep(session);
        PassToClick(session, PlayerSide.Corporation);
        // Copied at the Corp's first click, after the mandatory draw was recorded in the turn
        // history.
        var copy = session.CreateCopy();

        Assert.Equal(session.GameState.HQ.Hand.Select(c => c.InstanceID), copy.GameState.HQ.Hand.Select(c => c.InstanceID));
        // The cards keep their ids but are new objects. Their server references point at the
        // copy's HQ, so nothing links back to the original.
        Assert.NotSame(session.GameState.HQ.Hand[0], copy.GameState.HQ.Hand[0]);
        Assert.Same(copy.GameState.HQ, copy.GameState.HQ.Hand[0].Server);
        // The turn's history (the mandatory draw) points at the copy's cards, not the original's.
        var draw = copy.GameState.TurnHistory.Where<CardDrawRecord>(r => true).Single();
        Assert.Contains(draw.Card, copy.GameState.AllCardInstances);
        Assert.DoesNotContain(draw.Card, session.GameState.AllCardInstances);

        int credits = session.GameState.CorpCredits;
        Click(copy, PlayerSide.Corporation, PlayerActionType.ClickForCredit);
        Assert.Equal(credits + 1, copy.GameState.CorpCredits);
        Assert.Equal(credits, session.GameState.CorpCredits);
        // The copy's credit click leaves the original with all three Corp clicks.
        Assert.Equal(3, session.GameState.GetRemainingClicks(PlayerSide.Corporation));

        Click(session, PlayerSide.Corporation, PlayerActionType.ClickToDraw);
        // Only the original drew a card here, so its hand is one card larger than the copy's.
        Assert.Equal(session.GameState.HQ.Hand.Count - 1, copy.GameState.HQ.Hand.Count);

        // The copy plays on to the Runner's turn and a run of its own.
        Click(copy, PlayerSide.Corporation, PlayerActionType.ClickForCredit);
        Click(copy, PlayerSide.Corporation, PlayerActionType.ClickForCredit);
        // Two more credit clicks spend the copy's last clicks, so RunHq's first Click passes into
        // the Runner's turn.
        Assert.NotNull(RunHq(copy));
        Assert.Equal(2, copy.GameState.TurnNumber);
        // The original was not advanced, so it is still on turn 1 and waiting on the Corp.
        Assert.Equal(1, session.GameState.TurnNumber);
        Assert.Equal(PlayerSide.Corporation, session.TimingEngine.GetWaitState().Player);
    }
}
