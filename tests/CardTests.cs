/*
 * Plays small games through GameSession with a catalogue of test cards, taking each step as one of
 * the actions the session offers. The Game helper starts the session and keeps both opening hands.
 * Its methods find an offered action by a predicate and pass priority until that action or some
 * condition appears. They settle end-of-turn discards, jack-out choices and install-trash prompts
 * along the way. Each scenario installs its cards and runs or activates abilities. It then checks
 * counters, credits, clicks, strength, memory and the run records the state keeps. The last test
 * builds every card rules class in Netrunner.Cards and requires each to yield at least one
 * ability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;
using Xunit;

/// <summary>
/// Games played through GameSession with cards installed and used by the players' own actions,
/// checking that each card's abilities do what its OnInstantiate builds.
/// </summary>
public class CardTests
{
    /// <summary>
    /// Builds one catalogue entry by plain string joining with no escaping, so a title must not
    /// contain a quote or backslash. The code is written as a JSON string, and extra must be empty
    /// or begin with a comma.
    /// </summary>
    static string CardJson(int code, string title, string side, string type, string extra)
    {
        return "{\"code\":\"" + code + "\",\"title\":\"" + title + "\",\"stripped_title\":\"" + title + "\",\"side_code\":\"" + side
            + "\",\"type_code\":\"" + type + "\",\"faction_code\":\"neutral-" + side + "\",\"pack_code\":\"test\"" + extra + "}";
    }

    // The test catalogue: the card classes under test with stats chosen for the scenarios.
    static readonly CardDatabase Db = new CardDatabase("[" + string.Join(",",
        CardJson(1, "Maskirovka", "corp", "ice", ",\"cost\":2,\"strength\":3,\"keywords\":\"Barrier\""),
        CardJson(2, "Shibboleth", "runner", "program", ",\"cost\":1,\"strength\":2,\"memory_cost\":1,\"keywords\":\"Icebreaker - Decoder\""),
        CardJson(3, "Pennyshaver", "runner", "hardware", ",\"cost\":1,\"keywords\":\"Console\""),
        CardJson(4, "Endurance", "runner", "program", ",\"cost\":2,\"strength\":2,\"memory_cost\":2,\"keywords\":\"Icebreaker - AI\""),
        CardJson(5, "DZMZ Optimizer", "runner", "hardware", ",\"cost\":2,\"keywords\":\"Chip\""),
        CardJson(6, "Curupira", "runner", "program", ",\"cost\":1,\"strength\":2,\"memory_cost\":1,\"keywords\":\"Icebreaker - Fracter\""),
        CardJson(7, "Slap Vandal", "runner", "program", ",\"cost\":0,\"memory_cost\":1,\"keywords\":\"Trojan\""),
        CardJson(8, "Poison Vial", "runner", "hardware", ",\"cost\":1"),
        CardJson(9, "Sneakdoor Beta", "runner", "program", ",\"cost\":1,\"memory_cost\":2"),
        CardJson(10, "Hoshiko Shiro: Untold Protagonist", "runner", "identity", ",\"minimum_deck_size\":30,\"influence_limit\":15"),
        CardJson(11, "Gachapon", "runner", "hardware", ",\"cost\":1")) + "]");

    /// <summary>
    /// Wraps one GameSession. Each helper reads the session's current request afresh, so it sees
    /// the state left by the previous submission.
    /// </summary>
    class Game
    {
        public readonly GameSession Session;

        /// <summary>
        /// Each deck list starts with its identity, followed by the given cards. The session takes
        /// the Runner list first and the Corp list second.
        /// </summary>
        public Game(List<string> corpCards, List<string> runnerCards, string runnerId = "Dev Runner: Baseline")
        {
            var corp = new List<string> { "Dev Corp: Baseline Systems" };
            corp.AddRange(corpCards);
            var runner = new List<string> { runnerId };
            runner.AddRange(runnerCards);
            Session = new GameSession(runner, corp, Db);
            Session.StartGame(false);
            // Both keep their hands.
            Submit(new SelectSimpleOptionResponse { ChosenIndices = new List<int> { 0 } });
            // Two answers are submitted, one for each side's hand decision.
            Submit(new SelectSimpleOptionResponse { ChosenIndices = new List<int> { 0 } });
        }

        public CGameState State => Session.GameState;
        public DecisionRequest Request => Session.GetCurrentRequest();

        public void Submit(DecisionResponse response)
        {
            Session.SubmitResponse(response);
        }

        public AvailableActionModel Find(Func<AvailableActionModel, bool> match)
        {
            // Returns null when the pending request is not an action request or when no offered
            // action matches. Callers treat null as not offered.
            return (Request as AvailableActionsRequest)?.Actions.FirstOrDefault(match);
        }

        public void Act(Func<AvailableActionModel, bool> match)
        {
            var action = Find(match);
            // On failure the message names the deciding player and includes the whole request as
            // JSON, to show what was offered instead.
            Assert.True(action != null, "action not offered to " + Request?.DecidingPlayer + ": " + Newtonsoft.Json.JsonConvert.SerializeObject(Request));
            Submit(new AvailableActionsResponse { ChosenAction = action });
            // Installing trashes nothing to make room.
            if (Request is ChooseCardsRequest trash && trash.Reason == ChooseCardsRequestReason.InstallTrash)
            {
                // An empty choice keeps all installed cards when the install asks what to trash.
                Submit(new ChooseCardsResponse { ChosenCards = new List<int>() });
            }
        }

        /// <summary>
        /// Passes priority until the action is offered, then takes it.
        /// </summary>
        public void Do(Func<AvailableActionModel, bool> match)
        {
            // Stops after 100 passes. If the action is still not offered, the following Act fails
            // the assertion.
            for (int i = 0; i < 100 && Find(match) == null; i++)
            {
                Act(a => a.Type == PlayerActionType.PassPriority);
            }
            Act(match);
        }

        public void Activate(CardInstance card, Ability ability)
        {
            Do(a => a.Type == PlayerActionType.Activate && a.Card1Id == card.InstanceID && a.AbilityId == ability.AbilityId);
        }

        /// <summary>
        /// Passes priority (or spends a click for a credit) until the condition holds.
        /// </summary>
        public void PassUntil(Func<bool> condition)
        {
            // Each step answers one pending request, so the condition is checked again after every
            // single submission. After 100 steps the final assertion fails.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                if (Request is ChooseCardsRequest discard && discard.Reason == ChooseCardsRequestReason.EotDiscard)
                {
                    // Discards the first MinToChoose cards offered, the fewest the request
                    // accepts.
                    Submit(new ChooseCardsResponse { ChosenCards = discard.OptionIds.Take(discard.MinToChoose).ToList() });
                    continue;
                }
                if (Request is JackOutOrContinueDecisionRequest)
                {
                    // Continuing keeps a run going to its end instead of jacking out early.
                    Submit(new JackOutOrContinueDecisionResponse { Choice = JackOutDecision.Continue });
                    continue;
                }
                // FirstOrDefault takes the first matching action in the order the session offers
                // them. Whether this passes, returns an accessed card or clicks for a credit
                // depends on that order.
                Act(a => a.Type == PlayerActionType.PassPriority || a.Type == PlayerActionType.ReturnAccessedCard || a.Type == PlayerActionType.ClickForCredit);
            }
            Assert.True(condition());
        }

        public CardInstance InHand(PlayerSide side, string title)
        {
            var hand = side == PlayerSide.Runner ? State.Grip : State.HQ.Hand;
            // First throws if no card in that hand has the title.
            return hand.First(c => c.Info.Title == title);
        }

        /// <summary>
        /// Signals the Runner's own turn with a click still to spend, since ClickForCredit is only
        /// looked for in the Runner's offered actions.
        /// </summary>
        public bool RunnerHasClick => Request?.DecidingPlayer == PlayerSide.Runner && Find(a => a.Type == PlayerActionType.ClickForCredit) != null;

        /// <summary>
        /// Finishes the Corp's turn by clicking for credits and starts the Runner's.
        /// </summary>
        public void ToRunnerTurn()
        {
            // On the Corp's turn the passes and credit clicks from PassUntil use up its clicks
            // until the Runner is offered a click.
            PassUntil(() => RunnerHasClick);
        }
    }

    [Fact]
    public void IcebreakerPumpsAndBreaksEverySubroutine()
    {
        var game = new Game(Enumerable.Repeat("Maskirovka", 6).ToList(), Enumerable.Repeat("Curupira", 6).ToList());
        var ice = game.InHand(PlayerSide.Corporation, "Maskirovka");
        // The ice is installed protecting HQ.
        game.Do(a => a.Type == PlayerActionType.InstallCorp && a.Card1Id == ice.InstanceID && a.ServerId == game.State.HQ.InstanceID);
        game.ToRunnerTurn();

        var breaker = game.InHand(PlayerSide.Runner, "Curupira");
        game.Do(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == breaker.InstanceID);
        // From here on, the card is read back from the rig, where it is the only installed card.
        breaker = game.State.Rig.Single();
        game.Do(a => a.Type == PlayerActionType.Run && a.ServerId == game.State.HQ.InstanceID);
        game.Do(a => a.Type == PlayerActionType.Rez);
        ice = game.State.HQ.Ice.Single();
        // Waits until the Runner holds priority while this ice is being encountered, where
        // breaking is offered.
        game.PassUntil(() => game.State.EncounteredIce == ice && game.Request.DecidingPlayer == PlayerSide.Runner);

        // Each ability is found by its tag, so exactly one printed paid ability may carry each
        // tag.
        var breakAbility = breaker.CardRules.GetPrintedPaidAbilities().Single(a => a.Tags.Contains(AbilityTag.Icebreaking));
        var pump = breaker.CardRules.GetPrintedPaidAbilities().Single(a => a.Tags.Contains(AbilityTag.Pump));
        // Strength 2 against 3: the break is not offered until the pump.
        Assert.Null(game.Find(a => a.AbilityId == breakAbility.AbilityId));
        int credits = game.State.RunnerCredits;
        int corpCredits = game.State.CorpCredits;
        game.Activate(breaker, pump);
        Assert.Equal(3, breaker.GetFinalStrength());

        // Each break takes exactly one subroutine (Maximum is 1), so two activations cover both.
        // The counter stays at 0 until the last subroutine is broken.
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(0, breaker.PowerCounters);
            game.Activate(breaker, breakAbility);
            var request = Assert.IsType<SelectSubroutinesRequest>(game.Request);
            Assert.Equal(1, request.Maximum);
            // Only the first offered subroutine is submitted.
            game.Submit(SelectSubroutinesResponse.FromRequestAndSubList(request, request.OptionsPerCard.Single().Take(1).ToList()));
        }

        Assert.True(game.State.AllSubroutinesBroken());
        // One pump and two breaks cost 3 credits in total.
        Assert.Equal(credits - 3, game.State.RunnerCredits);
        // Nothing left to break, so the break is no longer offered.
        Assert.Null(game.Find(a => a.AbilityId == breakAbility.AbilityId));
        // Fully breaking the ice with this card put a power counter on it, and neither
        // subroutine resolved: the Corp gained nothing and the run reached HQ.
        game.PassUntil(() => game.RunnerHasClick);
        Assert.Equal(1, breaker.PowerCounters);
        Assert.Equal(corpCredits, game.State.CorpCredits);
        Assert.Equal(RunSuccessState.Successful, game.State.TurnHistory.OfType<RunEndRecord>().Single().SuccessState);
    }

    [Fact]
    public void UnbrokenSubroutinesResolveAndEndTheRunUnlessPaid()
    {
        // Pulse comes from SpoilerCards.
        var game = new Game(Enumerable.Repeat("Pulse", 6).ToList(), Enumerable.Repeat("Shibboleth", 6).ToList());
        var ice = game.InHand(PlayerSide.Corporation, "Pulse");
        game.Do(a => a.Type == PlayerActionType.InstallCorp && a.Card1Id == ice.InstanceID && a.ServerId == game.State.HQ.InstanceID);
        game.ToRunnerTurn();
        game.Do(a => a.Type == PlayerActionType.Run && a.ServerId == game.State.HQ.InstanceID);
        // Credits are read after the run starts but before the rez, so the drop is what the
        // subroutine took.
        int credits = game.State.RunnerCredits;
        game.Do(a => a.Type == PlayerActionType.Rez);

        // Rezzed during a run on its server, it took a click. Nothing is broken: the first
        // subroutine takes 1 credit per rezzed harmonic ice, the second offers the Runner the
        // click that would keep the run going; the Runner declines.
        game.PassUntil(() => game.Request is SelectSimpleOptionRequest);
        Assert.Equal(2, game.State.GetRemainingClicks(PlayerSide.Runner));
        Assert.Equal(credits - 1, game.State.RunnerCredits);
        var offer = (SelectSimpleOptionRequest)game.Request;
        Assert.Equal(PlayerSide.Runner, offer.DecidingPlayer);
        // The last option is taken, which declines the click and lets the run end.
        game.Submit(new SelectSimpleOptionResponse { ChosenIndices = new List<int> { offer.Options.Count - 1 } });
        game.PassUntil(() => game.RunnerHasClick);

        Assert.Equal(RunSuccessState.Unsuccessful, game.State.TurnHistory.OfType<RunEndRecord>().Single().SuccessState);
        // The Runner still has 2 clicks, so declining spent none.
        Assert.Equal(2, game.State.GetRemainingClicks(PlayerSide.Runner));
    }

    [Fact]
    public void TriggeredAbilityBanksCreditsThatThePaidAbilityPaysOut()
    {
        var game = new Game(Enumerable.Repeat("Maskirovka", 6).ToList(), Enumerable.Repeat("Pennyshaver", 6).ToList());
        game.ToRunnerTurn();
        var penny = game.InHand(PlayerSide.Runner, "Pennyshaver");
        game.Do(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == penny.InstanceID);
        penny = game.State.Rig.Single();
        // Installing the console brings total memory to 5.
        Assert.Equal(5, game.State.GetTotalMemory());

        // An unprotected Archives: the run succeeds and the trigger banks 1 credit.
        game.Do(a => a.Type == PlayerActionType.Run && a.ServerId == game.State.Archives.InstanceID);
        game.PassUntil(() => game.RunnerHasClick);
        // One successful run banks exactly 1 credit on the card.
        Assert.Equal(1, penny.Credits);

        int credits = game.State.RunnerCredits;
        game.Activate(penny, penny.CardRules.GetPrintedPaidAbilities().Single());
        Assert.Equal(0, penny.Credits);
        // The banked credit leaves the card (1 to 0) while the Runner's pool grows by 2, one
        // credit more than was banked.
        Assert.Equal(credits + 2, game.State.RunnerCredits);
    }

    [Fact]
    public void PaidAbilitySpendsPowerCountersToBreak()
    {
        var game = new Game(Enumerable.Repeat("Maskirovka", 6).ToList(), Enumerable.Repeat("Endurance", 6).ToList());
        var ice = game.InHand(PlayerSide.Corporation, "Maskirovka");
        game.Do(a => a.Type == PlayerActionType.InstallCorp && a.Card1Id == ice.InstanceID && a.ServerId == game.State.HQ.InstanceID);
        game.ToRunnerTurn();
        var endurance = game.InHand(PlayerSide.Runner, "Endurance");
        game.Do(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == endurance.InstanceID);
        endurance = game.State.Rig.Single();
        game.PassUntil(() => game.RunnerHasClick);
        // Passing until the Runner's next click lets the install triggers resolve; the card then
        // holds 3 power counters.
        Assert.Equal(3, endurance.PowerCounters);
        Assert.Equal(6, game.State.GetTotalMemory());

        game.Do(a => a.Type == PlayerActionType.Run && a.ServerId == game.State.HQ.InstanceID);
        game.Do(a => a.Type == PlayerActionType.Rez);
        ice = game.State.HQ.Ice.Single();
        game.PassUntil(() => game.State.EncounteredIce == ice && game.Request.DecidingPlayer == PlayerSide.Runner);

        // No strength needed: the counters pay for two subroutines at once.
        var breakAbility = endurance.CardRules.GetPrintedPaidAbilities().Single();
        int credits = game.State.RunnerCredits;
        game.Activate(endurance, breakAbility);
        var request = Assert.IsType<SelectSubroutinesRequest>(game.Request);
        // A single use lets both subroutines be chosen at once.
        Assert.Equal(2, request.Maximum);
        game.Submit(SelectSubroutinesResponse.FromRequestAndSubList(request, request.OptionsPerCard.Single()));

        Assert.True(game.State.AllSubroutinesBroken());
        Assert.Equal(1, endurance.PowerCounters);
        // Counters go from 3 to 1, so one use costs 2 counters and no credits.
        Assert.Equal(credits, game.State.RunnerCredits);
        // One counter left, not enough for another use.
        Assert.Null(game.Find(a => a.AbilityId == breakAbility.AbilityId));
    }

    [Fact]
    public void StaticAbilitiesAddMemoryAndDiscountTheFirstProgram()
    {
        var runnerCards = new List<string> { "DZMZ Optimizer", "Shibboleth", "Shibboleth", "Shibboleth", "Shibboleth", "Shibboleth" };
        var game = new Game(Enumerable.Repeat("Maskirovka", 6).ToList(), runnerCards);
        game.ToRunnerTurn();
        var optimizer = game.InHand(PlayerSide.Runner, "DZMZ Optimizer");
        game.Do(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == optimizer.InstanceID);
        // Installing the optimizer brings total memory to 5.
        Assert.Equal(5, game.State.GetTotalMemory());

        // Shibboleth costs 1; the first program this turn costs 1 less, the second does not.
        int credits = game.State.RunnerCredits;
        var first = game.InHand(PlayerSide.Runner, "Shibboleth");
        game.Do(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == first.InstanceID);
        // The first program costs 1 minus the 1 discount, so credits are unchanged.
        Assert.Equal(credits, game.State.RunnerCredits);
        var second = game.InHand(PlayerSide.Runner, "Shibboleth");
        game.Do(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == second.InstanceID);
        // The second program pays its full cost of 1.
        Assert.Equal(credits - 1, game.State.RunnerCredits);
    }

    [Fact]
    public void HostedCardInstallsOnlyOntoIceAndBreaksOncePerEncounter()
    {
        var game = new Game(Enumerable.Repeat("Maskirovka", 6).ToList(), Enumerable.Repeat("Slap Vandal", 6).ToList());
        var ice = game.InHand(PlayerSide.Corporation, "Maskirovka");
        game.Do(a => a.Type == PlayerActionType.InstallCorp && a.Card1Id == ice.InstanceID && a.ServerId == game.State.HQ.InstanceID);
        game.ToRunnerTurn();
        ice = game.State.HQ.Ice.Single();

        var vandal = game.InHand(PlayerSide.Runner, "Slap Vandal");
        // Card2Id is the intended host. Only install actions for this card are collected, to show
        // where it may go.
        var installs = ((AvailableActionsRequest)game.Request).Actions.Where(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == vandal.InstanceID).ToList();
        // The HQ ice is the only host offered; no plain install into the rig is listed.
        Assert.Equal(new[] { ice.InstanceID }, installs.Select(a => a.Card2Id).ToArray());
        // The exact action model collected above is chosen by reference.
        game.Act(a => a == installs.Single());
        vandal = game.State.Rig.Single();
        Assert.Same(ice, vandal.HostParent);
        // Hosting is recorded both ways: the card names its parent, and the ice lists the card
        // among its children.
        Assert.Contains(vandal, ice.HostChildren);

        game.Do(a => a.Type == PlayerActionType.Run && a.ServerId == game.State.HQ.InstanceID);
        game.Do(a => a.Type == PlayerActionType.Rez);
        game.PassUntil(() => game.State.EncounteredIce != null && game.Request.DecidingPlayer == PlayerSide.Runner);
        var breakAbility = vandal.CardRules.GetPrintedPaidAbilities().Single();
        game.Activate(vandal, breakAbility);
        var request = Assert.IsType<SelectSubroutinesRequest>(game.Request);
        game.Submit(SelectSubroutinesResponse.FromRequestAndSubList(request, request.OptionsPerCard.Single().Take(1).ToList()));

        // Only the first of the two subroutines is broken.
        Assert.Equal(new[] { true, false }, game.Session.TimingEngine.GetBrokenSubroutines().ToArray());
        // The break is not offered again during the same encounter.
        Assert.Null(game.Find(a => a.AbilityId == breakAbility.AbilityId));
    }

    [Fact]
    public void LoadedCardIsTrashedOnceItsCountersRunOut()
    {
        var game = new Game(Enumerable.Repeat("Maskirovka", 6).ToList(), Enumerable.Repeat("Poison Vial", 6).ToList());
        game.ToRunnerTurn();
        var vial = game.InHand(PlayerSide.Runner, "Poison Vial");
        game.Do(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == vial.InstanceID);
        vial = game.State.Rig.Single();
        // Passing priority lets the load trigger put counters on the card.
        game.PassUntil(() => game.RunnerHasClick);
        // Installed with no counters until the load trigger resolves; it is not trashed meanwhile.
        Assert.Equal(3, vial.PowerCounters);

        // All three counters are removed straight through the rules interface, with no card
        // ability used.
        game.Session.RulesInterface.RemovePowerCounter(vial, 3);
        // Once any action is taken after the counters reach zero, the card leaves the rig and
        // lands in the heap.
        game.Act(a => a.Type == PlayerActionType.ClickForCredit);
        Assert.Empty(game.State.Rig);
        Assert.Contains(game.State.Heap, c => c.Info.Title == "Poison Vial");
    }

    [Fact]
    public void SneakdoorRunOnArchivesSucceedsOnHq()
    {
        var game = new Game(Enumerable.Repeat("Maskirovka", 6).ToList(), Enumerable.Repeat("Sneakdoor Beta", 6).ToList());
        game.ToRunnerTurn();
        var sneakdoor = game.InHand(PlayerSide.Runner, "Sneakdoor Beta");
        game.Do(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == sneakdoor.InstanceID);
        sneakdoor = game.State.Rig.Single();
        // The run comes from the card's paid ability; no Run action is taken.
        game.Activate(sneakdoor, sneakdoor.CardRules.GetPrintedPaidAbilities().Single());
        game.PassUntil(() => game.RunnerHasClick);

        var run = game.State.TurnHistory.OfType<RunEndRecord>().Single();
        // The one run recorded this turn ends with HQ as its final target.
        Assert.Same(game.State.HQ, run.FinalTarget);
        Assert.Equal(RunSuccessState.Successful, run.SuccessState);
        // The install and the ability took a click each; the run itself took none.
        Assert.Equal(2, game.State.GetRemainingClicks(PlayerSide.Runner));
    }

    [Fact]
    public void DualFacedIdentityFlipsAfterATurnWithAnAccess()
    {
        // Ten cards per side, with the dual-faced identity in place of the default Runner
        // identity.
        var game = new Game(Enumerable.Repeat("Maskirovka", 10).ToList(), Enumerable.Repeat("Shibboleth", 10).ToList(), "Hoshiko Shiro: Untold Protagonist");
        var id = game.State.RunnerId;
        // The front face's rules object is kept so the flip can be checked by reference.
        var front = id.CardRules;
        Assert.True(id.Info.IsDualFaced);
        game.ToRunnerTurn();

        // The Corp discarded at the end of its turn, so the run on Archives accesses a card.
        game.Do(a => a.Type == PlayerActionType.Run && a.ServerId == game.State.Archives.InstanceID);
        game.PassUntil(() => game.RunnerHasClick);
        // The flip has not happened yet right after the run; it waits for the turn to end.
        Assert.False(id.Flipped);
        game.PassUntil(() => game.State.GetActivePlayer() == PlayerSide.Corporation);
        Assert.True(id.Flipped);
        // After the flip, the front rules are kept as FlipSideRules.
        Assert.Same(front, id.FlipSideRules);

        // The other face flips back at the end of the next turn, access or not.
        game.PassUntil(() => game.RunnerHasClick);
        game.PassUntil(() => game.State.GetActivePlayer() == PlayerSide.Corporation);
        Assert.False(id.Flipped);
        // Flipping back restores the very same front rules object as CardRules.
        Assert.Same(front, id.CardRules);
    }

    [Fact]
    public void SetAsideCards_WithOnlyThreeLeftAfterTheInstall_AllGoBackToTheStack()
    {
        // Gachapon and four programs in hand; four programs in the stack.
        var runnerCards = new List<string> { "Gachapon" }.Concat(Enumerable.Repeat("Shibboleth", 8)).ToList();
        var game = new Game(Enumerable.Repeat("Maskirovka", 6).ToList(), runnerCards);
        game.ToRunnerTurn();
        var gachapon = game.InHand(PlayerSide.Runner, "Gachapon");
        game.Do(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == gachapon.InstanceID);
        gachapon = game.State.Rig.Single();
        game.Activate(gachapon, gachapon.CardRules.GetPrintedPaidAbilities().Single());
        // The first install action offered is taken; its prompt then asks which cards to choose.
        game.Act(a => a.Type == PlayerActionType.InstallRunner);
        var targets = Assert.IsType<ChooseCardsRequest>(game.Request);
        // With one of the four installed, the three left all go back: none is removed.
        game.Submit(new ChooseCardsResponse { ChosenCards = targets.OptionIds.Take(3).ToList() });

        // The three cards left all went back to the stack.
        Assert.Equal(3, game.State.Stack.Count);
        // Gachapon is no longer in the rig; the one installed program is the only card there.
        Assert.Equal("Shibboleth", game.State.Rig.Single().Info.Title);
    }

    [Fact]
    public void EveryCardClassBuildsItsAbilities()
    {
        // The game is only needed for its timing engine, state and instance ids.
        var session = new Game(Enumerable.Repeat("Maskirovka", 6).ToList(), Enumerable.Repeat("Shibboleth", 6).ToList()).Session;
        // Collects every top-level type in Netrunner.Cards that can be assigned to CardRules.
        var classes = typeof(CardRules).Assembly.GetTypes().Where(t => t.Namespace == "Netrunner.Cards" && !t.IsNested && typeof(CardRules).IsAssignableFrom(t)).ToList();
        foreach (var type in classes)
        {
            // Each class gets a minimal CardInfo with its type name as title and the Runner as
            // side.
            var info = new CardInfo { Title = type.Name, Side = PlayerSide.Runner, RulesClass = type };
            var card = new CardInstance(info, session.TimingEngine, session.GameState, session.GameState.GetNextId(), 0);
            var rules = card.CardRules;
            // The counts of all five ability lists are added together. A class passes if any one
            // of them is non-empty.
            int abilities = rules.GetPrintedSubroutines().Count + rules.GetPrintedPaidAbilities().Count + rules.GetPaidInterruptAbilities().Count
                + rules.GetTriggeredAbilities().Count + rules.GetStaticAbilities().Count;
            Assert.True(abilities > 0, type.Name + " built no ability");
        }
    }
}
