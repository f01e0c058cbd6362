/*
 * Conditions that Ability.MeetsAbilityConditions evaluates through IsSatisfied; Flags let
 * MeetsAbilityConditionsWithIgnoreFlags skip some, and CustomAbilityCondition returns its stored
 * delegate's result.
 */
using System;

namespace Netrunner.Engine
{
    public abstract class AbilityCondition
    {
        public AbilityConditionFlags Flags;
        public string Description;

        public abstract bool IsSatisfied(AbilityInvocationData invocationData);
    }

    public class CustomAbilityCondition : AbilityCondition
    {
        public Func<AbilityInvocationData, bool> ConditionFunc;
        public override bool IsSatisfied(AbilityInvocationData invocationData)
        {
            return ConditionFunc(invocationData);
        }
    }
}
