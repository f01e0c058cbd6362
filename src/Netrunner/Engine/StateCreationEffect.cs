/*
 * Activates a state effect: it sets the effect's scope and activation source, then adds it to a
 * card or registers it globally.
 */
namespace Netrunner.Engine
{
  public class StateCreationEffect : RulesEffect
  {
    private RulesScope mRulesScope;
    private CardInstance mAttachToCard;

    public StateEffect StateEffect { get; private set; }
    
    /// <summary>
    /// Shortcut for a strength modifier attached to the destination card for the given scope.
    /// </summary>
    public static StateCreationEffect CreateStrengthMod( RulesScope scope, int modifier, CardInstance destination)
    {
      return new StateCreationEffect( new StrengthModifierState(modifier), scope, destination);
    }

    public StateCreationEffect( StateEffect stateEffect, RulesScope rulesScope, CardInstance attachToCard = null)
    {
      this.StateEffect = stateEffect;
      mRulesScope = rulesScope;
      mAttachToCard = attachToCard;
    }

    public override void OnActivate()
    {
      // Scope and source are set at activation, not at construction, so they reflect this
      // activation.
      StateEffect.Scope = mRulesScope;
      StateEffect.AbilityActivationSource = AbilitySource;

      // With no card given, the effect is registered globally instead.
      if( mAttachToCard != null)
      {
        mGameSession.RulesInterface.AddStateEffectToCard(StateEffect, mAttachToCard);
      }
      else
      {
        mGameSession.RulesInterface.RegisterGlobalStateEffect( StateEffect);
      }
    }
  }
}
