/*
 * Receives notices of what becomes known about cards: a zone's deck shuffled, a card seen at a
 * zone, server and index, a card hidden again, a card moved with both source and destination
 * instances, zones, indexes and servers plus any host, and the end of a breach or a single access.
 */
namespace Netrunner.Engine
{
	using System.Collections.Generic;

	public interface IAIKnowledgeEventStream
	{
		void DeckShuffled(CardInstanceZoneType shuffledZone, List<CardInstance> shuffledDeck);
		void CardSeen(CardInstance card, CardInstanceZoneType zoneSeenIn, Server serverSeenIn, int indexSeenAt);
		void CardHidden(CardInstance card);
		void CardMoved(CardInstance sourceCard,
			CardInstance destinationCard,
			CardInstanceZoneType sourceZoneType,
			CardInstanceZoneType destinationZoneType,
			int sourceZoneIndex,
			Server sourceServer,
			int destinationZoneIndex,
			Server destinationServer,
			CardInstance host);

		void BreachEnded(List<CardInstance> cardsAccessed);
		void AccessEnded(CardInstance cardAccessed);
	}
}
