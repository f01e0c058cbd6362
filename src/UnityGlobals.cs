/// <summary>
/// Static, mutable switches: debug tools start on, version mismatches start not ignored.
/// </summary>
public static class UnityGlobals
{
	public static bool EnableDebugTools = true;
	public static bool IgnoreVersionMismatch = false;
}
