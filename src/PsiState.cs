/// <summary>
/// Psi steps: both sides declare, then both pay, then success or fail.
/// </summary>
public enum PsiState
{
	None,
	CorpDeclare,
	RunnerDeclare,
	CorpPay,
	RunnerPay,
	Success,
	Fail
}
