/// <summary>
/// Factions for both sides, neutral ones first; the zero default is NeutralCorp.
/// </summary>
public enum Faction
{
	NeutralCorp,
	NeutralRunner,
	Anarch,
	Criminal,
	Shaper,
	Apex,
	Adam,
	SunnyLebeau,
	HaasBioroid,
	Jinteki,
	NBN,
	Weyland
}
