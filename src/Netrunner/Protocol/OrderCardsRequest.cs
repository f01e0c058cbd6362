/*
 * Asks a client to put the given card ids in an order.
 */
using System.Collections.Generic;

namespace Netrunner.Protocol;

public class OrderCardsRequest : DecisionRequest
{
	public List<int> CardIds;

}
