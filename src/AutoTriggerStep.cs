/// <summary>
/// Categories used when resolving triggers automatically.
/// </summary>
public enum AutoTriggerStep
{
	None,
	Information,
	LoseCredits,
	GainCredits,
	AccumulateCreditsAndCounters,
	NeedCredits,
	SpendExternalCounters,
	RemoveCounters,
	TakeTags,
	RemoveTags,
	Noninteractive,
	/// <summary>
	/// Reported for an optional trigger, which is never resolved without asking.
	/// </summary>
	OptionalAbility
}
