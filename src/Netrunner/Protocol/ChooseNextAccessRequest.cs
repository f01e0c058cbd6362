/*
 * Checks a client's answer to a next-access choice. The response must be a
 * ChooseNextAccessResponse, must pick one of the offered choice types, and for a known card must
 * name one of the offered card ids.
 */
using System.Collections.Generic;
using Netrunner.Engine;

namespace Netrunner.Protocol;

public class ChooseNextAccessRequest : DecisionRequest
{
	public int AccessedServerId;

	public List<NextAccessChoiceType> AvailableTypes;

	public List<int> KnownCardIds;

	public override bool IsSatisfiedBy(DecisionResponse baseResponse, GameSession gameSession)
	{
		if (baseResponse is not ChooseNextAccessResponse response)
		{
			return false;
		}
		if (!AvailableTypes.Contains(response.ChoiceType))
		{
			return false;
		}
		// KnownCardId is checked only when KnownCard is chosen; for any other choice type its
		// value is ignored.
		if (response.ChoiceType == NextAccessChoiceType.KnownCard && !KnownCardIds.Contains(response.KnownCardId))
		{
			return false;
		}
		return true;
	}
}
