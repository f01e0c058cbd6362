/// <summary>
/// Kinds of card movement, from install, play and draw to scoring, forfeiting and a generic move.
/// </summary>
public enum CardMoveType
{
	None,
	Install,
	Play,
	Steal,
	Trash,
	Draw,
	Score,
	Forfeit,
	Move
}
