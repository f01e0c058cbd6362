/// <summary>
/// A jack-out choice, with None as the zero default before one is set.
/// </summary>
public enum JackOutDecision
{
	None,
	JackOut,
	Continue
}
