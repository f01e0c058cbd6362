/// <summary>
/// Purposes a spend can serve, from play and install to trace and psi.
/// </summary>
public enum SpendingType
{
	None,
	Play,
	Install,
	Advance,
	Run,
	Jackout,
	Rez,
	Use,
	Access,
	Steal,
	Score,
	TrashCorp,
	TrashRunner,
	Trace,
	RemoveTag,
	Psi
}
