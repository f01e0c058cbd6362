/*
 * Kinds of ability: triggered, static trigger, paid, subroutine, play and basic.
 */
namespace Netrunner.Engine
{
	public enum AbilityType
	{
		Triggered,
		StaticTrigger,
		Paid,
		Subroutine,
		Play,
		Basic,
	}
}
