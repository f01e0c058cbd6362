/*
 * Hint data about one server, exposed through the Server property.
 */
namespace Netrunner.Ai
{
	using Netrunner.Engine;

	public interface IServerHintData : ICardStrategyHintData
	{
		Server Server { get; }
	}
}
