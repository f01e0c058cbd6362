/*
 * Base hint contract carrying the game state and the hint's purpose.
 */
namespace Netrunner.Ai
{
	using Netrunner.Engine;

	public interface ICardStrategyHintData
	{
		CGameState GameState { get; }

		CardStrategyHints.For ForPurpose { get; }
	}
}
