/*
 * Ends the game in favor of the given player.
 */
namespace Netrunner.Engine
{
  public class WinGameEffect : RulesEffect
  {
    private PlayerSide mPlayer;
    public WinGameEffect( PlayerSide player)
    {
      mPlayer = player;
    }

    public override void OnActivate()
    {
      // Any side but Runner ends with the corporation card-effect reason.
      mGameSession.TimingEngine.EndGame(mPlayer, mPlayer == PlayerSide.Runner ? MatchEndReason.RunnerWinViaCardEffect : MatchEndReason.CorpWinViaCardEffect);
    }
  }
}
