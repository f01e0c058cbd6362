/// <summary>
/// Next access choice: the next card of HQ, of RnD, or a known card.
/// </summary>
public enum NextAccessChoiceType
{
	NextHQ,
	NextRnD,
	KnownCard
}
