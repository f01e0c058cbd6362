/*
 * Hint data that also carries the invocation data of one ability.
 */
namespace Netrunner.Ai
{
	using Netrunner.Engine;

	public interface IAbilityHintData : ICardStrategyHintData
	{
		AbilityInvocationData AbilityInvocationData { get; }
	}
}
