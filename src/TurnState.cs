/// <summary>
/// Turn steps for both sides, Corp first then Runner, each running from initialize through timing
/// windows, actions and discard to end of turn.
/// </summary>
public enum TurnState
{
	None,
	CorpTurnInitialize,
	CorpPreTurnBeginsWindow,
	CorpTurnBeginsCheckpoint,
	CorpDrawCheckpoint,
	CorpActionPhaseTimingWindow,
	CorpAction,
	CorpEndActionPhaseCheckpoint,
	CorpDiscardAndCheckpoint,
	CorpPreEndOfTurnWindow,
	CorpEndOfTurnCheckpoint,
	RunnerTurnInitialize,
	RunnerPreTurnBeginsWindow,
	RunnerTurnBegins,
	RunnerActionPhaseTimingWindow,
	RunnerAction,
	RunnerEndActionPhaseCheckpoint,
	RunnerDiscard,
	RunnerPreEndOfTurnWindow,
	RunnerEndOfTurn
}
