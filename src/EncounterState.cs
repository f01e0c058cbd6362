/// <summary>
/// Steps of an ice encounter: trigger, paid abilities, then resolving unbroken subroutines.
/// </summary>
public enum EncounterState
{
	None,
	EncounterIceTrigger,
	EncounteredIcePaidAbility,
	ResolveUnbrokenSubroutines
}
