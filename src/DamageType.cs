/// <summary>
/// Three damage kinds; with no None value, a defaulted field reads as Net.
/// </summary>
public enum DamageType
{
	Net,
	Meat,
	Core
}
