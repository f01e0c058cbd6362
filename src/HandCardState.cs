/// <summary>
/// Display states of a card in a player's hand.
/// </summary>
public enum HandCardState
{
	Borrowed,
	// A borrowed card shrinks from card to tile size, so the two names are one state.
	CardToTile = Borrowed,
	TileToCard,
	Returning,
	InHand
}
