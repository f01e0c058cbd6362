/*
 * Server kinds: HQ, RnD, Archives, and remote servers, with HQ as the zero default.
 */
namespace Netrunner.Protocol
{
	public enum ServerType
	{
		HQ,
		RnD,
		Archives,
		Remote,
	}
}
