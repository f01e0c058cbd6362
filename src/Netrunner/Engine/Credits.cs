/*
 * Credit effects that send gains and losses through the rules interface for one player.
 */
using System.Linq;

namespace Netrunner.Engine
{
  public class GainCreditsEffect : RulesEffect
  {
    private int mAmount;
    private PlayerSide mPlayer;
    public GainCreditsEffect(PlayerSide player, int amount)
    {
      mPlayer = player;
      mAmount = amount;
    }

    public override void OnActivate()
    {
      mGameSession.RulesInterface.GainCredits(mPlayer, mAmount);

      // Only gains with a source card are logged, as the log line needs the card's title.
      if( Source != null)
      {
        // Singular only for exactly 1, so 0 or 2 credits read as plural.
        var creditString = mAmount != 1 ? "credits" : "credit";
        mGameSession.EnqueueGameLogEvent($"{mPlayer} gains {mAmount} {creditString} from {Source.Info.Title}");
      }
    }

    public override bool WillChangeGameState()
    {
      // A zero gain is reported as no change.
      return mAmount != 0;
    }

    public override string ToString()
    {
      // The doubled braces emit a literal {credit} token after the amount, as in "Gain 2{credit}".
      return $"Gain {mAmount}{{credit}}";
    }
  }

  public class LoseCreditsEffect : RulesEffect
  {
    private int mAmount;
    private PlayerSide mPlayer;
    public LoseCreditsEffect(PlayerSide player, int amount)
    {
      mPlayer = player;
      mAmount = amount;
    }

    public override void OnActivate()
    {
      // The effect passes itself along so the rules interface knows what caused the loss.
      mGameSession.RulesInterface.LoseCredits(mPlayer, mAmount, this);
    }
  }
}
