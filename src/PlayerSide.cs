/// <summary>
/// Which player: Corporation, Runner, both, or None as the zero default.
/// </summary>
public enum PlayerSide
{
	None,
	Corporation,
	Runner,
	Both
}
