/// <summary>
/// Outcomes of deck validation: failure reasons first, then three legal results, then a value for
/// validation called on a non-player.
/// </summary>
public enum DeckLegalityResult
{
	IdentityMissing,
	IllegalDeck,
	DeckUnderMinimumSize,
	CorpCardInRunnerDeck,
	RunnerCardInCorpDeck,
	OutOfFactionAgenda,
	TooManyIdentities,
	TooManyCopiesOfACard,
	OverInfluenceLimit,
	InsufficientAgendas,
	LegalDeck,
	RotationLegalDeck,
	MostWantedListLegalDeck,
	DeckValidationCalledOnNonPlayer
}
