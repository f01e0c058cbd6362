/*
 * Asks a client to split the given card ids into groups, with per-group size bounds.
 */
using System.Collections.Generic;

namespace Netrunner.Protocol;

public class GroupCardsRequest : DecisionRequest
{
	public List<int> CardIds;

	public List<int> MinCardsPerGroup;

	public List<int> MaxCardsPerGroup;

}
