/// <summary>
/// Lists the three outcomes for an accessed card, with fixed numeric values 0 to 2.
/// </summary>
public enum AccessAction
{
	Steal = 0,
	Trash = 1,
	Return = 2
}
