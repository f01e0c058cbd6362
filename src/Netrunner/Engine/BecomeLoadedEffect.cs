/*
 * Marks the effect's source card as loaded.
 */
namespace Netrunner.Engine
{
  public class BecomeLoadedEffect : RulesEffect
  {
    public override void OnActivate()
    {
      Source.Loaded = true;
    }
  }
}
