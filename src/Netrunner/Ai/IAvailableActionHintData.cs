/*
 * Hint data for one available action, exposed as a model-and-action pair and as the bare action.
 */
namespace Netrunner.Ai
{
	using Netrunner.Engine;
	using Netrunner.Protocol;
	using System;

	public interface IAvailableActionHintData : ICardStrategyHintData
	{
		ValueTuple<AvailableActionModel, AvailableAction> AvailableActionTuple { get; }
		AvailableAction AvailableAction { get; }
	}
}
