/// <summary>
/// Scopes a rule can apply over, from an encounter up to turns, plus Intrinsic.
/// </summary>
public enum RulesScope
{
	None,
	Encounter,
	Breach,
	Run,
	Turn,
	NextCorpTurn,
	NextRunnerTurn,
	Intrinsic
}
