/*
 * Small state-changing effects: skipping this turn's discard, picking a marked server, resolving a
 * subroutine and flipping a dual-faced card.
 */
namespace Netrunner.Engine
{
  public class SkipDiscardThisTurnEffect : RulesEffect
  {
    public override void OnActivate()
    {
      mGameSession.TimingEngine.SkipDiscard = true;
    }
  }

  public class IdentifyMarkEffect : RulesEffect
  {
    public override void OnActivate()
    {
      // A mark already chosen is kept, so repeat activations change nothing and log nothing.
      if( mGameSession.GameState.MarkedServer == null)
      {
        // An override set on the session is used once, then cleared so the next mark is random
        // again.
        if( mGameSession.OverridenNextRandomMark == null)
        {
          var marks = new Server[] { mGameSession.GameState.Archives, mGameSession.GameState.RnD, mGameSession.GameState.HQ };
          // Next(3) returns 0, 1 or 2, so each of Archives, R&D and HQ can be picked.
          var which = mGameSession.GameState.RNG.Next(3);
          mGameSession.GameState.MarkedServer = marks[which];
        }
        else
        {
          mGameSession.GameState.MarkedServer = mGameSession.OverridenNextRandomMark;
          mGameSession.OverridenNextRandomMark = null;
        }

        mGameSession.EnqueueGameLogEvent("Mark: " + mGameSession.GameState.MarkedServer?.ToString());
      }
    }
  }

  public class ResolveSubroutineEffect : RulesEffect
  {
    private Ability mSubroutineAbility;
    private CardInstance mSourceCard;
    public ResolveSubroutineEffect( Ability subroutineAbility, CardInstance sourceCard)
    {
      mSubroutineAbility = subroutineAbility;
      mSourceCard = sourceCard;
    }

    public override void OnActivate()
    {
      mGameSession.TimingEngine.ResolveSubroutine( mSubroutineAbility, mSourceCard);
    }
  }

  public class FlipDualFaceCardEffect : RulesEffect
  {
    private CardInstance mCard;
    public FlipDualFaceCardEffect( CardInstance card)
    {
      mCard = card;
    }

    public override void OnActivate()
    {
      mCard.FlipDualFaceCard();
    }
  }
}
