/*
 * Defines the serializable game snapshot the server sends, with the card, effect, ability and
 * action models inside it. Zones, servers and piles are lists of card instance ids, while the
 * per-card details sit once in Cards. Two static AreEqual methods compare card and action models
 * field by field, and GetShallowCopy clones a snapshot. AvailableActionModel can also be resolved
 * against an engine game state to get a readable description of the action.
 */
using Netrunner.Engine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Protocol;

public class GameStateModel
{	
	/// <summary>
	/// Static and public, so a single counter is shared by every snapshot and any code can read or
	/// advance it.
	/// </summary>
	public static int NextGameStateId = 1;
	public int GameStateId;

	public List<int> HQRoot;

	public List<int> HQIce;

	public List<int> HQHand;

	public List<int> RnDRoot;

	public List<int> RnDIce;

	public List<int> RnDDeck;

	public List<int> ArchivesRoot;

	public List<int> ArchivesContents;

	public List<int> ArchivesIce;

	public List<List<int>> RemoteIce;

	public List<List<int>> RemoteInstalled;

	public int HQId;

	public int RnDId;

	public int ArchivesId;

	public List<int> RemoteIds;

	public List<int> RunnerScorePile;

	public List<int> CorpScorePile;

	public List<int> RunnerExile;

	public List<int> CorpExile;

	public List<int> Rig;

	public List<int> Grip;

	public List<int> Heap;

	public List<int> Stack;

	public int RunnerId;

	public int CorpId;

	public List<int> RunnerLookedAt;

	public List<int> CorpLookedAt;

	public List<int> RunnerSearched;

	public List<int> CorpSearched;

	public int RunnerMaxClicks;

	public int RunnerRemainingClicks;

	public int CorpMaxClicks;

	public int CorpRemainingClicks;

	public int Tags;

	public int CoreDamage;

	public int BadPublicity;

	public int RunnerCredits;

	public int CorpCredits;

	public int RunnerBadPublicityCredits;

	public int RunnerScore;

	public int CorpScore;

	public int MaxRunnerMemory;

	public int UsedRunnerMemory;

	public int RunnerBaseLink;

	public int RnDSize;

	public int StackSize;

	public int TraceBaseStrength;

	public int TraceCorpBoost;

	/// <summary>
	/// A new snapshot starts at StartOfTheGame unless it is set otherwise.
	/// </summary>
	public MatchState MatchState = MatchState.StartOfTheGame;

	public PriorityState PriorityState;

	public EncounterState EncounterState;

	public RunState RunState;

	public TurnState TurnState;

	public PlayerSide WaitPlayer;

	public WaitReason WaitReason;

	/// <summary>
	/// Starts at -1 rather than 0, so an unset value is never taken for id 0; AccessedCardId and
	/// the pending-action ids follow the same rule.
	/// </summary>
	public int EncounteredCardId = -1;

	public int AccessedCardId = -1;

	public int RunServer;

	public int IceRemainingInRun;

	public List<bool> BrokenSubroutines;

	public int BreachedServer;

	public List<int> AllAccessedCardIds;

	public List<int> AllAccessableCardIds;

	public int NumberOfRandomAccessesRemaining;

	public PlayerActionType PendingActionType;

	public int PendingActionCardId = -1;

	public int PendingActionServerId = -1;

	public List<CardInstanceModel> Cards;

	public Dictionary<int, int> IdChanges;

	public int ResolvingSubroutineIndex;

	public string Prompt;

	public string OpponentPrompt;

	public string PassInformation;

	public List<List<int>> BatchStack;

	public List<RulesEffectModel> Effects;

	/// <summary>
	/// MemberwiseClone copies field values, so every list, Cards and IdChanges stay shared with the
	/// original; reassign a list in the copy instead of mutating it. GameStateId is copied too, so
	/// both objects carry the same id.
	/// </summary>
	public GameStateModel GetShallowCopy()
	{
		return (GameStateModel)base.MemberwiseClone();
	}
}


public class CardInstanceModel
{
	/// <summary>
	/// Defaults -1 and "Unassigned" mark a model whose id and title were never set.
	/// </summary>
	public int InstanceId = -1;
	public string Title = "Unassigned";
	public CardInstanceZoneType Zone;

	public CardState CardState;

	public int HostParent;

	public int VirusCounters;

	public int PowerCounters;

	public int AgendaCounters;

	public int AgendaPoints;

	public int AdvancementTokens;

	public int Credits;

	public int BadPublicity;

	public int Strength;

	public int TrashCost;

	public int AdvancementCost;

	public int CreditCost;

	public int MemoryCost;

	public bool VisibleToCorp;

	public bool VisibleToRunner;

	public bool Flipped;

	public bool CorpVisibilityOverride;

	public bool RunnerVisibilityOverride;

	public List<Subtype> Subtypes;

	public List<string> Subroutines;

	public List<AbilityModel> Abilities;

