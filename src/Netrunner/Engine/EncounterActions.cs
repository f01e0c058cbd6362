/*
 * Encounter effects: bypassing the ice now being encountered, or forcing an encounter with a given
 * ice.
 */
namespace Netrunner.Engine
{
  public class BypassEffect : RulesEffect
  {
    public override void OnActivate()
    {
      var ice = mGameSession.TimingEngine.GetEncounteredIce();
      // Without current ice, or with ice that cannot be bypassed, the effect does nothing,
      // matching WillChangeGameState.
      if( ice != null && ice.CanBypass())
      {
        // The encounter is aborted and the run moved to its movement phase before the bypass
        // trigger fires, so listeners see the run already past the ice.
        mGameSession.TimingEngine.AbortEncounter();
        mGameSession.TimingEngine.AdvanceRunToMovementPhase();
        mGameSession.TimingEngine.FireTrigger(EventTrigger.OnIceBypassed, ice);
      }
    }

    public override bool WillChangeGameState()
    {
      var ice = mGameSession.TimingEngine.GetEncounteredIce();
      return ice != null && ice.CanBypass();
    }
  }

  public class ForceEncounterEffect : RulesEffect
  {
    private CardInstance mIce;
    public ForceEncounterEffect( CardInstance ice)
    {
      mIce = ice;
    }

    public override void OnActivate()
    {
      mGameSession.TimingEngine.BeginEncounter( mIce);
    }
  }
}
