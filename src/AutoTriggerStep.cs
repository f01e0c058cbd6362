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
	Noninteractive
}
