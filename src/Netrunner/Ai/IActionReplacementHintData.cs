/*
 * Hint data naming a replacement action, both as a model-and-action pair and as the bare action.
 */
namespace Netrunner.Ai
{
	using Netrunner.Engine;
	using Netrunner.Protocol;
	using System;

	public interface IActionReplacementHintData : ICardStrategyHintData
	{
		ValueTuple<AvailableActionModel, AvailableAction> NewActionTuple { get; }
		AvailableAction NewAction { get; }
	}
}
