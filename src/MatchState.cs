/// <summary>
/// Match lifecycle from waiting and setup through mulligans to play and end.
/// </summary>
public enum MatchState
{
	None,
	Waiting,
	StartOfTheGame,
	Mulligan,
	NEW_CorpMulligan,
	NEW_RunnerMulligan,
	BeforeFirstCorpTurn,
	InProgress,
	Ended
}
