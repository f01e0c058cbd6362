/*
 * Removes up to a given number of tags from the game state, firing a tags-removed trigger only
 * when at least one tag is actually removed.
 */
using System;

namespace Netrunner.Engine
{
  public class RemoveTagEffect : RulesEffect
  {
    private int mAmount;

    public RemoveTagEffect( int amount)
    {
      // Negative amounts become 0, which makes the effect do nothing.
      mAmount = Math.Max(amount, 0);
    }

    public override void OnActivate()
    {
      // Capped at the tags held: with 3 tags and an amount of 5, 3 are removed.
      var removedTags = Math.Min(mGameSession.GameState.Tags, mAmount);
      if( removedTags > 0)
      {
        // The trigger fires before the tags are subtracted, so PreviousTagCount holds the count
        // before removal.
        mGameSession.TimingEngine.FireTrigger(new TriggerParameters()
        {
          TriggerType = EventTrigger.OnTagsRemoved,
          EffectSource = this,
          PreviousTagCount = mGameSession.GameState.Tags
        });

        mGameSession.GameState.Tags -= removedTags;
      }
    }

    public override bool WillChangeGameState()
    {
      return mAmount > 0 && mGameSession.GameState.Tags > 0;
    }
  }
}
