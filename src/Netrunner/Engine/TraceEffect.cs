/*
 * Starts a trace: it builds the ability to run after the trace, gives it the creation data and
 * passes it to the rules interface with the initial strength.
 */
using System;

namespace Netrunner.Engine
{
  public class TraceEffect : RulesEffect
  {
    private AbilityInvocationData mCreationData;
    private Func<Ability> mTraceTriggerGenerator;
    /// <summary>
    /// Public, so the strength can be read or changed before activation.
    /// </summary>
    public int InitialTraceStrength;

    public TraceEffect( int initialTraceStrength, AbilityInvocationData creationData, Func<Ability> traceTriggerGenerator)
    {
      mCreationData = creationData;
      InitialTraceStrength = initialTraceStrength;
      mTraceTriggerGenerator = traceTriggerGenerator;
    }

    public override void OnActivate()
    {
      var delayedTrigger = mTraceTriggerGenerator();
      delayedTrigger.DelayedTriggerCreationData = mCreationData;
      mGameSession.RulesInterface.StartTrace(this, InitialTraceStrength, delayedTrigger);
    }
  }
}
