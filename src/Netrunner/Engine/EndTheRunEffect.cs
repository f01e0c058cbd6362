/*
 * Ends the current run; it reports a game-state change only while a run is in progress.
 */
namespace Netrunner.Engine
{
    public class EndTheRunEffect : RulesEffect
    {
        public EndTheRunEffect()
        {
            Text = "End the run.";
        }

        public override void OnActivate()
        {
            mGameSession.TimingEngine.EndRun();
        }

        public override bool WillChangeGameState()
        {
            return mGameSession.GameState.RunState != RunState.None;
        }
    }
}
