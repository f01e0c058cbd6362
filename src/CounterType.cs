/// <summary>
/// Kinds of counters a card can carry; Virus is zero, so a defaulted field reads as Virus.
/// </summary>
public enum CounterType
{
	Virus,
	Power,
	Agenda,
	Advancement,
	BadPublicity
}
