/*
 * Saves one card from the first imminent expose effect by dropping its first target; an empty
 * target list is left as it is.
 */
using System.Linq;

namespace Netrunner.Engine
{
    public class PreventRandomExposeEffect : RulesEffect
    {
        public override void OnActivate()
        {
            ExposeEffect imminentEffect = mGameSession.TimingEngine.GetImminentEffects().FirstOrDefault((e) => e is ExposeEffect) as ExposeEffect;
            if (imminentEffect.mTargets.Any())
            {
                imminentEffect.mTargets.RemoveAt(0); // Order as listed.
            }
        }
    }
}
