/// <summary>
/// Priority state: active or inactive, each open or closed; None is the default.
/// </summary>
public enum PriorityState
{
	None,
	ActiveOpen,
	InactiveOpen,
	ActiveClosed,
	InactiveClosed
}
