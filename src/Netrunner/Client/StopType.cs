/*
 * Stop settings: never, always, as a bluff, or only if possible.
 */
namespace Netrunner.Client
{
	public enum StopType
	{
		Never,
		Always,
		Bluff,
		IfPossible
	}
}
