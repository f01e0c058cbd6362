/*
 * Starts the access of one card by wrapping it in an IndividualCardAccess that points back to this
 * effect, then passing it to the timing engine.
 */
namespace Netrunner.Engine
{
  public class BeginAccessEffect : RulesEffect
  {
    public IndividualCardAccess CardAccess { get; private set; }

    /// <summary>
    /// When this effect is copied through a conversion context, the copy's CardAccess is swapped
    /// for the context's counterpart so it does not share the original's state machine.
    /// </summary>
    protected override void PostConvert(RulesEffect converted, ConversionContext context)
    {
      var toConvert = (BeginAccessEffect)converted;
      toConvert.CardAccess = context.GetRulesStateMachine(CardAccess);
    }

    public BeginAccessEffect( CardInstance cardToAccess)
    {
      CardAccess = new IndividualCardAccess();
      CardAccess.Card = cardToAccess;
      CardAccess.SourceEffect = this;

      // Cards accessed have to be visible for the runner to know what happened.
      cardToAccess.RunnerVisibilityOverride = true;
    }

    public override void OnActivate()
    {
      mGameSession.TimingEngine.BeginCardAccess( CardAccess);
    }
  }
}
