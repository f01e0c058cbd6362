/// <summary>
/// Steps in accessing one card: a checkpoint, choosing an action, then its checkpoint.
/// </summary>
public enum IndividualAccessState
{
	None,
	WhenAccessIndividualCheckpoint,
	ChooseAction,
	ChooseActionCheckpoint
}
