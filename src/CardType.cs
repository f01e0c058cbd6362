/// <summary>
/// Types a card can have, with None as the zero default value.
/// </summary>
public enum CardType
{
	None,
	Identity,
	Operation,
	Agenda,
	ICE,
	Upgrade,
	Asset,
	Hardware,
	Resource,
	Program,
	Event
}
