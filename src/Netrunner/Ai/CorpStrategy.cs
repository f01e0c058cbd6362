/*
 * Decides every choice the Corporation side makes in a game session. GetResponse is the entry
 * point: it archives the previous decision's log, clears per-decision caches, feeds any new turn
 * histories into the strategy state cache, then passes the request to GetResponseInternal and logs
 * the answer it returns. GetResponseInternal branches on the request's concrete type. For
 * main-phase action requests it runs an ordered chain of checks: queued actions, resolving
 * abilities, triggers, ice rezzing, upgrades, activations, a search for a scoring or damage combo,
 * purge, advance, install, economy and finally pass. Each check returns as soon as it picks an
 * action. Most card judgement is delegated to one CardStrategyHints object, which the constructor
 * builds to share this instance's knowledge stream and state cache; request kinds with no
 * applicable hint fall back to random picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using static Netrunner.Engine.CGameState;
using Netrunner.Protocol;
using Netrunner.Engine;
using System.Runtime.CompilerServices;

namespace Netrunner.Ai
{
	/// <summary>
	/// Strategy for the Corporation player. One instance can also be registered as a static global
	/// instance, and at most one can be registered at a time.
	/// </summary>
	public class CorpStrategy : IStrategy
	{
		/// <summary>
		/// One list of log messages per earlier call to GetResponse, in call order. Each list is
		/// the RecentLog contents copied at the start of the following call.
		/// </summary>
		public List<List<string>> ArchivedLog { get { return mArchivedLog; } }
		/// <summary>
		/// Messages logged during the current or most recent decision. The next GetResponse call
		/// moves them into ArchivedLog and clears this list.
		/// </summary>
		public List<string> RecentLog { get { return mRecentLog; } }
		public AiKnowledgeStream KnowledgeStream { get { return mAiKnowledgeStream; } }
		/// <summary>
		/// Throws instead of returning null. Only a constructor called with setGlobalInstance true
		/// sets the instance, and ClearGlobalInstance removes it.
		/// </summary>
		public static CorpStrategy GetGlobalInstance()
		{
			if (globalInstance == null) { throw new InvalidOperationException("Can't call for static instance, none has been set."); }
			return globalInstance;
		}
		/// <summary>
		/// Non-throwing variant of GetGlobalInstance for callers that can cope with no registered
		/// instance.
		/// </summary>
		public static CorpStrategy? GetGlobalInstanceOrNull() { if (globalInstance == null) { return null; } else { return GetGlobalInstance(); } }
		/// <summary>
		/// Clearing is required before another instance can be constructed with setGlobalInstance
		/// true, because the constructor throws while one is registered.
		/// </summary>
		public static void ClearGlobalInstance() { globalInstance = null; }
		/// <summary>
		/// Wires shared state into the game session before the hints object is built, so that
		/// object receives the same knowledge stream and cache. onAiProgress is forwarded to every
		/// search this class starts.
		/// </summary>
		public CorpStrategy(CardDatabase db, CGameState gameState, Action<int, float>? onAiProgress = null, bool setGlobalInstance = false)
		{
			mCardDatabase = db;
			mGameState = gameState;
			// Keeps earlier sessions reachable through GetPreviousSession. GetResponse walks that
			// chain to collect the LastTurnHistory of turns not yet cached.
			mGameState.HACK_GetGameSession().StorePreviousSessions = true;
			mStrategyStateCache = new StrategyStateCache();
			mArchivedLog = new List<List<string>>();
			mRecentLog = new List<string>();
			mLogicContext = "";
			ProgressFunc = onAiProgress;
			ActionQueue = new List<AvailableActionModel>();
			// A session that already carries a knowledge stream keeps it, so every strategy built
			// on that session reads the same event stream. The stored stream must be an
			// AiKnowledgeStream, or the cast below throws.
			if (mGameState.HACK_GetGameSession().AIKnowledgeEventStream == null)
			{
				mAiKnowledgeStream = new AiKnowledgeStream(mGameState);
				mGameState.HACK_GetGameSession().AIKnowledgeEventStream = mAiKnowledgeStream;
			}
			else
			{
				mAiKnowledgeStream = (AiKnowledgeStream)mGameState.HACK_GetGameSession().AIKnowledgeEventStream;
			}
			mCardStrategyHints = new CardStrategyHints(db, this, mAiKnowledgeStream, mStrategyStateCache);
			if (setGlobalInstance)
			{
				// The check runs after every field is assigned. When it throws, the earlier
				// registered instance stays in place.
				if (globalInstance != null) { throw new InvalidOperationException("Not thread-safe, limit to one instance at a time."); }
				globalInstance = this;
			}
		}
		/// <summary>
		/// Prefixes the current logic context when it is non-empty. For example, with context
		/// "Considering purge action" and message "x", the line reads "Corp AI, Considering purge
		/// action: x". Messages also go to RecentLog without the prefix.
		/// </summary>
		private void Log(string message)
		{
			mRecentLog.Add(message);
			Utilities.Log($"Corp AI{(mLogicContext != "" ? $", {mLogicContext}" : "")}: {message}");
		}
		/// <summary>
		/// True when any card in the server's root has the Ambush subtype. A null server or an
		/// empty root gives false.
		/// </summary>
		static public bool IsAmbushServer(Server? server)
		{
			if (server == null) { return false; }
			foreach (CardInstance card in server.Root) { if (card.GetFinalSubtypes().Contains(Subtype.Ambush)) { return true; } }
			return false;
		}
		/// <summary>
		/// Picks one economy action, or null. The order is: the hints' credit-economy action; if HQ
		/// has room, the hints' draw-economy action; then a plain click-to-draw; and otherwise
		/// click-for-credit. Null is returned when none of these is legal.
		/// </summary>
		private AvailableActionModel? GetBestMainPhaseEconomyOption(List<AvailableActionModel> legalOptions)
		{
			List<AvailableActionModel> filteredLegalOptions = legalOptions
				.Where((AvailableActionModel option) => {
					// Removes installs into an existing server whose root already holds an asset
					// or agenda. ServerId -1 is kept without being looked up, and every other
					// action type passes through untouched.
					return option.Type != PlayerActionType.InstallCorp
						|| option.ServerId == -1
						|| !mGameState.GetServerByID(option.ServerId).Root.Any(c => c.Info.Type == CardType.Asset || c.Info.Type == CardType.Agenda);
				})
				.ToList();
			List<PlayerActionType> legalOptionTypes = filteredLegalOptions.Select(action => action.Type).Distinct().ToList();
			AvailableActionModel? economyCard = mCardStrategyHints.GetBestCreditEconomyActionOrNull(mGameState, filteredLegalOptions);
			if (economyCard != null) { Log($"{economyCard.GetAvailableActionString(mGameState)} might be good credit economy"); return economyCard; }
			// Room in HQ is the hand-size limit minus the cards held. For example, a limit of 5
			// with 4 cards held gives 1, so drawing is considered.
			if (mGameState.GetHandSize(PlayerSide.Corporation) - mGameState.HQ.Hand.Count > 0)
			{
				Log("Maybe could draw an economy card?");
				AvailableActionModel? economyDraw = mCardStrategyHints.GetBestDrawEconomyAction(mGameState, filteredLegalOptions);
				if (economyDraw != null) { Log($"{economyDraw.GetAvailableActionString(mGameState)} might be good draw economy"); return economyDraw; }
				// A click-to-draw is the default whenever it is legal. The check below can veto
				// it.
				bool wouldBeFineAtZero = legalOptionTypes.Contains(PlayerActionType.ClickToDraw);
				// With fewer than two clicks left, drawing is vetoed when HQ's protection value
				// (scored with the third ServerProtectionFlags option set) is below R&D's. In that
				// case control falls through to click-for-credit.
				if (mGameState.GetRemainingClicks(PlayerSide.Corporation) < 2)
				{
					if (mCardStrategyHints.GetServerProtectionValue(mGameState, mGameState.HQ, new ServerProtectionFlags(false, false, true)) < mCardStrategyHints.GetServerProtectionValue(mGameState, mGameState.RnD))
					{
						wouldBeFineAtZero = false;
						Log("But no I don't want to draw right now");
					}
				}
				// When wouldBeFineAtZero is true, a ClickToDraw action is known to be in the list,
				// so this never returns null.
				if (wouldBeFineAtZero) { return filteredLegalOptions.FirstOrDefault(action => action.Type == PlayerActionType.ClickToDraw); }
			}
			Log("No good econ options...");
			// Returns null if clicking for credit is not among the filtered options.
			return filteredLegalOptions.FirstOrDefault(action => action.Type == PlayerActionType.ClickForCredit);
		}
		/// <summary>
		/// Options passed into GetServerProtectionValue. Every flag defaults to false, and this
		/// class only ever sets the third one, when scoring HQ.
		/// </summary>
		public struct ServerProtectionFlags
		{
			public bool IgnoreSuccessfulRuns { get; set; }
			public bool IgnoreBackdoorFromArchives { get; set; }
			public bool ReturnArchivesLowerScoreForHQIfBackdoor { get; set; }
			public ServerProtectionFlags(bool ignoreSuccessfulRuns = false, bool ignoreBackdoorFromArchives = false, bool returnArchivesLowerScoreForHQIfBackdoor = false)
			{
				IgnoreSuccessfulRuns = ignoreSuccessfulRuns;
				IgnoreBackdoorFromArchives = ignoreBackdoorFromArchives;
				ReturnArchivesLowerScoreForHQIfBackdoor = returnArchivesLowerScoreForHQIfBackdoor;
			}
		}

		/// <summary>
		/// Result is the minimum of the Corporation's credit pool, an advancement count and limit.
		/// With thisTurn false the count stays at 20, so only credits and limit bound it. With
		/// thisTurn true it is the remaining clicks, one fewer when card is null, and assumeClicks
		/// replaces it when it is zero or more. For example, 3 clicks, a null card and 5 credits
		/// give min(5, 2, 20) = 2.
		/// </summary>
		private int GetPotentialAdvancement(CardInstance? card, List<CardInstance>? fastAdvanceCards = null, int limit = -1, bool thisTurn = true, int assumeClicks = -1)
		{
			if (fastAdvanceCards == null) { fastAdvanceCards = mGameState.HQ.Hand.ToList(); }
			int maxAdvancements = 20;
			int potentialAdvancements = maxAdvancements;
			if (limit == -1) { limit = maxAdvancements; }
			if (thisTurn)
			{
				potentialAdvancements = mGameState.GetRemainingClicks(PlayerSide.Corporation);
				if (card == null) { potentialAdvancements -= 1; }
				if (assumeClicks > -1) { potentialAdvancements = assumeClicks; }
			}
			return Math.Min(Math.Min(mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation), potentialAdvancements), limit);
		}

		/// <summary>
		/// Advancement limit from the hints minus tokens already placed. It is zero or negative
		/// once the card is at or past its limit.
		/// </summary>
		private int GetAdvancementStillRequired(CardInstance card)
		{
			return mCardStrategyHints.GetAdvancementLimit(mGameState, card) - card.AdvancementTokens;
		}
		/// <summary>
		/// Runs a search tree from the live session and returns the first node's response. Every
		/// simulated path counts as succeeded and none ends early. Pass priority is excluded from
		/// valid actions, and the root action need not be valid. Throws when the search returns no
		/// nodes.
		/// </summary>
		public DecisionResponse? GetGeneralBestDecisionUntilPassPriority()
		{
			bool checkSuccess(GameSession session, DecisionResponse decision) { return true; }
			bool checkTerminal(GameSession session, DecisionResponse decision) { return false; }
			double calculateValue(GameSession session, DecisionResponse decision, bool succeeded)
			{
				// Scores a simulated state by weighted Corp-minus-Runner differences. For example,
				// a score difference of 2, a credit difference of -3, an installed-card difference
				// of 1 and a hand difference of 0 give 0.2 - 0.03 + 0.02 = 0.19. Any Corp win adds
				// 10, so a won line outweighs every other difference.
				double scoreDifference = session.GameState.CorpScore - session.GameState.RunnerScore;
				double creditDiff = session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation)
					- session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
				double cardDiff = session.GameState.GetInstalledCorpCards().Count - session.GameState.GetInstalledRunnerCards().Count;
				double handDiff = session.GameState.HQ.Hand.Count - session.GameState.Grip.Count;
				double b = 0;
				b += 0.1 * scoreDifference;
				b += 0.01 * creditDiff;
				b += 0.02 * cardDiff;
				b += 0.03 * handDiff;
				if (session.GameState.MatchState == MatchState.Ended)
				{
					if (session.GameState.MatchEndReason == MatchEndReason.CorpWinViaFlatline
					|| session.GameState.MatchEndReason == MatchEndReason.CorpWinViaAgendaPoints
					|| session.GameState.MatchEndReason == MatchEndReason.CorpWinViaCardEffect)
					{
						b += 10;
					}
				}
				return b;
			}

			int initialCorpScore = mGameState.CorpScore;
			int initialRunnerScore = mGameState.RunnerScore;
			int initialCreditDifference = mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation)
					- mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
			int initialInstalledDifference = mGameState.GetInstalledCorpCards().Count - mGameState.GetInstalledRunnerCards().Count;
			int initialHandDifference = mGameState.HQ.Hand.Count - mGameState.Grip.Count;
			// Search settings: the progress callback is forwarded, and ValidAction rejects only
			// PassPriority. The search therefore looks for lines of play that continue instead of
			// passing.
			MonteCarloSearchTree tree = new MonteCarloSearchTree(PlayerSide.Corporation, mCardDatabase, mCardStrategyHints, 100, 10,
				checkSuccess, checkTerminal, calculateValue, MonteCarloSearchTree.LogMode.Concise)
			{
				ProgressFunc = ProgressFunc,
				RequireValidRootAction = false,
				ValidAction = (gameState, action, actions) => action.Type != PlayerActionType.PassPriority
			};
			var nodeCollectionInitial = tree.GetBestActions(mGameState.HACK_GetGameSession(), false);
			// An empty result throws here rather than returning null, even though the return type
			// allows null.
			if (nodeCollectionInitial.Count == 0) { throw new Exception("MCST found 0 responses"); }
			return nodeCollectionInitial[0].Response;
		}


		/// <summary>
		/// Turns one decision request into a response by testing the request's type in sequence.
		/// Any type not matched throws at the end.
		/// </summary>
		private DecisionResponse GetResponseInternal(DecisionRequest req)
		{
			// Local functions defined first for clarity, go down from here for main logic
			bool WouldEndTurnNow(GameSession session, DecisionResponse decision)
			{
				// Used as the terminal test of the combo search. A simulated line ends once the
				// Corporation reaches its discard-and-checkpoint step, or once the Runner is the
				// active player, except during the Runner's pre-end-of-turn window.
				if (session.TimingEngine.GetTurnState() == TurnState.CorpDiscardAndCheckpoint) { return true; }
				return session.TimingEngine.GetCurrentTurn()?.ActivePlayer == PlayerSide.Runner
					&& session.TimingEngine.GetTurnState() != TurnState.RunnerPreEndOfTurnWindow;
			}

			bool IsScorableOrProtectable(CGameState gameState, int cardId)
			{
				// True for agendas, ambush cards and any card carrying advancement tokens. An id
				// that resolves to no card gives false.
				CardInstance? card = gameState.GetInstanceFromId(cardId);
				if (card == null) { return false; }
				return card.Info.Type == CardType.Agenda || card.GetFinalSubtypes().Contains(Subtype.Ambush) || card.AdvancementTokens > 0;
			}

			// The top of this stack tells whether an ability is resolving. Both the action branch
			// and the simple-option branch read it, so an empty stack is treated as an error.
			List<RulesStateMachine> histories = mGameState.HACK_GetTimingEngine().DEBUG_GetStateStack();
			if (histories.Count < 1) { throw new Exception("State stack is empty"); }
			Log($"Hand: {string.Join(", ", mGameState.HQ.Hand.Select(card => card.ToString()))}");
			if (req is AvailableActionsRequest)
			{
				AvailableActionsRequest actionsRequest = (AvailableActionsRequest)req;
				// Wish actions are dropped before logging and before any check, so no later step
				// can ever choose one.
				List<AvailableActionModel> filteredActionsRequestActions = actionsRequest.Actions.Where(aa => aa.Type != PlayerActionType.Wish).ToList();
				Log($"{mGameState.TurnState}, choosing from:");
				foreach (AvailableActionModel aa in filteredActionsRequestActions)
				{
					Log($" - {aa.GetAvailableActionString(mGameState)}");
				}
				// When passing is the only choice, no analysis runs.
				if (filteredActionsRequestActions.Count == 1 && filteredActionsRequestActions[0].Type == PlayerActionType.PassPriority)
				{
					Log("Autochoosing Pass Priority"); return new AvailableActionsResponse() { ChosenAction = filteredActionsRequestActions[0] };
				}
				// Check for queued actions
				if (ActionQueue.Count > 0)
				{
					mLogicContext = "Checking for queued action";
					// Only the head of the queue is tried. If it is not currently legal it stays
					// queued and normal logic continues. On a match the response carries the equal
					// action from the request's own list rather than the queued copy.
					AvailableActionModel queuedAction = ActionQueue[0];
					foreach (AvailableActionModel availAction in filteredActionsRequestActions)
					{
						if (AvailableActionModel.AreEqual(queuedAction, availAction)) { ActionQueue.RemoveAt(0); return new AvailableActionsResponse() { ChosenAction = availAction }; }
					}
				}

				mLogicContext = "Checking for resolving ability";
				AbilityInvocationData? abilityInvocationData = null;
				// When the top state is an ExecutionContext, an ability is mid-resolution, and the
				// hints get the first chance to answer for it. The invocation data is null when
				// the context has no activation.
				if (histories[histories.Count - 1] is ExecutionContext execCtx)
				{
					abilityInvocationData = execCtx.AbilityActivation?.Data;
					AvailableActionsForAbilityHintData hintData = new AvailableActionsForAbilityHintData(
						mGameState,
						CardStrategyHints.GenerateAvailableActionTuplesForState(mGameState, filteredActionsRequestActions),
						abilityInvocationData
					);
					AvailableActionModel? resolvingMaybe = mCardStrategyHints.GetBestAvailableActionModelOrNull(hintData, CardStrategyHints.For.ResolvingAbilityAction);
					if (resolvingMaybe != null) { return new AvailableActionsResponse() { ChosenAction = resolvingMaybe }; }
				}
				// Begin action priority check
				mLogicContext = "Beginning AvailableActionsRequest";
				// Distinct action types, used by the branch tests below to ask whether a kind of
				// action is legal at all.
				List<PlayerActionType> legalOptionTypes = filteredActionsRequestActions.Select(action => action.Type).Distinct().ToList();
				// Check if only pass priority / trigger are available, then action
				if (legalOptionTypes.Count == 2 && legalOptionTypes.Contains(PlayerActionType.SelectTrigger) && legalOptionTypes.Contains(PlayerActionType.PassPriority))
				{
					// Exactly two action types, trigger selection and passing, are legal here. The
					// order tried is a card hint, then the hints' short-future simulation, then
					// pass priority.
					mLogicContext = "Choosing trigger or pass priority";
					AvailableActionModel? triggerHint = mCardStrategyHints.GetBestTriggerAction(mGameState, filteredActionsRequestActions);
					if (triggerHint != null) { Log("Deciding based on card strategy hint"); return new AvailableActionsResponse() { ChosenAction = triggerHint }; }
					Log("No card-specific response defined");
					DecisionResponse? futureBestAction = mCardStrategyHints.GetGeneralBestDecisionUntilPassPriority(PlayerSide.Corporation, mGameState, ProgressFunc);
					if (futureBestAction != null) { Log("Deciding based on short-future simulation"); return futureBestAction; }
					Log("Defaulting to pass priority");
					return new AvailableActionsResponse() { ChosenAction = filteredActionsRequestActions.First(action => action.Type == PlayerActionType.PassPriority) };
				}
				// This is used by multiple stages early on, so just calculate it once
				bool affordEverythingNextTurn = mCardStrategyHints.IsSufficientEconomy(mGameState, PlayerSide.Corporation, true);
				// During the rez window while the Runner approaches ice, the approached ice is
				// rezzed only if that rez is legal, its server is not empty, and the hints judge
				// it worth rezzing. Otherwise control falls through to the general checks.
				if (mGameState.RunState == RunState.ApproachIce_Window_RezIce)
				{
					mLogicContext = "AvailableActionsRequest approaching ICE";
					// GetApproachedIce is dereferenced without a null check, so this branch relies
					// on an approached ice existing in this run state.
					int approachedIceId = mGameState.GetApproachedIce().InstanceID;
					AvailableActionModel? rezIceAction = filteredActionsRequestActions.FirstOrDefault(option => option.Type == PlayerActionType.Rez && option.Card1Id == approachedIceId);
					if (rezIceAction != null)
					{
						Server? server = mGameState.GetServerByCardInstance(mGameState.GetApproachedIce());
						if (!mCardStrategyHints.IsEmptyServer(mGameState, server))
						{
							if (mCardStrategyHints.IsIceWorthRezzing(mGameState, mGameState.GetApproachedIce(), server, Log))
							{
								Log("Worth rezzing approached ice"); return new AvailableActionsResponse() { ChosenAction = rezIceAction };
							}
						}
						else { Log("Not worth rezzing approached ice, server is empty"); }
					}
					else { Log("Cannot rez approached ice"); }
				}
				// Any legal rez lets the hints pick an upgrade to rez before other actions are
				// considered.
				if (legalOptionTypes.Contains(PlayerActionType.Rez))
				{
					mLogicContext = "AvailableActionsRequest consider whether any upgrade could be rezzed";
					AvailableActionModel? upgradeMaybe = mCardStrategyHints.GetBestUpgradeAction(mGameState, filteredActionsRequestActions);
					if (upgradeMaybe != null) { return new AvailableActionsResponse() { ChosenAction = upgradeMaybe }; }
				}
				mLogicContext = "Checking for ability to activate";
				AvailableActionModel? activateMaybe = mCardStrategyHints.GetBestActivateAction(mGameState, filteredActionsRequestActions);
				if (activateMaybe != null) { Log("Deciding based on card strategy hint"); return new AvailableActionsResponse() { ChosenAction = activateMaybe }; }

				// Check for a way to score, kill or trash this turn.
				mLogicContext = "Checking for way to score, trash Runner cards, or kill combo this turn";
				// A card counts as a win condition when the hints flag it as useful for that
				// purpose. The baseline count below and both search callbacks use this test.
				bool IsWinCondition(CardInstance c) { return mCardStrategyHints.IsCardUsefulFor(mGameState, c, CardStrategyHints.For.WinCondition); }
				// Baselines taken before the search. SearchTreeSuccess and SearchTreeBenefit
				// compare each simulated state against them. The trashed value is the sum of
				// printed costs of Runner cards in this turn's trash records.
				int initialCorpScore = mGameState.CorpScore;
				int initialDamage = mGameState.TurnHistory.OfType<DamageRecord>().Sum(d => d.AmountSuccessful);
				int initialValueOfTrashedRunnerCards = mGameState.TurnHistory.OfType<TrashRecord>().Sum(t => t.TrashedCard.Info.Side == PlayerSide.Runner ? t.TrashedCard.Info.Cost : 0);
				int initialTotalAdvancementTokens = mGameState.GetInstalledCorpCards().Sum(card => card.Info.Type == CardType.Agenda ? card.AdvancementTokens : 0);
				int initialRemainingClicks = mGameState.GetRemainingClicks(PlayerSide.Corporation);
				int initialTags = mGameState.Tags;
				int initialCreditDifference = mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) - mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
				int initialWinConditions = mGameState.GetInstalledCorpCards().Count(IsWinCondition);
				double initialAbilityUseValue = mGameState.TurnHistory.OfType<AbilityUsedRecord>()
					.Where(r => r.Card != null)
					.Sum(r => mCardStrategyHints.GetAbilityUseValue(mGameState, r.Card!, r.Card!.Server));
				// A simulated line succeeds on a Corp win, more damage dealt, a higher
				// trashed-Runner-card value, more win-condition cards installed, or a decision
				// that is itself a Score action.
				bool SearchTreeSuccess(GameSession session, DecisionResponse decision)
				{
					if (session.GameState.MatchState == MatchState.Ended)
					{
						if (session.GameState.MatchEndReason == MatchEndReason.CorpWinViaFlatline
						|| session.GameState.MatchEndReason == MatchEndReason.CorpWinViaAgendaPoints
						|| session.GameState.MatchEndReason == MatchEndReason.CorpWinViaCardEffect)
						{
							return true;
						}
					}
					if (session.GameState.TurnHistory.OfType<DamageRecord>().Sum(d => d.AmountSuccessful) > initialDamage) { return true; }
					if (session.GameState.TurnHistory.OfType<TrashRecord>().Sum(t => t.TrashedCard.Info.Side == PlayerSide.Runner ? t.TrashedCard.Info.Cost : 0) > initialValueOfTrashedRunnerCards) { return true; }
					if (session.GameState.GetInstalledCorpCards().Count(c => mCardStrategyHints.IsCardUsefulFor(session.GameState, c, CardStrategyHints.For.WinCondition)) > initialWinConditions) { return true; }
					if (decision is AvailableActionsResponse) { if (((AvailableActionsResponse)decision).ChosenAction.Type == PlayerActionType.Score) { return true; } } // Resolved score
					return false;
				}
				// Benefit of a simulated state relative to the baselines. Each term is a weight
				// times a change; a Corp win adds 10 and each extra win-condition card adds 5, so
				// those dominate the small per-unit terms.
				double SearchTreeBenefit(GameSession session, DecisionResponse decision, bool succeeded)
				{
					var gameState = session.GameState;
					var timingEngine = session.TimingEngine;
					var history = gameState.TurnHistory;
					// Once the simulation has moved into the Runner's turn, the Corporation turn
					// being measured sits in LastTurnHistory rather than TurnHistory.
					if (timingEngine.GetCurrentTurn()?.ActivePlayer == PlayerSide.Runner) { history = gameState.LastTurnHistory; }
					double benefit = 0;
					benefit += 0.1 * (gameState.CorpScore - initialCorpScore);
					if (session.GameState.MatchState == MatchState.Ended)
					{
						if (session.GameState.MatchEndReason == MatchEndReason.CorpWinViaFlatline
						|| session.GameState.MatchEndReason == MatchEndReason.CorpWinViaAgendaPoints
						|| session.GameState.MatchEndReason == MatchEndReason.CorpWinViaCardEffect)
						{
							benefit += 10;
						}
					}
					benefit += 5 * (gameState.GetInstalledCorpCards().Count(c => mCardStrategyHints.IsCardUsefulFor(gameState, c, CardStrategyHints.For.WinCondition)) - initialWinConditions);
					int currentTotalAdvancementTokens = gameState.GetInstalledCorpCards().Sum(card => card.Info.Type == CardType.Agenda ? card.AdvancementTokens : 0);
					benefit += 0.02 * (currentTotalAdvancementTokens - initialTotalAdvancementTokens); // Advancing, if it's going to pay off
					benefit += 0.1 * (history.OfType<DamageRecord>().Sum(d => d.AmountSuccessful) - initialDamage);
					benefit += 0.1 * (history.OfType<TrashRecord>().Sum(t => t.TrashedCard.Info.Side == PlayerSide.Runner ? t.TrashedCard.Info.Cost : 0) - initialValueOfTrashedRunnerCards);
					// Tag weight depends on state. It is 0.05 per tag when clicks remain and the
					// Runner started untagged, 0.02 when clicks remain and the Runner was already
					// tagged, and 0.01 once no clicks remain. For example, going from 0 to 2 tags
					// with a click left adds 0.1.
					benefit += ((gameState.GetRemainingClicks(PlayerSide.Corporation) > 0) ? ((initialTags == 0) ? 0.05 : 0.02) : 0.01) * (gameState.Tags - initialTags);
					benefit += 0.01 * (gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) - gameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) - initialCreditDifference);
					benefit += 0.03 * (gameState.GetRemainingClicks(PlayerSide.Corporation) - initialRemainingClicks);
					benefit += 1.0 * (history.OfType<AbilityUsedRecord>().Where(r => r.Card != null).Sum(r => mCardStrategyHints.GetAbilityUseValue(gameState, r.Card, r.Card.Server)) - initialAbilityUseValue);
					return benefit;
				}
				// Passed to GetBestActions as its second argument.
				const bool searchHumanPlayable = false;
				// The combo search starts from the live session. ValidAction and ValidCards prune
				// the branches it explores, WouldEndTurnNow stops a line at the end of the
				// Corporation turn, and the callbacks above judge each result.
				List<MCSTNode> bestActionSequence = new MonteCarloSearchTree(PlayerSide.Corporation, mCardDatabase, mCardStrategyHints, 400, 100, SearchTreeSuccess, WouldEndTurnNow, SearchTreeBenefit, MonteCarloSearchTree.LogMode.Concise)
				{
					ProgressFunc = ProgressFunc,
					ValidAction = (gameState, action, actions) =>
					{
						// No clicks, no draw, no purge
						if (action.Type == PlayerActionType.ClickForCredit
							|| action.Type == PlayerActionType.ClickToDraw
							|| action.Type == PlayerActionType.Purge) { return false; }
						// An install is explored only into an existing server whose root holds an
						// agenda, and only when the installed card is useful as a scoring upgrade.
						// Installs into servers that are not found are rejected.
						if (action.Type == PlayerActionType.InstallCorp)
						{
							Server? server = gameState.GetServerByID(action.ServerId);
							if (server != null)
							{
								// Don't install over agendas
								if (server.Root.Any(c => c.Info.Type == CardType.Agenda))
								{
									CardInstance? card = gameState.GetInstanceFromId(action.Card1Id);
									if (mCardStrategyHints.IsCardUsefulFor(gameState, card, CardStrategyHints.For.ScoringUpgrade)) { return true; }
								}
							}
							return false;
						}
						if (action.Type == PlayerActionType.Rez)
						{
							// Always give rez options for when responding to encounter handlers
							AvailableActionsRequest? availableActionsReq = mGameState.HACK_GetGameSession().GetCurrentRequest() as AvailableActionsRequest;
							// Reads the live session's current request, not the simulated state
							// passed in. Any rez offered there right now stays available to the
							// search.
							if (availableActionsReq != null && availableActionsReq.Actions.Contains(action)) { return true; }
							// Check card and where it is
							CardInstance? card = gameState.GetInstanceFromId(action.Card1Id);
							Server? cardServer = card.Server;
							if (cardServer != null)
							{
								// Don't rez over agendas
								if (cardServer.Root.Any(c => c.Info.Type == CardType.Agenda))
								{
									// and on that note, if there are any other scoring actions, don't rez over the agenda yet
									if (actions.Any(a => a.Type == PlayerActionType.Score) && mCardStrategyHints.IsCardUsefulFor(gameState, card, CardStrategyHints.For.ScoringUpgrade))
									{
										return true;
									}
								}
							}
							// Hostile cards may always be rezzed, whatever their server holds.
							if (card.GetFinalSubtypes().Contains(Subtype.Hostile)) { return true; } // Could be Mumbad City HQ
							return false; // Disallow rez
						}
						if (action.Type == PlayerActionType.Advance)
						{
							int id = action.Card1Id;
							// Only one advance target is explored: the agenda or hostile card
							// needing the fewest further advancements. For example, with agenda A
							// needing 1 and agenda B needing 3, only A is allowed. When nothing
							// qualifies, firstEligible is null and no advance matches.
							int? firstEligible = actions.Where(aam => aam.Type == PlayerActionType.Advance && aam.Card1Id != -1)
								.Select(aam => gameState.GetInstanceFromId(aam.Card1Id))
								.Where(c => (c.Info.Type == CardType.Agenda || c.GetFinalSubtypes().Contains(Subtype.Hostile)) && GetAdvancementStillRequired(c) > 0)
								.OrderBy(c => GetAdvancementStillRequired(c))
								.FirstOrDefault()?.InstanceID;
							return id == firstEligible;
						}
						if (action.Type == PlayerActionType.Activate)
						{
							// Like Mumbad City HQ
							var card = gameState.GetInstanceFromId(action.Card1Id);
							// Activations are explored only for cards with the Hostile subtype.
							return card.GetFinalSubtypes().Contains(Subtype.Hostile);
						}
						if (action.Type == PlayerActionType.PlayEventOrOp)
						{
							// Operations are explored only if they deal damage, tag, punish tags
							// or fast-advance. An untargeted form is kept only when the same card
							// has no targeted form. A Runner-card target must be the highest
							// printed cost among that card's targets. A Corporation-card target
							// must be scorable or protectable.
							CardInstance card1 = gameState.GetInstanceFromId(action.Card1Id);
							if (mCardStrategyHints.IsCardUsefulFor(gameState, card1, CardStrategyHints.For.DamageOperation)
								|| mCardStrategyHints.IsCardUsefulFor(gameState, card1, CardStrategyHints.For.TagOperation)
								|| mCardStrategyHints.IsCardUsefulFor(gameState, card1, CardStrategyHints.For.TagPunishment)
								|| mCardStrategyHints.IsCardUsefulFor(gameState, card1, CardStrategyHints.For.FastAdvanceNow)
								)
							{
								if (action.Card2Id == -1)
								{
									return !(actions.Exists(aam => aam.Card1Id == action.Card1Id && aam.Card2Id != -1));
								}
								else
								{
									CardInstance card2 = gameState.GetInstanceFromId(action.Card2Id);
									if (card2.Info.Side == PlayerSide.Runner)
									{
										// Ties in printed cost resolve to the first listed target,
										// because OrderByDescending keeps the original order of
										// equal elements.
										CardInstance? bestAlternative = gameState.GetInstanceListFromIds(actions
											.Where(aam => aam.Card1Id == action.Card1Id && aam.Card2Id != -1)
											.Select(aam => aam.Card2Id)
										).OrderByDescending(c => c.Info.Cost).First();
										return action.Card2Id == bestAlternative.InstanceID;
									}
									else { return IsScorableOrProtectable(gameState, action.Card2Id); }
								}
							}
							return false; // Would have nothing to do
						}
						PlayerActionType actionType = action.Type;
						// Action types not handled above are always explored.
						return true;
					},
					ValidCards = (gameState, cardIds, reason) =>
					{
						// Decides whether a simulated card choice is worth exploring. Empty
						// choices are rejected, install-trash choices are always kept, and
						// otherwise a choice needs a hint answer or at least one scorable or
						// protectable card.
						if (cardIds.Count < 1) { return false; }
						if (reason == ChooseCardsRequestReason.InstallTrash) { return true; }
						AbilityInvocationData? choiceAbilityData = null;
						List<RulesStateMachine> stateStack = gameState.HACK_GetTimingEngine().DEBUG_GetStateStack();
						if (stateStack.Count > 0)
						{
							RulesStateMachine topState = stateStack[stateStack.Count - 1];
							if (topState is ExecutionContext choiceCtx)
							{
								choiceAbilityData = choiceCtx.AbilityActivation?.Data;
							}
							else if (topState is ActionProcedure actionProcedure)
							{
								// With no resolving ability, an in-progress action still gives the
								// hints context: a synthetic invocation whose source card is the
								// pending action's first card.
								choiceAbilityData = new AbilityInvocationData(gameState, gameState.HACK_GetTimingEngine()) { SourceCard = actionProcedure.PendingAction.Card1 };
							}
						}
						if (mCardStrategyHints.GetBestCardsChoiceOrNull(gameState, gameState.GetInstanceListFromIds(cardIds), choiceAbilityData, reason) != null) { return true; }
						foreach (int cardId in cardIds)
						{
							if (IsScorableOrProtectable(gameState, cardId)) { return true; }
						}
						return false;
					}
				}.GetBestActions(mGameState.HACK_GetGameSession(), searchHumanPlayable);
				// The first step is played only if the last node of the sequence succeeded. Later
				// steps are chosen again on later calls, which rerun the search.
				if (bestActionSequence.Count > 0 && bestActionSequence[bestActionSequence.Count - 1].Succeeded)
				{
					Log($"Best action for score/trash/kill combo this turn is {MonteCarloSearchTree.GetResponseAsString(bestActionSequence[0].Response, mGameState.HACK_GetGameSession(), bestActionSequence[0].DecidingPlayer)}");
					return bestActionSequence[0].Response;
				}
				else { Log("None found"); }
				// Purge check
				mLogicContext = "Considering purge action";
				// For each installed Runner card, a fresh threshold from 2 to 10 inclusive is
				// rolled, and purging happens when the card's virus counters exceed it. For
				// example, a card with 6 counters triggers a purge on rolls 2 to 5, which is 4 of
				// the 9 values.
				if (legalOptionTypes.Contains(PlayerActionType.Purge))
				{
					int highRoll = 10;
					int lowRoll = 2;
					// Look for cards with enough couners to warrant purging
					List<CardInstance> runnerRezzedCards = mGameState.GetInstalledRunnerCards();
					foreach (CardInstance runnerCard in runnerRezzedCards)
					{
						int rollPurge = CapriceRandomExtensions.RandomInclusive(lowRoll, highRoll);
						if (runnerCard.VirusCounters > rollPurge)
						{
							return new AvailableActionsResponse() { ChosenAction = filteredActionsRequestActions.First(option => option.Type == PlayerActionType.Purge) };
						}
					}
				}
				// Advance check next, your deck is YOUR likely-winning advancement target
				mLogicContext = "Considering advance action";
				if (affordEverythingNextTurn) // Don't bother to advance something this turn if you can't afford everything else next turn
				{
					// Sorting puts non-ICE cards (key 0) before ICE (key 1), so agendas and other
					// advanceable cards are tried first. Actions whose card id resolves to nothing
					// also sort first.
					foreach (AvailableActionModel aam in filteredActionsRequestActions.OrderBy(aam => (mGameState.GetInstanceFromId(aam.Card1Id)?.Info.Type == CardType.ICE ? 1 : 0)).ToList())
					{
						if (aam.Type == PlayerActionType.Advance)
						{
							CardInstance card1 = mGameState.GetInstanceFromId(aam.Card1Id);

							// In case it's a card in hand or somewhere like that, and can be evaded
							Server? server = card1.Server;
							// Don't advance cards you shouldn't protect anyway
							if (mCardStrategyHints.IsCardObsolete(mGameState, card1)) { continue; }

							// The server the hints want protected. ICE is advanced only when it
							// sits on that server, and other non-agenda cards only when they do
							// not.
							Server? protectionOverrideServer = mCardStrategyHints.GetServerToProtect(mGameState, Log);
							bool protectionServerCheck = false;
							double cardProtectionValue = mCardStrategyHints.GetServerProtectionValue(mGameState, server);
							double handProtectionValue = mCardStrategyHints.GetServerProtectionValue(mGameState, mGameState.HQ, new ServerProtectionFlags(false, false, true));
							// An agenda passes when its server's protection exceeds half the
							// Runner's credits or exceeds HQ's protection. For example, with the
							// Runner at 8 credits, a protection value of 5 beats 4 and passes.
							if (card1.Info.Type == CardType.Agenda)
							{
								// Agendas only advanced on the protection server
								protectionServerCheck = (cardProtectionValue > 0.5 * mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner))
									|| cardProtectionValue > handProtectionValue;
							}
							else if (card1.Info.Type == CardType.ICE) { protectionServerCheck = protectionOverrideServer == server; }
							else { protectionServerCheck = protectionOverrideServer != server; }

							bool shouldAdvanceThis = false;
							int alreadyPlacedTokens = card1.AdvancementTokens;
							// A card with tokens already is always advanced. An untouched card is
							// advanced only if it passes the server check and credits alone
							// (thisTurn false) reach its limit; a limit of 3 with 4 credits gives
							// min(4, 20, 20) = 4 and passes. At or beyond the limit, the
							// OverAdvance hint overrides both cases.
							int advanceLimit = mCardStrategyHints.GetAdvancementLimit(mGameState, card1);

							// Discounting rezzed limits, so needs a token right now for practical scoring action / threat to trash
							if (alreadyPlacedTokens > 0) { shouldAdvanceThis = true; }
							else if (protectionServerCheck && GetPotentialAdvancement(card1, thisTurn: false) >= advanceLimit)
							{
								shouldAdvanceThis = true;
							}
							// If we're over-advancing, probably intended to steal the card
							if (alreadyPlacedTokens >= advanceLimit)
							{
								shouldAdvanceThis = mCardStrategyHints.IsCardUsefulFor(mGameState, card1, CardStrategyHints.For.OverAdvance);
							}
							if (shouldAdvanceThis)
							{
								return new AvailableActionsResponse() { ChosenAction = aam };
							}
						}
					}
				}
				// Reached when nothing was advanced, including when the economy check skipped the
				// loop entirely.
				Log("Nothing to advance" + (affordEverythingNextTurn ? "" : " (can't afford it)"));
				// Install check before spending on economy, install over rivals, especially the one you don't advance
				if (legalOptionTypes.Contains(PlayerActionType.InstallCorp))
				{
					mLogicContext = "Considering priority install";
					// The ranked list comes back best first, and the top entry is taken.
					List<LabelledAction> priorityInstalls = mCardStrategyHints.GetRankedCorpInstallOptions(mGameState, filteredActionsRequestActions,
						new CardStrategyHints.RankedInstallFlags(true, true), Log);
					if (priorityInstalls.Count > 0) { return new AvailableActionsResponse() { ChosenAction = priorityInstalls[0].Action }; }
				}
				Log("No obvious install options");
				// Economy check if not
				mLogicContext = "Preparing economy options list";
				// Computed once and reused by up to three later checks. It can be null when no
				// economy action is legal.
				AvailableActionModel? economyCardActionsMaybe = GetBestMainPhaseEconomyOption(filteredActionsRequestActions);
				mLogicContext = "Checking economy";
				// Text only for logs. It shows the pool, the printed cost of unrezzed installed
				// cards, and the highest printed cost in HQ, or "[None]" when HQ is empty.
				string creditContext = $" ({mGameState.CorpCredits} credits in pool with {mGameState.GetInstalledCorpCards().Sum(ic => ic.IsRezzed ? 0 : ic.Info.Cost)} printed rez cost of unrezzed cards installed, and highest printed cost in hand is {(mGameState.HQ.Hand.Count > 0 ? (object)mGameState.HQ.Hand.OrderBy(c => c.Info.Cost).Last().Info.Cost : "[None]")} )";
				// When next turn is unaffordable, any economy option is taken, including a plain
				// click-for-credit.
				if (!affordEverythingNextTurn)
				{
					Log($"I am feeling poor{creditContext}");
					if (economyCardActionsMaybe != null) { return new AvailableActionsResponse() { ChosenAction = economyCardActionsMaybe }; }
				}
				// When the current economy is insufficient, only economy options other than
				// click-for-credit are taken at this point.
				if (!mCardStrategyHints.IsSufficientEconomy(mGameState, PlayerSide.Corporation))
				{
					if (economyCardActionsMaybe != null && economyCardActionsMaybe.Type != PlayerActionType.ClickForCredit)
					{
						Log($"Prioritising economy{creditContext}"); return new AvailableActionsResponse() { ChosenAction = economyCardActionsMaybe };
					}
					else { Log($"Economy is a moderate priority{creditContext}"); }
				}
				else { Log($"Economy is not a high priority right now{creditContext}"); }

				// Card selection installs for space
				mLogicContext = "Checking space in hand";
				// Negative space means HQ is over its hand-size limit. Zero space with more than
				// one click left also triggers installing from hand.
				int handSizeSpace = mGameState.GetHandSize(PlayerSide.Corporation) - mGameState.HQ.Hand.Count;
				//  - negative: remove cards from hand with just archives installs or trashing, leave some clicks
				//  - zero: try to keep clicks
				if (handSizeSpace < 0 || (handSizeSpace == 0 && mGameState.GetRemainingClicks(PlayerSide.Corporation) > 1))
				{
					Log("Got a lot of cards in hand");
					if (legalOptionTypes.Contains(PlayerActionType.InstallCorp))
					{
						mLogicContext = "Considering non-priority install";
						// Default ranking flags, unlike the priority pass above, so this can
						// return installs the earlier check did not rank.
						List<LabelledAction> advancementInstalls = mCardStrategyHints.GetRankedCorpInstallOptions(mGameState, filteredActionsRequestActions,
							new CardStrategyHints.RankedInstallFlags(), Log);
						if (advancementInstalls.Count > 0) { return new AvailableActionsResponse() { ChosenAction = advancementInstalls[0].Action }; }
					}
				}

				mLogicContext = "End of AvailableActionsRequest";

				// Generic final checks
				// Use leftover economy
				if (economyCardActionsMaybe != null) { Log("Not sure what to do"); return new AvailableActionsResponse() { ChosenAction = economyCardActionsMaybe }; }
				// Pass priority
				AvailableActionModel? passPriorityMaybe = filteredActionsRequestActions.FirstOrDefault(action => action.Type == PlayerActionType.PassPriority);
				// Passing is preferred over the generic search whenever it is legal.
				if (passPriorityMaybe != null) { Log($"Passing priority"); return new AvailableActionsResponse() { ChosenAction = passPriorityMaybe }; }

				mLogicContext = "Uncertain, general best decision until pass priority";
				// Reached only when passing is not legal. A null result falls through to a random
				// legal action.
				DecisionResponse? generalBest = mCardStrategyHints.GetGeneralBestDecisionUntilPassPriority(PlayerSide.Corporation, mGameState, ProgressFunc);
				if (generalBest != null) { return generalBest; }

				else
				{
					// Unhandled AvailableActionsRequest
					string legalOptionNames = string.Join("; ", filteredActionsRequestActions.Select(opt => opt.GetAvailableActionString(mGameState)));
					Log($"AvailableActionsRequest unhandled, choosing at random from {legalOptionNames}");
					return new AvailableActionsResponse() { ChosenAction = filteredActionsRequestActions.RandomEntry() };
				}
			}
			else if (req is SelectSimpleOptionRequest)
			{
				// Only enabled options are candidates, and each keeps its index in the full
				// Options list. responseIndex stays negative until some step chooses.
				SelectSimpleOptionRequest simpleOptionRequest = (SelectSimpleOptionRequest)req;
				int responseIndex = -1;
				List<(int, string)> enabledOptions = new List<(int, string)>();
				for (int i = 0; i < simpleOptionRequest.Options.Count; i++)
				{
					if (simpleOptionRequest.EnabledOptions[i])
					{
						enabledOptions.Add((i, simpleOptionRequest.Options[i]));
					}
				}
				// A mulligan prompt is recognised by exactly two enabled options, the second
				// labelled "Take a Mulligan". Index 1 takes the mulligan and index 0 keeps the
				// hand.
				if (responseIndex < 0 && enabledOptions.Count == 2 && enabledOptions[1].Item2 == "Take a Mulligan")
				{
					mLogicContext = "Mulligan";
					bool wantMulligan = false;
					// Mulligan when fewer than two affordable ICE are in hand, or when HQ holds
					// more than two agendas.
					List<CardInstance> liveIce = CardStrategyHints.GetAffordableIce(mGameState);
					if (liveIce.Count < 2) { Log("Didn't draw enough ice"); wantMulligan = true; }
					else if (mGameState.HQ.Hand.Sum(card => card.Info.Type == CardType.Agenda ? 1 : 0) > 2)
					{
						Log("Drew too many agendas");
						wantMulligan = true;
					}
					else
					{
						Log("This hand will do");
						wantMulligan = false;
					}
					responseIndex = wantMulligan ? 1 : 0;
				}
				if (responseIndex < 0)
				{
					if (histories[histories.Count - 1] is ExecutionContext execCtx)
					{
						AbilityInvocationData? abilityInvocationData = execCtx.AbilityActivation?.Data;
						if (abilityInvocationData != null)
						{
							// The hint's answer is used as an option index. A negative result
							// leaves the request to the random fallback below.
							responseIndex = mCardStrategyHints.GetBestCardAbilitySimpleOptionIndex(mGameState, abilityInvocationData, enabledOptions);
						}
					}
				}
				if (responseIndex < 0)
				{
					string enabledOptionNames = string.Join("; ", enabledOptions.Select(tuple => tuple.Item2));
					Log($"SimpleOptionRequest unhandled, choosing at random from {enabledOptionNames}");
					// Item1 is the original option index, so a disabled option is never returned.
					responseIndex = enabledOptions.RandomEntry().Item1;
				}
				return new SelectSimpleOptionResponse() { ChosenIndices = new List<int>() { responseIndex } };
			}
			else if (req is ChooseCardsRequest)
			{
				ChooseCardsRequest cardRequest = (ChooseCardsRequest)req;
				// Try for real AI option
				ChooseCardsResponse? hintSelection = mCardStrategyHints.GetBestChooseCardsResponseOrNull(mGameState, histories[histories.Count - 1], cardRequest);
				if (hintSelection != null) { return hintSelection; }
				// Random responses not migrated to strategy hints
				// No constraints card selection fallback
				if (cardRequest.Constraints == null || cardRequest.Constraints.Count == 0)
				{
					// With no constraints, picks a random count between MinToChoose and
					// MaxToChoose. Whether ids may repeat follows AllowDuplicates.
					if (cardRequest.AllowDuplicates) { Log($"ChooseCardsRequest nonunique unhandled, choosing at random"); return new ChooseCardsResponse() { ChosenCards = cardRequest.OptionIds.RandomNonUniqueList(cardRequest.MinToChoose, cardRequest.MaxToChoose) }; }
					else { Log($"ChooseCardsRequest unique unhandled, choosing at random"); return new ChooseCardsResponse() { ChosenCards = cardRequest.OptionIds.RandomUniqueList(cardRequest.MinToChoose, cardRequest.MaxToChoose) }; }
				}
				// Pick until full card selection fallback
				Log($"ChooseCardsRequest with constraints unhandled, choosing at random");
				// Only the first constraint is used. Weight indices are drawn randomly without
				// replacement, and each weight is added if the total stays within the maximum,
				// until the minimum is reached. For example, with min 3, max 4 and weights [2, 3,
				// 1], drawing 2, then 3 (5 would exceed 4, so skipped), then 1 ends at 3.
				int minimumConstraintValue = cardRequest.Constraints[0].MinimumSum;
				int maximumConstraintValue = cardRequest.Constraints[0].MaximumSum;
				int valueGathered = 0;
				List<int> valueOptions = Enumerable.Range(0, cardRequest.Constraints[0].Weights.Count).ToList();
				ChooseCardsResponse constraintSelection = new ChooseCardsResponse() { ChosenCards = new List<int>() };
				while (valueGathered < minimumConstraintValue)
				{
					// Every weight drawn and none left: take one of the selections that do fit.
					if (valueOptions.Count == 0) { return new ChooseCardsResponse() { ChosenCards = WeightAlgorithms.MinimalCombinations(minimumConstraintValue, maximumConstraintValue, cardRequest.OptionIds, cardRequest.Constraints[0].Weights).RandomEntry() }; }
					int indexOption = valueOptions.RandomEntry();
					valueOptions.Remove(indexOption);
					int addValue = cardRequest.Constraints[0].Weights[indexOption];
					// Add it if it wouldn't overflow
					if (valueGathered + addValue <= maximumConstraintValue)
					{
						valueGathered += addValue;
						constraintSelection.ChosenCards.Add(cardRequest.OptionIds[indexOption]);
					}
				}
				return constraintSelection;
			}
			else if (req is JackOutOrContinueDecisionRequest)
			{
				// Jack-out decisions are a coin flip.
				return new JackOutOrContinueDecisionResponse() { Choice = ((CapriceRandomExtensions.mRng.Next(2) == 0) ? JackOutDecision.JackOut : JackOutDecision.Continue) };
			}
			else if (req is NumericDecisionRequest)
			{
				// Next excludes its upper bound, so adding 1 makes Maximum itself a possible
				// value.
				return new NumericDecisionResponse() { Value = CapriceRandomExtensions.mRng.Next(((NumericDecisionRequest)req).Minimum, ((NumericDecisionRequest)req).Maximum + 1) };
			}
			else if (req is SelectServerRequest)
			{
				return new SelectServerResponse() { Choice = ((SelectServerRequest)req).OptionIds.RandomEntry() };
			}
			else if (req is ChooseNextAccessRequest accessRequest)
			{
				// A random access type. A known card id is drawn only for the KnownCard type, and
				// -1 is sent otherwise.
				NextAccessChoiceType chosenAccessType = accessRequest.AvailableTypes.RandomEntry();
				int cardId = -1;
				if (chosenAccessType == NextAccessChoiceType.KnownCard) { cardId = accessRequest.KnownCardIds.RandomEntry(); }
				return new ChooseNextAccessResponse() { ChoiceType = chosenAccessType, KnownCardId = cardId };
			}
			else if (req is SelectCreditSourcesRequest)
			{
				// Pays from card sources first, each card at most once and up to its amount, then
				// takes the rest from the pool. For example, 5 due with one card source holding 3
				// gives 3 from the card, then 2 from the pool. The assert expects the pool to
				// cover whatever remains.
				SelectCreditSourcesRequest creditRequest = (SelectCreditSourcesRequest)req;
				SelectCreditSourcesResponse response = new SelectCreditSourcesResponse() { ChosenSources = new List<CreditSource>() };
				int remainingAmountToPay = creditRequest.AmountToPay;
				while (remainingAmountToPay > 0)
				{
					CreditSource? firstCardSourceStillAvailable = creditRequest.LegalSources.FirstOrDefault(src =>
						src.Type == CreditSourceType.Card
						&& src.Amount > 0
						&& !response.ChosenSources.Any(chosen => chosen.CardId == src.CardId)
					);
					if (firstCardSourceStillAvailable != null)
					{
						int overpay = Math.Min(remainingAmountToPay, firstCardSourceStillAvailable.Amount);
						CreditSource overpaySource = new CreditSource() { Amount = overpay, CardId = firstCardSourceStillAvailable.CardId, Type = firstCardSourceStillAvailable.Type };
						response.ChosenSources.Add(overpaySource);
						remainingAmountToPay -= overpay;
					}
					else
					{
						// Out of card sources, no triggers implemented, fall back to pool
						CreditSource poolSource = creditRequest.LegalSources.FirstOrDefault(src => src.Type == CreditSourceType.Pool);
						int overpay = Math.Min(remainingAmountToPay, poolSource.Amount);
						CreditSource overpaySource = new CreditSource() { Amount = overpay, Type = CreditSourceType.Pool };
						response.ChosenSources.Add(overpaySource);
						remainingAmountToPay -= overpay;
						Asserts.True(remainingAmountToPay == 0, "");
					}
				}
				return response;
			}
			else if (req is SelectSubroutinesRequest)
			{
				SelectSubroutinesRequest subReq = (SelectSubroutinesRequest)req;
				// With a max-break set, a random count from Minimum to (subroutines outside the
				// set plus MaxBreaksFromSet) is picked. While set picks remain, draws come from
				// every remaining option; after that, only from subroutines outside the set. For
				// example, options {1,2,3,4}, set {1,2} and one allowed break give a count of up
				// to 3.
				if (subReq.MaxBreakSet != null)
				{
					List<int> maxBreakCopy = subReq.MaxBreakSet.ToList();
					List<int> otherSubs = subReq.OptionsPerCard.Single().Except(maxBreakCopy).ToList();
					List<int> optionsLeft = subReq.OptionsPerCard.Single().ToList();
					int safeSubsLeft = subReq.MaxBreaksFromSet;
					int maxSubToBreak = otherSubs.Count + subReq.MaxBreaksFromSet;
					int selectToBreak = CapriceRandomExtensions.RandomInclusive(subReq.Minimum, maxSubToBreak);
					List<int> listToBreak = new List<int>();
					while (selectToBreak > 0 && (otherSubs.Any() || safeSubsLeft > 0))
					{
						int option = (safeSubsLeft > 0 ? optionsLeft : otherSubs).RandomEntry();
						optionsLeft.Remove(option);
						if (maxBreakCopy.Contains(option)) { safeSubsLeft--; }
						maxBreakCopy.Remove(option);
						otherSubs.Remove(option);
						selectToBreak--;
						listToBreak.Add(option);
					}
					return SelectSubroutinesResponse.FromRequestAndSubList(subReq, listToBreak);
				}
				else
				{
					// With no break set, a random unique selection sized between Minimum and
					// Maximum is made from the single card's options.
					List<int> ice = subReq.OptionsPerCard.Single().RandomUniqueList(subReq.Minimum, subReq.Maximum);
					return SelectSubroutinesResponse.FromRequestAndSubList(subReq, ice);
				}
			}
			else if (req is SelectCardNameRequest selectNameRequest)
			{
				// Candidate names are supported card titles matching the type restriction (None
				// allows every type) and not on the prohibited list. Duplicates are removed before
				// the random pick.
				List<string> supportedCardNames = mCardDatabase.GetSupportedCards()
					.Where(ci => selectNameRequest.CardTypeRestriction == CardType.None || selectNameRequest.CardTypeRestriction == ci.Type)
					.Where(ci => selectNameRequest.ProhibitedCardNames == null || !selectNameRequest.ProhibitedCardNames.Contains(ci.Title))
					.Select(ci => ci.Title)
					.Distinct()
					.ToList();
				return new SelectCardNameResponse { Name = supportedCardNames.RandomEntry() };
			}
			else
			{
				// Any request type not listed above ends here.
				throw new Exception($"Didn't handle {req}");
			}
		}
		/// <summary>
		/// Wraps GetResponseInternal with per-decision bookkeeping: log archiving, cache resets,
		/// turn-history catch-up and response logging. Rejects requests addressed only to the
		/// Runner.
		/// </summary>
		public DecisionResponse GetResponse(DecisionRequest req)
		{
			// Handle log stuff before real logic processing
			if (req.DecidingPlayer != PlayerSide.Corporation && req.DecidingPlayer != PlayerSide.Both)
			{
				throw new Exception("Corp AI was called when it is not Corp's turn to act");
			}
			// A copy is archived so that clearing RecentLog does not empty the archived entry.
			List<string> recentLogCopy = mRecentLog.ToList();
			mArchivedLog.Add(recentLogCopy);
			mRecentLog.Clear();
			// The protect-server cache is reset for both keys on every decision, so each decision
			// recomputes it.
			mCardStrategyHints.CorpCachedServerToProtect[true] = null;
			mCardStrategyHints.CorpCachedServerToProtect[false] = null;
			// Cache stuff
			if (mGameState.TurnNumber > mStrategyStateCache.Turns)
			{
				// Catch-up for turns the cache has not seen. A list indexed by turn number is
				// filled by walking back through previous sessions while their turn number is
				// above the cached count; the first, most recent, session seen for a turn wins.
				// Turns are then added in ascending order. For example, with 2 turns cached at
				// turn 4, slots 3 and 4 are filled and added in that order.
				List<History> historiesToCache = new List<History>();
				for (int i = 0; i < mGameState.TurnNumber + 1; i++) { historiesToCache.Add(null!); } // init nulls
				GameSession? scan = mGameState.HACK_GetGameSession();
				while (scan != null && scan.GameState.TurnNumber > mStrategyStateCache.Turns)
				{
					if (historiesToCache[scan.GameState.TurnNumber] == null)
					{
						historiesToCache[scan.GameState.TurnNumber] = scan.GameState.LastTurnHistory;
					}
					scan = scan.GetPreviousSession();
				}
				for (int i = 0; i < historiesToCache.Count; i++)
				{
					if (historiesToCache[i] != null)
					{
						if (i < mGameState.TurnNumber) { Log($"Catching up history from Turn {i}"); }
						mStrategyStateCache.AddTurn(historiesToCache[i]);
					}
				}
				Log($"Current Turn: {mGameState.TurnNumber}");
			}
			// Begin actual logic
			mLogicContext = "";
			DecisionResponse response = GetResponseInternal(req);
			// Replaced by readable text where possible: the action string, the chosen option's
			// label, or the titles of uniquely chosen cards.
			string responseText = response.ToString();
			if (response is AvailableActionsResponse)
			{
				responseText = ((AvailableActionsResponse)response).ChosenAction.GetAvailableActionString(mGameState);
			}
			else if (response is SelectSimpleOptionResponse)
			{
				SelectSimpleOptionResponse optionResponse = (SelectSimpleOptionResponse)response;
				SelectSimpleOptionRequest? optionRequest = req as SelectSimpleOptionRequest;
				if (optionRequest != null)
				{
					// Only the first chosen index is shown. Index responses here always hold
					// exactly one index.
					responseText = optionRequest.Options[optionResponse.ChosenIndices[0]];
				}
			}
			else if (req is ChooseCardsRequest)
			{
				ChooseCardsRequest chooseCardsRequest = (ChooseCardsRequest)req;
				if (chooseCardsRequest.Constraints == null || chooseCardsRequest.Constraints.Count == 0)
				{
					if (chooseCardsRequest.AllowDuplicates == false)
					{
						ChooseCardsResponse? chooseCardsResponse = response as ChooseCardsResponse;
						if (chooseCardsResponse != null)
						{
							responseText = string.Join(", ", chooseCardsResponse.ChosenCards.Select(card => mGameState.GetInstanceFromId(card)?.Info.Title));
						}
					}
				}
			}
			Log("[Response] " + responseText);
			// Stored on both this object and the hints so later decisions can refer to the last
			// answer.
			LastResponse = response;
			mCardStrategyHints.CorpLastResponse = response;
			return response;
		}
		private readonly CardDatabase mCardDatabase;
		private CGameState mGameState;
		private readonly StrategyStateCache mStrategyStateCache;
		private List<List<string>> mArchivedLog;
		private List<string> mRecentLog;
		private AiKnowledgeStream mAiKnowledgeStream;
		private string mLogicContext;
		/// <summary>
		/// Progress callback forwarded to every search and to the hints' simulations. It may be
		/// null.
		/// </summary>
		readonly Action<int, float>? ProgressFunc;
		public DecisionResponse? LastResponse;
		/// <summary>
		/// Pending actions, tried head first. The head is removed only when an equal action is
		/// offered, so an illegal head blocks the rest of the queue until it becomes legal.
		/// </summary>
		public List<AvailableActionModel> ActionQueue;
		/// <summary>
		/// The single registered instance. The constructor sets it and ClearGlobalInstance resets
		/// it.
		/// </summary>
		static CorpStrategy? globalInstance = null;
		/// <summary>
		/// Built in the constructor with this strategy, the shared knowledge stream and the state
		/// cache. Most card-level choices are delegated to it.
		/// </summary>
		private readonly CardStrategyHints mCardStrategyHints;

	}
}
