/*
 * Moves credits from a card into a player's credit pool.
 */
using System;
using System.Linq;

namespace Netrunner.Engine
{
  public class TakeCreditsFromCardEffect : RulesEffect
  {
    private int mAmount;
    private CardInstance mSource;
    private PlayerSide mTarget;
    public TakeCreditsFromCardEffect(PlayerSide target, int amount, CardInstance source)
    {
      mAmount = amount;
      mSource = source;
      mTarget = target;
    }

    public override void OnActivate()
    {
      // An amount of 0 takes everything: a card with 5 credits gives 5 for 0, 3 for 3 and 5 for 8.
      var amountToTransfer = mAmount == 0 ? mSource.Credits : Math.Min( mAmount, mSource.Credits);
      mSource.Credits -= amountToTransfer;

      mGameSession.RulesInterface.AddCreditsToPool(mTarget, amountToTransfer);
    }
  }
}
