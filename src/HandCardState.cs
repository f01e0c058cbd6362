/// <summary>
/// Display states of a card in a player's hand.
/// </summary>
public enum HandCardState
{
	Borrowed,
	TileToCard,
	Returning,
	InHand
}
