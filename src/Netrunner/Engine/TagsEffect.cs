/*
 * Gives the Runner tags; PreventTagsEffect lowers ActualAmount before this resolves.
 */
namespace Netrunner.Engine
{
    public class TagsEffect : RulesEffect
    {
        public int ExpectedAmount;
        public int ActualAmount;

        public TagsEffect(int amount)
        {
            this.ExpectedAmount = amount;
            this.ActualAmount = amount;
        }

        public override void OnActivate()
        {
            if (ActualAmount > 0)
            {
                // The trigger fires before the count rises, so PreviousTagCount holds the count
                // without the new tags.
                mGameSession.TimingEngine.FireTrigger(new TriggerParameters() { TriggerType = EventTrigger.OnTagsGained, EffectSource = this, PreviousTagCount = mGameSession.GameState.Tags });
                mGameSession.GameState.Tags += ActualAmount;
            }

            // A gain that was fully prevented still leaves a record, with zero as the actual
            // amount.
            if (ExpectedAmount > 0)
            {
                mGameSession.GameState.TurnHistory.AddTagRecord(ExpectedAmount, ActualAmount);
            }
        }
    }
}
