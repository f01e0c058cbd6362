/// <summary>
/// Non-card board objects: RnD, Archives, an empty remote, Stack and Heap; None is default.
/// </summary>
public enum NonCardObject
{
	None,
	RnD,
	Archives,
	EmptyRemote,
	Stack,
	Heap
}