	/// <summary>
	/// Title is not compared. Abilities, Subtypes and Subroutines must be non-null on both models,
	/// or the Count or SequenceEqual calls throw.
	/// </summary>
	public static bool AreEqual(CardInstanceModel a, CardInstanceModel b)
	{
		if (a.InstanceId != b.InstanceId || a.Zone != b.Zone || a.CardState != b.CardState || a.HostParent != b.HostParent || a.VirusCounters != b.VirusCounters || a.PowerCounters != b.PowerCounters || a.AgendaCounters != b.AgendaCounters || a.AgendaPoints != b.AgendaPoints || a.AdvancementTokens != b.AdvancementTokens || a.Credits != b.Credits || a.BadPublicity != b.BadPublicity || a.Strength != b.Strength || a.TrashCost != b.TrashCost || a.AdvancementCost != b.AdvancementCost || a.CreditCost != b.CreditCost || a.MemoryCost != b.MemoryCost || a.VisibleToCorp != b.VisibleToCorp || a.VisibleToRunner != b.VisibleToRunner || a.Flipped != b.Flipped || a.CorpVisibilityOverride != b.CorpVisibilityOverride || a.RunnerVisibilityOverride != b.RunnerVisibilityOverride)
		{
			return false;
		}
		// Abilities match by count and AbilityId in order; differences in Text or
		// UnmodifiedCostString do not count.
		if (a.Abilities.Count != b.Abilities.Count)
		{
			return false;
		}
		for (int i = 0; i < a.Abilities.Count; i++)
		{
			if (a.Abilities[i].AbilityId != b.Abilities[i].AbilityId)
			{
				return false;
			}
		}
		// SequenceEqual is order-sensitive, so subtypes [A, B] and [B, A] make the cards unequal.
		if (!a.Subtypes.SequenceEqual(b.Subtypes))
		{
			return false;
		}
		if (!a.Subroutines.SequenceEqual(b.Subroutines))
		{
			return false;
		}
		return true;
	}
}
public class RulesEffectModel
{
	public int EffectId;

	public string Text;

	public int Source;
}
public class AbilityModel
{
	public int AbilityId;

	public string Text;

	public string UnmodifiedCostString;
}
public class AvailableActionModel
{
	public PlayerActionType Type;

	/// <summary>
	/// Each id defaults to -1 rather than 0, so a field left unset does not point at id 0.
	/// </summary>
	public int Card1Id = -1;

	public int Card2Id = -1;

	public int ServerId = -1;

	public int AbilityId = -1;

	public int AbilityActivationSourceId = -1;

	public int TriggerId = -1;

	public AutoTriggerStep AutoTriggerStep;

	public bool IgnoreAllCosts;

	public bool IgnoreCreditCosts;

	public bool IgnoreAdditionalCosts;

	public bool IgnoreInstallCosts;

	public int CreditCostModifier;

	// JsonProperty set explicitly as default value would otherwise mess us up.
	[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
	public bool Suggested = true;

	/// <summary>
	/// DefaultValueHandling.Include makes Json.NET write the field even when it holds its type's
	/// default value.
	/// </summary>
	[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
	public int DestinationIndex = -1;

	public static bool AreEqual(AvailableActionModel a, AvailableActionModel b)
	{
		// Every field except AutoTriggerStep is compared.
		return a.Type == b.Type && a.Card1Id == b.Card1Id && a.Card2Id == b.Card2Id && a.ServerId == b.ServerId && a.AbilityId == b.AbilityId && a.AbilityActivationSourceId == b.AbilityActivationSourceId && a.TriggerId == b.TriggerId && a.IgnoreAllCosts == b.IgnoreAllCosts && a.IgnoreCreditCosts == b.IgnoreCreditCosts && a.IgnoreAdditionalCosts == b.IgnoreAdditionalCosts && a.IgnoreInstallCosts == b.IgnoreInstallCosts && a.CreditCostModifier == b.CreditCostModifier && a.Suggested == b.Suggested && a.DestinationIndex == b.DestinationIndex;
	}

	public string GetAvailableActionString(CGameState gs)
	{
		AvailableAction availableAction = new AvailableAction();
		availableAction.Type = Type;
		availableAction.Server = gs.GetServerByID(ServerId);
		availableAction.Card1 = gs.GetInstanceFromId(Card1Id);
		availableAction.Card2 = gs.GetInstanceFromId(Card2Id);
		// The paid abilities after modification are searched first; only if none has a matching
		// AbilityId are the card rules' paid interrupt abilities tried. The null-conditional chain
		// leaves Ability null when Card1 or both lookups give null.
		availableAction.Ability = availableAction.Card1?.GetFinalPaidAbilities()?.FirstOrDefault((Ability a) => a.AbilityId == AbilityId) ?? availableAction.Card1?.CardRules?.GetPaidInterruptAbilities()?.FirstOrDefault((Ability a) => a.AbilityId == AbilityId);
		return availableAction.ToString();
	}
}
