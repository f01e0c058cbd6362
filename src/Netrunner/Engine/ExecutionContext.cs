/*
 * Tracks how far one ability's resolution has progressed, as a stack of sub-contexts. Instruction
 * blocks carry an index, target slots and a pending decision, and the other entries carry
 * selection, loop and cost progress. Lookups scan the stack from its end for the innermost
 * instruction block, and chosen targets go into the activation's data at the slot that block
 * points to. When a session is copied, the context and each entry are cloned shallowly, and then
 * only their card, effect, action and list fields are remapped or copied.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
    /// <summary>
    /// Resolves one ability activation. ContextStack holds the instruction blocks and the
    /// selection, loop and nested-cost contexts entered while running them; the last entry is the
    /// one being worked on.
    /// </summary>
    public class ExecutionContext : RulesStateMachine
    {
        public AbilityActivation AbilityActivation;
        public List<ExecutionSubContext> ContextStack = new List<ExecutionSubContext>();

        public InstructionContext GetTopInstructionContext()
        {
            // The search runs from the end, so selection or loop entries pushed above a block are
            // skipped. It returns null when the stack holds no instruction block.
            return ContextStack.LastOrDefault(context => context is InstructionContext) as InstructionContext;
        }

        /// <summary>
        /// Null for game-invoked effects, which have no instruction list and index -1.
        /// </summary>
        public InstructionDefinition GetExecutingInstruction()
        {
            InstructionContext ic = GetTopInstructionContext();
            // An index past the end also yields null, for example 3 for a list of three
            // instructions.
            if (ic?.Instructions == null || ic.InstructionIndex < 0 || ic.InstructionIndex >= ic.Instructions.Count)
                return null;
            return ic.Instructions[ic.InstructionIndex];
        }

        /// <summary>
        /// Stores the chosen cards as target list TargetIndex of group TargetGroupIndex, growing the
        /// lists as needed, and moves on to the next target generator.
        /// </summary>
        public void SubmitTargetsForCurrentInstruction(List<CardInstance> targets)
        {
            // Expects an InstructionContext on the stack and a non-null TargetGroups.
            InstructionContext ic = GetTopInstructionContext();
            List<List<List<CardInstance>>> groups = AbilityActivation.Data.TargetGroups;
            // Example: with TargetGroupIndex 1, TargetIndex 2 and an empty TargetGroups, two
            // groups are added, then three lists go into group 1, and the third list receives the
            // targets.
            while (groups.Count <= ic.TargetGroupIndex)
            {
                groups.Add(new List<List<CardInstance>>());
            }

            List<List<CardInstance>> group = groups[ic.TargetGroupIndex];
            while (group.Count <= ic.TargetIndex)
            {
                group.Add(new List<CardInstance>());
            }

            group[ic.TargetIndex] = targets.ToList();
            // The next submission then fills the following slot of the same group. The targets
            // were copied into a new list, so later changes to the caller's list do not reach
            // them.
            ic.TargetIndex++;
        }

        protected override void PostConvert(RulesStateMachine converted, ConversionContext context)
        {
            var ec = (ExecutionContext)converted;
            ec.AbilityActivation = context.GetAbilityActivation(AbilityActivation);
            // Each entry is cloned through its own Convert, not the memo, so every entry in the
            // copy is a new object.
            ec.ContextStack = ContextStack.Select(sub => sub.Convert(context)).ToList();
        }

        public override string ToString()
        {
            return $"ExecutionContext ({AbilityActivation})";
        }
    }

    /// <summary>
    /// An entry of ExecutionContext.ContextStack.
    /// </summary>
    public abstract class ExecutionSubContext
    {
        public ExecutionSubContext Convert(ConversionContext context)
        {
            // MemberwiseClone copies value fields. Reference fields such as nodes, instruction
            // lists and decisions keep pointing at the source objects unless a subclass replaces
            // them in PostConvert.
            ExecutionSubContext converted = (ExecutionSubContext)MemberwiseClone();
            PostConvert(converted, context);
            return converted;
        }

        protected virtual void PostConvert(ExecutionSubContext converted, ConversionContext context) { }
    }

    public class InstructionContext : ExecutionSubContext
    {
        public List<InstructionDefinition> Instructions;
        public int InstructionIndex;
        public InstructionState CurrentInstructionState;
        public List<RulesEffect> ImminentEffects = new();
        /// <summary>
        /// These are the slot and group that SubmitTargetsForCurrentInstruction writes next.
        /// </summary>
        public int TargetIndex;
        public int TargetGroupIndex;
        public List<ResolutionTimeChoice> RemainingResolutionTimeChoices;
        public DecisionRequest CurrentDecision;
        public string CurrentDecisionName;
        public ResolutionTimeChoice CurrentResolutionTimeChoice;
        public List<AvailableAction> ResolutionTimeActions;
        public PlayerSide ResolutionTimeActionsPlayer;
        public string ResolutionTimeActionsPrompt;

        protected override void PostConvert(ExecutionSubContext converted, ConversionContext context)
        {
            var ic = (InstructionContext)converted;
            ic.ImminentEffects = ImminentEffects?.Select(context.GetRulesEffect).ToList();
            // Only the list is copied; the choice objects in it stay shared with the source.
            ic.RemainingResolutionTimeChoices = RemainingResolutionTimeChoices?.ToList();
            ic.ResolutionTimeActions = ResolutionTimeActions?.Select(action => action.Convert(context)).ToList();
        }
    }

    public class OptionSelectionContext : ExecutionSubContext
    {
        public OptionSelectionNode Node;
        /// <summary>
        /// Starts at -1, which is not a valid index into any choice list.
        /// </summary>
        public int ChoiceIndex = -1;
        public bool HasBeenProcessed;
    }

    public class ModeSelectionContext : ExecutionSubContext
    {
        public ModeSelectionNode Node;
        public int ChoiceIndex = -1;
        public int NumResolutionsLeft;
        public List<int> UsedChoiceIndexes = new List<int>();

        /// <summary>
        /// A fresh list, so choices used in the copy do not show up in the source.
        /// </summary>
        protected override void PostConvert(ExecutionSubContext converted, ConversionContext context)
        {
            ((ModeSelectionContext)converted).UsedChoiceIndexes = UsedChoiceIndexes.ToList();
        }
    }

    public class NestedCostContext : ExecutionSubContext
    {
        public NestedCostNode Node;
        public NestedCostPaymentState State;
        public NestedCost CalculatedNestedCost;

        /// <summary>
        /// Rebuilt with a new CostOptions array, so the copy's array is separate from the source's.
        /// </summary>
        protected override void PostConvert(ExecutionSubContext converted, ConversionContext context)
        {
            // On null there is nothing to rebuild; the clone already holds null from
            // MemberwiseClone.
            if (CalculatedNestedCost == null)
                return;
            ((NestedCostContext)converted).CalculatedNestedCost = new NestedCost
            {
                CostOptions = CalculatedNestedCost.CostOptions?.ToArray(),
                Side = CalculatedNestedCost.Side,
                SpendingType = CalculatedNestedCost.SpendingType
            };
        }
    }

    public class ForeachLoopContext : ExecutionSubContext
    {
        public ForeachLoopNode Node;
        public List<CardInstance> CardList;
        /// <summary>
        /// The position of the next card in CardList, carried over unchanged by the clone.
        /// </summary>
        public int NextIndex;

        protected override void PostConvert(ExecutionSubContext converted, ConversionContext context)
        {
            ((ForeachLoopContext)converted).CardList = context.GetCardInstanceList(CardList);
        }
    }

    /// <summary>
    /// Apart from Node, this type holds only value fields, so the base shallow clone is the whole
    /// conversion.
    /// </summary>
    public class ForLoopContext : ExecutionSubContext
    {
        public ForLoopNode Node;
        public int Count;
        public int NextIndex;
    }
}
