/*
 * Describes one step of an ability as data and delegates for the engine to run: its choices,
 * conditions, effects, resolution-time actions, targets, follow-up label and control-flow nodes.
 * The target helpers treat TargetGenerators as an ordered chain in which each generator is given
 * the targets already picked. They search that chain depth first to decide whether a complete
 * selection exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;
namespace Netrunner.Engine
{
    public class InstructionDefinition
    {
        public List<ResolutionTimeChoice> Choices = new List<ResolutionTimeChoice>();

        public Func<AbilityInvocationData, RulesEffect[]> EffectsFunc;
        public List<Func<AbilityInvocationData, bool>> ConditionFuncs = new List<Func<AbilityInvocationData, bool>>();

        public Func<AbilityInvocationData, AvailableAction[]> ResolutionTimeActionsFunc;
        public PlayerSide ResolutionTimeActionsPlayer;
        public string ResolutionTimeActionsPrompt;

        public Func<AbilityInvocationData, List<CardInstance>, TargetDefinition>[] TargetGenerators;
        public bool AllowTargetPrediction = true;
        public bool CanAffectNCIGS = true;

        public Action<AbilityInvocationData> OnBeginFunc;
        public Action<AbilityInvocationData, AvailableAction> OnRtaFunc;

        public Func<AbilityInvocationData, string> NextInstructionFunc;
        public string Label = "";
        public bool ShouldSupressCheckpoint;

        public OptionSelectionNode OptionSelection;
        public ModeSelectionNode ModeSelection;

        public ForeachLoopNode ForeachLoop;
        public ForLoopNode ForLoop;

        public NestedCostNode NestedCost;

        /// <summary>
        /// No generators means nothing needs targeting. A single generator passes if it meets Min,
        /// or if duplicates are allowed and any target exists. For example, Min 2 with one valid
        /// target passes only when duplicates are allowed.
        /// </summary>
        public bool HasValidTargets(AbilityInvocationData data)
        {
            if (TargetGenerators == null)
            {
                return true;
            }

            if (TargetGenerators.Length == 1)
            {
                TargetDefinition def = TargetGenerators[0](data, null);
                return def.ValidTargets.Count >= def.Min || (def.AllowDuplicates && def.ValidTargets.Any());
            }

            return HasValidTargets_Recursive(0, data, new List<CardInstance>());
        }

        /// <summary>
        /// A single generator passes if it may be left empty or offers anything at all. Chains use
        /// the same search as HasValidTargets.
        /// </summary>
        public bool HasPartialTargets(AbilityInvocationData data)
        {
            if (TargetGenerators == null)
            {
                return true;
            }

            if (TargetGenerators.Length == 1)
            {
                TargetDefinition def = TargetGenerators[0](data, null);
                return def.Min == 0 || def.ValidTargets.Any();
            }

            return HasValidTargets_Recursive(0, data, new List<CardInstance>());
        }

        /// <summary>
        /// Tries each valid target in turn and then moves to the next generator. If nothing works
        /// and this generator's Min is 0, the chain counts as satisfied without the later
        /// generators being run.
        /// </summary>
        private bool HasValidTargets_Recursive(int i, AbilityInvocationData data, List<CardInstance> prev)
        {
            if (i == TargetGenerators.Length)
            {
                return true;
            }

            TargetDefinition def = TargetGenerators[i](data, prev);
            foreach (CardInstance validTarget in def.ValidTargets)
            {
                List<CardInstance> newPrev = new List<CardInstance>(prev) { validTarget };
                if (HasValidTargets_Recursive(i + 1, data, newPrev))
                {
                    return true;
                }
            }

            return def.Min == 0;
        }

        /// <summary>
        /// Keeps only those targets at this index after which the rest of the chain can still be
        /// completed. The last generator's list is returned unfiltered, and a null prev is treated
        /// as no earlier picks.
        /// </summary>
        public List<CardInstance> GetSafeTargets(int index, AbilityInvocationData data, List<CardInstance> prev)
        {
            if (prev == null)
            {
                prev = new List<CardInstance>();
            }

            TargetDefinition def = TargetGenerators[index](data, prev);
            if (index == TargetGenerators.Length - 1)
            {
                return def.ValidTargets;
            }

            List<CardInstance> safeTargets = new List<CardInstance>();
            foreach (CardInstance validTarget in def.ValidTargets)
            {
                List<CardInstance> newPrev = new List<CardInstance>(prev) { validTarget };
                if (HasValidTargets_Recursive(index + 1, data, newPrev))
                {
                    safeTargets.Add(validTarget);
                }
            }

            return safeTargets;
        }
    }
}
