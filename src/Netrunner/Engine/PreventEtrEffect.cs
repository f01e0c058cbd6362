/*
 * Stops a pending end of the run by removing the imminent end-the-run effect from the timing
 * engine.
 */
namespace Netrunner.Engine
{
    public class PreventEtrEffect : RulesEffect
    {
        public override void OnActivate()
        {
            EndTheRunEffect imminentEffect = mGameSession.TimingEngine.FindImminentEffect<EndTheRunEffect>();
            mGameSession.TimingEngine.RemoveImminentEffect(imminentEffect);
        }
    }
}
