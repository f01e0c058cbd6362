/*
 * Grants a subroutine to an ice card, or adds a replacement effect to the timing engine after
 * tagging it with the activating ability and its source card.
 */
namespace Netrunner.Engine
{
  public class GrantSubroutineEffect : RulesEffect
  {
    private Ability mSubToGrant;
    private CardInstance mIceToReceiveSub;

    public GrantSubroutineEffect( CardInstance iceToReceiveSub, Ability subroutine)
    {
      mSubToGrant = subroutine;
      mIceToReceiveSub = iceToReceiveSub;
    }

    public override void OnActivate()
    {
      mIceToReceiveSub.GrantSubroutine_New( mSubToGrant);
    }
  }

  public class CreateInstantReplacementEffectEffect: RulesEffect
  {
    /// <summary>
    /// Must be set before activation; OnActivate also needs AbilitySource.
    /// </summary>
    public ReplacementEffect NewReplacementEffect;

    public override void OnActivate()
    {
      NewReplacementEffect.SourceAbility = AbilitySource.Ability;
      NewReplacementEffect.SourceCard = AbilitySource.Data.SourceCard;

      mGameSession.TimingEngine.AddInstantReplacementEffect(NewReplacementEffect);
    }
  }
}
