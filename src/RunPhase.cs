/// <summary>
/// Run phases: initiation, approach ice, encounter ice, movement, success, run ends.
/// </summary>
public enum RunPhase
{
	None,
	Initiation,
	ApproachIce,
	EncounterIce,
	Movement,
	Success,
	RunEnds
}
