/*
 * Builds a ClientGameState from a GameStateModel in passes whose order matters. Card instances go
 * into ClientCardMap first, skipping any id listed in IdChanges, and host links are made once all
 * cards exist. Zone and server lists, single card references, effects and the batch stack are then
 * resolved against that map. Servers must be filled before GetServerById runs, and EffectMap
 * before BatchStack. Scalar fields are copied last, unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;

namespace Netrunner.Client {

/// <summary>
/// Builds the client's view of a state from the protocol model, which lists cards, servers and
/// zones by instance id.
/// </summary>
public static class ClientGameStateConversion {
    /// <summary>
    /// Every id in a card list, effect or batch must resolve to an entry of its map; a missing key
    /// makes the dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public static ClientGameState ModelToClientState(GameStateModel m, CardDatabase db) {
        var s = new ClientGameState();
        // Set before the card loop because its filter reads this map; a null map becomes empty, so
        // no card is skipped.
        s.IdChanges = m.IdChanges ?? new Dictionary<int, int>();

        // Cards under a superseded id are left out: the client carries earlier cards forward, and
        // the old id would otherwise come back next to the new one.
        foreach (var cm in m.Cards.Where(c => !s.IdChanges.ContainsKey(c.InstanceId))) {
            // Info is looked up by title alone, so every copy of a title shares it.
            var card = new ClientCardInstance {
                Info = db.GetCardInfoFromName(cm.Title),
                InstanceId = cm.InstanceId,
                Zone = cm.Zone,
                CardState = cm.CardState,
                VirusCounters = cm.VirusCounters,
                PowerCounters = cm.PowerCounters,
                AgendaCounters = cm.AgendaCounters,
                AgendaPoints = cm.AgendaPoints,
                AdvancementTokens = cm.AdvancementTokens,
                Credits = cm.Credits,
                BadPublicity = cm.BadPublicity,
                Strength = cm.Strength,
                TrashCost = cm.TrashCost,
                AdvancementCost = cm.AdvancementCost,
                CreditCost = cm.CreditCost,
                MemoryCost = cm.MemoryCost,
                Subtypes = cm.Subtypes ?? new List<Subtype>(),
                Subroutines = cm.Subroutines ?? new List<string>(),
                VisibleToCorp = cm.VisibleToCorp,
                VisibleToRunner = cm.VisibleToRunner,
                Flipped = cm.Flipped,
                CorpVisibilityOverride = cm.CorpVisibilityOverride,
                RunnerVisibilityOverride = cm.RunnerVisibilityOverride,
            };
            // A null ability list counts as none; a repeated ability id keeps the last text.
            foreach (var ability in cm.Abilities ?? new List<AbilityModel>()) {
                card.AbilityTextMap[ability.AbilityId] = ability.Text;
            }
            // If two cards share an instance id, the later one replaces the earlier.
            s.ClientCardMap[card.InstanceId] = card;
        }

        // Hosts are linked once every card exists; ids start at 1, so 0 or -1 means no host.
        foreach (var cm in m.Cards) {
            // TryGetValue skips children left out for having a superseded id, but the host's id
            // must itself be in the map.
            if (cm.HostParent > 0 && s.ClientCardMap.TryGetValue(cm.InstanceId, out var child)) {
                child.HostParent = s.ClientCardMap[cm.HostParent];
                // Children join their host's list in the order the model lists them.
                child.HostParent.HostChildren.Add(child);
            }
        }

        // A list may still name a card that has since moved by its old id.
        List<ClientCardInstance> Cards(List<int> ids) {
            // A null list yields an empty list rather than null.
            return (ids ?? new List<int>()).Select(id => s.ClientCardMap[s.GetFinalCardInstanceId(id)]).ToList();
        }
        ClientCardInstance Card(int id) {
            return s.GetCardInstanceById(id);
        }

        // The central servers always come first, in this order, with remotes after them.
        s.Servers = new List<ClientCorpServer> {
            new ClientCorpServer { ServerId = m.HQId, ServerType = ServerType.HQ, Ice = Cards(m.HQIce), Installed = Cards(m.HQRoot) },
            new ClientCorpServer { ServerId = m.RnDId, ServerType = ServerType.RnD, Ice = Cards(m.RnDIce), Installed = Cards(m.RnDRoot) },
            new ClientCorpServer { ServerId = m.ArchivesId, ServerType = ServerType.Archives, Ice = Cards(m.ArchivesIce), Installed = Cards(m.ArchivesRoot) },
        };
        // The remote index is the position among the remotes, which is how the board lays them out.
        var remoteIds = m.RemoteIds ?? new List<int>();
        // RemoteIce and RemoteInstalled are read in step with RemoteIds, so each needs at least as
        // many entries; for RemoteIds [7, 9], server 7 gets index 0 and server 9 gets index 1.
        for (int i = 0; i < remoteIds.Count; i++) {
            s.Servers.Add(new ClientCorpServer {
                ServerId = remoteIds[i],
                ServerType = ServerType.Remote,
                Ice = Cards(m.RemoteIce[i]),
                Installed = Cards(m.RemoteInstalled[i]),
                RemoteServerIndex = i,
            });
        }

        s.HQHand = Cards(m.HQHand);
        s.ArchivesContents = Cards(m.ArchivesContents);
        s.RnDDeck = Cards(m.RnDDeck);
        s.CorpLookedAt = Cards(m.CorpLookedAt);
        s.RunnerLookedAt = Cards(m.RunnerLookedAt);
        s.CorpSearched = Cards(m.CorpSearched);
        s.RunnerSearched = Cards(m.RunnerSearched);
        s.RunnerScorePile = Cards(m.RunnerScorePile);
        s.CorpScorePile = Cards(m.CorpScorePile);
        s.RunnerExile = Cards(m.RunnerExile);
        s.CorpExile = Cards(m.CorpExile);
        s.Rig = Cards(m.Rig);
        s.Grip = Cards(m.Grip);
        s.Heap = Cards(m.Heap);
        s.Stack = Cards(m.Stack);

        // These single references are resolved only after the map is complete, so they may name
        // any card kept above.
        s.RunnerId = Card(m.RunnerId);
        s.CorpId = Card(m.CorpId);
        s.EncounteredCard = Card(m.EncounteredCardId);
        s.AccessedCard = Card(m.AccessedCardId);
        s.PendingActionCard = Card(m.PendingActionCardId);

        // Runs after Servers is built, so every id here is looked up among the central and remote
        // servers.
        s.RunServer = s.GetServerById(m.RunServer);
        s.BreachServer = s.GetServerById(m.BreachedServer);
        s.PendingActionServer = s.GetServerById(m.PendingActionServerId);

        s.AllAccessedCards = Cards(m.AllAccessedCardIds);
        s.AllAccessableCards = Cards(m.AllAccessableCardIds);
        // The encounter panel reads one entry per subroutine of the encountered card.
        s.BrokenSubroutines = m.BrokenSubroutines ?? new List<bool>();
        // Pads but never trims: an encountered card with 3 subroutines and a model list [true]
        // gives [true, false, false]. With no encountered card the list stays as sent.
        while (s.EncounteredCard != null && s.BrokenSubroutines.Count < s.EncounteredCard.Subroutines.Count) {
            s.BrokenSubroutines.Add(false);
        }

        // A repeated effect id keeps the last effect.
        foreach (var effect in m.Effects ?? new List<RulesEffectModel>()) {
            s.EffectMap[effect.EffectId] = new ClientRulesEffect { EffectId = effect.EffectId, Text = effect.Text, Source = Card(effect.Source) };
        }
        // Each batch keeps the effect order it was sent in, and each id must already be in
        // EffectMap.
        s.BatchStack = (m.BatchStack ?? new List<List<int>>()).Select(batch => batch.Select(id => s.EffectMap[id]).ToList()).ToList();

        s.GameStateId = m.GameStateId;
        s.MatchState = m.MatchState;
        s.PriorityState = m.PriorityState;
        s.EncounterState = m.EncounterState;
        s.RunState = m.RunState;
        s.TurnState = m.TurnState;
        s.WaitPlayer = m.WaitPlayer;
        s.WaitReason = m.WaitReason;
        s.IceRemainingInRun = m.IceRemainingInRun;
        s.NumberOfRandomAccessesRemaining = m.NumberOfRandomAccessesRemaining;
        s.PendingActionType = m.PendingActionType;
        s.ResolvingSubroutineIndex = m.ResolvingSubroutineIndex;
        s.Prompt = m.Prompt;
        s.OpponentPrompt = m.OpponentPrompt;
        s.PassInformation = m.PassInformation;

        s.RunnerMaxClicks = m.RunnerMaxClicks;
        s.RunnerRemainingClicks = m.RunnerRemainingClicks;
        s.CorpMaxClicks = m.CorpMaxClicks;
        s.CorpRemainingClicks = m.CorpRemainingClicks;
        s.Tags = m.Tags;
        s.CoreDamage = m.CoreDamage;
        s.BadPublicity = m.BadPublicity;
        s.RunnerCredits = m.RunnerCredits;
        s.CorpCredits = m.CorpCredits;
        s.RunnerBadPublicityCredits = m.RunnerBadPublicityCredits;
        s.RunnerScore = m.RunnerScore;
        s.CorpScore = m.CorpScore;
        s.MaxRunnerMemory = m.MaxRunnerMemory;
        s.UsedRunnerMemory = m.UsedRunnerMemory;
        s.RunnerBaseLink = m.RunnerBaseLink;
        s.RnDSize = m.RnDSize;
        s.StackSize = m.StackSize;
        s.TraceBaseStrength = m.TraceBaseStrength;
        s.TraceCorpBoost = m.TraceCorpBoost;
        return s;
    }
}

}
