/// <summary>
/// Card states: unrezzed or rezzed, face down or face up, with None as default.
/// </summary>
public enum CardState
{
	None,
	Unrezzed,
	Rezzed,
	FaceDown,
	FaceUp
}
