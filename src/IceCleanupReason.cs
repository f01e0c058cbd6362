/// <summary>
/// Reasons for an ice cleanup: uninstalled, moved, swapped out or derezzed.
/// </summary>
public enum IceCleanupReason
{
	Uninstalled,
	Moved,
	SwappedOut,
	Derezzed
}
