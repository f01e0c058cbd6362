/*
 * Lifecycle of an instruction, from dormant through targets, choices and checkpoints to resolved.
 */
namespace Netrunner.Engine
{
	public enum InstructionState
	{
		Dormant,
		AwaitingTargets,
		AwaitingChoices,
		Imminent,
		AwaitingCheckpoint,
		Checkpoint,
		Resolved
	}
}
