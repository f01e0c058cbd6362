/*
 * Hint data tied to one card instance, exposed as ThisCard.
 */
namespace Netrunner.Ai
{
	using Netrunner.Engine;

	public interface ICardSpecificHintData : ICardStrategyHintData
	{
		CardInstance ThisCard { get; }
	}
}
