/*
 * Holds one card ability's definition and a fluent builder that card rules chain calls onto to
 * fill it in. Builder methods return the same Ability and share a cursor,
 * mInstructionBeingConstructed. Effects, Choice, Targets and similar calls write into that cursor,
 * and start a new top-level instruction when it is null. Options, Modes, Foreach, For and
 * NestedCost open containers, so later Instruction() calls nest inside them. Chain order therefore
 * matters: type, controller and interrupt flags must be set before the calls that assert on them
 * or copy them. At use time, MeetsAbilityConditions checks the condition list, and
 * MeetsHalfAssedNCIGSConditions combines RequiresChangeInGameState, effect prediction and target
 * checks to reject uses that would change nothing or have no valid targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;
namespace Netrunner.Engine
{
    public class Ability
    {
        /// <summary>
        /// For abilities made by LinkedTriggeredAbility, this id comes from the owning rules'
        /// IdGenerator.
        /// </summary>
        public int AbilityId;
        public AbilityType AbilityType;

        /// <summary>
        /// These are set through ActiveInZone, AlwaysActive, OnlyActiveIf and
        /// CreditSourceRestriction; this class stores them but does not read them itself.
        /// </summary>
        public CardInstanceZoneType AlwaysActiveInZone;
        public bool IsAlwaysActive;
        public Func<CardInstance, bool> OnlyActiveIfFunc;
        public Func<CardInstance, bool> CreditSourceRestrictionFunc;

        /// <summary>
        /// Points to the triggered ability made by LinkedTriggeredAbility, which carries
        /// IsLinkedAbility; calling that method again replaces the link.
        /// </summary>
        public Ability AbilityLinkedToThis;
        public bool IsLinkedAbility;

        public Costs ActivationCost;
        /// <summary>
        /// Set by ActivationPlayer; Options() and NestedEffectCost copy its value at the moment
        /// they are called.
        /// </summary>
        public PlayerSide Controller;

        public bool IsAccessAbility;
        public bool IsOptionalTrigger;
        public bool IsPersistentAbility;
        /// <summary>
        /// TriggerCondition adds to TriggerConditionFuncs; every entry in AbilityConditions must
        /// hold for MeetsAbilityConditions; Instructions keeps the top-level steps in the order
        /// they were built.
        /// </summary>
        public List<Func<AbilityInvocationData, bool>> TriggerConditionFuncs = new List<Func<AbilityInvocationData, bool>>();
        public List<AbilityCondition> AbilityConditions = new List<AbilityCondition>();
        public List<InstructionDefinition> Instructions = new List<InstructionDefinition>();

        public AutoTriggerStep AutoTriggerStep;
        public EventTrigger[] Triggers = Array.Empty<EventTrigger>();
        /// <summary>
        /// True until DontBatchMultipleTriggers clears it.
        /// </summary>
        public bool BatchMultipleTriggers = true;
        public AbilityInvocationData DelayedTriggerCreationData;
        public RulesScope DelayedTriggerDuration;
        public TriggerPersistence DelayedTriggerPersistence;

        public AbilityInvocationData GrantedAbilityCreationData = null;
        public RulesScope GrantedAbilityDuration;
        
        public List<AbilityTag> Tags = new List<AbilityTag>();
        public string DescriptionString = "";

        /// <summary>
        /// Set by RelevanceCondition, which interrupt triggers use in place of TriggerCondition.
        /// </summary>
        public Func<AbilityInvocationData, List<RulesEffect>, bool> AbilityRelevanceFunc;
        public bool IsInterrupt;

        /// <summary>
        /// Builder cursor: the instruction that Effects, Choice, Targets, Label and similar calls
        /// write into. When it is null, those calls create and append a new top-level instruction.
        /// Option, Mode, IfPaid and IfNotPaid set it to null so that the next branch starts fresh.
        /// </summary>
        private InstructionDefinition mInstructionBeingConstructed;
        /// <summary>
        /// Open containers for Instruction(). This class never resets them once set, so every later
        /// Instruction() call lands in the most recently opened one. They are checked in the order
        /// options, modes, foreach, for, nested cost.
        /// </summary>
        private OptionSelectionNode mOptionsBeingConstructed;
        private ModeSelectionNode mModesBeingConstructed;
        private ForeachLoopNode mForeachBeingConstructed;
        private ForLoopNode mForLoopBeingConstructed;
        private NestedCostNode mNestedCostBeingConstructed;
        /// <summary>
        /// Selects which branch of the nested cost Instruction() fills: IfPaid moves it from None
        /// to ConstructingIfPaid, and IfNotPaid moves it to ConstructingIfNotPaid.
        /// </summary>
        private NestedCostBuilderState mNestedCostNodeBuilderState;
        /// <summary>
        /// Stays -1 until AutoBreak gives a number of subroutines.
        /// </summary>
        public int AutoBreakAmount = -1;
        
        /// <summary>
        /// Only the CardRules constructor sets this. LinkedTriggeredAbility reads its IdGenerator
        /// and Info, so that method needs an ability built with this constructor.
        /// </summary>
        private CardRules mCardRulesClassBeingConstructed;

        public Ability()
        {
        }

        public override string ToString()
        {
            // Returns the description text after Description has applied its sprite replacements.
            return DescriptionString;
        }

        public Ability(CardRules owningRules)
        {
            mCardRulesClassBeingConstructed = owningRules;
        }

        public bool MeetsAbilityConditions(AbilityInvocationData invocationData)
        {
            // True when every condition holds; an empty list also gives true.
            return AbilityConditions.All((ac) => ac.IsSatisfied(invocationData));
        }

        public bool MeetsAbilityConditionsWithIgnoreFlags(AbilityInvocationData invocationData, AbilityConditionFlags ignoreFlags)
        {
            // A condition is skipped when its Flags contain every bit of ignoreFlags; otherwise it
            // must be satisfied. Example: ignoreFlags A|B skips a condition flagged A|B|C but
            // still evaluates one flagged only A. With ignoreFlags zero, every condition passes
            // the mask test, so the result is true.
            return AbilityConditions.All((ac) => (ac.Flags & ignoreFlags) == ignoreFlags || ac.IsSatisfied(invocationData));
        }

        /// <summary>
        /// Returns false when using the ability now could do nothing. Only abilities for which
        /// RequiresChangeInGameState is true are checked. The checks then run in order: effect
        /// prediction for a lone plain instruction; the same for a lone plain IfPaid instruction of
        /// the first instruction's nested cost; a lone server choice with no enabled options; and
        /// finally target checks on the top-level and IfPaid instructions.
        /// </summary>
        public bool MeetsHalfAssedNCIGSConditions(AbilityInvocationData invocationData)
        {
            if (!RequiresChangeInGameState())
            {
                return true;
            }

            if (Instructions.Count == 1)
            {
                InstructionDefinition instructionDefinition_0 = Instructions.Single();

                // A plain instruction has only an EffectsFunc: no target generators,
                // resolution-time actions, OnRta callback or choices. Its effects can therefore be
                // predicted without player input.
                if (instructionDefinition_0.EffectsFunc != null && instructionDefinition_0.TargetGenerators == null && instructionDefinition_0.ResolutionTimeActionsFunc == null && instructionDefinition_0.OnRtaFunc == null && (!instructionDefinition_0.Choices.Any()))
                {
                    RulesEffect[] effects = invocationData.TimingEngine.PredictInstructionEffects(instructionDefinition_0, invocationData);

                    // One effect that changes game state is enough to keep the ability usable. If
                    // none does, including when prediction returns an empty array, the ability is
                    // rejected. Example: two predicted effects that both return false from
                    // WillChangeGameState give false.
                    bool willChangeGameState = false;
                    foreach (RulesEffect rulesEffect in effects)
                    {
                        willChangeGameState = rulesEffect.WillChangeGameState();
                        if (willChangeGameState)
                        {
                            break;
                        }
                    }

                    if (!willChangeGameState)
                    {
                        return false;
                    }
                }
            }

            // The same prediction is applied to the first instruction's nested cost when its
            // IfPaid branch holds exactly one instruction.
            NestedCostNode nestedCostNode = Instructions.First().NestedCost;
            if (nestedCostNode?.IfPaidInstructions != null && nestedCostNode.IfPaidInstructions.Count == 1)
            {
                InstructionDefinition instructionDefinition = nestedCostNode?.IfPaidInstructions.Single();

                if (instructionDefinition.EffectsFunc != null && instructionDefinition.TargetGenerators == null && instructionDefinition.ResolutionTimeActionsFunc == null && instructionDefinition.OnRtaFunc == null && (!instructionDefinition.Choices.Any()))
                {
                    RulesEffect[] effects = invocationData.TimingEngine.PredictInstructionEffects(instructionDefinition, invocationData);

                    bool willChangeGameState = false;
                    foreach (RulesEffect rulesEffect in effects)
                    {
                        willChangeGameState = rulesEffect.WillChangeGameState();
                        if (willChangeGameState)
                        {
                            break;
                        }
                    }

                    if (!willChangeGameState)
                    {
                        return false;
                    }
                }
            }

            // For a single instruction with a single choice, the choice is built here. If it is a
            // SelectServerRequest whose EnabledOptions are all false, no server can be picked, so
            // the ability is rejected. ChoiceFunc therefore also runs during this check.
            if (Instructions.Count == 1 && Instructions.Single().Choices.Count == 1)
            {
                if (Instructions.Single().Choices.Single().ChoiceFunc(invocationData) is SelectServerRequest discoverConfirmAction)
                {
                    if (discoverConfirmAction.EnabledOptions.AllFalse())
                    {
                        return false;
                    }
                }
            }

            // Instructions are checked in order, but only up to a stopping point. The scan stops
            // at the first instruction that disallows target prediction. It also stops after
            // validating the targets of an instruction that can affect NCIGS and has any target
            // generator, choice, resolution-time action, OnRta callback or effects. Instructions
            // after the stopping point are not checked.
            bool invalid = false;
            foreach (InstructionDefinition instructionDefinition in Instructions)
            {
                if (!instructionDefinition.AllowTargetPrediction)
                {
                    break;
                }

                if (!instructionDefinition.HasValidTargets(invocationData))
                {
                    // One checked instruction without valid targets makes the whole ability
                    // unusable.
                    invalid = true;
                    break;
                }

                if (instructionDefinition.CanAffectNCIGS)
                {
                    if (instructionDefinition.TargetGenerators != null)
                    {
                        break;
                    }
                    if (instructionDefinition.Choices.Any())
                    {
                        break;
                    }

                    if (instructionDefinition.ResolutionTimeActionsFunc != null)
                    {
                        break;
                    }

                    if (instructionDefinition.OnRtaFunc != null)
                    {
                        break;
                    }

                    if (instructionDefinition.EffectsFunc != null)
                    {
                        break;
                    }
                }
            }

            // The IfPaid branch of the first instruction's nested cost is scanned the same way; an
            // invalid result from the top-level scan stays set.
            if (Instructions.Any())
            {
                if (Instructions.First().NestedCost?.IfPaidInstructions != null)
                {
                    foreach (InstructionDefinition instructionDefinition in Instructions.First().NestedCost.IfPaidInstructions)
                    {
                        if (!instructionDefinition.AllowTargetPrediction)
                        {
                            break;
                        }

                        if (!instructionDefinition.HasValidTargets(invocationData))
                        {
                            invalid = true;
                            break;
                        }

                        if (instructionDefinition.CanAffectNCIGS)
                        {
                            if (instructionDefinition.TargetGenerators != null)
                            {
                                break;
                            }
                            if (instructionDefinition.Choices.Any())
                            {
                                break;
                            }

                            if (instructionDefinition.ResolutionTimeActionsFunc != null)
                            {
                                break;
                            }

                            if (instructionDefinition.OnRtaFunc != null)
                            {
                                break;
                            }

                            if (instructionDefinition.EffectsFunc != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // True unless a checked instruction lacked valid targets.
            return !invalid;
        }

        /// <summary>
        /// Returns false for subroutines and mandatory triggers, and true for everything else. A
        /// trigger counts as mandatory only when it is not optional and its first instruction has
        /// no nested cost. Example: a non-optional Triggered ability whose first instruction has a
        /// nested cost gives true; the same ability without a nested cost gives false; Basic, Paid
        /// and StaticTrigger give true.
        /// </summary>
        public bool RequiresChangeInGameState()
        {
            bool isSubroutine = AbilityType == AbilityType.Subroutine;
            bool hasNestedCost = Instructions.Any() && Instructions.First().NestedCost != null;
            bool isOptionalTrigger = AbilityType == AbilityType.Triggered && IsOptionalTrigger;
            bool isTriggeredWithNestedCost = AbilityType == AbilityType.Triggered && hasNestedCost;
            bool isMandatoryTrigger = AbilityType == AbilityType.Triggered && !isOptionalTrigger && !isTriggeredWithNestedCost;

            return !isSubroutine && !isMandatoryTrigger;
        }

        #region Constructing - Activation Conditions and Rules Relevance

        public Ability TriggerCondition(Func<AbilityInvocationData, bool> condition)
        {
            // These asserts read AbilityType and IsInterrupt, so both must be set before
            // TriggerCondition is chained.
            Asserts.True(AbilityType == AbilityType.Triggered || AbilityType == AbilityType.StaticTrigger, $"Only Triggered (or static triggered) abilities should have trigger conditions");
            Asserts.True(!IsInterrupt, "Use RelevanceCondition instead of TriggerCondition on interrupt triggers");

            TriggerConditionFuncs.Add(condition);
            return this;
        }
        public Ability AbilityCondition(Func<AbilityInvocationData, bool> condition)
        {
            // Wraps the delegate in a CustomAbilityCondition with default Flags, so
            // MeetsAbilityConditionsWithIgnoreFlags skips it only when ignoreFlags is zero.
            return AbilityCondition(new CustomAbilityCondition() { ConditionFunc = condition, Description = "Generic Function" });
        }

        public Ability AbilityCondition(AbilityCondition condition)
        {
            // AbilityType must already be assigned; each condition is appended, and all of them
            // must hold.
            Asserts.True(AbilityType == AbilityType.Basic || AbilityType == AbilityType.Triggered || AbilityType == AbilityType.Paid, $"Only Basic, Triggered, and Paid abilities should have ability conditions");

            AbilityConditions.Add(condition);
            return this;
        }

        public Ability RelevanceCondition(Func<AbilityInvocationData, List<RulesEffect>, bool> condition)
        {
            // Replaces any earlier relevance function.
            AbilityRelevanceFunc = condition;
            return this;
        }

        public Ability Optional()
        {
            // A Triggered ability with this flag no longer counts as mandatory in
            // RequiresChangeInGameState, so MeetsHalfAssedNCIGSConditions checks it.
            IsOptionalTrigger = true;

            Asserts.True(AbilityType != AbilityType.Subroutine, "Subroutines are never optional");
            return this;
        }

        public Ability Access()
        {
            IsAccessAbility = true;
            return this;
        }

        public Ability Persistent()
        {
            IsPersistentAbility = true;
            return this;
        }

        public Ability Prevention()
        {
            // Changes no state; it only returns the ability so the chain can continue.
            return this;
        }

        #endregion

        #region Constructing - Metadata

        public Ability Tag(AbilityTag tag)
        {
            Tags.Add(tag);
            return this;
        }

        public Ability AutoTrigger(AutoTriggerStep step)
        {
            AutoTriggerStep = step;
            return this;
        }

        public Ability DontBatchMultipleTriggers()
        {
            BatchMultipleTriggers = false;
            return this;
        }

        public Ability CreditSourceRestriction(Func<CardInstance, bool> creditSourceRestrictionFunc)
        {
            CreditSourceRestrictionFunc = creditSourceRestrictionFunc;
            return this;
        }

        public Ability Description(string description)
        {
            // Example: Gain 2{credit} becomes Gain 2<sprite name="credit">, and the click and
            // trash tokens are replaced the same way.
            description = description.Replace("{credit}", "<sprite name=\"credit\">");
            description = description.Replace("{click}", "<sprite name=\"click\">");
            description = description.Replace("{trash}", "<sprite name=\"trash\">");

            DescriptionString = description;
            return this;
        }

        public Ability ActiveInZone(CardInstanceZoneType zone)
        {
            AlwaysActiveInZone = zone;
            return this;
        }

        public Ability AlwaysActive()
        {
            IsAlwaysActive = true;

            return this;
        }

        public Ability OnlyActiveIf(Func<CardInstance, bool> onlyActiveIfFunc)
        {
            OnlyActiveIfFunc = onlyActiveIfFunc;
            return this;
        }

        public Ability ActivationPlayer(PlayerSide side)
        {
            Controller = side;
            return this;
        }

        public Ability AutoBreak(int numSubs)
        {
            AutoBreakAmount = numSubs;
            return this;
        }

        public Ability LinkedTriggeredAbility(params EventTrigger[] triggers)
        {
            // The new ability is returned, so calls chained after this one configure the linked
            // trigger rather than this ability. It shares the owning rules, takes the next id from
            // their IdGenerator and is controlled by the side in their Info.
            Ability triggeredAbility = new Ability(mCardRulesClassBeingConstructed)
            {
                AbilityType = AbilityType.Triggered,
                Triggers = triggers,
                AbilityId = mCardRulesClassBeingConstructed.IdGenerator.GetNextId(),
                Controller = mCardRulesClassBeingConstructed.Info.Side,
                IsLinkedAbility = true
            };

            AbilityLinkedToThis = triggeredAbility;

            return triggeredAbility;
        }

        public Ability Instruction_RegisterBreachReplacement(Func<Ability> replacementGenerator)
        {
            // Adds the instruction through Instruction(), so it goes into any open container; its
            // effect spawns the generated ability as a delayed trigger scoped to the run.
            return Instruction()
                .Effects((data) => new SpawnDelayedTriggerEffect(RulesScope.Run, data, replacementGenerator));
        }

        #endregion

        #region Constructing - Card definition helpers

        // Member forms of the CardDefinitionUtilities helpers that cards chain onto an ability.

        public Ability Targets_CorpPicksOneOf(Func<AbilityInvocationData, IEnumerable<CardInstance>> candidates)
        {
            return CardDefinitionUtilities.Targets_CorpPicksOneOf(this, candidates);
        }

        public Ability OncePerTurn()
        {
            return CardDefinitionUtilities.OncePerTurn(this);
        }

        public Ability Instruction_Damage(int amount, DamageType damageType)
        {
            return CardDefinitionUtilities.Instruction_Damage(this, amount, damageType);
        }

        public Ability Instruction_PlaceCountersOnThis(CounterType counterType, int amount)
        {
            return CardDefinitionUtilities.Instruction_PlaceCountersOnThis(this, counterType, amount);
        }

        public Ability Choice_Sabotage(int amount)
        {
            return CardDefinitionUtilities.Choice_Sabotage(this, amount);
        }

        public Ability Instruction_Sabotage(int amount)
        {
            return CardDefinitionUtilities.Instruction_Sabotage(this, amount);
        }

        public Ability IcebreakingConditions(params Subtype[] iceSubtypes)
        {
            return CardDefinitionUtilities.IcebreakingConditions(this, iceSubtypes);
        }

        public Ability IcebreakingInstruction(int subsBroken)
        {
            return CardDefinitionUtilities.IcebreakingInstruction(this, subsBroken);
        }

        #endregion

        #region Constructing - Instructions

        /// <summary>
        /// Adds a new instruction to the first open container, checked in fixed order: last option,
        /// last mode, foreach body, for body, then the nested-cost branch chosen by IfPaid or
        /// IfNotPaid. With none open, it appends a top-level instruction. The new instruction
        /// becomes the cursor.
        /// </summary>
        public Ability Instruction()
        {
            if (mOptionsBeingConstructed != null)
            {
                InstructionDefinition currentOption = new InstructionDefinition();
                mOptionsBeingConstructed.Options.Last().Instructions.Add(currentOption);
                mInstructionBeingConstructed = currentOption;
            }
            else if (mModesBeingConstructed != null)
            {
                InstructionDefinition currentOption = new InstructionDefinition();
                mModesBeingConstructed.Modes.Last().Instructions.Add(currentOption);
                mInstructionBeingConstructed = currentOption;
            }
            else if (mForeachBeingConstructed != null)
            {
                InstructionDefinition currentOption = new InstructionDefinition();
                mForeachBeingConstructed.Instructions.Add(currentOption);
                mInstructionBeingConstructed = currentOption;
            }
            else if (mForLoopBeingConstructed != null)
            {
                InstructionDefinition currentOption = new InstructionDefinition();
                mForLoopBeingConstructed.Instructions.Add(currentOption);
                mInstructionBeingConstructed = currentOption;
            }
            else if (mNestedCostBeingConstructed != null)
            {
                InstructionDefinition currentOption = new InstructionDefinition();
                // A nested cost needs IfPaid or IfNotPaid before its first instruction; each
                // branch list is created on first use.
                switch (mNestedCostNodeBuilderState)
                {
                    case NestedCostBuilderState.ConstructingIfPaid:
                        mNestedCostBeingConstructed.IfPaidInstructions ??= new List<InstructionDefinition>();
                        mNestedCostBeingConstructed.IfPaidInstructions.Add(currentOption);
                        break;
                    case NestedCostBuilderState.ConstructingIfNotPaid:
                        mNestedCostBeingConstructed.IfNotPaidInstructions ??= new List<InstructionDefinition>();
                        mNestedCostBeingConstructed.IfNotPaidInstructions.Add(currentOption);
                        break;
                    default:
                        Asserts.Fail("Nested cost given an instruction without specifying IfPaid or IfNotPaid");
                        break;
                }

                mInstructionBeingConstructed = currentOption;
            }
            else
            {
                BeginNewInstruction();
            }

            return this;
        }

        public Ability Choice(Func<AbilityInvocationData, DecisionRequest> choiceFunc)
        {
            // Unnamed choices all share the name DEFAULT, so a second unnamed choice in the
            // top-level instructions trips the duplicate assert.
            return Choice("DEFAULT", choiceFunc);
        }

        public Ability Choice(string choiceName, Func<AbilityInvocationData, DecisionRequest> choiceFunc)
        {
            // Choice names must be unique, but only choices in top-level instructions are
            // compared; instructions inside options, modes, loops or nested-cost branches are not
            // scanned.
            foreach (var instruction in Instructions)
            {
                foreach (ResolutionTimeChoice choice in instruction.Choices)
                {
                    Asserts.True(choice.ChoiceName != choiceName, $"Choice named \"{choiceName}\" is already in use by this ability");
                }
            }



            // With no cursor, this starts a new top-level instruction, even right after Option or
            // Mode. Call Instruction() first to put the choice inside a container.
            BeginNewInstructionIfNone();
            mInstructionBeingConstructed.Choices.Add(new ResolutionTimeChoice()
            {
                ChoiceName = choiceName,
                ChoiceFunc = choiceFunc
            });
            return this;
        }

        public Ability ChoiceNotification(Func<AbilityInvocationData, string> notificationFunc)
        {
            Asserts.True(mInstructionBeingConstructed != null);
            Asserts.True(mInstructionBeingConstructed.Choices.Any());

            // Attaches to the most recent choice of the current instruction, so it must follow
            // Choice.
            mInstructionBeingConstructed.Choices.Last().NotificationFunc = notificationFunc;
            return this;
        }

        public Ability InstructionCondition(Func<AbilityInvocationData, bool> condition)
        {
            BeginNewInstructionIfNone();
            mInstructionBeingConstructed.ConditionFuncs.Add(condition);
            return this;
        }

        public Ability Effects(Func<AbilityInvocationData, RulesEffect[]> effectsFunc)
        {
            BeginNewInstructionIfNone();
            mInstructionBeingConstructed.EffectsFunc = effectsFunc;
            return this;
        }

        public Ability Effects(Func<AbilityInvocationData, RulesEffect> singleEffectFunc)
        {
            BeginNewInstructionIfNone();
            // Adapts a single-effect function: a null effect becomes an empty array. The adapted
            // function replaces any EffectsFunc already on the instruction.
            mInstructionBeingConstructed.EffectsFunc = (data) =>
            {
                RulesEffect effect = singleEffectFunc(data);
                return effect == null ? Array.Empty<RulesEffect>() : new RulesEffect[] { effect };
            };

            return this;
        }

        public Ability Targets(Func<AbilityInvocationData, TargetDefinition> targets)
        {
            BeginNewInstructionIfNone();
            // This wrapper ignores the card list that generators receive as their second argument.
            mInstructionBeingConstructed.TargetGenerators = new Func<AbilityInvocationData, List<CardInstance>, TargetDefinition>[]
            {
                (a, b) => targets(a)
            };
            return this;
        }

        public Ability Targets(params Func<AbilityInvocationData, List<CardInstance>, TargetDefinition>[] targetGenerators)
        {
            BeginNewInstructionIfNone();
            mInstructionBeingConstructed.TargetGenerators = targetGenerators;
            return this;
        }

        public Ability NoTargetPrediction()
        {
            // No cursor is created here, so this call, like DoesNotAffectNCIGS, must follow a call
            // that set mInstructionBeingConstructed.
            mInstructionBeingConstructed.AllowTargetPrediction = false;
            return this;
        }

        public Ability DoesNotAffectNCIGS()
        {
            mInstructionBeingConstructed.CanAffectNCIGS = false;
            return this;
        }
        
        public Ability RegisterDelayedTrigger(RulesScope duration, Func<Ability> delayedTriggerGenerator)
        {
            BeginNewInstructionIfNone();

            // Overwrites the instruction's EffectsFunc, so a prior Effects call on the same
            // instruction is lost.
            mInstructionBeingConstructed.EffectsFunc = (data) =>
            {
                return new RulesEffect[] { new SpawnDelayedTriggerEffect(duration, data, delayedTriggerGenerator) };
            };

            return this;
        }

        public Ability ResolutionTimeActions(PlayerSide rtaPlayer, Func<AbilityInvocationData, AvailableAction[]> resolutionTimeActionsFunc, string rtaPrompt = null)
        {
            BeginNewInstructionIfNone();

            mInstructionBeingConstructed.ResolutionTimeActionsPlayer = rtaPlayer;
            mInstructionBeingConstructed.ResolutionTimeActionsFunc = resolutionTimeActionsFunc;
            mInstructionBeingConstructed.ResolutionTimeActionsPrompt = rtaPrompt;
            return this;
        }

        public Ability ResolutionTimeActions(Func<AbilityInvocationData, AvailableAction[]> resolutionTimeActionsFunc, string rtaPrompt = null)
        {
            // Passes PlayerSide.None when no player is given.
            return ResolutionTimeActions(PlayerSide.None, resolutionTimeActionsFunc, rtaPrompt);
        }

        public Ability OnBegin(Action<AbilityInvocationData> onBeginFunc)
        {
            BeginNewInstructionIfNone();
            mInstructionBeingConstructed.OnBeginFunc = onBeginFunc;
            return this;
        }

        public Ability OnRta(Action<AbilityInvocationData, AvailableAction> onRtaFunc)
        {
            BeginNewInstructionIfNone();
            mInstructionBeingConstructed.OnRtaFunc = onRtaFunc;
            return this;
        }

        public Ability Goto(Func<AbilityInvocationData, string> gotoFunc)
        {
            BeginNewInstructionIfNone();
            mInstructionBeingConstructed.NextInstructionFunc = gotoFunc;
            return this;
        }

        public Ability Label(string label)
        {
            BeginNewInstructionIfNone();
            mInstructionBeingConstructed.Label = label;
            return this;
        }

        public Ability SupressCheckpoint()
        {
            BeginNewInstructionIfNone();
            mInstructionBeingConstructed.ShouldSupressCheckpoint = true;
            return this;
        }
        #endregion

        #region Constructing - OptionSelections

        public Ability Options()
        {
            // Uses Controller as it is at call time, so ActivationPlayer must come earlier for the
            // right player to choose.
            return Options(Controller);
        }

        public Ability Options(PlayerSide choosingPlayer)
        {
            Asserts.NotNull(mInstructionBeingConstructed);

            // The option node is attached to the current instruction; each later Option adds an
            // entry that collects the Instruction() calls that follow it.
            mInstructionBeingConstructed.OptionSelection = new OptionSelectionNode()
            {
                ChoosingPlayer = choosingPlayer
            };
            mOptionsBeingConstructed = mInstructionBeingConstructed.OptionSelection;
            return this;
        }

        public Ability Option(string optionText)
        {
            Asserts.NotNull(mOptionsBeingConstructed);
            mOptionsBeingConstructed.Add(optionText);

            // Clearing the cursor ends the previous option's last instruction. The next
            // Instruction() call adds to this option, because Instruction() uses the last option.
            mInstructionBeingConstructed = null;

            return this;
        }

        #endregion

        #region Constructing - ModeSelections

        public Ability Modes()
        {
            Asserts.NotNull(mInstructionBeingConstructed);

            mInstructionBeingConstructed.ModeSelection = new ModeSelectionNode();
            mModesBeingConstructed = mInstructionBeingConstructed.ModeSelection;
            return this;
        }

        public Ability Mode(string optionText)
        {
            Asserts.NotNull(mModesBeingConstructed);
            mModesBeingConstructed.Add(optionText);

            mInstructionBeingConstructed = null;

            return this;
        }

        public Ability SelectionCount(int count)
        {
            // Wraps the fixed count as a function that ignores its data.
            return SelectionCount((_) => count);
        }

        public Ability SelectionCount(Func<AbilityInvocationData, int> selectionCountFunc)
        {
            // Requires Modes to have been called first.
            Asserts.NotNull(mModesBeingConstructed);
            mModesBeingConstructed.SelectionCountFunc = selectionCountFunc;
            return this;
        }

        #endregion

        #region Constructing - ForeachLoops

        public Ability Foreach(Func<AbilityInvocationData, List<CardInstance>> collectionFunc)
        {
            Asserts.NotNull(mInstructionBeingConstructed);

            // The loop is attached to the current instruction and receives later Instruction()
            // calls, whose instructions form the loop body.
            mForeachBeingConstructed = new ForeachLoopNode();
            mForeachBeingConstructed.CollectionFunc = collectionFunc;
            mInstructionBeingConstructed.ForeachLoop = mForeachBeingConstructed;

            return this;
        }

        public Ability For(Func<AbilityInvocationData, int> countFunc)
        {
            Asserts.NotNull(mInstructionBeingConstructed);

            mForLoopBeingConstructed = new ForLoopNode();
            mForLoopBeingConstructed.CountFunc = countFunc;
            // Same pattern as Foreach: later Instruction() calls fill this loop's body.
            mInstructionBeingConstructed.ForLoop = mForLoopBeingConstructed;

            return this;
        }

        #endregion

        #region Constructing - Nested Costs

        public Ability NestedCost(Func<AbilityInvocationData, NestedCost> costGenerator)
        {
            Asserts.NotNull(mInstructionBeingConstructed);

            mNestedCostBeingConstructed = new NestedCostNode();
            mNestedCostBeingConstructed.NestedCostGenerator = costGenerator;

            mInstructionBeingConstructed.NestedCost = mNestedCostBeingConstructed;
            return this;
        }
        
        public Ability NestedEffectCost(Costs.EffectCost effectCost)
        {
            // The NestedCost is built once here and returned for every invocation, with Side
            // copied from Controller now; ActivationPlayer must therefore come before this call.
            Costs costs = new Costs()
            {
                EffectCosts = new List<Costs.EffectCost>() {  effectCost }
            };
            NestedCost nestedCost = new NestedCost()
            {
                CostOptions = new[] { costs },
                Side = Controller,
                SpendingType = SpendingType.Use,
            };
            
            Asserts.NotNull(mInstructionBeingConstructed);

            mNestedCostBeingConstructed = new NestedCostNode();
            mNestedCostBeingConstructed.NestedCostGenerator = (data) => nestedCost;
            mInstructionBeingConstructed.NestedCost = mNestedCostBeingConstructed;
            return this;
        }

        public Ability MandatoryNestedCost(Func<AbilityInvocationData, NestedCost> costGenerator)
        {
            Asserts.NotNull(mInstructionBeingConstructed);

            mNestedCostBeingConstructed = new NestedCostNode();
            mNestedCostBeingConstructed.NestedCostGenerator = costGenerator;
            // IsMandatory is the only difference from NestedCost.
            mNestedCostBeingConstructed.IsMandatory = true;

            mInstructionBeingConstructed.NestedCost = mNestedCostBeingConstructed;
            return this;
        }

        public Ability IfPaid()
        {
            Asserts.NotNull(mNestedCostBeingConstructed);
            // IfPaid may be used once, and only before IfNotPaid.
            Asserts.True(mNestedCostNodeBuilderState == NestedCostBuilderState.None);
            mNestedCostNodeBuilderState = NestedCostBuilderState.ConstructingIfPaid;

            mInstructionBeingConstructed = null;
            return this;
        }

        public Ability IfNotPaid()
        {
            Asserts.NotNull(mNestedCostBeingConstructed);
            // IfNotPaid may follow IfPaid or stand alone, but it cannot be repeated.
            Asserts.True(mNestedCostNodeBuilderState != NestedCostBuilderState.ConstructingIfNotPaid);
            mNestedCostNodeBuilderState = NestedCostBuilderState.ConstructingIfNotPaid;

            mInstructionBeingConstructed = null;
            return this;
        }

        #endregion

        #region Constructing - Helpers

        /// <summary>
        /// Lets several instruction-modifying calls chain onto one instruction until something
        /// clears the cursor.
        /// </summary>
        private void BeginNewInstructionIfNone()
        {
            if (mInstructionBeingConstructed == null)
            {
                BeginNewInstruction();
            }
        }

        /// <summary>
        /// Always appends to the top-level list, never into an open container, and moves the cursor
        /// to the new instruction.
        /// </summary>
        private void BeginNewInstruction()
        {
            mInstructionBeingConstructed = new InstructionDefinition();
            Instructions.Add(mInstructionBeingConstructed);
        }

        #endregion
    }
}
