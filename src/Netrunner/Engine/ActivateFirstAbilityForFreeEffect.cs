/*
 * Activates a card's first paid ability without it being chosen through normal play, handing the
 * timing engine an invocation built from the card and the engine's current X.
 */
namespace Netrunner.Engine
{
  public class ActivateFirstAbilityForFreeEffect : RulesEffect
  {
    private readonly CardInstance mCard;
    public ActivateFirstAbilityForFreeEffect(CardInstance card)
    {
      this.mCard = card;
    }

    public override void OnActivate()
    {
      // Index 0 assumes the card has at least one paid ability; the list is fetched twice, once
      // for the data and once for the activation.
      var data = new AbilityInvocationData(mGameSession.GameState, mGameSession.TimingEngine)
      {
        SourceCard = mCard,
        SourceAbility = mCard.GetFinalPaidAbilities()[0],
        X = mGameSession.TimingEngine.X
      };

      mGameSession.TimingEngine.CreatePaidAbilityActivationInstance( mCard.GetFinalPaidAbilities()[0], data);
    }
  }
}
