/*
 * Cancels pending bad publicity by removing the imminent bad publicity effect from the timing
 * engine.
 */
namespace Netrunner.Engine
{
    public class PreventAllBadPublicityEffect : RulesEffect
    {
        public override void OnActivate()
        {
            BadPublicityEffect imminentEffect = mGameSession.TimingEngine.FindImminentEffect<BadPublicityEffect>();
            mGameSession.TimingEngine.RemoveImminentEffect(imminentEffect);
        }
    }
}
