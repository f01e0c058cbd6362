/*
 * Pairs a named choice with delegates that build its decision request and notification.
 */
using Netrunner.Protocol;
using System;

namespace Netrunner.Engine
{
    public class ResolutionTimeChoice
    {
        public string ChoiceName;
        public Func<AbilityInvocationData, DecisionRequest> ChoiceFunc;
        public Func<AbilityInvocationData, string> NotificationFunc;
    }
}
