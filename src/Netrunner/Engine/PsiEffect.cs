/*
 * Starts a psi game through the rules interface, with this effect passed as its source.
 */
namespace Netrunner.Engine
{
  public class PsiEffect : RulesEffect
  {
    public override void OnActivate()
    {
      mGameSession.RulesInterface.StartPsi( this);
    }
  }
}
