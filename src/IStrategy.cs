/*
 * Contract mapping one decision request to one decision response per call.
 */
using Netrunner.Protocol;

public interface IStrategy
{
	DecisionResponse GetResponse(DecisionRequest req);
}
