/*
 * Has the timing engine move the runner to the outermost position of the given server.
 */
namespace Netrunner.Engine
{
  public class MoveToOutermostPositionOfServerEffect : RulesEffect
  {
    private Server mServer;
    public MoveToOutermostPositionOfServerEffect( Server server)
    {
      mServer = server;
    }

    public override void OnActivate()
    {
      mGameSession.TimingEngine.MoveRunnerToOutermostPosition( mServer);
    }
  }
}
