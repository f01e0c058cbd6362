/*
 * Decides every Runner response for a game. GetResponse archives the previous response's log,
 * feeds turn histories not yet recorded into the strategy state cache, and hands the request to
 * GetResponseInternal, which dispatches on its concrete type. For action requests it tries a
 * ladder of stages in turn: queued actions, card hints, mid-run search, server scoring with run
 * prediction, tags, economy, card plays, then credits or passing. Run choices come from
 * CalculateRun, a Monte Carlo search over copied sessions whose best path is cached per server in
 * the hints' RunnerPathCache and replayed while it still fits. PredictAndCalculateRun plays a
 * starting action and a run on a copy before searching, and the hints object, the session's shared
 * knowledge stream and an optional static instance carry state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
	/// <summary>
	/// One object serves a whole game: the strategy state cache accumulates turns, and the hints
	/// keep server scores and run paths between requests, so later decisions depend on earlier
	/// ones.
	/// </summary>
	public class RunnerStrategy : IStrategy
	{
		// Inputs:
		private readonly CardDatabase mCardDatabase;
		/// <summary>
		/// The live game state; the constructor reaches its session to share the knowledge stream,
		/// and the run prediction and search work on copies of that session.
		/// </summary>
		private readonly CGameState mGameState;

		// Hints:
		private readonly CardStrategyHints mCardStrategyHints;
		/// <summary>
		/// Returns the hints object this strategy built, so callers see the ServerList, RunPlanning
		/// and path cache that the decision logic writes.
		/// </summary>
		public CardStrategyHints GetCardStrategyHints() { return mCardStrategyHints; }

		// Caches:
		private readonly StrategyStateCache mStrategyStateCache;

		// Record the AI's logs, one list per response:
		private readonly List<List<string>> mArchivedLog;
		/// <summary>
		/// GetResponse archives the recent log at the start of each call, so an entry holds the
		/// lines written while the previous response was produced; the first entry is empty unless
		/// something was logged before the first call.
		/// </summary>
		public List<List<string>> ArchivedLog { get { return mArchivedLog; } }
		private readonly List<string> mRecentLog;
		/// <summary>
		/// Lines logged since the current GetResponse call began; they move into ArchivedLog when
		/// the next call starts.
		/// </summary>
		public List<string> RecentLog { get { return mRecentLog; } }

		// Knowledge:
		private readonly AiKnowledgeStream mAiKnowledgeStream;
		/// <summary>
		/// Either the stream the constructor created and stored on the session, or the one it found
		/// there, so a second strategy on the same session reads the same knowledge.
		/// </summary>
		public AiKnowledgeStream KnowledgeStream { get { return mAiKnowledgeStream; } }

		// Minimum run path value that is worth pursuing:
		public const double RUN_PATH_VALUE_THRESHOLD = 0.1;

		/// <summary>
		/// Label of the decision stage in progress; Log puts it in front of each message,
		/// GetResponse resets it to empty, and stages overwrite it as they go, so a message carries
		/// the most recent stage label.
		/// </summary>
		private string mLogicContext;

		// Progress callback for long simulations:
		private readonly Action<int, float> ProgressFunc;

		/// <summary>
		/// Returns the instance registered by a constructor called with setGlobalInstance; throws
		/// when none is registered, including after ClearGlobalInstance.
		/// </summary>
		public static RunnerStrategy GetGlobalInstance()
		{
			if (globalInstance == null)
			{
				throw new InvalidOperationException("Can't call for static instance, none has been set.");
			}

			return globalInstance;
		}

		/// <summary>
		/// The same lookup without the exception: null when nothing is registered.
		/// </summary>
		public static RunnerStrategy GetGlobalInstanceOrNull()
		{
			if (globalInstance == null)
			{
				return null;
			}

			return GetGlobalInstance();
		}

		/// <summary>
		/// Unregisters the global instance; this must happen before another constructor may
		/// register itself, since the constructor throws while a registration exists.
		/// </summary>
		public static void ClearGlobalInstance()
		{
			globalInstance = null;
		}

		// Run Calculator Options:
		public struct RunCalculatorFlags
		{
			/// <summary>
			/// The defaults describe a plain run search: no jacking out and damage allowed.
			/// AllowJackOut switches CalculateRun's scoring to absolute state values and is handed
			/// to the search tree; with AllowDamage false, new damage makes a state terminal, and
			/// with AllowPreventSteal false, a CannotStealState effect does.
			/// </summary>
			public RunCalculatorFlags(bool allowJackOut = false, bool allowDamage = true, bool allowPreventSteal = false, bool allowPreventTrash = false)
			{
				AllowJackOut = allowJackOut;
				AllowDamage = allowDamage;
				AllowPreventSteal = allowPreventSteal;
				AllowPreventTrash = allowPreventTrash;
			}

			public bool AllowJackOut { get; set; }
			public bool AllowDamage { get; set; }
			public bool AllowPreventSteal { get; set; }
			public bool AllowPreventTrash { get; set; }
		}

		// The most recent response given:
		public DecisionResponse LastResponse;
		/// <summary>
		/// Static slot shared by all instances; written by the constructor when asked to register
		/// and cleared by ClearGlobalInstance.
		/// </summary>
		private static RunnerStrategy globalInstance;

		/// <summary>
		/// Actions to take in order. GetResponseInternal compares only the head against the offered
		/// options, taking and removing it on a match; without a match the head stays and the usual
		/// stages decide.
		/// </summary>
		public List<AvailableActionModel> ActionQueue;

		/// <summary>
		/// Takes over the session's knowledge stream or creates it, then builds the hints over the
		/// database, this strategy, the stream and the state cache. Registering as the global
		/// instance throws if another instance is already registered.
		/// </summary>
		public RunnerStrategy(CardDatabase db, CGameState gameState, Action<int, float> onAiProgress = null, bool setGlobalInstance = false)
		{
			mCardDatabase = db;
			mGameState = gameState;
			// Keeping previous sessions is what lets GetResponse walk GetPreviousSession to
			// recover turn histories it has not yet recorded.
			mGameState.HACK_GetGameSession().StorePreviousSessions = true;
			mStrategyStateCache = new StrategyStateCache();

			mArchivedLog = new List<List<string>>();
			mRecentLog = new List<string>();
			mLogicContext = "";

			ProgressFunc = onAiProgress;

			// One stream shared by both sides:
			if (mGameState.HACK_GetGameSession().AIKnowledgeEventStream == null)
			{
				// The first strategy on a session creates the stream and stores it there; a later
				// one, such as the other side's strategy, casts and reuses it, so knowledge events
				// gather in one stream.
				mAiKnowledgeStream = new AiKnowledgeStream(mGameState);
				mGameState.HACK_GetGameSession().AIKnowledgeEventStream = mAiKnowledgeStream;
			}
			else
			{
				mAiKnowledgeStream = (AiKnowledgeStream) mGameState.HACK_GetGameSession().AIKnowledgeEventStream;
			}

			// The hints need the stream and cache built above, so they are created after them;
			// they also receive this strategy.
			mCardStrategyHints = new CardStrategyHints(db, this, mAiKnowledgeStream, mStrategyStateCache);

			ActionQueue = new List<AvailableActionModel>();

			// The option to set self as global single-instance strategy:
			if (setGlobalInstance)
			{
				if (globalInstance != null)
				{
					throw new InvalidOperationException("Not thread-safe, limit to one instance at a time.");
				}

				globalInstance = this;
			}
		}

		/// <summary>
		/// Keeps the message for RecentLog and writes it with a Runner AI prefix and the current
		/// context, e.g. context "Mulligan" and message "x" give "Runner AI, Mulligan: x"; with an
		/// empty context the comma part is dropped.
		/// </summary>
		private void Log(string message)
		{
			mRecentLog.Add(message);
			Utilities.Log($"{"Runner AI"}{(mLogicContext != "" ? ", " + mLogicContext : "")}: {message}");
		}

		/// <summary>
		/// Filters with GetCardsWorthKeeping, then returns the hints' sorted copy by runner
		/// priority; action requests store this list on the hints for the later stages.
		/// </summary>
		private List<CardInstance> GetSortedCardsWorthKeeping(List<CardInstance> cards)
		{
			List<CardInstance> worthKeeping = GetCardsWorthKeeping(cards);
			return mCardStrategyHints.GetCopyOfCardListSortedByRunnerPriority(mGameState, worthKeeping);
		}

		/// <summary>
		/// A card must first pass the basic wasteful-install check. It is then kept if the hints
		/// call it useful for keeping, if it has a console, fracter, decoder or killer subtype that
		/// no installed card has yet, or, while an essential breaker subtype is missing, if it is
		/// an AI or trojan or an icebreaker of none of the three breaker subtypes. The mulligan
		/// decision and the cached hand list both use this result.
		/// </summary>
		private List<CardInstance> GetCardsWorthKeeping(List<CardInstance> cards)
		{
			List<Subtype> prioritySubtypes = new List<Subtype>() { Subtype.Console, Subtype.Fracter, Subtype.Decoder, Subtype.Killer };

			List<CardInstance> installedRunnerCards = mGameState.GetInstalledRunnerCards();
			foreach (CardInstance installed in installedRunnerCards)
			{
				List<Subtype> iSubtypes = installed.GetFinalSubtypes();
				// Walks backwards so RemoveAt does not shift the next unchecked subtype; e.g. an
				// installed fracter removes Fracter, leaving console, decoder and killer still
				// wanted.
				for (int i = prioritySubtypes.Count-1; i > -1; i--)
				{
					if (iSubtypes.Contains(prioritySubtypes[i]))
					{
						prioritySubtypes.RemoveAt(i);
					}
				}
			}
			// True when the hints report an essential breaker subtype missing from the installed
			// cards and the grip; it widens the keep rule for generic breakers below.
			bool needEssentialBreaker = CardStrategyHints.GetEssentialBreakerSubtypesNotInGripOrExclusions(mGameState, installedRunnerCards).Count > 0;

			List<CardInstance> cardsWorthKeeping = new List<CardInstance>();
			foreach (CardInstance card in cards)
			{
				bool worthKeeping = false;

				// The check gets an empty action list here, unlike the run-planning call, which
				// passes the plausible installs.
				if (mCardStrategyHints.IsBasicWastefulInstallCheckPassed(mGameState, card, new List<AvailableActionModel>()))
				{
					worthKeeping = mCardStrategyHints.IsCardUsefulFor(mGameState, card, CardStrategyHints.For.WorthKeeping);

					List<Subtype> subtypes = card.GetFinalSubtypes();
					// A still-missing priority subtype overrides a negative usefulness verdict.
					if (prioritySubtypes.Any(a => subtypes.Contains(a)))
					{
						worthKeeping = true;
					}

					if (needEssentialBreaker)
					{
						if (subtypes.Contains(Subtype.AI) || subtypes.Contains(Subtype.Trojan))
						{
							worthKeeping = true;
						}
						else if (subtypes.Contains(Subtype.Icebreaker) && !subtypes.Contains(Subtype.Decoder) && !subtypes.Contains(Subtype.Fracter) && !subtypes.Contains(Subtype.Killer))
						{
							worthKeeping = true;
						}
					}
				}

				// Keep only one copy of each title:
				if (worthKeeping && !cardsWorthKeeping.Any(c => c != card && c.Info.Title == card.Info.Title))
				{
					// Copies are compared against cards already kept, so the earliest kept copy of
					// a title blocks later ones, while a copy that failed the checks blocks
					// nothing.
					cardsWorthKeeping.Add(card);
				}
			}

			return cardsWorthKeeping;
		}

		/// <summary>
		/// Returns a response from the first branch matching the request's type, throwing for
		/// unmatched types. The top of the timing engine's state stack supplies context: an
		/// ExecutionContext exposes the resolving ability for card hints, and an ActionProcedure
		/// awaiting trash selects the install-trash logic. Many branches fall back to random picks
		/// when no stage decides.
		/// </summary>
		private DecisionResponse GetResponseInternal(DecisionRequest req)
		{
			List<RulesStateMachine> machineStack = mGameState.HACK_GetTimingEngine().DEBUG_GetStateStack();
			// The top machine is read unconditionally below, so an empty stack is rejected before
			// any branch runs.
			if (machineStack.Count < 1)
			{
				throw new Exception("State stack is empty");
			}

			RulesStateMachine lastMachineInStack = machineStack[machineStack.Count - 1];

			Log($"Hand: {string.Join(", ", mGameState.Grip.Select(card => card.ToString()))}");

			if (req is AvailableActionsRequest aar)
			{
				// Wish actions are removed at the start, so neither the later stages nor the
				// random fallback can choose one.
				List<AvailableActionModel> options = aar.Actions.Where(aa => aa.Type != PlayerActionType.Wish).ToList();
				Log($"{mGameState.TurnState}, choosing from:");
				foreach (AvailableActionModel option in options)
				{
					Log($" - {option.GetAvailableActionString(mGameState)}");
				}

				// A lone pass-priority option is taken before the queue is consulted, so a queued
				// action waits for a request that offers it.
				if (options.Count == 1 && options[0].Type == PlayerActionType.PassPriority)
				{
					Log("Autochoosing Pass Priority");
					return new AvailableActionsResponse() { ChosenAction = options[0] };
				}

				// Check for queue:
				if (ActionQueue.Count > 0)
				{
					mLogicContext = "Checking for queued action";
					AvailableActionModel queueAction = ActionQueue[0];
					foreach (AvailableActionModel availableAction in options)
					{
						if (AvailableActionModel.AreEqual(queueAction, availableAction))
						{
							ActionQueue.RemoveAt(0);
							return new AvailableActionsResponse() { ChosenAction = availableAction };
						}
					}
				}

				// The distinct action types present; the test below for exactly select-trigger and
				// pass-priority identifies a window where the only choice is a trigger or passing.
				List<PlayerActionType> possibleActionTypes = options.Select(action => action.Type).Distinct().ToList();

				// CARD STRATEGY HINT - Choose trigger or pass priority:
				mLogicContext = "Checking trigger or pass priority (card hint)";
				if (possibleActionTypes.Count == 2 && possibleActionTypes.Contains(PlayerActionType.SelectTrigger) && possibleActionTypes.Contains(PlayerActionType.PassPriority))
				{
					// A null hint leaves the same two-type case to the general simulation further
					// down, after the mid-run check.
					AvailableActionModel triggerAction = mCardStrategyHints.GetBestTriggerAction(mGameState, options);
					if (triggerAction != null)
					{
						Log("Deciding based on card strategy hint");
						return new AvailableActionsResponse() { ChosenAction = triggerAction };
					}
				}

				// CARD STRATEGY HINT - Checking for trash on access:
				mLogicContext = "Checking for trash on access";
				if (possibleActionTypes.Contains(PlayerActionType.BasicAccessTrash) && possibleActionTypes.Contains(PlayerActionType.ReturnAccessedCard))
				{
					// First cannot fail here, since both action types were just confirmed present.
					AvailableActionModel trashChoice = options.First(aam => aam.Type == PlayerActionType.BasicAccessTrash);
					AvailableActionModel notTrashChoice = options.First(aam => aam.Type == PlayerActionType.ReturnAccessedCard);
					// The exclusion check judges a copy of the trash option that names the accessed
					// card, so the hint can judge which card it is while the request's option is kept.
					AvailableActionModel trashChoiceForCard = new AvailableActionModel() { Type = trashChoice.Type, Card1Id = mGameState.AccessedCard.InstanceID };

					// If the hints exclude trashing, the accessed card is returned instead;
					// otherwise nothing is decided here and later stages, such as the mid-run
					// search, choose.
					if (mCardStrategyHints.IsActionExcluded(mGameState, options.Select(aam => aam == trashChoice ? trashChoiceForCard : aam).ToList(), trashChoiceForCard))
					{
						Log("Deciding based on card strategy hint");
						return new AvailableActionsResponse() { ChosenAction = notTrashChoice };
					}
				}

				// CARD STRATEGY HINT - Resolving ability:
				mLogicContext = "Checking for resolving ability";
				AbilityInvocationData currentAbilityInvokeData = null;

				// Only an executing ability gives this context; its invocation data is null when
				// there is no activation, and the hint is still asked with that null.
				if (lastMachineInStack is ExecutionContext context)
				{
					currentAbilityInvokeData = context.AbilityActivation?.Data;

					AvailableActionsForAbilityHintData hintData = new AvailableActionsForAbilityHintData(mGameState, CardStrategyHints.GenerateAvailableActionTuplesForState(mGameState, options), currentAbilityInvokeData);
					AvailableActionModel resolveChoice = mCardStrategyHints.GetBestAvailableActionModelOrNull(hintData, CardStrategyHints.For.ResolvingAbilityAction);
					if (resolveChoice != null)
					{
						return new AvailableActionsResponse() { ChosenAction = resolveChoice };
					}
				}

				// AI - Run strategy for Action Request:
				if (mGameState.HACK_GetTimingEngine().GetRunState() != RunState.None)
				{
					// Mid run decision time:
					DecisionResponse choice = GetBestMidRunResponse();
					// A null result means neither the full-run nor the exit search found a path,
					// so the usual priorities continue even during a run.
					if (choice != null)
					{
						return choice;
					}
				}

				// GENERAL HINT - Choose trigger or pass priority (general):
				mLogicContext = "Beginning AvailableActionsRequest";
				if (possibleActionTypes.Count == 2 && possibleActionTypes.Contains(PlayerActionType.SelectTrigger) && possibleActionTypes.Contains(PlayerActionType.PassPriority))
				{
					mLogicContext = "Choosing trigger or pass priority (general)";
					// Simulates ahead until priority would pass; null means no trigger is judged
					// better than passing.
					DecisionResponse choice = mCardStrategyHints.GetGeneralBestDecisionUntilPassPriority(PlayerSide.Runner, mGameState, ProgressFunc);
					if (choice != null)
					{
						Log("Deciding based on short-future simulation");
						return choice;
					}
					else
					{
						// Need to pass priority:
						Log("Defaulting to pass priority");
						// The two-type test above guarantees a pass-priority option exists.
						return new AvailableActionsResponse() { ChosenAction = options.First(action => action.Type == PlayerActionType.PassPriority) };
					}
				}

				// These should always exist:
				mLogicContext = "Cards in hand worth keeping";
				// Recomputed for each action request and stored on the hints; later stages use the
				// kept IDs to limit economy, install and tutor choices to these cards.
				mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping = GetSortedCardsWorthKeeping(mGameState.Grip);
				List<int> cardIdsInHandWorthKeeping = mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Select(cihwk => cihwk.InstanceID).ToList();
				int cardsInHandWorthKeepingCount = mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Count;

				Log($"{cardsInHandWorthKeepingCount.ToString()} [{string.Join(", ", mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping)}]");

				bool moreCreditsCouldBeNice = true;
				// Current and maximum over-draw from the hints: drawing is considered while
				// current is below maximum, and a grip above maximum brings in hand-size installs
				// and card plays.
				int maxGripCardsInHand = CardStrategyHints.GetMaxOverDraw(mGameState, PlayerSide.Runner);
				int currentGripCardsInHand = CardStrategyHints.GetCurrentOverDraw(mGameState, PlayerSide.Runner);

				// Priority #1 - Economy Action:
				mLogicContext = "Checking for priority credit economy action";
				// Activations and options whose card is a kept grip card compete here. The result
				// is used only at the credit stage, after run and draw decisions, but its presence
				// alone stops the draw and hand-size stage from running.
				AvailableActionModel priorityCreditAction = mCardStrategyHints.GetBestCreditEconomyActionOrNull(mGameState, options.Where(option => option.Type == PlayerActionType.Activate || cardIdsInHandWorthKeeping.Contains(option.Card1Id)).ToList());
				Log(priorityCreditAction == null ? "None" : priorityCreditAction.GetAvailableActionString(mGameState));

				// Priority #2 - check whether I need a tag-removal action:
				mLogicContext = "Checking for tag-removal";
				// Tag removal is taken whenever tags exist and it is offered, ahead of any run.
				if (mGameState.Tags > 0 && possibleActionTypes.Contains(PlayerActionType.ShakeTag))
				{
					return new AvailableActionsResponse() { ChosenAction = options.First(action => action.Type == PlayerActionType.ShakeTag) };
				}

				/*
				 * Priority #3 - Hardest: Decide if there's a realistic chance of winning or significant progress during a run this turn.
				 */
				mLogicContext = "Server potentials";
				if (possibleActionTypes.Contains(PlayerActionType.Run))
				{
					// Rebuilt from scratch whenever a run is offered; a later SelectServerRequest
					// reads whatever this scan left.
					mCardStrategyHints.ServerList.Clear();

					// Scan and score each accessible server in availableActions:
					foreach (Server serverToCheck in mGameState.Servers)
					{
						// Arbitrary weights, but they are tuneable:
						double serverPotential = 0;
						// Stays None unless a known asset is found; the run search then counts
						// success only for a final BasicAccessTrash decision. Once set it stays,
						// so a server with both a known asset and a known agenda still requires
						// the trash.
						PlayerActionType finalForcedActionTypeIfRun = PlayerActionType.None;
						// Servers with no run option skip scoring and get no ServerList entry.
						AvailableActionModel serverToCheckAvailableAction = options.SingleOrDefault(action => action.Type == PlayerActionType.Run && action.ServerId == serverToCheck.InstanceID);
						if (serverToCheckAvailableAction != null)
						{
							// Examine the server to estimate its run potential:
							if (serverToCheck is CentralServer centralServer)
							{
								// A central server with no cards keeps potential 0 but still gets
								// an entry below.
								if (centralServer.GetCardsInServer().Count > 0)
								{
									if (centralServer == mGameState.RnD)
									{
										// Value the top card of R&D if it is known, otherwise as an unknown card:
										CardInstance top = mGameState.RnDTop(1)[0];
										// A known agenda on top scores its points plus one, e.g. a
										// 2-point agenda gives 3; a known non-agenda gives 0.
										if (mAiKnowledgeStream.IsCardKnown(top))
										{
											// We know the R&D top card!
											if (top.Info.Type == CardType.Agenda)
											{
												serverPotential = top.GetFinalAgendaPoints() + 1;
											}
											else
											{
												serverPotential = 0;
											}
										}
										else
										{
											// Entirely unknown top card:
											serverPotential = 1;
											// An unknown top card scores 1, raised to 1.5 when HQ
											// is empty.
											if (mGameState.HQ.Hand.Count == 0)
											{
												// Prefer to run on R&D when HQ is empty.
												serverPotential = 1.5;
											}
										}
									}
									else if (centralServer == mGameState.Archives)
									{
										// Archives knowledge is public. Knowledge system doesn't matter:
										int unknownCards = 0;
										// Each card the Runner cannot see adds 0.2, e.g. three
										// unseen cards give 0.6, while two give 0.4 and fall below
										// the 0.5 cut applied after the scan.
										foreach (CardInstance card in mGameState.Archives.Discard)
										{
											if (!card.CanBeSeenByPlayer(PlayerSide.Runner))
											{
												unknownCards++;
											}
										}

										serverPotential = 0.2 * unknownCards;
									}
									else
									{
										// Value the chance that a card in HQ is an agenda:
										Dictionary<CardType, float> cardTypeProbabilities = mAiKnowledgeStream.GetCardTypeProbabilities(mGameState.HQ.Hand[0]);
										// Only the first HQ card's probabilities are consulted,
										// scaled by 4, e.g. a 0.25 agenda chance gives 1.0; with
										// no Agenda entry the score stays 0.
										if (cardTypeProbabilities.ContainsKey(CardType.Agenda))
										{
											serverPotential = 4 * cardTypeProbabilities[CardType.Agenda];
										}
									}
								}
							}
							else // Remote server.
							{
								if (serverToCheck is RemoteServer remoteServer)
								{
									// Root cards are scanned in order; after the first known
									// agenda or asset, unknown cards add nothing, while later
									// known agendas and assets still add.
									bool cardBeforeFoundGuaranteed = false;
									foreach (CardInstance card in remoteServer.Root)
									{
										if (mAiKnowledgeStream.IsCardKnown(card))
										{
											if (card.Info.Type == CardType.Agenda)
											{
												// Agendas are probably scorable with a short run. Go try!
												cardBeforeFoundGuaranteed = true;
												// e.g. a known 3-point agenda adds 4.
												serverPotential += card.GetFinalAgendaPoints() + 1;
											}
											else if (card.Info.Type == CardType.Asset)
											{
												// Assets are worth trashing, valued by their credits:
												finalForcedActionTypeIfRun = PlayerActionType.BasicAccessTrash;
												cardBeforeFoundGuaranteed = true;
												int credits = 0;
												// A rezzed asset counts the credits on it; an
												// unrezzed one counts the larger of its credit
												// economy value and its initial hosted credits.
												if (card.IsRezzed)
												{
													credits = card.Credits;
												}
												else
												{
													credits = Math.Max(
														mCardStrategyHints.GetCreditEconomyValue(mGameState, card),
														mCardStrategyHints.GetInitialHostedCreditsValue(mGameState, card));
												}

												// The threshold constant serves as the per-credit
												// weight, so 8 credits add 0.8.
												serverPotential += RUN_PATH_VALUE_THRESHOLD * credits;
											}
										}
										else if (cardBeforeFoundGuaranteed)
										{
											// Unknown cards after a known valuable card add nothing:
											serverPotential += 0;
										}
										else
										{
											// Unknown card, valued by its advancement tokens:
											int advancementTokens = card.AdvancementTokens;
											// Unknown cards score by advancement: more than 3
											// tokens gives 1.5, 1 to 3 tokens gives 5, none gives
											// 1.
											if (advancementTokens > 3)
											{
												serverPotential += 1.5;
											}
											else if (advancementTokens > 0)
											{
												// Likely an agenda being advanced:
												serverPotential += 5;
											}
											else
											{
												serverPotential += 1;
											}
										}
									}
								}
							}

							// Store the server evaluation:
							StrategyServerCache serverCache = new StrategyServerCache();
							// BestAction starts as the server's run option and may be replaced
							// below by an extra action that precedes the run.
							mCardStrategyHints.ServerList[serverToCheck] = serverCache;
							mCardStrategyHints.ServerList[serverToCheck].Potential = serverPotential;
							mCardStrategyHints.ServerList[serverToCheck].BestAction = serverToCheckAvailableAction;
							mCardStrategyHints.ServerList[serverToCheck].RequiredFinalActionType = finalForcedActionTypeIfRun;

							// RunPlanning names the server under evaluation while the extra-action
							// hints below run; after the loop it is overwritten with the chosen
							// server or cleared.
							mCardStrategyHints.RunPlanning.Potential = serverPotential;
							mCardStrategyHints.RunPlanning.Server = serverToCheck;

							// Add extra value for extra breaker weight, etc:
							double bestAdditionalRunActionPotential = 0;
							AvailableActionModel bestAdditionalRunAction = null;

							// An extra-access action scores 0.5 per extra card it would access,
							// e.g. 2 cards give 1.0; the run-potential action then competes, and
							// the larger strictly positive score wins.
							AvailableActionModel bestAdditionalAccessAction = mCardStrategyHints.GetBestAdditionalAccessAction(mGameState, options, serverToCheck);
							if (bestAdditionalAccessAction != null)
							{
								CardInstance additionalAccessCard = mGameState.GetInstanceFromId(bestAdditionalAccessAction.Card1Id);
								if (additionalAccessCard != null)
								{
									int additionalAccessValue = mCardStrategyHints.GetAdditionalAccessValue(mGameState, additionalAccessCard, serverToCheck);
									double extraCardsWouldAccessCount = mCardStrategyHints.GetCountExtraCardsThatWouldBeAccessed(mGameState, serverToCheck, additionalAccessValue);
									double additionalRunActionPotential = 0.5 * extraCardsWouldAccessCount;

									if (bestAdditionalRunActionPotential < additionalRunActionPotential)
									{
										bestAdditionalRunActionPotential = additionalRunActionPotential;
										bestAdditionalRunAction = bestAdditionalAccessAction;
									}
								}
							}

							AvailableActionModel bestAdditionalRunPotentialAction = mCardStrategyHints.GetBestAdditionalRunPotentialAction(mGameState, options, serverToCheck);
							if (bestAdditionalRunPotentialAction != null)
							{
								CardInstance additionalRunPotentialCard = mGameState.GetInstanceFromId(bestAdditionalRunPotentialAction.Card1Id);
								if (additionalRunPotentialCard != null)
								{
									double additionalRunPotentialActionValue = mCardStrategyHints.GetAdditionalRunPotentialActionValue(mGameState, additionalRunPotentialCard, serverToCheck);

									if (bestAdditionalRunActionPotential < additionalRunPotentialActionValue)
									{
										bestAdditionalRunActionPotential = additionalRunPotentialActionValue;
										bestAdditionalRunAction = bestAdditionalRunPotentialAction;
									}
								}
							}

							// The winner both adds its score and becomes the action taken, so the
							// server's potential then assumes that action comes first.
							if (bestAdditionalRunActionPotential > 0 && bestAdditionalRunAction != null)
							{
								mCardStrategyHints.ServerList[serverToCheck].Potential += bestAdditionalRunActionPotential;
								mCardStrategyHints.ServerList[serverToCheck].BestAction = bestAdditionalRunAction;
							}

							// Passive value from each installed card is added whether or not an
							// extra action was chosen.
							foreach (CardInstance card in mGameState.GetInstalledCards())
							{
								mCardStrategyHints.ServerList[serverToCheck].Potential += mCardStrategyHints.GetAdditionalRunPotentialPassiveValue(mGameState, card, serverToCheck);
							}
						}
					}

					// A BestAction with Card1Id -1, such as a plain run option, shows no card
					// title in this summary.
					Log(string.Join(", ", mCardStrategyHints.ServerList.Select(s => s.Key.ToString() + (s.Value.BestAction.Card1Id != -1 ? " with " + mGameState.GetInstanceFromId(s.Value.BestAction.Card1Id)?.Info.Title : "") + ": " + s.Value.Potential.ToString("F2")).ToList()));

					// ServerList is now complete:
					Server bestServer = mCardStrategyHints.ServerList.OrderByDescending(s => s.Value.Potential).Select(s => s.Key).ToList()[0];

					// Too little potential to be worth a run:
					if (mCardStrategyHints.ServerList[bestServer].Potential < 0.5)
					{
						// Below 0.5 no run is attempted, e.g. Archives with two unseen cards (0.4)
						// is dropped.
						bestServer = null;
					}

					if (bestServer == null)
					{
						// Clearing RunPlanning leaves the hints with no planned server after a
						// scan that found nothing worth running.
						mCardStrategyHints.RunPlanning.Potential = 0;
						mCardStrategyHints.RunPlanning.Server = null;
					}
					else
					{
						mCardStrategyHints.RunPlanning.Potential = mCardStrategyHints.ServerList[bestServer].Potential;
						mCardStrategyHints.RunPlanning.Server = bestServer;

						// Time to analyse!
						mLogicContext = $"Check whether successful run is possible for {bestServer}";
						Log("Calculating unassisted run path");
						// Dropping the cached path makes the prediction search afresh instead of
						// replaying a path computed for an earlier state.
						mCardStrategyHints.RunnerPathCache.Remove(bestServer.InstanceID);
						// Check basic server possibility:
						List<MCSTNode> bestBasicRun = PredictAndCalculateRun(bestServer, mCardStrategyHints.ServerList[bestServer].BestAction, new RunCalculatorFlags(false, mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Count == 0, false, false), mCardStrategyHints.ServerList[bestServer].RequiredFinalActionType);
						// The basic prediction starts from the scan's BestAction, forbids jacking
						// out and allows damage only when no grip card is worth keeping; its value
						// is the last node's, or 0 for an empty path.
						double bestBasicRunValue = 0;
						if (bestBasicRun.Count > 0)
						{
							bestBasicRunValue = bestBasicRun[bestBasicRun.Count - 1].Value;
						}

						List<MCSTNode> bestAdvancedRun = new List<MCSTNode>();
						double bestAdvancedRunValue = 0;
						AvailableActionModel bestAdvanedRunStartingAction = null;

						// An alternative starting action is sought when the chosen action is a
						// plain run, or when the basic path scored below the threshold.
						if (mCardStrategyHints.ServerList[bestServer].BestAction.Type == PlayerActionType.Run
						    || bestBasicRunValue < RUN_PATH_VALUE_THRESHOLD)
						{
							// More than one click must remain so that an install or play can still
							// be followed by the run.
							if (mGameState.GetRemainingClicks(PlayerSide.Runner) > 1)
							{
								// Look for a breaker to install or fetch before running:
								Log("Checking if there are any breakers to install");
								List <Subtype> breakerLikeSubtypes = new List<Subtype>() {Subtype.Icebreaker, Subtype.Trojan};
								AvailableActionModel bestBreaker = null;
								// -1 means no candidate; a qualifying option scores 0 or more, so
								// it beats nothing, and the first option with the highest count is
								// kept.
								int bestBreakerPathCount = -1;

								// Only check the server's ice known to the runner:
								List<CardInstance> knownIce = bestServer.Ice.Where(iceCard => mAiKnowledgeStream.IsCardKnown(iceCard)).ToList();
								// The install options handed to the wasteful-install check, so a
								// breaker install is judged against the other installs offered.
								List<AvailableActionModel> plausibleInstallActions = options.Where(aam => aam.Type == PlayerActionType.InstallCorp || aam.Type == PlayerActionType.InstallRunner).ToList();
								foreach (AvailableActionModel option in options)
								{
									// Install:
									int optionBreakerPathCount = -1;
									CardInstance optionCard = mGameState.GetInstanceFromId(option.Card1Id);
									if (option.Type == PlayerActionType.InstallRunner && mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Any(ciwk => ciwk.InstanceID == option.Card1Id))
									{
										if (optionCard.GetFinalSubtypes().Any(subtype => breakerLikeSubtypes.Contains(subtype))
										    && mCardStrategyHints.IsBasicWastefulInstallCheckPassed(mGameState, optionCard, plausibleInstallActions, option))
										{
											// A kept breaker-like install scores the known ice the
											// hints call compatible, e.g. compatible with two of
											// three known ice scores 2.
											optionBreakerPathCount = knownIce.Count(iceCard => mCardStrategyHints.IsCompatibleBreakerForIce(mGameState, optionCard, iceCard));
										}
									}
									else if (option.Type == PlayerActionType.PlayEventOrOp && mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Any(ciwk => ciwk.InstanceID == option.Card1Id)
									         && mCardStrategyHints.IsCardUsefulFor(mGameState, optionCard, CardStrategyHints.For.IcebreakerTutor))
									{
										// A kept icebreaker tutor scores the count of the most
										// common subtype among known ice, e.g. ice with subtypes
										// {Barrier}, {Barrier}, {Sentry} gives 2.
										optionBreakerPathCount = 0;
										Dictionary<Subtype, int> subtypeCounts = new Dictionary<Subtype, int>();
										foreach (CardInstance iceCard in knownIce)
										{
											foreach (Subtype subtype in iceCard.GetFinalSubtypes())
											{
												if (subtypeCounts.ContainsKey(subtype))
												{
													subtypeCounts[subtype] += 1;
												}
												else
												{
													subtypeCounts[subtype] = 1;
												}
											}
										}

										foreach (Subtype subtype in subtypeCounts.Keys)
										{
											if (subtypeCounts[subtype] > optionBreakerPathCount)
											{
												optionBreakerPathCount = subtypeCounts[subtype];
											}
										}
									}

									// Compare and keep best:
									if (optionBreakerPathCount > bestBreakerPathCount)
									{
										bestBreaker = option;
										bestBreakerPathCount = optionBreakerPathCount;
									}
								}

								if (bestBreaker != null)
								{
									bestAdvanedRunStartingAction = bestBreaker;
								}
							}

							if (bestAdvanedRunStartingAction == null)
							{
								// Support action:
								Utilities.Log("Checking run assistance options");
								// With no breaker chosen, or fewer than two clicks, the hints may
								// offer a run assistance action instead.
								bestAdvanedRunStartingAction = mCardStrategyHints.GetBestRunAssistanceAction(mGameState, options, bestServer);
							}

							if (bestAdvanedRunStartingAction != null)
							{
								Log($"Maybe {mGameState.GetInstanceFromId(bestAdvanedRunStartingAction.Card1Id).Info.Title} would help?");
								// The basic prediction cached its path under this server; removing
								// it makes the advanced prediction search anew rather than
								// replaying that path.
								mCardStrategyHints.RunnerPathCache.Remove(bestServer.InstanceID);
								bestAdvancedRun = PredictAndCalculateRun(bestServer, bestAdvanedRunStartingAction, new RunCalculatorFlags(false, mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Count == 0, false, false), mCardStrategyHints.ServerList[bestServer].RequiredFinalActionType);
							}

							if (bestAdvancedRun.Count > 0)
							{
								// As with the basic run, an empty path leaves the value at 0.
								bestAdvancedRunValue = bestAdvancedRun[bestAdvancedRun.Count - 1].Value;
							}
						}

						// Neither run path is worth it, do not proceed:
						if (bestBasicRunValue < RUN_PATH_VALUE_THRESHOLD && bestAdvancedRunValue < RUN_PATH_VALUE_THRESHOLD)
						{
							// Both paths under 0.1 cancel the run, and later stages decide
							// instead.
							bestServer = null;
						}
						else if (bestAdvancedRunValue > bestBasicRunValue * 1.1)
						{
							// The advanced start wins only if more than 10% better, e.g. a basic
							// value of 0.5 needs more than 0.55; the path cached by the advanced
							// prediction then stays in place.
							mCardStrategyHints.ServerList[bestServer].BestAction = bestAdvanedRunStartingAction;
						}
						else
						{
							// The advanced prediction may have overwritten the cache entry, so the
							// basic path is put back for the real run to replay.
							mCardStrategyHints.RunnerPathCache[bestServer.InstanceID] = bestBasicRun;
						}
					}

					// Only run if there was a server with potential to try:
					if (bestServer != null)
					{
						Log($"Best server to run is {bestServer} with {mCardStrategyHints.ServerList[bestServer].Potential:F2} potential");
						// GetResponse may still replace this choice with an action the hints
						// prefer before running.
						return new AvailableActionsResponse() { ChosenAction = mCardStrategyHints.ServerList[bestServer].BestAction };
					}
				}

				// Priority #4 - Extra credits are needed to satisfy costs, expand resources, or get up to trash...
				mLogicContext = "Considering economy priority";
				// Drawing and hand-size installs are considered only when no priority credit
				// action exists.
				if (priorityCreditAction == null)
				{
					// Priority #4.1 - Draw:
					if (currentGripCardsInHand < maxGripCardsInHand)
					{
						AvailableActionModel drawAction = mCardStrategyHints.GetBestDrawEconomyAction(mGameState, options);
						if (drawAction != null)
						{
							return new AvailableActionsResponse() { ChosenAction = drawAction };
						}
						else if (possibleActionTypes.Contains(PlayerActionType.ClickToDraw))
						{
							return new AvailableActionsResponse() { ChosenAction = options.First(action => action.Type == PlayerActionType.ClickToDraw) };
						}
					}
					else if (currentGripCardsInHand > maxGripCardsInHand)
					{
						// Check for an install that increases the maximum hand size:
						Log("Maybe the excess grip situation could be improved");
						// Picks the install with the largest positive hand-size increase; on a tie
						// the first such install is kept.
						int handSizeIncrease = 0;
						AvailableActionModel bestInstallChoice = null;
						foreach (AvailableActionModel installChoice in options.Where(aam => aam.Type == PlayerActionType.InstallRunner))
						{
							int extraMax = mCardStrategyHints.GetMaxHandSizeIncrease(mGameState, mGameState.GetInstanceFromId(installChoice.Card1Id));
							if (extraMax > handSizeIncrease)
							{
								handSizeIncrease = extraMax;
								bestInstallChoice = installChoice;
							}
						}

						if (bestInstallChoice != null)
						{
							return new AvailableActionsResponse() { ChosenAction = bestInstallChoice };
						}
					}
				}

				// Priority #4.2 - Credits:
				if (mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) > 12)
				{
					// More than 12 base credits stops credit gathering, e.g. 13 moves on to card
					// plays, while exactly 12 still seeks credits.
					Log("Don't need more credits right now");
					moreCreditsCouldBeNice = false;
				}

				if (moreCreditsCouldBeNice)
				{
					Log("More credits could be nice");
					if (priorityCreditAction != null)
					{
						return new AvailableActionsResponse() { ChosenAction = priorityCreditAction };
					}
					else
					{
						// Check for regular non-forced credit actions:
						AvailableActionModel regularCreditAction = mCardStrategyHints.GetBestCreditEconomyActionOrNull(mGameState, options);
						if (regularCreditAction != null)
						{
							return new AvailableActionsResponse() { ChosenAction = regularCreditAction };
						}

						if (possibleActionTypes.Contains(PlayerActionType.ClickForCredit))
						{
							// Click-for-credit is chosen here only when a kept grip card has a
							// positive credit economy value.
							foreach (CardInstance ice in mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping)
							{
								if (mCardStrategyHints.GetCreditEconomyValue(mGameState, ice) > 0)
								{
									return new AvailableActionsResponse() { ChosenAction = options.First(action => action.Type == PlayerActionType.ClickForCredit) };
								}
							}
						}
					}
				}

				// Priority #5 - Installation and playing of cards when credits are not needed or the grip is overfull:
				mLogicContext = "Considering non-economy install and play priorities";
				if (!moreCreditsCouldBeNice || currentGripCardsInHand > maxGripCardsInHand)
				{
					// Card plays are considered when credits are not wanted or the grip is over
					// maximum; a PassPriority suggestion from the hints is ignored.
					AvailableActionModel anyCardAction = mCardStrategyHints.GetBestAvailableActionModelUsingCardPriorities(mGameState, options, mCardStrategyHints.GetGripPriorities(mGameState, mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping));
					if (anyCardAction != null && anyCardAction.Type != PlayerActionType.PassPriority)
					{
						return new AvailableActionsResponse() { ChosenAction = anyCardAction };
					}
				}

				// Priority #6 - If there's no advantage, just take credits, or click to draw if credits aren't needed:
				if (possibleActionTypes.Contains(PlayerActionType.ClickForCredit))
				{
					// With credits unneeded, drawing is preferred over clicking for credit when
					// both are offered.
					if (moreCreditsCouldBeNice == false && possibleActionTypes.Contains(PlayerActionType.ClickToDraw))
					{
						return new AvailableActionsResponse() { ChosenAction = options.First(action => action.Type == PlayerActionType.ClickToDraw) };
					}

					return new AvailableActionsResponse() { ChosenAction = options.First(action => action.Type == PlayerActionType.ClickForCredit) };
				}

				// AI - Default to choosing pass priority over anything else:
				mLogicContext = "End of AvailableActionsRequest";
				AvailableActionModel desiredResponse = options.FirstOrDefault(action => action.Type == PlayerActionType.PassPriority);
				if (desiredResponse != null)
				{
					Log("Passing priority");
					return new AvailableActionsResponse() { ChosenAction = desiredResponse };
				}

				// AI - I guess there's nothing it wants to do right now? Just pick something at random.
				string optionsString = string.Join("; ", options.Select(opt => opt.GetAvailableActionString(mGameState)));
				Log($"AvailableActionsRequest unhandled, choosing at random from {optionsString}");
				// Reached only when no pass-priority option exists; a random option is taken.
				return new AvailableActionsResponse() { ChosenAction = options.RandomEntry() };
			}

			if (req is SelectSimpleOptionRequest simpleOptReq)
			{
				// -1 marks an undecided choice; each stage below runs only while it is still
				// negative, except the mid-run search, whose response replaces any index found so
				// far.
				int idx = -1;

				List<(int, string)> tuplesOfEnabledOptions = new List<(int, string)>();
				// Keeps each enabled option's request index with its text, so a chosen tuple maps
				// back to the request's own index.
				for (int i = 0; i < simpleOptReq.Options.Count; i++)
				{
					if (simpleOptReq.EnabledOptions[i])
					{
						tuplesOfEnabledOptions.Add((i, simpleOptReq.Options[i]));
					}
				}

				// Reflex: a single mandatory option is simply accepted:
				if (tuplesOfEnabledOptions.Count == 1 && simpleOptReq.Minimum == 1 && simpleOptReq.Maximum == 1)
				{
					// A single enabled option with exactly one required choice is accepted without
					// further thought.
					idx = tuplesOfEnabledOptions[0].Item1;
				}

				// Mulligan decision:
				if (idx < 0 && tuplesOfEnabledOptions.Count == 2 && tuplesOfEnabledOptions[1].Item2 == "Take a Mulligan")
				{
					// The mulligan is recognised by the second enabled option's text; index 1
					// takes it, which happens only when no grip card is worth keeping.
					mLogicContext = "Mulligan";
					bool takeMulligan = false;
					if (GetCardsWorthKeeping(mGameState.Grip).Count < 1)
					{
						takeMulligan = true;
					}

					idx = takeMulligan ? 1 : 0;
				}

				if (idx < 0 && lastMachineInStack is ExecutionContext context)
				{
					AbilityInvocationData kvp = context.AbilityActivation?.Data;
					if (kvp != null)
					{
						// card hint logic
						idx = mCardStrategyHints.GetBestCardAbilitySimpleOptionIndex(mGameState, kvp, tuplesOfEnabledOptions);
					}
					// A hint index of -1 leaves the choice to the later stages.
					if (idx > -1)
					{
						Log("Choosing based on card hint");
					}
				}
				if (mGameState.HACK_GetTimingEngine().GetRunState() != RunState.None)
				{
					// Mid run decision time:
					DecisionResponse choice = GetBestMidRunResponse();
					if (choice != null)
					{
						return choice;
					}
				}
				// A random enabled option is used when nothing else decided.
				if (idx < 0)
				{
					string optionsString = string.Join("; ", tuplesOfEnabledOptions.Select(tuple => tuple.Item2));
					Log($"SimpleOptionRequest unhandled, choosing at random from {optionsString}");
					idx = tuplesOfEnabledOptions.RandomEntry().Item1;
				}

				return new SelectSimpleOptionResponse() { ChosenIndices = new List<int>() { idx } };
			}

			if (req is ChooseCardsRequest cardReq)
			{
				// Card hints take first pass at everything:
				ChooseCardsResponse hintResponse = mCardStrategyHints.GetBestChooseCardsResponseOrNull(mGameState, lastMachineInStack, cardReq);
				// A non-null hint response is returned before any constraint handling.
				if (hintResponse != null)
				{
					Log($"ChooseCardsRequest: chose {hintResponse.ChosenCards.Count} card(s)");
					return hintResponse;
				}

				// Without constraints, choices are random except in the install-trash window
				// below.
				if (cardReq.Constraints == null || cardReq.Constraints.Count == 0)
				{
					if (cardReq.AllowDuplicates)
					{
						Log("ChooseCardsRequest nonunique unhandled, choosing at random");
						return new ChooseCardsResponse() { ChosenCards = cardReq.OptionIds.RandomNonUniqueList(cardReq.MinToChoose, cardReq.MaxToChoose) };
					}
					else
					{
						// In the install-trash window with no minimum, cards the hints call
						// obsolete are picked in offer order up to MaxToChoose, possibly none.
						if (lastMachineInStack is ActionProcedure actionProcedure && actionProcedure.ActionProcedureState == ActionProcedureState.AwaitingTrash)
						{
							mLogicContext = "Trash on install";
							List<CardInstance> choiceCards = cardReq.OptionIds.Select(c => mGameState.GetInstanceFromId(c)).ToList();
							Log($"Choosing between {cardReq.MinToChoose} and {cardReq.MaxToChoose} card(s) from [{string.Join(", ", choiceCards.Select(t => t.Info.Title))}]");

							List<int> trashChoices = new List<int>();

							if (cardReq.MinToChoose == 0)
							{
								foreach (CardInstance choice in choiceCards)
								{
									if (trashChoices.Count < cardReq.MaxToChoose)
									{
										if (mCardStrategyHints.IsCardObsolete(mGameState, choice))
										{
											Log($"{choice.Info.Title} is ok to trash");
											trashChoices.Add(choice.InstanceID);
										}
									}
								}
							}
							else
							{
								throw new NotImplementedException("Need to handle trash minimum number of cards");
							}

							return new ChooseCardsResponse() { ChosenCards = trashChoices };
						}
						else
						{
							Log("ChooseCardsRequest unique unhandled, choosing at random");
							return new ChooseCardsResponse() { ChosenCards = cardReq.OptionIds.RandomUniqueList(cardReq.MinToChoose, cardReq.MaxToChoose) };
						}
					}
				}
				else if (cardReq.Constraints != null && cardReq.Constraints.Count == 1 && !cardReq.AllowDuplicates && cardReq.Constraints[0].Category == "Free up memory")
				{
					// A single memory-freeing constraint goes to the hints' trash chooser.
					return new ChooseCardsResponse() { ChosenCards = mCardStrategyHints.GetBestTrashChoices(mGameState, cardReq).Select(choice => choice.InstanceID).ToList() };
				}
				else
				{
					// Only the first constraint is used. Indices are drawn at random without
					// replacement, keeping each weight that stays within the maximum, until the
					// minimum is met; e.g. min 2, max 3 and weights 2, 2, 1: drawing weight 1 then
					// 2 gives 3 and stops.
					Log($"ChooseCardsRequest with {cardReq.Constraints.Count} constraints and AllowDuplicates={cardReq.AllowDuplicates} for Category={string.Join(", ", cardReq.Constraints.Select(c => c.Category))} unhandled, choosing at random");

					int sumMin = cardReq.Constraints[0].MinimumSum;
					int sumMax = cardReq.Constraints[0].MaximumSum;
					int sum = 0;
					List<int> randomCardIndices = Enumerable.Range(0, cardReq.Constraints[0].Weights.Count).ToList();
					ChooseCardsResponse resp = new ChooseCardsResponse() { ChosenCards = new List<int>() };
					while (sum < sumMin)
					{
						// Every weight drawn and none left: take one of the selections that do fit.
						if (randomCardIndices.Count == 0) { return new ChooseCardsResponse() { ChosenCards = WeightAlgorithms.MinimalCombinations(sumMin, sumMax, cardReq.OptionIds, cardReq.Constraints[0].Weights).RandomEntry() }; }
						int randomIdx = randomCardIndices.RandomEntry();
						randomCardIndices.Remove(randomIdx);
						int weight = cardReq.Constraints[0].Weights[randomIdx];
						if (sum + weight <= sumMax)
						{
							sum += weight;
							resp.ChosenCards.Add(cardReq.OptionIds[randomIdx]);
						}
					}
					return resp;
				}
			}

			// The mid-run search decides; without a path the run continues.
			if (req is JackOutOrContinueDecisionRequest jojreq)
			{
				// AI HINTS - Decide to continue or not:
				DecisionResponse continueChoice = GetBestMidRunResponse();
				if (continueChoice != null)
				{
					return continueChoice;
				}

				return new JackOutOrContinueDecisionResponse() { Choice = JackOutDecision.Continue };
			}

			// A uniform random value with no strategy applied.
			if (req is NumericDecisionRequest ndreq)
			{
				// Inclusive min/max:
				return new NumericDecisionResponse() { Value = CapriceRandomExtensions.mRng.Next(ndreq.Minimum, ndreq.Maximum + 1) };
			}

			if (req is SelectServerRequest selectServerReq)
			{
				// Candidate servers are resolved from the request's IDs.
				List<Server> serversToSelectFrom = selectServerReq.OptionIds.Select(o => mGameState.GetServerByID(o)).ToList();
				Server serverSelection = null;

				if (serverSelection == null && lastMachineInStack is ExecutionContext context)
				{
					AbilityInvocationData kvp = context.AbilityActivation?.Data;
					if (kvp != null)
					{
						// An executing ability gives the hints a chance to pick the server first.
						serverSelection = mCardStrategyHints.GetBestCardAbilityServer(mGameState, kvp, serversToSelectFrom);
					}
				}

				if (serverSelection == null && mCardStrategyHints.ServerList.Count > 0)
				{
					// With no card hint, the offered server that scored highest in the last scan is
					// chosen.
					serverSelection = mCardStrategyHints.ServerList.Where(s => selectServerReq.OptionIds.Contains(s.Key.InstanceID)).OrderByDescending(s => s.Value.Potential).Select(s => s.Key).FirstOrDefault();
				}

				// Fallback: choose at random:
				if (serverSelection == null)
				{
					// The random fallback runs when neither the hint nor the last scan picked a
					// server.
					string optionsString = string.Join("; ", serversToSelectFrom);
					Log($"SelectServerRequest unhandled, choosing at random from {optionsString}");
					serverSelection = serversToSelectFrom.RandomEntry();
				}

				return new SelectServerResponse() { Choice = serverSelection.InstanceID };
			}

			if (req is ChooseNextAccessRequest chooseReq)
			{
				// The access type is random; KnownCardId stays -1 unless a known card is chosen,
				// which is then also random.
				NextAccessChoiceType choice = chooseReq.AvailableTypes.RandomEntry();

				int knownCardId = -1;
				if (choice == NextAccessChoiceType.KnownCard)
				{
					knownCardId = chooseReq.KnownCardIds.RandomEntry();
				}

				return new ChooseNextAccessResponse() { ChoiceType = choice, KnownCardId = knownCardId };
			}

			if (req is SelectCreditSourcesRequest chooseCredits)
			{
				SelectCreditSourcesResponse resp = new SelectCreditSourcesResponse() { ChosenSources = new List<CreditSource>() };
				// Pays from card sources first, each card at most once, taking the smaller of what
				// remains and its amount; when no unused card with credit is left, the pool covers
				// the rest in one step. E.g. paying 5 with one card holding 2 takes 2 from it and
				// 3 from the pool.
				int toPay = chooseCredits.AmountToPay;
				while (toPay > 0)
				{
					var nextOption = chooseCredits.LegalSources.FirstOrDefault(src => src.Type == CreditSourceType.Card && src.Amount > 0 && !resp.ChosenSources.Any(chosen => chosen.CardId == src.CardId));

					if (nextOption != null)
					{
						int amount = Math.Min(toPay, nextOption.Amount);
						CreditSource cs = new CreditSource() { Amount = amount, CardId = nextOption.CardId, Type = nextOption.Type };
						resp.ChosenSources.Add(cs);
						toPay -= amount;
					}
					else
					{
						// Ensured from the game itself:
						CreditSource onlyOtherOption = chooseCredits.LegalSources.FirstOrDefault(src => src.Type == CreditSourceType.Pool);
						int amount = Math.Min(toPay, onlyOtherOption.Amount);
						CreditSource cs = new CreditSource() { Amount = amount, Type = CreditSourceType.Pool };
						resp.ChosenSources.Add(cs);
						toPay -= amount;

						// The pool step is expected to settle the remainder, so the loop ends
						// after it.
						Asserts.True(toPay == 0, "");
					}
				}

				return resp;
			}

			if (req is SelectSubroutinesRequest)
			{
				// AI HINTS - Choose subroutines using the run strategy:
				DecisionResponse subroutinesChoice = GetBestMidRunResponse();
				if (subroutinesChoice != null)
				{
					// Only a subroutine response is returned here; any other mid-run result falls
					// through.
					if (subroutinesChoice is SelectSubroutinesResponse subReq)
					{
						if (subReq.ChosenIndices.Count == 1)
						{
							Log("Choosing subroutine " + subReq.ChosenIndices[0]);
						}
						else
						{
							Log("Choosing subroutines: " + string.Join(", ", subReq.ChosenIndices));
						}

						return subroutinesChoice;
					}
				}
			}

			if (req is SelectCardNameRequest scnr)
			{
				// Titles are drawn from the supported cards, filtered by type (None means any
				// type) and prohibited names, with duplicates removed.
				List<string> eligibleCards = mCardDatabase.GetSupportedCards()
					.Where(ci => scnr.CardTypeRestriction == CardType.None || scnr.CardTypeRestriction == ci.Type)
					.Where(ci => scnr.ProhibitedCardNames == null || !scnr.ProhibitedCardNames.Contains(ci.Title))
					.Select(ci => ci.Title)
					.Distinct().ToList();
				return new SelectCardNameResponse() { Name = eligibleCards.RandomEntry() };
			}

			throw new Exception($"Didn't handle {req}");
		}

		/// <summary>
		/// Rejects requests meant only for the Corp, archives the log, catches up turn history and
		/// asks GetResponseInternal. For action choices the hints may then replace a run or an
		/// install with something better done first; a readable description is built for the log,
		/// and the response is recorded on this strategy and on the hints.
		/// </summary>
		public DecisionResponse GetResponse(DecisionRequest req)
		{
			if (req.DecidingPlayer != PlayerSide.Runner && req.DecidingPlayer != PlayerSide.Both)
			{
				throw new Exception("Runner AI was called when it is not Runner's turn to act");
			}

			// Copy the recent log into the archived log:
			List<string> archivedLog = mRecentLog.ToList();
			mArchivedLog.Add(archivedLog);
			mRecentLog.Clear(); // The copy is archived, so the recent log can be cleared.

			// Catch up on turn histories not yet recorded:
			if (mGameState.TurnNumber > mStrategyStateCache.Turns)
			{
				// Indexed by turn number and sized TurnNumber + 1 so the current turn fits.
				// Walking the session chain from newest to oldest, the first session seen for a
				// turn supplies its LastTurnHistory, and the walk stops at turns the cache already
				// holds.
				List<History> turnHistories = new List<History>();
				for (int i = 0; i < mGameState.TurnNumber + 1; i++)
				{
					turnHistories.Add(null);
				}

				for (GameSession session = mGameState.HACK_GetGameSession(); session != null && session.GameState.TurnNumber > mStrategyStateCache.Turns; session = session.GetPreviousSession())
				{
					if (turnHistories[session.GameState.TurnNumber] == null)
					{
						turnHistories[session.GameState.TurnNumber] = session.GameState.LastTurnHistory;
					}
				}

				// Turns are added in ascending order and missing ones are skipped; e.g. with the
				// cache at 2 and the game at turn 4, histories for turns 3 and 4 are added in that
				// order.
				for (int i = 0; i < turnHistories.Count; i++)
				{
					if (turnHistories[i] != null)
					{
						if (i < mGameState.TurnNumber)
						{
							Log($"Catching up history from Turn {i}");
						}
						mStrategyStateCache.AddTurn(turnHistories[i]);
					}
				}

				Log($"Current Turn: {mGameState.TurnNumber}");
			}

			mLogicContext = "";

			DecisionResponse choice = GetResponseInternal(req);
			// ToString is the default description, kept for response types without a branch below.
			string choiceDescription = choice.ToString();

			if (choice is AvailableActionsResponse actionResponse)
			{
				AvailableActionsResponse originalResponse = actionResponse;
				choiceDescription = actionResponse.ChosenAction.GetAvailableActionString(mGameState);
				List<AvailableActionModel> actions = ((AvailableActionsRequest)req).Actions;
				List<AvailableActionModel> installActions = actions.Where(aam => aam.Type == PlayerActionType.InstallCorp || aam.Type == PlayerActionType.InstallRunner).ToList();
				// Alternatives exclude Wish actions and installs that fail the wasteful-install
				// check against the install options offered.
				List<AvailableActionModel> alternativeActions = actions.Where(aa => aa.Type != PlayerActionType.Wish && (aa.Type != PlayerActionType.InstallRunner || mCardStrategyHints.IsBasicWastefulInstallCheckPassed(mGameState, mGameState.GetInstanceFromId(aa.Card1Id), installActions, aa))).ToList();

				// Check whether something else should be done before running:
				if (actionResponse.ChosenAction.Type == PlayerActionType.Run && alternativeActions.Count > 0)
				{
					// The hints may name an action to take instead of the run on the chosen
					// server.
					AvailableActionModel insteadOfRun = mCardStrategyHints.GetBestActionInsteadOfRun(mGameState, alternativeActions, mGameState.GetServerByID(actionResponse.ChosenAction.ServerId));
					if (insteadOfRun != null)
					{
						actionResponse = new AvailableActionsResponse() { ChosenAction = insteadOfRun };
					}
				}

				// Check whether something else should be done before installing:
				if (actionResponse.ChosenAction.Type == PlayerActionType.InstallRunner)
				{
					// The install check uses the possibly replaced action, so an install chosen
					// instead of a run can itself be replaced.
					AvailableActionModel insteadOfInstall = mCardStrategyHints.GetBestActionInsteadOfInstall(mGameState, alternativeActions, mGameState.GetInstanceFromId(actionResponse.ChosenAction.Card1Id));
					if (insteadOfInstall != null)
					{
						actionResponse = new AvailableActionsResponse() { ChosenAction = insteadOfInstall };
					}
				}

				// Reference comparison: a new response object was created only when a replacement
				// happened.
				if (originalResponse != actionResponse)
				{
					choice = actionResponse;
					Log("But it might be better to do this first");
					choiceDescription = choiceDescription + " replaced by " + actionResponse.ChosenAction.GetAvailableActionString(mGameState);
				}
			}
			else if (choice is SelectSimpleOptionResponse simpleOptionResponse && req is SelectSimpleOptionRequest simpleOptionRequest)
			{
				// Describes the option text of the first chosen index.
				choiceDescription = simpleOptionRequest.Options[simpleOptionResponse.ChosenIndices[0]];
			}
			else if (req is ChooseCardsRequest chooseCardsRequest && choice is ChooseCardsResponse chooseCardsResponse)
			{
				if (chooseCardsResponse.ChosenCards.Count > 0)
				{
					choiceDescription = "(Reason: " + chooseCardsRequest.Reason.ToString() + ") " + string.Join(", ", chooseCardsResponse.ChosenCards.Select(card => mGameState.GetInstanceFromId(card)?.Info.Title));
				}
				else
				{
					choiceDescription = "No cards";
				}
			}
			else if (choice is SelectServerResponse serverResponse)
			{
				choiceDescription = mGameState.GetServerByID(serverResponse.Choice).ToString();
			}
			else if (choice is SelectSubroutinesResponse subroutinesResponse)
			{
				// Chosen indices index the encountered ice's subroutine texts.
				List<string> subsList = mGameState.GetEncounteredIce().GetFinalSubroutineTextList();
				choiceDescription = string.Join(", ", subroutinesResponse.ChosenIndices.Select(s => subsList[s]));
			}
			else if (choice is JackOutOrContinueDecisionResponse jackOutResponse)
			{
				choiceDescription = jackOutResponse.Choice.ToString();
			}
			else if (choice is ChooseNextAccessResponse nextAccessResponse)
			{
				choiceDescription = nextAccessResponse.ChoiceType.ToString();
			}
			// Numeric, credit source and card name answers keep the default description.
			else if (!(choice is NumericDecisionResponse || choice is SelectCreditSourcesResponse || choice is SelectCardNameResponse))
			{
				// Any other response type throws after the decision is made, so a new response
				// type needs a description branch here.
				throw new NotImplementedException($"Need to handle output for response type: {choice}");
			}

			Log($"[Response to {req}] {choiceDescription}");

			// The hints keep their own copy of the last response.
			LastResponse = choice;
			mCardStrategyHints.RunnerLastResponse = choice;
			return choice;
		}

		// Finds the best response during a run, trying a full run first and then an exit:
		public DecisionResponse GetBestMidRunResponse()
		{
			// Full run strategy:
			mLogicContext = "Mid-run, checking for full run strategy";
			// The full-run search may replay a path cached during run planning; its first response
			// is used only when the final node's value is positive.
			List<MCSTNode> fullRunNode = CalculateRun(mGameState.HACK_GetGameSession(), mCardDatabase, mCardStrategyHints, ProgressFunc, new RunCalculatorFlags(allowJackOut: false), PlayerActionType.None, Log);
			if (fullRunNode.Count > 0 && fullRunNode[fullRunNode.Count - 1].Value > 0)
			{
				return fullRunNode[0].Response;
			}
			else
			{
				Log("None found");
			}

			// Exit strategy:
			mLogicContext = "Mid-run, checking for exit strategy";
			// The cache is dropped so the exit search does not replay the full-run path; a
			// non-empty exit path is taken whatever its value.
			mCardStrategyHints.RunnerPathCache.Remove(mGameState.CurrentServer.InstanceID);
			List<MCSTNode> exitNode = CalculateRun(mGameState.HACK_GetGameSession(), mCardDatabase, mCardStrategyHints, ProgressFunc, new RunCalculatorFlags(allowJackOut: true), PlayerActionType.None, Log);
			if (exitNode.Count > 0)
			{
				return exitNode[0].Response;
			}
			else
			{
				Log("None found");
			}

			return null;
		}

		// Calculates the best sequence of choices for the current run, reusing a cached path when it still applies:
		private static List<MCSTNode> CalculateRun(GameSession session, CardDatabase cardDatabase, CardStrategyHints cardStrategyHints, Action<int, float> progressFunc, RunCalculatorFlags runCalculatorFlags, PlayerActionType requiredFinalActionType = PlayerActionType.None, Action<string> logFunc = null)
		{
			// The run must already be in progress, which rules out calls between runs.
			if (session.TimingEngine.GetRunState() == RunState.None)
			{
				throw new Exception("CalculateRun was called for a session that is not in a run state");
			}

			// Check to reuse an existing cached run path!:
			if (cardStrategyHints.RunnerPathCache.ContainsKey(session.GameState.CurrentServer.InstanceID))
			{
				// Attempt to use cached run:
				List<MCSTNode> cachedPath = cardStrategyHints.RunnerPathCache[session.GameState.CurrentServer.InstanceID];
				// Tries replaying the cached path from each starting depth, earliest first: on a
				// fresh copy, each remaining step must match the pending request's deciding player
				// and be accepted before it is submitted. The first depth whose suffix replays
				// wins, and its earlier steps are removed from the cached list itself, e.g. after
				// two steps of a five-step path, depth 2 leaves three nodes.
				for (int depth = 0; depth < cachedPath.Count; depth++)
				{
					GameSession sessionCopy = session.GameState.HACK_GetGameSession().CreateCopy();
					bool success = true;
					for (int i = depth; i < cachedPath.Count; i++)
					{
						DecisionRequest sessionCopyCurrentReq = sessionCopy.GetCurrentRequest();
						// A step whose deciding player differs from the request now pending, or a
						// game already over, means the game has left this path, so the suffix is
						// rejected.
						if (sessionCopyCurrentReq == null || sessionCopyCurrentReq.DecidingPlayer != cachedPath[i].DecidingPlayer)
						{
							success = false;
							break;
						}

						// Simulate the cached response here:
						if (!sessionCopyCurrentReq.IsSatisfiedBy(cachedPath[i].Response, sessionCopy))
						{
							success = false;
							break;
						}

						sessionCopy.SubmitResponse(cachedPath[i].Response);
					}

					if (success)
					{
						logFunc?.Invoke("Using cached run path");
						cachedPath.RemoveRange(0, depth);
						return cachedPath;
					}
				}

				logFunc?.Invoke("Cached run path no longer suitable, recalculating");
			}

			// Initial state values, to measure changes against:
			int initialVirusCounters = session.GameState.Rig.Sum(c => c.VirusCounters);
			int initialCorpCredits = session.GameState.CorpCredits;
			int initialCorpField = session.GameState.GetInstalledCorpCards().Count;
			int attackedServerID = session.GameState.TurnHistory.GetMostRecentRunStart().InitialTarget.InstanceID;
			int initialCardsInAttackedServerOrRoot = session.GameState.GetServerByID(attackedServerID).GetCardsInServerOrRoot().Count;
			int initialRnDCards = session.GameState.RnD.Deck.Count;
			int initialHQCards = session.GameState.HQ.Hand.Count;
			int initialRemainingCredits = session.GameState.RunnerCredits;
			int initialRemainingClicks = session.GameState.GetRemainingClicks(PlayerSide.Runner);
			int initialDamage = session.GameState.TurnHistory.OfType<DamageRecord>().Count;
			int initialGripCards = session.GameState.Grip.Count;
			int initialRigCards = session.GameState.Rig.Count;
			int initialTags = session.GameState.Tags;
			int initialScoreDiff = session.GameState.RunnerScore - session.GameState.CorpScore;

			// The search works on the Runner side with three callbacks that receive a session and
			// the decision just taken: a success test, a terminal test and a value.
			MonteCarloSearchTree mcstRun = new MonteCarloSearchTree(PlayerSide.Runner, cardDatabase, cardStrategyHints, 400, 100,
				checkSuccess: (t, decision) =>
				{
					CardInstance resolveCard = null;

					// A resolving card the hints call useful for ActivationIsRunSuccess counts as
					// success even without a breach; otherwise success requires a breach or
					// breach-replacement run state.
					List<RulesStateMachine> machineStack = t.GameState.HACK_GetTimingEngine().DEBUG_GetStateStack();

					if (machineStack.Count > 0)
					{
						RulesStateMachine lastMachineInStack = machineStack[machineStack.Count - 1];

						if (lastMachineInStack is ExecutionContext context)
						{
							resolveCard = context.AbilityActivation?.Data.SourceCard;
						}
						else if (lastMachineInStack is ActionProcedure actionProcedure)
						{
							resolveCard = actionProcedure.PendingAction.Card1;
						}

						if (resolveCard != null && cardStrategyHints.IsCardUsefulFor(t.GameState, resolveCard, CardStrategyHints.For.ActivationIsRunSuccess))
						{
							return true;
						}
					}

					return (t.TimingEngine.GetRunState() == RunState.Success_Breach || t.TimingEngine.GetRunState() == RunState.Success_BreachReplacement);
				},
				checkTerminal: (y, decision) =>
				{
					// Terminal when the run ended, when new damage appears and damage is
					// disallowed, when a CannotStealState exists and steal prevention is
					// disallowed, or right after a next-access choice.
					if (y.TimingEngine.GetRunState() == RunState.None)
					{
						return true;
					}

					if (!runCalculatorFlags.AllowDamage)
					{
						if (y.GameState.TurnHistory.OfType<DamageRecord>().Count > initialDamage)
						{
							return true;
						}
					}

					if (!runCalculatorFlags.AllowPreventSteal)
					{
						if (y.GameState.GetStateEffects().Any(e => e is CannotStealState))
						{
							return true;
						}
					}

					if (decision is ChooseNextAccessResponse)
					{
						return true;
					}

					return false;
				},
				calculateValue: (z, decision, succeeded) =>
				{
					// The attacked server can be missing here, which counts as 0 cards.
					Server inAttackedServerOrRoot = z.GameState.GetServerByID(attackedServerID);
					int resultantCardsInAttackedServerOrRoot = 0;
					if (inAttackedServerOrRoot != null)
					{
						resultantCardsInAttackedServerOrRoot = inAttackedServerOrRoot.GetCardsInServerOrRoot().Count;
					}
					// Trashing, stealing or returning the accessed card counts as accessing.
					bool accessAction = false;
					PlayerActionType playerActionType = PlayerActionType.None;
					if (decision != null)
					{
						if (decision is AvailableActionsResponse aar)
						{
							playerActionType = aar.ChosenAction.Type;
							// Any access action counts:
							if (playerActionType == PlayerActionType.BasicAccessTrash
							    || playerActionType == PlayerActionType.StealAccessedCard
							    || playerActionType == PlayerActionType.ReturnAccessedCard)
							{
								accessAction = true;
							}
						}
					}

					double value = 0;

					// Local adjustments to tune emphasis of booleans:
					double couldHaveUsedGripFeelsBad = 0.45 * Math.Exp(-1 * z.GameState.Grip.Count);
					double filledGripFreeClickRemovesWorth = 1.5 * Math.Exp(-1 * z.GameState.Grip.Count);
					bool countRunAsSuccessIfAction = accessAction || succeeded;

					// A required final action replaces the success test: only a decision of that
					// type counts, even if the run breached.
					if (requiredFinalActionType != PlayerActionType.None)
					{
						countRunAsSuccessIfAction = playerActionType == requiredFinalActionType;
					}

					// With jack out allowed, a success or an ended run is scored on absolute state
					// values; other states score 0.
					if (runCalculatorFlags.AllowJackOut)
					{
						if (countRunAsSuccessIfAction || z.TimingEngine.GetRunState() == RunState.None)
						{
							// Full run success or jack out, valued by the resulting game state:
							value -= 0.001 * z.GameState.CorpCredits;
							value -= 0.01 * z.GameState.GetInstalledCorpCards().Count;

							value -= 0.009 * z.GameState.RnD.Deck.Count;
							value -= 0.009 * z.GameState.HQ.Hand.Count;
							value += 0.003 * z.GameState.Rig.Sum(c => c.VirusCounters);
							value += 0.0065 * z.GameState.RunnerCredits;
							value += 0.008 * z.GameState.GetRemainingClicks(PlayerSide.Runner);
							value -= couldHaveUsedGripFeelsBad * z.GameState.TurnHistory.OfType<DamageRecord>().Count;
							value -= 0.024 * z.GameState.Tags;
							value += 0.03 * z.GameState.Rig.Count;
							value += 0.3 * (z.GameState.RunnerScore - z.GameState.CorpScore);
						}
					} else
					{
						// Otherwise a success scores 1 plus weighted changes and anything else
						// scores 0; e.g. trashing the only root card of the attacked server for 3
						// credits gives 1 + 0.1 + 0.01 - 0.0195 = 1.0905.
						if (countRunAsSuccessIfAction)
						{
							// Run success, valued by the changes to the game state since the run started:
							value = 1;

							value -= 0.001 * (z.GameState.CorpCredits - initialCorpCredits);
							value -= 0.01 * (z.GameState.GetInstalledCorpCards().Count - initialCorpField);

							value -= RUN_PATH_VALUE_THRESHOLD * (resultantCardsInAttackedServerOrRoot - initialCardsInAttackedServerOrRoot);
							value -= 0.009 * (z.GameState.RnD.Deck.Count - initialRnDCards);
							value -= 0.009 * (z.GameState.HQ.Hand.Count - initialHQCards);

							value += 0.003 * (z.GameState.Rig.Sum(c => c.VirusCounters) - initialVirusCounters);
							value += 0.0065 * (z.GameState.RunnerCredits - initialRemainingCredits);
							value += 0.008 * (z.GameState.GetRemainingClicks(PlayerSide.Runner) - initialRemainingClicks);
							value -= couldHaveUsedGripFeelsBad * (z.GameState.TurnHistory.OfType<DamageRecord>().Count - initialDamage);
							value += filledGripFreeClickRemovesWorth * (z.GameState.Grip.Count - initialGripCards);
							value -= 0.024 * (z.GameState.Tags - initialTags);
							value += 0.03 * (z.GameState.Rig.Count - initialRigCards);
							value += 0.3 * (z.GameState.RunnerScore - z.GameState.CorpScore - initialScoreDiff);
						}
					}

					return value;
				},
				logMode: MonteCarloSearchTree.LogMode.Concise)
			{
				// Filters which actions the search may expand.
				ProgressFunc = progressFunc,
				AllowJackOut = runCalculatorFlags.AllowJackOut,
				ValidAction = (CGameState gameState, AvailableActionModel action, List<AvailableActionModel> actions) =>
				{
					// Disallow automatic options because they'd expand the search tree pointlessly:
					if (action.Type == PlayerActionType.AutoPump || action.Type == PlayerActionType.AutoBreak || action.Type == PlayerActionType.AutoPumpAndBreak)
					{
						// Auto pump and break options are removed so the search explores the
						// individual steps instead.
						return false;
					}

					// Don't return the accessed card when it can be trashed:
					if (action.Type == PlayerActionType.ReturnAccessedCard && actions.Any(a => a.Type == PlayerActionType.BasicAccessTrash))
					{
						return false;
					}

					// Don't pass priority during an encounter right after boosting a breaker's strength:
					if (action.Type == PlayerActionType.PassPriority && gameState.EncounteredIce != null)
					{
						// Scans this turn's records newest first back to the latest ice encounter;
						// if the most recent ability of some card there has text matching "+N
						// strength", passing is refused. Only each card's latest ability counts,
						// so a breaker that pumped and then broke may pass.
						List<int> foundCardInstanceIds = new List<int>();
						List<HistoricalRecord> records = gameState.TurnHistory.OfType<HistoricalRecord>();
						records.Reverse();
						foreach (HistoricalRecord record in records)
						{
							if (record is AbilityUsedRecord aur)
							{
								if (!foundCardInstanceIds.Contains(aur.Card.InstanceID))
								{
									if (Regex.IsMatch(aur.AbilityUsed.DescriptionString, "\\+\\d+ strength"))
									{
										return false;
									}

									foundCardInstanceIds.Add(aur.Card.InstanceID);
								}
							}

							if (record is IceEncounteredRecord)
							{
								break;
							}
						}
					}

					// Only consider rezzing ice or upgrades in the current server:
					if (action.Type == PlayerActionType.Rez)
					{
						// Rezzes are limited to ice and upgrades in the server being run.
						CardInstance card = gameState.GetInstanceFromId(action.Card1Id);
						if ((card.Info.Type != CardType.Upgrade && card.Info.Type != CardType.ICE) || card.Server != gameState.CurrentServer)
						{
							return false;
						}
					}

					// Contextual ability activation filter:
					if (action.Type == PlayerActionType.Activate)
					{
						// Outside an encounter, breaker activations are refused. During one, only
						// cards the hints call compatible with the ice pass, and once a subroutine
						// is broken or the card's strength reaches the ice's, abilities whose text
						// shows +N or -N strength are refused.
						CardInstance encoutered = gameState.EncounteredIce;
						if (encoutered == null)
						{
							// No encountered ice, just filter breakers:
							if (gameState.GetInstanceFromId(action.Card1Id).GetFinalSubtypes().Contains(Subtype.Icebreaker))
							{
								return false;
							}
						}
						else
						{
							// We have an encountered ice! Only allow valid breaker-on-ice inputs:
							CardInstance actionCard = gameState.GetInstanceFromId(action.Card1Id);
							if (!cardStrategyHints.IsCompatibleBreakerForIce(gameState, actionCard, encoutered))
							{
								return false;
							}

							// Once a subroutine is broken or the breaker is strong enough, strength changes are pointless:
							if (gameState.HACK_GetTimingEngine().GetBrokenSubroutines().Any(isBroken => isBroken) || actionCard.GetFinalStrength() >= encoutered.GetFinalStrength())
							{
								Ability ability = null;
								ability = actionCard.GetFinalPaidAbilities().FirstOrDefault(aa => aa.AbilityId == action.AbilityId);
								if (ability != null)
								{
									// Detect strength changes from the ability description:
									bool gotStrong = Regex.IsMatch(ability.DescriptionString, "\\+\\d+ strength");
									bool gotWeak = Regex.IsMatch(ability.DescriptionString, "\\-\\d+ strength");
									if (gotStrong || gotWeak)
									{
										return false;
									}
								}
							}
						}

						// Card hints may exclude the action:
						if (cardStrategyHints.IsActionExcluded(gameState, actions, action))
						{
							return false;
						}
					}

					return true;
				}
			};

			// Some cards call for a wider search:
			bool goWide = false;
			// One card the hints mark for MCTSGoWide is enough to widen the search.
			foreach (CardInstance card in session.GameState.AllCardInstances)
			{
				if (cardStrategyHints.IsCardUsefulFor(session.GameState, card, CardStrategyHints.For.MCTSGoWide))
				{
					goWide = true;
					logFunc?.Invoke($"Going wide due to {card}");
					break;
				}
			}

			List<MCSTNode> bestChoiceSequence = mcstRun.GetBestActions(session, goWide);

			// Stores the fresh path under the current server, replacing any stale entry, so a
			// later call first tries to replay it.
			cardStrategyHints.RunnerPathCache[session.GameState.CurrentServer.InstanceID] = bestChoiceSequence;

			return bestChoiceSequence;
		}

		/*
		 * Simulates taking the given starting action on a copy of the game, then starting a run on the server,
		 * and calculates the best run from there.
		 */
		private List<MCSTNode> PredictAndCalculateRun(Server server, AvailableActionModel action, RunCalculatorFlags runCalculatorFlags, PlayerActionType requiredFinalActionType = PlayerActionType.None)
		{
			// Stays empty when no run starts, which callers treat as value 0.
			List<MCSTNode> majestic = new List<MCSTNode>();

			// Works on a copy, so the live game is untouched by the simulated action and run.
			GameSession sessionCopy = mGameState.HACK_GetGameSession().CreateCopy();

			// Log of submitted responses, for debugging:
			List<string> debugLogs = new List<string>() { action.GetAvailableActionString(sessionCopy.GameState) };
			sessionCopy.SubmitResponse(new AvailableActionsResponse() { ChosenAction = action });

			// Resolve card choices caused by the starting action:
			if (sessionCopy.GetCurrentRequest() is ChooseCardsRequest installReq)
			{
				// Only optional card choices are resolved: install-trash picks use the hints'
				// trash choice, and an icebreaker tutor takes the hints' pick followed by the
				// first runner install offered, if any.
				if (installReq.MinToChoose < 1)
				{
					if (installReq.Reason == ChooseCardsRequestReason.InstallTrash)
					{
						List<CardInstance> trashCards = mCardStrategyHints.GetBestTrashChoices(sessionCopy.GameState, installReq);
						debugLogs.Add("Pick cards to trash on install: " + string.Join(", ", trashCards));
						sessionCopy.SubmitResponse(new ChooseCardsResponse() { ChosenCards = trashCards.Select(c => c.InstanceID).ToList() });
					}
					else if (action.Type == PlayerActionType.PlayEventOrOp && mCardStrategyHints.IsCardUsefulFor(sessionCopy.GameState, sessionCopy.GameState.GetInstanceFromId(action.Card1Id), CardStrategyHints.For.IcebreakerTutor))
					{
						ChooseCardsResponse tutorResponse = mCardStrategyHints.GetBestChooseCardsResponseOrNull(sessionCopy.GameState, sessionCopy.TimingEngine.DEBUG_GetStateStack().Last(), installReq);
						debugLogs.Add("Pick cards: " + string.Join(", ", sessionCopy.GameState.GetInstanceListFromIds(tutorResponse.ChosenCards)));
						sessionCopy.SubmitResponse(tutorResponse);

						if (sessionCopy.GetCurrentRequest() is AvailableActionsRequest aar1)
						{
							AvailableActionModel install = aar1.Actions.FirstOrDefault(a => a.Type == PlayerActionType.InstallRunner);
							if (install != null)
							{
								debugLogs.Add(install.GetAvailableActionString(sessionCopy.GameState));
								sessionCopy.SubmitResponse(new AvailableActionsResponse() { ChosenAction = install });
							}
						}
					}
				}
			}

			// Advances by passing priority, or by taking the first trigger when passing is not
			// offered; stops at a non-action request, at a run state, or where passing is missing
			// and non-trigger actions are offered.
			while (true)
			{
				if (!(sessionCopy.GetCurrentRequest() is AvailableActionsRequest aar))
				{
					break;
				}

				// Stop when priority can't be passed and there are choices other than triggers:
				if (!aar.Actions.Any(v => v.Type == PlayerActionType.PassPriority) && aar.Actions.Any(x => x.Type != PlayerActionType.SelectTrigger))
				{
					break;
				}

				if (sessionCopy.TimingEngine.GetRunState() != RunState.None)
				{
					break;
				}

				AvailableActionModel extraChoice = aar.Actions.FirstOrDefault(y => y.Type == PlayerActionType.PassPriority);
				if (extraChoice == null)
				{
					extraChoice = aar.Actions.First(z => z.Type == PlayerActionType.SelectTrigger);
				}

				debugLogs.Add(extraChoice.GetAvailableActionString(sessionCopy.GameState));
				sessionCopy.SubmitResponse(new AvailableActionsResponse() { ChosenAction = extraChoice });
			}

			if (sessionCopy.GetCurrentRequest() is AvailableActionsRequest aarFinal)
			{
				// Starts the run on the target server if that option is offered.
				AvailableActionModel runChoice = aarFinal.Actions.FirstOrDefault(aa => aa.Type == PlayerActionType.Run && aa.ServerId == server.InstanceID);
				if (runChoice != null)
				{
					debugLogs.Add(runChoice.GetAvailableActionString(sessionCopy.GameState));
					sessionCopy.SubmitResponse(new AvailableActionsResponse() { ChosenAction = runChoice });
				}
			}

			if (sessionCopy.GetCurrentRequest() is SelectServerRequest)
			{
				debugLogs.Add(server.ToString());
				// A run started by a card may ask for its server, answered with the target.
				sessionCopy.SubmitResponse(new SelectServerResponse() { Choice = server.InstanceID });
			}

			// Throws when no run began while clicks remain, reporting the offered actions, the
			// server's ice and root, the rig and the submitted responses; with no clicks left an
			// empty path is returned.
			if (sessionCopy.TimingEngine.GetRunState() == RunState.None && sessionCopy.GameState.GetRemainingClicks(PlayerSide.Runner) > 0)
			{
				// The run did not start; report the situation:
				string debugCallback = "";
				if (sessionCopy.GetCurrentRequest() is AvailableActionsRequest aar2)
				{
					debugCallback += $" {string.Join("; ", aar2.Actions.Select(a => a.GetAvailableActionString(sessionCopy.GameState)))}";
					debugCallback += $"; Ice: {string.Join(", ", server.Ice.Select(c => c.Info.Title))}";
					debugCallback += $"; Root: {string.Join(", ", server.Root.Select(c => c.Info.Title))}";
					debugCallback += $"; Rig: {string.Join(", ", sessionCopy.GameState.Rig.Select(c => c.Info.Title))}";
				}
				throw new NotImplementedException($"Unsupported run-predict action: {action.GetAvailableActionString(sessionCopy.GameState)}; Request is {sessionCopy.GetCurrentRequest().ToString()}{debugCallback} | Response log: {string.Join(", ", debugLogs)}");
			}

			if (sessionCopy.TimingEngine.GetRunState() != RunState.None)
			{
				// The search runs on the copy and caches its path under the copy's current server
				// ID.
				majestic = CalculateRun(sessionCopy, mCardDatabase, mCardStrategyHints,
					ProgressFunc, runCalculatorFlags, requiredFinalActionType, Log);
			}

			return majestic;
		}
	}
}
