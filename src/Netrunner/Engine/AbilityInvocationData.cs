/*
 * Carries the state of one ability resolution: the trigger context, the chosen targets, the
 * recorded player decisions and free-form stored values, all bound to one game state and timing
 * engine. The two Convert methods rebuild this data for another game state through a
 * ConversionContext. They remap cards, servers, runs and effects, and keep ability objects as they
 * are. Targets are read by a group index and a list index. Decisions are read either by choice
 * name or by response type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;

namespace Netrunner.Engine {
	public class TriggerParameters {
		public EventTrigger TriggerType;
		public RulesEffect EffectSource;
		public Run SubjectRun;
		public Ability SubjectAbility;
		public Server SubjectServer;
		public PlayerSide Player;
		public CardInstance OriginalCard;
		public List<CardInstance> OriginalCardList;
		public CardInstance SubjectCard;
		public List<CardInstance> SubjectCardList;
		public int CorpTraceStrength;
		public int RunnerTraceStrength;
		public int CorpPsiBid;
		public int RunnerPsiBid;
		public TrashReason TrashReason;
    public bool SubjectCardWasInstalledWhenActivated;
    public int PreviousTagCount;

    /// <summary>
    /// Returns false when EffectSource is null or is any effect other than a TrashEffect, so only a
    /// trash started by the given side counts.
    /// </summary>
    public bool IsTrashBySide(PlayerSide side)
    {
      return EffectSource is TrashEffect te && te.Instigator == side;
    }

    public TriggerParameters Convert(ConversionContext context) {
			// MemberwiseClone copies the ints, enums, bools and TriggerType as they are. Only the
			// references tied to a game state are replaced below.
			TriggerParameters ret = (TriggerParameters)this.MemberwiseClone();
			ret.EffectSource = context.GetRulesEffect(this.EffectSource);
			ret.SubjectRun = context.GetRulesStateMachine(this.SubjectRun);
			ret.SubjectAbility = this.SubjectAbility;
			ret.SubjectServer = context.GetServer(this.SubjectServer);
			ret.OriginalCard = context.GetCardInstance(this.OriginalCard);
			ret.OriginalCardList = context.GetCardInstanceList(this.OriginalCardList);
			ret.SubjectCard = context.GetCardInstance(this.SubjectCard);
			ret.SubjectCardList = context.GetCardInstanceList(this.SubjectCardList);
			return ret;
		}
	}

	/// <summary>
	/// Information passed to an effect's Invoke() function.
	/// </summary>
	public class AbilityInvocationData {
		public Ability SourceAbility;
		public CardInstance SourceCard;
		public TriggerParameters TriggerParameters;
		public int X = 0;
		public CardInstance PrechosenTarget;
    public CardInstance LoopCard;

    /// <summary>
    /// This is the data that choices are stored as, and reevaluated from later.
    /// </summary>
    public Dictionary<string, DecisionResponse> DecisionResponses = new();
    /// <summary>
    /// Copied into a new dictionary by Convert, like DecisionResponses.
    /// </summary>
    public Dictionary<string, bool> NestedCostPayments = new();

		/// <summary>
		/// List of cards chosen by the player for each Choice during resolution.
		/// Each choice stores its own list since multiple choices might resolve to the
		/// same list, particularly for TargetsAll
		/// </summary>
		public List<List<List<CardInstance>>> TargetGroups = new List<List<List<CardInstance>>>();

		/// <summary>
		/// Cached, searched cards
		/// </summary>
		public List<CardInstance> SearchedCards = new List<CardInstance>();

		/// <summary>
		/// Free-form per-resolution values written by Store and read by Retrieve. Convert passes
		/// each value through the context.
		/// </summary>
		private Dictionary<string, Object> mGenericResolutionData = new Dictionary<string, Object>();
		public AbilityInvocationData(CGameState gameState, TimingEngine timingEngine) {
			this.GameState = gameState;
			this.TimingEngine = timingEngine;
			this.ResolutionHistory = new History(gameState);
		}
		
		public CGameState GameState { get; private set; }

		public TimingEngine TimingEngine { get; private set; }
		
		public History ResolutionHistory { get; private set; }

		public AbilityInvocationData Convert(ConversionContext context) {
			AbilityInvocationData ret = new AbilityInvocationData(context.GameState, context.TimingEngine);
			// The new instance is registered before any field is converted, so conversions that
			// run later in this method can look up its counterpart.
			context.AddAbilityInvocationData(this, ret);

			ret.SourceAbility = this.SourceAbility;
			ret.SourceCard = context.GetCardInstance(this.SourceCard);
			// Builds new lists at all three levels, so editing the converted targets leaves the
			// source's lists untouched.
			ret.TargetGroups = this.TargetGroups.Select(
				ti => ti.Select(
					tl => tl.Select(
						c => context.GetCardInstance(c)).ToList()).ToList()).ToList();
			ret.SearchedCards = context.GetCardInstanceList(this.SearchedCards);
			ret.PrechosenTarget = context.GetCardInstance(this.PrechosenTarget);
			ret.LoopCard = context.GetCardInstance(this.LoopCard);
			ret.X = this.X;
			// New dictionaries, but the DecisionResponse objects inside them are shared with the
			// source.
			ret.DecisionResponses = new Dictionary<string, DecisionResponse>(this.DecisionResponses);
      ret.NestedCostPayments = new Dictionary<string, bool> (this.NestedCostPayments);
      ret.TriggerParameters = this.TriggerParameters?.Convert(context);
      ret.ResolutionHistory = this.ResolutionHistory.Convert(context);
      ret.mGenericResolutionData = this.mGenericResolutionData.ToDictionary(kvp => kvp.Key, kvp => context.GetStoredData(kvp.Value));
			return ret;
		}

    /// <summary>
    /// The clone shares every list and dictionary with the original. Store, or a change to a target
    /// list on the copy, is seen by both.
    /// </summary>
    public AbilityInvocationData GetShallowCopy()
    {
      return (AbilityInvocationData)this.MemberwiseClone();
    }

    public List<CardInstance> GetTargetList(int targetGroupIndex, int targetIndex) {
			return TargetGroups[targetGroupIndex][targetIndex];
		}

		public CardInstance GetTarget(int targetGroupIndex, int targetIndex) {
			return GetTargetList(targetGroupIndex, targetIndex)[0];
		}

    /// <summary>
    /// Only an empty list gives null. A group or list index that is out of range still throws.
    /// </summary>
    public CardInstance GetTargetOrNull(int targetGroupIndex, int targetIndex)
    {
      var ret = GetTargetList(targetGroupIndex, targetIndex);
      if (ret.Count == 0) return null;
      return ret[0];
    }

		public CardInstance GetTarget(int targetIndex) {
			return GetTarget(0, targetIndex);
		}

		public CardInstance GetTarget() {
			return GetTarget(0, 0);
		}

    /// <summary>
    /// Unlike the indexed overload, this tolerates missing groups and lists as well as empty ones,
    /// returning null at the first level that has nothing.
    /// </summary>
    public CardInstance GetTargetOrNull()
    {
      var group = TargetGroups.FirstOrDefault();
      if (group == null) return null;
      var targets = group.FirstOrDefault();
      if (targets == null) return null;
      return targets.FirstOrDefault();
    }

		public List<CardInstance> GetTargetList(int targetIndex) {
			Asserts.True(TargetGroups.Count == 1, "Better to be explicit when multiple groups");
			return GetTargetList(0, targetIndex);
		}

		public List<CardInstance> GetTargetList() {
			Asserts.True(TargetGroups.Count == 1 && TargetGroups[0].Count == 1, "Better to be explicit when multiple groups or lists");
			return GetTargetList(0, 0);
		}

		/// <summary>
		/// Example: if group 0 is [[A],[B,C]], the result is [A,B,C].
		/// </summary>
		public List<CardInstance> GetCombinedTargetLists() {
			Asserts.True(TargetGroups.Count == 1, "Better to be explicit when multiple groups");
			return TargetGroups[0].SelectMany(list => list).ToList();  // share the instance reference
		}
		
		public void Store(string variableName, Object data) {
			mGenericResolutionData[variableName] = data;
		}
		
		/// <summary>
		/// Throws if the key was never stored, and also if the stored value is not a T. Check
		/// HasLocalDataKey first when the value is optional.
		/// </summary>
		public T Retrieve<T>(string variableName) {
			return (T)mGenericResolutionData[variableName];
		}
		
		public bool HasLocalDataKey(string variableName) {
			return mGenericResolutionData.ContainsKey(variableName);
		}

		/// <summary>
		/// With no name, exactly one stored response must be of type T, or Single throws. With a
		/// name, a missing key throws, and a response of another type yields null through the as
		/// cast.
		/// </summary>
		public T GetTypedDecision<T>(string choiceName = null)
			where T : DecisionResponse {
			return (choiceName == null
				? DecisionResponses.Values.Where(v => v is T).Single()
				: DecisionResponses[choiceName]) as T;
		}

		public List<CardInstance> GetChosenCards(string choiceName) {
			var response = GetTypedDecision<ChooseCardsResponse>(choiceName);
			// A response of a different type comes back null and gives an empty list. Card ids are
			// resolved against the current GameState.
			return response == null ? new() : response.ChosenCards.Select(id => GameState.GetInstanceFromId(id)).ToList();
		}

		public int GetSimpleOptionChoice(string choiceName = null) {
			var response = GetTypedDecision<SelectSimpleOptionResponse>(choiceName);
			Asserts.True(response != null);
			// The single-choice form insists on exactly one index. Use GetSimpleOptionChoices for
			// multi-select.
			Asserts.True(response.ChosenIndices.Count == 1);
			return response.ChosenIndices[0];
		}
		
		public List<int> GetSimpleOptionChoices(string choiceName = null) {
			var response = GetTypedDecision<SelectSimpleOptionResponse>(choiceName);
			Asserts.True(response != null);
			return response.ChosenIndices;
		}

		public int GetNumericChoice() {
			var response = GetTypedDecision<NumericDecisionResponse>();
			Asserts.True(response != null);
			return response.Value;
		}
		
		public string GetCardName() {
			var response = GetTypedDecision<SelectCardNameResponse>();
			Asserts.True(response != null);
			return response.Name;
		}

		public Server GetChosenServer(string choiceName = null) {
			var response = GetTypedDecision<SelectServerResponse>(choiceName);
			return GameState.GetServerByID(response.Choice);
		}
		
		public int GetChosenServerId(string choiceName = null) {
			var response = GetTypedDecision<SelectServerResponse>(choiceName);
			return response.Choice;
		}

		public List<List<CardInstance>> GetChosenGroups(string choiceName = null) {
			var response = GetTypedDecision<GroupCardsResponse>(choiceName);
			// Keeps the group order of the response and the card order within each group.
			return response.OrderedGroups.Select(group => group.Select(id => GameState.GetInstanceFromId(id)).ToList()).ToList();
		}
	}
}
