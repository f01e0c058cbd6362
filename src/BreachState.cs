/// <summary>
/// Stages of a breach: choosing a card, a when-breach checkpoint, then accessing one card.
/// </summary>
public enum BreachState
{
	None,
	ChooseCard,
	WhenBreachCheckpoint,
	AccessingSingleCard
}
