/*
 * Builds a delayed trigger when activated, stamps it with its creation data and duration, then
 * adds it to the game state's delayed triggers.
 */
using System;

namespace Netrunner.Engine
{
  public class SpawnDelayedTriggerEffect : RulesEffect
  {
    private AbilityInvocationData mCreationData;
    private Func<Ability> mDelayedTriggerGenerator;
    private RulesScope mDuration;

    public SpawnDelayedTriggerEffect( RulesScope duration, AbilityInvocationData creationData, Func<Ability> delayedTriggerGenerator)
    {
      mCreationData = creationData;
      mDelayedTriggerGenerator = delayedTriggerGenerator;
      mDuration = duration;
    }

    public override void OnActivate()
    {
      // The static id generator points at this game only while the generator runs, then is cleared
      // so it cannot reach other games.
      CardRules.IdGeneratorOfGameAtWork = mGameSession.GameState.IdGenerator;
      var delayedTrigger = mDelayedTriggerGenerator();
      CardRules.IdGeneratorOfGameAtWork = null;
      // Both values are set after generation, so they override anything the generator assigned.
      delayedTrigger.DelayedTriggerCreationData = mCreationData;
      delayedTrigger.DelayedTriggerDuration = mDuration;
      mGameSession.GameState.DelayedTriggers.Add(delayedTrigger);
    }
  }
}
