/*
 * Asks the timing engine to replace the breach.
 */
namespace Netrunner.Engine
{
    public class ReplaceBreachEffect : RulesEffect
    {
        public override void OnActivate()
        {
            mGameSession.TimingEngine.ReplaceBreach();
        }
    }
}
