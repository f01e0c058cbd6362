/// <summary>
/// Steps of an action procedure, from awaiting trash and costs through checkpoints to resolving.
/// </summary>
public enum ActionProcedureState
{
	None,
	AwaitingTrash,
	AwaitingCosts,
	CostsPaidCheckpoint,
	Resolving,
	EventOrOpCheckpoint
}
