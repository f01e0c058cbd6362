/*
 * Hint data whose simple options are pairs of an integer and a text.
 */
namespace Netrunner.Ai
{
	using System;
	using System.Collections.Generic;

	public interface ISimpleChoiceHintData : ICardStrategyHintData
	{
		List<ValueTuple<int, string>> SimpleOptions { get; }
	}
}
