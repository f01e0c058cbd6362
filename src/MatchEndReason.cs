/// <summary>
/// How a match ended: a draw, a concession, or a win by either side and cause.
/// </summary>
public enum MatchEndReason
{
	None,
	Draw,
	Concede,
	CorpWinViaFlatline,
	CorpWinViaAgendaPoints,
	CorpWinViaCardEffect,
	RunnerWinViaDeck,
	RunnerWinViaAgendaPoints,
	RunnerWinViaCardEffect
}
