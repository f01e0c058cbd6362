/*
 * Hint data offering a list of servers to choose among.
 */
namespace Netrunner.Ai
{
	using System.Collections.Generic;
	using Netrunner.Engine;

	public interface IServerChoiceHintData : ICardStrategyHintData
	{
		List<Server> Servers { get; }
	}
}
