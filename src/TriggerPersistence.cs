/// <summary>
/// Whether a trigger fires only once or may fire multiple times.
/// </summary>
public enum TriggerPersistence
{
	FireOnce,
	FireMultipleTimes
}
