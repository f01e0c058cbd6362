/*
 * Answers each AI knowledge event by writing one log line through Utilities.Log, naming the event
 * and then its arguments; it holds no state and changes nothing, so calls can arrive in any order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public class TestAiKnowledgeEventStream : IAIKnowledgeEventStream
    {
        public void CardMoved(CardInstance sourceCard, CardInstance destinationCard, CardInstanceZoneType sourceZone, CardInstanceZoneType destinationZone, int sourceZoneIndex, Server sourceServer, int destinationZoneIndex, Server destinationServer, CardInstance host)
        {
            // A null argument, such as a missing host or server, interpolates as empty text, so it
            // shows up in the log as two adjacent spaces.
            Utilities.Log($"CardMoved {sourceCard} {destinationCard} {sourceZone} {destinationZone} {sourceZoneIndex} {sourceServer} {destinationZoneIndex} {destinationServer} {host}");
        }

        public void CardSeen(CardInstance card, CardInstanceZoneType zoneSeenIn, Server serverSeenIn, int indexSeenAt)
        {
            Utilities.Log($"CardSeen {card} {zoneSeenIn} {serverSeenIn} {indexSeenAt}");
        }

        public void CardHidden(CardInstance card)
        {
            Utilities.Log($"CardHidden {card}");
        }

        public void DeckShuffled(CardInstanceZoneType shuffledZone, List<CardInstance> shuffledDeck)
        {
            Utilities.Log($"DeckShuffled {shuffledZone} {shuffledDeck}");
        }

        public void BreachEnded(List<CardInstance> cardsAccessed)
        {
            // Each accessed card is rendered with its own ToString and joined by commas; an empty
            // list logs only the label.
            Utilities.Log($"BreachEnded " + string.Join(",", cardsAccessed));
        }

        public void AccessEnded(CardInstance cardAccessed)
        {
            Utilities.Log($"AccessEnded {cardAccessed}");
        }
    }
}
