/*
 * Hands a server breach to the timing engine, optionally tied to a run and to whether the root is
 * included.
 */
namespace Netrunner.Engine
{
  public class BreachServerEffect : RulesEffect
  {
    private Server mServerToBreach;
    private Run mRun = null;

    public Run Run => mRun;
    /// <summary>
    /// Defaults to including the root; the one-argument constructor keeps this default and a null
    /// run.
    /// </summary>
    private bool mIncludeRoot = true;

    public BreachServerEffect( Server server)
    {
      mServerToBreach = server;
    }

    public BreachServerEffect( Server server, bool includeRoot)
    {
      mServerToBreach = server;
      mIncludeRoot = includeRoot;
    }

    public BreachServerEffect( Server server, Run run, bool includeRoot)
    {
      mServerToBreach = server;
      mRun = run;
      mIncludeRoot = includeRoot;
    }

    public override void OnActivate()
    {
      mGameSession.TimingEngine.BreachServer( mServerToBreach, mRun, mIncludeRoot);
    }
  }
}
