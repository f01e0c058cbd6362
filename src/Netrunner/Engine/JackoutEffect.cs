/*
 * Ends the run when the Runner jacks out; unlike EndTheRunEffect, it keeps the base answer that
 * the game state will change.
 */
namespace Netrunner.Engine
{
    public class JackoutEffect : RulesEffect
    {
        public JackoutEffect()
        {
            Text = "Runner is Jacking Out.";
        }

        public override void OnActivate()
        {
            mGameSession.TimingEngine.EndRun();
        }
    }
}
