/*
 * Hint data offering a list of card instances to choose among.
 */
namespace Netrunner.Ai
{
	using System.Collections.Generic;
	using Netrunner.Engine;

	public interface ICardChoiceHintData : ICardStrategyHintData
	{
		List<CardInstance> CardInstances { get; }
	}
}
