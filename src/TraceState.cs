/// <summary>
/// Trace steps: Corp declares then pays, Runner declares then pays, then success or fail.
/// </summary>
public enum TraceState
{
	None,
	CorpDeclare,
	CorpPay,
	RunnerDeclare,
	RunnerPay,
	Success,
	Fail
}
