/*
 * Tracks, from the Runner's point of view, a probability for each Corporation card title in each
 * hidden card slot. Each Zone holds a list of slots, one Entries per card, where each title maps
 * to one value per copy of that title in the pool; the constructor seeds R&D and HQ with an even
 * spread. The game feeds events through the IAIKnowledgeEventStream methods: moves carry a slot to
 * its new position, sightings collapse a slot to one title, and shuffles or hides pool the values
 * of HQ, R&D or Archives slots. After each change, type restrictions prune impossible titles and
 * Normalize rescales the table so each slot sums to about 1 and each title sums to its copy count;
 * queries then read single slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Ai
{
    public class AiKnowledgeStream : IAIKnowledgeEventStream
    {
        /// <summary>
        /// Number of alternating slot and title rescaling passes Normalize makes; more passes bring
        /// slot totals closer to 1.
        /// </summary>
        private const int SOLVER_ITERATIONS = 10;

        /// <summary>
        /// Every zone created so far, found through GetZone; Normalize and the certainty counts
        /// scan all of them, so a zone created only by a lookup still takes part.
        /// </summary>
        private readonly List<Zone> mZones;
        /// <summary>
        /// Type per title, keyed by title alone, so copies share one entry; ApplyRestrictions and
        /// the type queries read it.
        /// </summary>
        private readonly Dictionary<string, CardType> mCardTypesByTitle;
        /// <summary>
        /// Holds one entry per copy, so a title with three copies appears three times; counting a
        /// title here gives its copy count and the length of its per-copy lists.
        /// </summary>
        private readonly List<string> mAllCardTitles;

        /// <summary>
        /// Matches type and restriction, and compares server instance only for CorpInstalled zones,
        /// so the server is ignored and may be null for HQ, R&amp;D and Archives. An unmatched
        /// request creates and registers an empty zone instead of failing.
        /// </summary>
        private Zone GetZone(CardInstanceZoneType cardInstanceZoneType, Server server, ZoneRestriction restriction)
        {
            Zone result = mZones.FirstOrDefault(zone =>
            {
                if (zone.Type != cardInstanceZoneType) return false;
                if (cardInstanceZoneType == CardInstanceZoneType.CorpInstalled)
                {
                    if (zone.Server.InstanceID != server.InstanceID) return false;
                }
                return restriction == zone.Restriction;
            });
            if (result == null)
            {
                Zone newZone = new Zone(cardInstanceZoneType, server, restriction);
                mZones.Add(newZone);
                result = newZone;
            }
            return result;
        }

        /// <summary>
        /// Appends num slots to the unrestricted zone, each spread evenly over every copy of every
        /// title. Example: titles A, A, B give p = 1/3, so each slot holds A [1/3, 1/3] and B
        /// [1/3], summing to 1; over three slots A totals 2 and B totals 1, matching the copy
        /// counts.
        /// </summary>
        private void SetStartingZoneData(CardInstanceZoneType cardInstanceZoneType, Server server, int num)
        {
            var p = (1f / mAllCardTitles.Count);
            var zone = GetZone(cardInstanceZoneType, server, ZoneRestriction.Unrestricted);
            var zoneData = zone.Data;
            for (int i = 0; i < num; i++)
            {
                var entry = new Entries();
                foreach (var title in mAllCardTitles)
                {
                    // A repeated title gets one more per-copy value appended rather than a new
                    // list.
                    if (entry.Has(title))
                    {
                        entry.Add(title, p);
                    }
                    else
                    {
                        entry.Set(title, new List<float> {p});
                    }
                }
                zoneData.Add(entry);
            }
        }

        /// <summary>
        /// Installed ICE goes to its own zone, upgrades in central servers to an upgrade-only zone,
        /// and every other installed card to the server's root zone; any zone that is not
        /// CorpInstalled is unrestricted.
        /// </summary>
        private static ZoneRestriction GetRestriction(CardInstanceZoneType cardInstanceZoneType, Server server, CardType cardType)
        {
            bool corpInstalled = cardInstanceZoneType == CardInstanceZoneType.CorpInstalled;
            if (corpInstalled)
            {
                if (cardType == CardType.ICE)
                {
                    return ZoneRestriction.OnlyIce;
                }
                if (cardType == CardType.Asset || cardType == CardType.Agenda)
                {
                    return ZoneRestriction.UpgradesOneAssetOrAgenda;
                }
                if (cardType == CardType.Upgrade && server is CentralServer)
                {
                    return ZoneRestriction.OnlyUpgrades;
                }
                // While it's possible a card is a Program or whatever and should never have been installed outside a
                // local server, wrongful local remotes should be *impossible* from the start
                return ZoneRestriction.UpgradesOneAssetOrAgenda;
            }
            return ZoneRestriction.Unrestricted;
        }

        /// <summary>
        /// Only cards in R&amp;D and HQ at this point enter the title pool. Both zones are seeded
        /// from the same combined pool, so each of their slots starts equally likely to be any of
        /// these cards.
        /// </summary>
        public AiKnowledgeStream(CGameState startingState)
        {
            mZones = new List<Zone>();
            mCardTypesByTitle = new Dictionary<string, CardType>();
            mAllCardTitles = new List<string>();
            foreach (CardInstance card in startingState.RnD.Deck)
            {
                mCardTypesByTitle[card.Info.Title] = card.Info.Type;
                mAllCardTitles.Add(card.Info.Title);
            }
            foreach (CardInstance card in startingState.HQ.Hand)
            {
                mCardTypesByTitle[card.Info.Title] = card.Info.Type;
                mAllCardTitles.Add(card.Info.Title);
            }
            // Seeding must follow the full title scan, because p depends on mAllCardTitles.Count.
            SetStartingZoneData(CardInstanceZoneType.RnD, startingState.RnD, startingState.RnD.Deck.Count);
            SetStartingZoneData(CardInstanceZoneType.HQ, startingState.HQ, startingState.HQ.Hand.Count);
        }

        /// <summary>
        /// Restrictions come from sourceCard's type for the source and destinationCard's type for
        /// the destination, so each end is looked up in the zone matching that card. Afterwards the
        /// destination is pruned, HQ or face-down Archives are pooled, and everything is
        /// renormalized.
        /// </summary>
        public void CardMoved(CardInstance sourceCard, CardInstance destinationCard, CardInstanceZoneType sourceZoneType, CardInstanceZoneType destinationZoneType,
                              int sourceZoneIndex, Server sourceServer, int destinationZoneIndex, Server destinationServer, CardInstance host)
        {
            Utilities.Log($"CardMoved {sourceCard} {sourceZoneType} {sourceServer} {sourceZoneIndex} => {destinationZoneType} {destinationServer} {destinationZoneIndex} {host}");
            // Runner cards are not tracked at all.
            if (sourceCard.Info.Side != PlayerSide.Corporation) return;
            ZoneRestriction sourceZoneRestriction = GetRestriction(sourceZoneType, sourceServer, sourceCard.Info.Type);
            ZoneRestriction destinationZoneRestriction = GetRestriction(destinationZoneType, destinationServer, destinationCard.Info.Type);
            var sourceZone = GetZone(sourceZoneType, sourceServer, sourceZoneRestriction);
            var destinationZone = GetZone(destinationZoneType, destinationServer, destinationZoneRestriction);
            // An unknown source index falls back to the first slot certain to hold this title;
            // GetIndexOfFirstCertain throws if none exists.
            if (sourceZoneIndex == -1)
            {
                sourceZoneIndex = GetIndexOfFirstCertain(sourceZone, sourceCard.Info.Title);
            }
            // An unknown destination index appends the slot at the end of the destination zone.
            if (destinationZoneIndex == -1)
            {
                destinationZoneIndex = destinationZone.Data.Count;
            }
            // If the Runner sees the card at either end, its slot is collapsed to this title
            // before it moves, so the known identity travels with it.
            if (sourceCard.CanBeSeenByPlayer(PlayerSide.Runner) || destinationCard.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                Utilities.Log($"{sourceCard.Info.Title} visible for move, calling CardSeen from CardMoved:");
                CardSeen(sourceCard, sourceZoneType, sourceServer, sourceZoneIndex);
            }
            // The slot object itself is moved with its per-copy lists; a slot lacking the title
            // means earlier events were not tracked, so it throws rather than continue.
            Entries moving = sourceZone.Data[sourceZoneIndex];
            if (!moving.Has(sourceCard.Info.Title))
            {
                throw new Exception($"AI card tracking data has somehow gotten out of sync! A card move somewhere was probably untracked.");
            }
            // First per-copy value, recorded only for the log line below.
            float before = moving.Probabilities(sourceCard.Info.Title)[0];
            // The slot leaves its source before it is inserted, so a move inside one zone removes
            // the right slot and lands at the destination index the card now has.
            sourceZone.Data.RemoveAt(sourceZoneIndex);
            destinationZone.Data.Insert(destinationZoneIndex, moving);
            // If we can't be sure an HQ card is the same as the top of R&D or most any card in the archives, shuffle those instead!
            if (destinationZoneType == CardInstanceZoneType.HQ)
            {
                Utilities.Log("Keeping HQ knowledge mixed by calling DeckShuffled from CardMoved:");
                // Pooling after the insert keeps the zone's slot count equal to the hand size that
                // DeckShuffled checks.
                DeckShuffled(CardInstanceZoneType.HQ, destinationCard.GameState.HQ.Hand);
            }
            else if (destinationZoneType == CardInstanceZoneType.Archives && !destinationCard.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                Utilities.Log("Keeping Archives facedown knowledge mixed by calling DeckShuffled from CardMoved:");
                DeckShuffled(CardInstanceZoneType.Archives, destinationCard.GameState.Archives.Discard);
            }
            // Only the destination zone is pruned here; Normalize then rebalances every zone.
            ApplyRestrictions(destinationZone);
            Normalize();
            // Logged beside before to show how the move shifted the card's first-copy value.
            float after = destinationZone.Data[destinationZoneIndex].Probabilities(destinationCard.Info.Title)[0];
            Utilities.Log($"[{before:F3} => {after:F3}]");
        }

        /// <summary>
        /// Collapses the slot at indexSeenAt to the seen title, each copy weighted 1/numCopies so
        /// the slot sums to 1; three copies give [1/3, 1/3, 1/3]. Once every copy has a certain
        /// slot, the title is cut from all uncertain slots.
        /// </summary>
        public void CardSeen(CardInstance card, CardInstanceZoneType zoneSeenIn, Server serverSeenIn, int indexSeenAt)
        {
            Utilities.Log($"CardSeen {card} {zoneSeenIn} {serverSeenIn} {indexSeenAt}");
            if (card.Info.Side != PlayerSide.Corporation) return;
            if (indexSeenAt < 0)
            {
                // This happens in Breaching HQ or if HQ gets shuffled (under Rachel Beckman) mid-breach, likely other places too
                return;
            }
            // Copy count is the number of times the title appears in the starting pool.
            int numCopies = mAllCardTitles.Count(t => t == card.Info.Title);
            var perCopyProbabilities = new List<float>();
            for (int i = 0; i < numCopies; i++)
            {
                perCopyProbabilities.Add(1f / numCopies);
            }
            // The zone is picked by the card's own type, so an installed card is found in its ICE,
            // upgrade or root zone.
            Zone zone = GetZone(zoneSeenIn, serverSeenIn, GetRestriction(zoneSeenIn, serverSeenIn, card.Info.Type));
            // Clearing first drops every other title from this slot.
            zone.Data[indexSeenAt].Clear();
            zone.Data[indexSeenAt].Set(card.Info.Title, perCopyProbabilities);
            if (GetCountCopiesCertain(card.Info.Title) == numCopies)
            {
                // Remove all zone data for non-specific instances now that they are surely all known
                foreach (Zone someZone in mZones)
                {
                    foreach (Entries someEntries in someZone.Data)
                    {
                        // Count != 1 spares slots already certain of one title, including the ones
                        // holding this title.
                        if (someEntries.Count != 1 && someEntries.Has(card.Info.Title))
                        {
                            someEntries.Remove(card.Info.Title);
                        }
                    }
                }
            }
            ApplyRestrictions(zone);
            Normalize();
        }

        /// <summary>
        /// A card turning face down in HQ or Archives is pooled with the rest of that zone's
        /// knowledge; hiding in any other zone changes nothing.
        /// </summary>
        public void CardHidden(CardInstance card)
        {
            Utilities.Log($"CardHidden {card}");
            List<CardInstance> zoneToShuffle;
            if (card.Zone == CardInstanceZoneType.HQ)
            {
                zoneToShuffle = card.GameState.HQ.Hand;
            }
            else if (card.Zone == CardInstanceZoneType.Archives)
            {
                zoneToShuffle = card.GameState.Archives.Discard;
            }
            else
            {
                return;
            }
            Utilities.Log($"Keeping {card.Zone} knowledge mixed by calling DeckShuffled from CardHidden:");
            DeckShuffled(card.Zone, zoneToShuffle);
        }

        /// <summary>
        /// Replaces every mixable slot with the element-wise sum of all mixable slots, then
        /// renormalizes, so those slots end with one shared distribution. Example: two HQ slots
        /// certain of A [1] and B [1] both become A [1], B [1], and Normalize scales each to 0.5
        /// and 0.5. Archives cards the Runner can see keep their own slots.
        /// </summary>
        public void DeckShuffled(CardInstanceZoneType shuffledZone, List<CardInstance> shuffledDeck)
        {
            Utilities.Log($"DeckShuffled {shuffledZone} {shuffledDeck} ({shuffledDeck.Count} cards)");
            // Shuffles are ignored while the timing engine reports TurnState.None; an empty deck
            // skips this check because no card gives access to the game state.
            if (shuffledDeck.Count > 0 && shuffledDeck[0].GameState.HACK_GetTimingEngine().GetTurnState() == TurnState.None)
            {
                return;
            }
            if (shuffledZone != CardInstanceZoneType.HQ && shuffledZone != CardInstanceZoneType.RnD && shuffledZone != CardInstanceZoneType.Archives)
            {
                return;
            }
            // Null server is fine because GetZone compares servers only for installed zones.
            var zone = GetZone(shuffledZone, null, ZoneRestriction.Unrestricted);
            // Slot i is paired with card i below, so a count mismatch throws instead of pairing
            // the wrong cards.
            if (zone.Data.Count != shuffledDeck.Count)
            {
                throw new Exception($"AI knowledge got out of sync, {shuffledZone} count doesn't match");
            }
            Entries combined = new Entries();
            for (int i = 0; i < zone.Data.Count; i++)
            {
                var entries = zone.Data[i];
                // Exclude known (revealed via CardSeen or something) archives cards from this zone-mixing
                if (shuffledZone != CardInstanceZoneType.Archives || !shuffledDeck[i].CanBeSeenByPlayer(PlayerSide.Runner))
                {
                    foreach (var title in entries.Keys)
                    {
                        if (combined.Has(title))
                        {
                            var perCopyProbabilities = entries.Get(title);
                            // Per-copy lists of one title are built with one value per copy in
                            // every slot, so they add element-wise.
                            for (int j = 0; j < perCopyProbabilities.Count; j++)
                            {
                                combined.Get(title)[j] += perCopyProbabilities[j];
                            }
                        }
                        else
                        {
                            // A fresh list is filled by copying, so combined does not share the
                            // slot's list.
                            combined.Set(title, new List<float>());
                            foreach (float val in entries.Get(title))
                            {
                                combined.Add(title, val);
                            }
                        }
                    }
                }
            }
            // Exclude known (revealed via CardSeen or something) archives cards from this zone-mixing
            for (int i = 0; i < zone.Data.Count; i++)
            {
                var entries = zone.Data[i];
                if (shuffledZone != CardInstanceZoneType.Archives || !shuffledDeck[i].CanBeSeenByPlayer(PlayerSide.Runner))
                {
                    entries.Clear();
                    foreach (var title in combined.Keys)
                    {
                        // Each slot gets its own new lists; sharing combined's lists would let
                        // Normalize scale one list once per slot holding it.
                        entries.Set(title, new List<float>());
                        foreach (float val in combined.Get(title))
                        {
                            entries.Add(title, val);
                        }
                    }
                }
            }
            // Each pooled slot sums to the number of mixed slots; Normalize brings it back to
            // about 1.
            Normalize();
        }

        /// <summary>
        /// After a breach that accessed any card, HQ knowledge is pooled again; an empty list gives
        /// no card to reach the hand through.
        /// </summary>
        public void BreachEnded(List<CardInstance> cardsAccessed)
        {
            Utilities.Log($"BreachEnded " + string.Join(",", cardsAccessed));
            if (cardsAccessed.Count > 0)
            {
                Utilities.Log($"Keeping HQ knowledge mixed by calling DeckShuffled from BreachEnded:");
                DeckShuffled(CardInstanceZoneType.HQ, cardsAccessed[0].GameState.HQ.Hand);
            }
        }

        /// <summary>
        /// Only logs; the end of an access changes no knowledge.
        /// </summary>
        public void AccessEnded(CardInstance cardAccessed)
        {
            Utilities.Log($"AccessEnded {cardAccessed}");
        }

        /// <summary>
        /// Removes titles whose type cannot occupy the zone, by its restriction; unrestricted zones
        /// are untouched. Removal only shrinks slots, and the callers run Normalize afterwards to
        /// rescale what remains.
        /// </summary>
        private void ApplyRestrictions(Zone zone)
        {
            // Right now this considers restrictions based on cards that are becoming known or getting moved about that
            // make something else now impossible.

            if (zone.Restriction == ZoneRestriction.OnlyUpgrades)
            {
                foreach (Entries entries in zone.Data)
                {
                    foreach (string title in mAllCardTitles)
                    {
                        if (mCardTypesByTitle[title] != CardType.Upgrade && entries.Has(title))
                        {
                            entries.Remove(title);
                        }
                    }
                }
            }
            if (zone.Restriction == ZoneRestriction.OnlyIce)
            {
                foreach (Entries entries in zone.Data)
                {
                    foreach (string title in mAllCardTitles)
                    {
                        if (mCardTypesByTitle[title] != CardType.ICE && entries.Has(title))
                        {
                            entries.Remove(title);
                        }
                    }
                }
            }
            if (zone.Restriction == ZoneRestriction.UpgradesOneAssetOrAgenda)
            {
                // First make everything more than 1 upgrade or asset/agenda impossible
                foreach (Entries entries in zone.Data)
                {
                    foreach (string title in mAllCardTitles)
                    {
                        if (mCardTypesByTitle[title] != CardType.Upgrade && mCardTypesByTitle[title] != CardType.Asset && mCardTypesByTitle[title] != CardType.Agenda && entries.Has(title))
                        {
                            entries.Remove(title);
                        }
                    }
                }
                // Then check if one of these entries is certainly an agenda or asset -- if so the others can contain no agenda or asset
                int indexOfCertainLocalAgendaOrAsset = -1;
                // Finds the first slot whose remaining titles all share one type, and that type is
                // asset or agenda.
                for (int i = 0; i < zone.Data.Count; i++)
                {
                    var types = GetPossibleCardTypes(zone.Data[i]);
                    if (types.Count == 1)
                    {
                        if (types[0] == CardType.Asset || types[0] == CardType.Agenda)
                        {
                            indexOfCertainLocalAgendaOrAsset = i;
                            break;
                        }
                    }
                }
                // Every other slot in the zone is then pruned of titles by type; the certain slot
                // at that index is skipped.
                if (indexOfCertainLocalAgendaOrAsset > -1)
                {
                    for (int i = 0; i < zone.Data.Count; i++)
                    {
                        if (i == indexOfCertainLocalAgendaOrAsset) continue;
                        var entries = zone.Data[i];
                        foreach (string title in mAllCardTitles)
                        {
                            if (mCardTypesByTitle[title] == CardType.Asset || mCardTypesByTitle[title] == CardType.Agenda && entries.Has(title))
                            {
                                entries.Remove(title);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans in slot order, so with several certain copies of a title the lowest index is used.
        /// Throws when no slot holds only this title.
        /// </summary>
        private static int GetIndexOfFirstCertain(Zone zone, string title)
        {
            for (int i = 0; i < zone.Data.Count; i++)
            {
                if (zone.Data[i].Count == 1 && zone.Data[i].Has(title))
                {
                    return i;
                }
            }
            throw new NotImplementedException($"Unhandled -1 index found for {title} in {zone}");
        }

        /// <summary>
        /// Since GetZone creates missing zones, printing a zone that does not exist yet adds an
        /// empty one to mZones.
        /// </summary>
        public void PrintZone(CardInstanceZoneType cardInstanceZoneType, Server server = null, ZoneRestriction zoneRestriction = ZoneRestriction.Unrestricted)
        {
            Utilities.Log(GetZone(cardInstanceZoneType, server, zoneRestriction).ToString());
        }

        /// <summary>
        /// Sums each title's per-copy values per slot, and the titles sharing a type into that type.
        /// </summary>
        public Dictionary<CardType, float> GetCardTypeProbabilities(CardInstance card)
        {
            Dictionary<CardType, float> result = new Dictionary<CardType, float>();
            // A card the Runner can see is reported as its real type with value 1.
            if (card.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                result[card.Info.Type] = 1f;
                return result;
            }
            // The card's own type picks the restriction, as CardMoved does, and its index in the
            // game zone serves as its slot index.
            var zone = GetZone(card.Zone, card.Server, GetRestriction(card.Zone, card.Server, card.Info.Type));
            int zoneIndex = card.GetIndexInZone();
            var entries = zone.Data[zoneIndex];
            foreach (string title in entries.GetTitles())
            {
                var perCopyList = entries.Get(title);
                float tot = 0f;
                foreach (var perCopy in perCopyList)
                {
                    tot += perCopy;
                }
                CardType cardType = mCardTypesByTitle[title];
                // Example: A (ICE) [0.25, 0.25] and B (Agenda) [0.5] give ICE 0.5 and Agenda 0.5.
                result[cardType] = result.TryGetValue(cardType, out float sameType) ? sameType + tot : tot;
            }
            return result;
        }

        /// <summary>
        /// True when the Runner can see the card or its slot has narrowed to one title; a single
        /// title with several copies still counts as known.
        /// </summary>
        public bool IsCardKnown(CardInstance card)
        {
            if (card.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                return true;
            }
            var zone = GetZone(card.Zone, card.Server, GetRestriction(card.Zone, card.Server, card.Info.Type));
            int zoneIndex = card.GetIndexInZone();
            var entries = zone.Data[zoneIndex];
            return entries.Count == 1;
        }

        /// <summary>
        /// Counts slots in all zones narrowed to only this title; CardSeen compares it with the
        /// copy count to decide when to purge the title elsewhere.
        /// </summary>
        public int GetCountCopiesCertain(string title)
        {
            int total = 0;
            foreach (var zone in mZones)
            {
                foreach (var entries in zone.Data)
                {
                    if (entries.Count == 1 && entries.Has(title))
                    {
                        total++;
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Distinct types of a slot's titles in order of first appearance; ApplyRestrictions treats
        /// a one-element result as a certain type.
        /// </summary>
        private List<CardType> GetPossibleCardTypes(Entries entries)
        {
            var possibleCardTypes = new List<CardType>();
            foreach (string title in entries.GetTitles())
            {
                var cardType = mCardTypesByTitle[title];
                if (!possibleCardTypes.Contains(cardType))
                {
                    possibleCardTypes.Add(cardType);
                }
            }
            return possibleCardTypes;
        }

        /// <summary>
        /// Alternates two rescalings for SOLVER_ITERATIONS passes: each slot scaled to sum to 1,
        /// then each title scaled across all zones to sum to its copy count. The title step runs
        /// last, so after returning, title totals match exactly while slot totals are only near 1.
        /// </summary>
        private void Normalize()
        {
            for (int i = 0; i < SOLVER_ITERATIONS; i++)
            {
                foreach (Zone zone in mZones)
                {
                    foreach (Entries entries in zone.Data)
                    {
                        // Normalize every card to settle on 1 probability per row
                        float total = 0f;
                        foreach (var title in entries.Keys)
                        {
                            foreach (float probability in entries.Probabilities(title))
                            {
                                total += probability;
                            }
                        }
                        float invTotal = 1f / total;
                        foreach (var title in entries.Keys)
                        {
                            for (int j = 0; j < entries.Probabilities(title).Count; j++)
                            {
                                entries.Probabilities(title)[j] *= invTotal;
                            }
                        }
                    }
                }
                foreach (var title in mCardTypesByTitle.Keys)
                {
                    // Normalize every title too, so each title's probabilities add up to its number of copies
                    int total = mAllCardTitles.Count(t => t == title);
                    float found = 0;
                    foreach (var zone in mZones)
                    {
                        foreach (var entries in zone.Data)
                        {
                            if (entries.Has(title))
                            {
                                foreach (float probability in entries.Probabilities(title))
                                {
                                    found += probability;
                                }
                            }
                        }
                    }
                    // Example: a title with 2 copies whose values total 1.6 gets factor 1.25;
                    // every copy in every zone is scaled alike, keeping their ratios.
                    float toMultiplyBy = total / found;
                    foreach (var zone in mZones)
                    {
                        foreach (var entries in zone.Data)
                        {
                            if (entries.Has(title))
                            {
                                for (int j = 0; j < entries.Probabilities(title).Count; j++)
                                {
                                    entries.Probabilities(title)[j] *= toMultiplyBy;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
