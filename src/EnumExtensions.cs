public static class EnumExtensions
{
    /// <summary>
    /// Any side other than Runner or Corporation, including None, maps to None.
    /// </summary>
    public static PlayerSide GetOpponent(this PlayerSide side)
    {
        if (side == PlayerSide.Runner) return PlayerSide.Corporation;
        if (side == PlayerSide.Corporation) return PlayerSide.Runner;
        return PlayerSide.None;
    }

    /// <summary>
    /// Text shown to the player for the current run step. States that should never reach the player
    /// get a question text that includes the enum name, so a leak is easy to spot.
    /// </summary>
    public static string GetPlayerFacingName(this RunState runState)
    {
        switch (runState)
        {
            case RunState.None:
                return "None";

            case RunState.Movement_JackOut:
                return "Jack Out Opportunity";

            case RunState.Movement_PaidAbility1:
                return "Pre-move Window";

            case RunState.Movement_PaidAbility2:
                return "Post-move Window";

            case RunState.ApproachIce_Window_RezIce:
                return "Approached Ice Rez Window";

            // Cases expected to fire and print status in the cases where they appear in the engine.
            case RunState.Initiation_Announce:
            case RunState.ApproachIce_Trigger_ApproachIce:
            case RunState.Movement_Trigger_PassIce:
            case RunState.Movement_Trigger_ApproachServer:
            case RunState.Success_DeclareSuccessfulRun:
            case RunState.Success_Breach:
            case RunState.RunEnds_Complete:
                // These states do print a status where the engine enters them, yet still fall back
                // to the diagnostic text.
                return $"Does the player ever see this? ({runState})";

            // Cases not expected to fire because the resulting status should be covered in an earlier case, or because the engine
            // will immediately jump to a following state (e.g. by forwarding of a checkpoint).
            case RunState.RunnerEncountersIce:
                return $"Does the player ever see this? ({runState})";

            default:
                // New RunState members land here until they are given a name.
                return $"Missing entry in GetPlayerFacingName() for {runState}";
        }
    }

    /// <summary>
    /// Only the timing windows where a player can act have a real name. Every other state returns
    /// diagnostic text.
    /// </summary>
    public static string GetPlayerFacingName(this TurnState turnState)
    {
        switch (turnState)
        {
            case TurnState.CorpPreTurnBeginsWindow:
                return "Corp Pre-Turn Window";

            case TurnState.CorpActionPhaseTimingWindow:
                return "Corp \"between actions\" Window";

            case TurnState.CorpPreEndOfTurnWindow:
                return "Corp Post-Discard Window";

            case TurnState.RunnerPreTurnBeginsWindow:
                return "Runner Pre-Turn Window";

            case TurnState.RunnerActionPhaseTimingWindow:
                return "Runner \"between actions\" Window";

            case TurnState.RunnerPreEndOfTurnWindow:
                return "Runner Post-Discard Window";

            // Cases not expected to fire because the resulting status should be covered in an earlier case, or because the engine
            // will immediately jump to a following state (e.g. by forwarding of a checkpoint).
            case TurnState.None:
            case TurnState.CorpTurnInitialize:
            case TurnState.CorpTurnBeginsCheckpoint:
            case TurnState.CorpDrawCheckpoint:
            case TurnState.CorpAction:
            case TurnState.CorpEndActionPhaseCheckpoint:
            case TurnState.CorpDiscardAndCheckpoint:
            case TurnState.CorpEndOfTurnCheckpoint:
            case TurnState.RunnerTurnInitialize:
            case TurnState.RunnerTurnBegins:
            case TurnState.RunnerAction:
            case TurnState.RunnerEndActionPhaseCheckpoint:
            case TurnState.RunnerDiscard:
            case TurnState.RunnerEndOfTurn:
                return $"Does the player ever see this? ({turnState})";

            default:
                return $"Missing entry in GetPlayerFacingName() for {turnState}";
        }
    }

    /// <summary>
    /// Same scheme as the run states, applied to the steps of an ICE encounter.
    /// </summary>
    public static string GetPlayerFacingName(this EncounterState encounterState)
    {
        switch (encounterState)
        {
            case EncounterState.EncounterIceTrigger:
                return "Encounter Ice Triggers";

            case EncounterState.EncounteredIcePaidAbility:
                return "Icebreaking Window";

            // Cases not expected to fire because the resulting status should be covered in an earlier case, or because the engine
            // will immediately jump to a following state (e.g. by forwarding of a checkpoint).
            case EncounterState.ResolveUnbrokenSubroutines:
                return $"Does the player ever see this? ({encounterState})";

            default:
                return $"Missing entry in GetPlayerFacingName() for {encounterState}";
        }
    }
}
