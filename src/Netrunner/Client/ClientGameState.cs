using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Netrunner.Client {

/// <summary>
/// Client's copy of the last state received from the server; AutoPass reads it to decide what may
/// be answered automatically.
/// </summary>
public class ClientGameState {
    public int GameStateId;

    public MatchState MatchState = MatchState.StartOfTheGame;

    // RunState, TurnState, etc
    public PriorityState PriorityState;
    public EncounterState EncounterState;
    public RunState RunState;
    public TurnState TurnState;
    public PlayerSide WaitPlayer;
    public WaitReason WaitReason;

    // Server that is currently being run against
    public ClientCorpServer RunServer;
    public int IceRemainingInRun;

    // Maps card instance ids to the ids they were changed to
    public Dictionary<int, int> IdChanges;
    public Dictionary<int, ClientCardInstance> ClientCardMap = new Dictionary<int, ClientCardInstance>();
    public List<ClientCorpServer> Servers;

    // Zones
    public List<ClientCardInstance> HQHand;
    public List<ClientCardInstance> ArchivesContents;
    public List<ClientCardInstance> RnDDeck;
    public List<ClientCardInstance> CorpLookedAt;
    public List<ClientCardInstance> RunnerLookedAt;
    public List<ClientCardInstance> CorpSearched;
    public List<ClientCardInstance> RunnerSearched;
    public List<ClientCardInstance> RunnerScorePile;
    public List<ClientCardInstance> CorpScorePile;
    public List<ClientCardInstance> RunnerExile;
    public List<ClientCardInstance> CorpExile;
    public List<ClientCardInstance> Rig;
    public List<ClientCardInstance> Grip;
    public List<ClientCardInstance> Heap;
    public List<ClientCardInstance> Stack;

    // Cards
    public ClientCardInstance RunnerId;
    public ClientCardInstance CorpId;

    // Stats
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

    // Counts
    public int RnDSize;
    public int StackSize;

    // Trace
    public int TraceBaseStrength;
    public int TraceCorpBoost;

    // Triggers
    public List<List<ClientRulesEffect>> BatchStack;
    public Dictionary<int, ClientRulesEffect> EffectMap = new Dictionary<int, ClientRulesEffect>();

    // Encounter
    public ClientCardInstance EncounteredCard;
    public List<bool> BrokenSubroutines;

    // Access Data
    public ClientCorpServer BreachServer;
    public ClientCardInstance AccessedCard;
    public List<ClientCardInstance> AllAccessedCards;
    public List<ClientCardInstance> AllAccessableCards;

    // Info to tell runner how far into number of accesses they are
    public int NumberOfRandomAccessesRemaining;

    // Needed when selecting a card to install or trash...
    public ClientCardInstance PendingActionCard;
    public ClientCorpServer PendingActionServer;
    public PlayerActionType PendingActionType;

    // Which subroutine we're currently processing
    public int ResolvingSubroutineIndex;

    // These reflect those from the player.
    public string Prompt;
    public string OpponentPrompt;
    public string PassInformation;

    // Returns CardInstance or null if invalid
    public ClientCardInstance GetCardInstanceById(int id) {
        // Unknown ids give null, so callers that dereference the result assume the id is mapped.
        if (ClientCardMap.TryGetValue(id, out var match)) {
            return match;
        }
        return null;
    }

    // Returns the server whose ICE or installed cards include the card, or null if none
    public ClientCorpServer GetServerByCardInstance(ClientCardInstance card) {
        // Checks ice before installed cards; compares by instance id, not reference, so a separate
        // copy of a card still matches.
        foreach (var server in Servers) {
            if (server.Ice.Any(ice => ice.InstanceId == card.InstanceId)) return server;
            if (server.Installed.Any(installed => installed.InstanceId == card.InstanceId)) return server;
        }
        return null;
    }

    public ClientCorpServer GetServerById(int id) {
        return Servers.FirstOrDefault(server => server.ServerId == id);
    }

    public int GetFinalCardInstanceId(int id) {
        // Follows the chain of id changes to its end; a chain that loops back would never finish.
        while (IdChanges.TryGetValue(id, out int result)) {
            id = result;
        }
        
        return id;
    }

    // For determining what is being approached, you should always look at RunState
    // and determine if approaching means you're in RunState.ApproachIce_Trigger_ApproachIce or
    // RunState.ApproachIce_Window_RezIce
    // However, if you know you are in one of those run states, you can assume that
    // LastGameStateRecieved.IceRemainingInRun - 1 is the index of the approached ICE in
    // LastGameStateRecieved.RunServer.Ice.
    // CAVEAT: It is legal to have the ICE move in RunState.Movement_Trigger_IceLeavingPosition.
    // So you can't safely reference LastGameStateRecieved.RunServer.Ice after that state until
    // you are back in a state known to be fine.
    public ClientCardInstance GetApproachedIce() {
        if (RunState == RunState.ApproachIce_Trigger_ApproachIce || RunState == RunState.ApproachIce_Window_RezIce) {
            // Ice is counted from the server outward, so 2 ice remaining means index 1;
            // IceRemainingInRun must be at least 1 in these states.
            return RunServer.Ice[IceRemainingInRun-1];
        }
        return null;
    }
}

// One card can be seen from multiple points of view
// Example: Card held in hand, or PE installed in server... can be seen by both sides.
// Example: ICE being installed/trashed, Card being stolen...
//     One side sees the card become another side's.
// An important source of information is that the client wants to know what a player saw to help them play,
// but it is responsible for providing incomplete knowledge to the server.

public class ClientCardInstance {
    // Immutable data about a card, based on its InfoId
    public CardInfo Info;

    public CardInstanceZoneType Zone;
    public CardState CardState;
    public ClientCardInstance HostParent;
    public List<ClientCardInstance> HostChildren = new List<ClientCardInstance>();

    // Stats
    public int InstanceId = -1;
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
    public List<Subtype> Subtypes;
    public List<string> Subroutines;
    public Dictionary<int, string> AbilityTextMap = new Dictionary<int, string>();

    // Card Visibility
    public bool VisibleToRunner;
    public bool VisibleToCorp;
    public bool Flipped;

    // Force Visible Cards
    public bool CorpVisibilityOverride = false;
    public bool RunnerVisibilityOverride = false;

    public bool IsVisibleToPlayer(PlayerSide side) {
        return (side == PlayerSide.Corporation) ? VisibleToCorp : VisibleToRunner;
    }

    public bool IsKnownToPlayer(PlayerSide side) {
        // Known means forced visible by override, independent of the ordinary visibility flags.
        return (side == PlayerSide.Corporation) ? CorpVisibilityOverride : RunnerVisibilityOverride;
    }

    public bool ShouldShowCardToPlayer(PlayerSide side) {
        return IsVisibleToPlayer(side) || IsKnownToPlayer(side);
    }

    public override string ToString()
    {
        return $"{Info.Title} ({InstanceId})";
    }
}

public class ClientRulesEffect {
    public int EffectId;
    public string Text;
    public ClientCardInstance Source;
}

public class ClientCorpServer {
    public int ServerId;
    public Netrunner.Protocol.ServerType ServerType;
    public List<ClientCardInstance> Installed;
    public List<ClientCardInstance> Ice;
    public int RemoteServerIndex;

    public override string ToString()
    {
        switch(ServerType) {
            case Netrunner.Protocol.ServerType.HQ:
                return "HQ";
            case Netrunner.Protocol.ServerType.RnD:
                return "R&D";
            case Netrunner.Protocol.ServerType.Archives:
                return "Archives";
            case Netrunner.Protocol.ServerType.Remote:
                return $"Remote Server #{RemoteServerIndex}";
        }
        // Any server type not listed above throws instead of printing a name.
        throw new System.Exception();
    }
}

}
