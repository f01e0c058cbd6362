/*
 * Version string constant; as a const, it is inlined into callers at compile time.
 */
namespace Netrunner.Engine
{
	public static class NetrunnerGlobals
	{
		public const string Version = "0.4";
	}
}
