/*
 * Combinable bit flags for ability conditions, each a distinct bit; None is 0.
 */
namespace Netrunner.Engine
{
	using System;

	[Flags]
	public enum AbilityConditionFlags
	{
		None = 0,

		EncounteredIceQualifier = 1 << 0,
		Interface = 1 << 1,
	}
}
