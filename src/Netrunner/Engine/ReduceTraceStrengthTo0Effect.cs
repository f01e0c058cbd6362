/*
 * Sets the initial strength of an imminent trace to zero, and does nothing if the instruction
 * awaiting interruption is not a trace.
 */
namespace Netrunner.Engine
{
    public class ReduceTraceStrengthTo0Effect : RulesEffect
    {
        public override void OnActivate()
        {
            TraceEffect traceEffect = mGameSession.TimingEngine.GetImminentInstructionForInterruption() as TraceEffect;
            if (traceEffect != null)
            {
                traceEffect.InitialTraceStrength = 0;
            }
        }
    }
}
