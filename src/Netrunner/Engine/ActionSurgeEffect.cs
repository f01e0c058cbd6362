/*
 * Click effects that change a player's click counts in the shared game state, picking the
 * Corporation or Runner counters by side. Gaining adds straight to the current click pool.
 * Modifying next turn only adjusts a stored allotment offset. Losing records clicks lost, capped
 * at what remains, rather than reducing the pool itself. Sides other than Corporation or Runner
 * fall through each switch unchanged.
 */
using System;
using System.Linq;

namespace Netrunner.Engine
{
  public class GainClicksEffect : RulesEffect
  {
    private int mAmount;
    private PlayerSide mPlayer;
    public GainClicksEffect(PlayerSide player) : this(player, 1)
    {
    }

    public GainClicksEffect(PlayerSide player, int amount)
    {
      mPlayer = player;
      mAmount = amount;
    }

    public override void OnActivate()
    {
      // Zero or negative amounts do nothing, so this effect can never take clicks away.
      if( mAmount > 0)
      {
        switch( mPlayer)
        {
          case PlayerSide.Corporation:
            mGameSession.GameState.CorpClickPool += mAmount;
            break;
          case PlayerSide.Runner:
            mGameSession.GameState.RunnerClickPool += mAmount;
            break;
        }
      }
    }
  }

  public class ModifyClicksAllottedNextTurnEffect : RulesEffect
  {
    private int mAmount;
    private PlayerSide mPlayer;
    public ModifyClicksAllottedNextTurnEffect(PlayerSide player, int amount)
    {
      mPlayer = player;
      mAmount = amount;
    }

    public override void OnActivate()
    {
      // The amount may be negative to shrink the next turn's allotment; it is added as given.
      switch( mPlayer)
      {
        case PlayerSide.Corporation:
          mGameSession.GameState.CorpModifyAllottedClicksNextTurn += mAmount;
          break;
        case PlayerSide.Runner:
          mGameSession.GameState.RunnerModifyAllottedClicksNextTurn += mAmount;
          break;
      }
    }
  }

  public class LoseClicksEffect : RulesEffect
  {
    private int mAmount;
    private PlayerSide mPlayer;
    public LoseClicksEffect(PlayerSide player) : this(player, 1)
    {
    }

    public LoseClicksEffect(PlayerSide player, int amount)
    {
      // mAmount is still zero here, so the fields are set only for a positive amount; otherwise
      // the effect keeps amount zero and OnActivate does nothing.
      if( mAmount < amount)
      {
        mPlayer = player;
        mAmount = amount;
      }
    }

    public override void OnActivate()
    {
      var gameState = mGameSession.GameState;

      // A player with no clicks left gets no record at all.
      if( mAmount > 0 && gameState.GetRemainingClicks(mPlayer) > 0)
      {
        switch( mPlayer)
        {
          case PlayerSide.Corporation:
            // The loss is capped at the clicks remaining: with 2 left and an amount of 3,
            // CorpClicksLost grows by 2.
            gameState.CorpClicksLost += Math.Min( gameState.GetRemainingClicks(mPlayer), mAmount);
            break;
          case PlayerSide.Runner:
            gameState.RunnerClicksLost += Math.Min( gameState.GetRemainingClicks(mPlayer), mAmount);
            break;
        }
      }
    }
  }
}
