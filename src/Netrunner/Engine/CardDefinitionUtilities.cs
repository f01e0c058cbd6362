using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
    /// <summary>
    /// Building blocks for card abilities. Cards call them by simple name through
    /// "using static", or qualified; Ability repeats the ones cards chain in member form.
    /// Each returns the ability, so the chain continues where the helper left it.
    /// </summary>
    public static class CardDefinitionUtilities
    {
        /// <summary>
        /// Names under which the subroutines chosen to break and the HQ cards chosen for a
        /// sabotage are stored in the invocation data.
        /// </summary>
        public const string SubroutineChoiceName = "Subroutine";
        public const string SabotageChoiceName = "Sabotage";

        #region Instructions

        /// <summary>
        /// Starts an instruction holding a cost the controller may pay; continue with IfPaid().
        /// </summary>
        public static Ability Instruction_NestedEffectCost(Ability ability, Costs.EffectCost effectCost)
        {
            return ability.Instruction().NestedEffectCost(effectCost);
        }

        public static Ability Instruction_NestedCost(Ability ability, Func<AbilityInvocationData, Costs> costFunc)
        {
            PlayerSide payer = ability.Controller;
            return ability.Instruction().NestedCost(data => new NestedCost()
            {
                CostOptions = new[] { costFunc(data) },
                Side = payer,
                SpendingType = SpendingType.Use,
            });
        }

        /// <summary>
        /// The effect happens if the controller pays the cost.
        /// </summary>
        public static Ability Instructions_NestedCost_Effect(Ability ability, Func<AbilityInvocationData, Costs> costFunc, Func<AbilityInvocationData, RulesEffect> effectFunc)
        {
            return Instruction_NestedCost(ability, costFunc).IfPaid().Instruction().Effects(effectFunc);
        }

        public static Ability Instructions_NestedCostCredits_Effect(Ability ability, int credits, Func<AbilityInvocationData, RulesEffect> effectFunc)
        {
            return Instructions_NestedCost_Effect(ability, data => Costs.FromCredits(credits), effectFunc);
        }

        /// <summary>
        /// The effect happens unless the paying side pays the cost.
        /// </summary>
        public static Ability Instructions_NestedNegateCost_Effect(Ability ability, PlayerSide payingSide, Func<AbilityInvocationData, Costs> costFunc, Func<AbilityInvocationData, RulesEffect> effectFunc)
        {
            return ability.Instruction().NestedCost(data => new NestedCost()
                {
                    CostOptions = new[] { costFunc(data) },
                    Side = payingSide,
                    SpendingType = SpendingType.Use,
                })
                .IfNotPaid().Instruction().Effects(effectFunc);
        }

        public static Ability Instruction_PlaceCountersOnThis(Ability ability, CounterType counterType, int amount)
        {
            return ability.Instruction().Effects(data => new MoveCounterEffect(amount, counterType, null, data.SourceCard));
        }

        public static Ability Instruction_EndTheRun(Ability ability)
        {
            return ability.Instruction().Effects(data => new EndTheRunEffect());
        }

        public static Ability Instruction_Damage(Ability ability, int amount, DamageType damageType)
        {
            return ability.Instruction().Effects(data => new DamageEffect(amount, damageType));
        }

        /// <summary>
        /// Charge: place 1 power counter on an installed card of the Runner's that has one.
        /// </summary>
        public static Ability Instruction_ChargeUp(Ability ability)
        {
            return Targets_RunnerPicksOneOf(ability.Instruction(), data => data.GameState.Rig.Where(c => c.PowerCounters > 0))
                .Effects(data => new MoveCounterEffect(1, CounterType.Power, null, data.GetTarget()));
        }

        /// <summary>
        /// Sabotage: the Corp trashes amount cards, the ones it chooses from HQ and the rest from
        /// the top of R&amp;D.
        /// </summary>
        public static Ability Instruction_Sabotage(Ability ability, int amount)
        {
            return Choice_Sabotage(ability.Instruction(), amount).Effects(data => data.Effect_Sabotage(amount));
        }

        /// <summary>
        /// The Corp picks the HQ cards to trash; it must pick enough that R&amp;D covers the rest.
        /// </summary>
        public static Ability Choice_Sabotage(Ability ability, int amount)
        {
            return ability.Choice(SabotageChoiceName, data =>
            {
                List<CardInstance> hand = data.GameState.HQ.Hand;
                int maxFromHand = Math.Min(amount, hand.Count);
                return new ChooseCardsRequest()
                {
                    DecidingPlayer = PlayerSide.Corporation,
                    Reason = ChooseCardsRequestReason.ChooseTargets,
                    OptionIds = hand.Select(c => c.InstanceID).ToList(),
                    MinToChoose = Math.Min(maxFromHand, Math.Max(0, amount - data.GameState.RnD.Deck.Count)),
                    MaxToChoose = maxFromHand,
                };
            });
        }

        public static RulesEffect Effect_Sabotage(this AbilityInvocationData data, int amount)
        {
            List<CardInstance> cards = data.GetChosenCards(SabotageChoiceName);
            cards.AddRange(data.GameState.RnD.Deck.Take(amount - cards.Count));
            return new TrashEffect(cards);
        }

        #endregion

        #region Targets

        public static Ability Targets_RunnerPicksOneOf(Ability ability, Func<AbilityInvocationData, IEnumerable<CardInstance>> candidates)
        {
            return ability.Targets(data => new TargetDefinition(candidates(data).ToList()) { ChoosingPlayer = PlayerSide.Runner });
        }

        public static Ability Targets_CorpPicksOneOf(Ability ability, Func<AbilityInvocationData, IEnumerable<CardInstance>> candidates)
        {
            return ability.Targets(data => new TargetDefinition(candidates(data).ToList()) { ChoosingPlayer = PlayerSide.Corporation });
        }

        #endregion

        #region Icebreaking

        /// <summary>
        /// Usable while encountering ice of one of the subtypes (none given: any ice) that has a
        /// subroutine this card may still break.
        /// </summary>
        public static Ability IcebreakingConditions(Ability ability, params Subtype[] iceSubtypes)
        {
            return ability.AbilityCondition(new CustomAbilityCondition()
            {
                Flags = AbilityConditionFlags.EncounteredIceQualifier,
                Description = "Encountering ice with a subroutine to break",
                ConditionFunc = data =>
                {
                    CardInstance ice = data.GameState.EncounteredIce;
                    if (ice == null)
                    {
                        return false;
                    }
                    if (iceSubtypes.Length > 0 && !ice.GetFinalSubtypes().Any(iceSubtypes.Contains))
                    {
                        return false;
                    }
                    return GetBreakableSubroutineIndices(data).Any();
                }
            });
        }

        /// <summary>
        /// Interface: this card's strength must be at least the encountered ice's. The flag lets
        /// the engine tell "needs a pump" from "cannot break".
        /// </summary>
        public static Ability Interface(Ability ability)
        {
            return ability.AbilityCondition(new CustomAbilityCondition()
            {
                Flags = AbilityConditionFlags.Interface,
                Description = "Strength at least the encountered ice's",
                ConditionFunc = data => data.GameState.EncounteredIce != null
                    && data.SourceCard.GetFinalStrength() >= data.GameState.EncounteredIce.GetFinalStrength()
            });
        }

        /// <summary>
        /// Break up to subsBroken subroutines of the encountered ice; 0 means any number.
        /// </summary>
        public static Ability IcebreakingInstruction(Ability ability, int subsBroken)
        {
            int max = subsBroken == 0 ? int.MaxValue : subsBroken;
            return ability.Instruction()
                .Choice(SubroutineChoiceName, GenerateUnbrokenSubroutineChoice(max))
                .Effects(data => data.GetTypedDecision<SelectSubroutinesResponse>(SubroutineChoiceName)
                    .ChosenIndices.Select(index => new BreakSubroutineEffect(index)).ToArray());
        }

        /// <summary>
        /// Asks the Runner for up to maxSubroutines unbroken subroutines of the encountered ice,
        /// leaving out the ones a state effect forbids this card to break. A limit on a set of
        /// subroutines goes into MaxBreakSet; a spent limit removes the set from the options.
        /// </summary>
        public static Func<AbilityInvocationData, DecisionRequest> GenerateUnbrokenSubroutineChoice(int maxSubroutines)
        {
            return data =>
            {
                CardInstance ice = data.GameState.EncounteredIce;
                if (ice == null)
                {
                    // Asked outside an encounter (e.g. when legality checks look at the choice):
                    // there is nothing to break.
                    return new SelectSubroutinesRequest()
                    {
                        DecidingPlayer = PlayerSide.Runner,
                        Cards = new List<int>(),
                        OptionsPerCard = new List<List<int>>(),
                    };
                }
                List<Ability> subroutines = ice.GetFinalSubroutines();
                List<bool> broken = data.TimingEngine.GetBrokenSubroutines();
                List<int> options = GetBreakableSubroutineIndices(data);

                List<int> maxBreakSet = null;
                int maxBreaksFromSet = 0;
                foreach (StateEffect stateEffect in data.GameState.GetStateEffects())
                {
                    List<MaxSubBreaksFromSet> sets = stateEffect.GetMaxSubBreaksFromSet(ice);
                    if (sets == null)
                    {
                        continue;
                    }
                    foreach (MaxSubBreaksFromSet set in sets)
                    {
                        List<int> setIndices = Enumerable.Range(0, subroutines.Count).Where(i => set.SubsInSet.Contains(subroutines[i])).ToList();
                        int left = set.MaxToBreak - setIndices.Count(i => broken[i]);
                        if (left <= 0)
                        {
                            options.RemoveAll(setIndices.Contains);
                        }
                        else if (maxBreakSet == null)
                        {
                            maxBreakSet = setIndices.Intersect(options).ToList();
                            maxBreaksFromSet = left;
                        }
                    }
                }

                int maximum = Math.Min(maxSubroutines, options.Count);
                if (maximum <= 0)
                {
                    // A Maximum of 0 would mean "no limit", so nothing is offered instead.
                    maximum = 0;
                    options.Clear();
                }

                return new SelectSubroutinesRequest()
                {
                    DecidingPlayer = PlayerSide.Runner,
                    Cards = new List<int>() { ice.InstanceID },
                    OptionsPerCard = new List<List<int>>() { options },
                    Minimum = Math.Min(1, maximum),
                    Maximum = maximum,
                    MaxBreakSet = maxBreakSet,
                    MaxBreaksFromSet = maxBreaksFromSet,
                };
            };
        }

        private static List<int> GetBreakableSubroutineIndices(AbilityInvocationData data)
        {
            CardInstance ice = data.GameState.EncounteredIce;
            List<Ability> subroutines = ice.GetFinalSubroutines();
            List<bool> broken = data.TimingEngine.GetBrokenSubroutines();
            List<StateEffect> stateEffects = data.GameState.GetStateEffects();
            List<int> indices = new List<int>();
            for (int i = 0; i < subroutines.Count; i++)
            {
                if (!broken[i] && !stateEffects.Any(se => se.ProhibitSubroutineBreak(ice, data.SourceCard, subroutines[i])))
                {
                    indices.Add(i);
                }
            }
            return indices;
        }

        #endregion

        #region Use limits and conditions

        public static Ability OncePerTurn(Ability ability)
        {
            return ability.AbilityCondition(data => data.GameState.TurnHistory.None<AbilityUsedRecord>(r => r.Card == data.SourceCard && r.AbilityUsed == ability));
        }

        public static Ability OncePerEncounter(Ability ability)
        {
            return ability.AbilityCondition(data =>
            {
                IceEncounteredRecord encounter = data.GameState.TurnHistory.LastOfTypeOrNull<IceEncounteredRecord>();
                return data.GameState.TurnHistory.None<AbilityUsedRecord>(r => r.Card == data.SourceCard && r.AbilityUsed == ability
                    && (encounter == null || r.Timestamp > encounter.Timestamp));
            });
        }

        /// <summary>
        /// Threat: only while the threat level is at least threatLevel.
        /// </summary>
        public static Ability Threat(Ability ability, int threatLevel)
        {
            Func<AbilityInvocationData, bool> condition = data => data.GameState.GetThreatLevel() >= threatLevel;
            return ability.AbilityType == AbilityType.Triggered ? ability.TriggerCondition(condition) : ability.AbilityCondition(condition);
        }

        public static StaticAbility Threat(StaticAbility ability, int threatLevel)
        {
            return ability.OnlyActiveIf(card => card.GameState.GetThreatLevel() >= threatLevel);
        }

        /// <summary>
        /// For OnSubroutineBroken: this break finished the ice, and every subroutine broken in
        /// this encounter was broken by this card.
        /// </summary>
        public static Ability TriggerCondition_CardFullyBrokeIce(Ability ability)
        {
            return ability.TriggerCondition(CardFullyBrokeIce);
        }

        /// <summary>
        /// As TriggerCondition_CardFullyBrokeIce, and no ice was fully broken by this card
        /// earlier this turn.
        /// </summary>
        public static Ability TriggerCondition_FirstTimeCardFullyBrokeIceThisTurn(Ability ability)
        {
            return ability.TriggerCondition(data => CardFullyBrokeIce(data)
                && data.GameState.TurnHistory.None<AllSubroutinesBrokenRecord>(r => r.Effects != null && r.Effects.Count > 0 && r.Effects.All(e => e?.Source == data.SourceCard)));
        }

        private static bool CardFullyBrokeIce(AbilityInvocationData data)
        {
            if (!data.GameState.AllSubroutinesBroken() || data.TriggerParameters?.EffectSource?.Source != data.SourceCard)
            {
                return false;
            }
            IceEncounteredRecord encounter = data.GameState.TurnHistory.LastOfTypeOrNull<IceEncounteredRecord>();
            return data.GameState.TurnHistory.OfType<SubroutineBrokenRecord>()
                .Where(r => encounter == null || r.Timestamp > encounter.Timestamp)
                .All(r => r.Effect?.Source == data.SourceCard);
        }

        #endregion
    }
}
