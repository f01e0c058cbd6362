/*
 * Pairs an available action with a text label for the AI to use.
 */
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public class LabelledAction
    {
        public AvailableActionModel Action;
        public string Label;
        public LabelledAction(AvailableActionModel action, string label)
        {
            this.Action = action;
            this.Label = label;
        }
    }
}
