/*
 * Hint data for several available actions, given as a list of model-and-action pairs and also as
 * separate lists of actions and of models.
 */
namespace Netrunner.Ai
{
	using System;
	using System.Collections.Generic;
	using Netrunner.Engine;
	using Netrunner.Protocol;

	public interface IAvailableActionsHintData : ICardStrategyHintData
	{
		List<ValueTuple<AvailableActionModel, AvailableAction>> AvailableActionTuples { get; }

		List<AvailableAction> AvailableActions { get; }
		List<AvailableActionModel> AvailableActionModels { get; }
	}
}
