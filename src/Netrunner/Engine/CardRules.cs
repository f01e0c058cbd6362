using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Netrunner.Engine
{
    /// <summary>
    /// The rules of one card. A card class derives from this and builds its abilities in
    /// OnInstantiate with the Add* helpers. Used as is, it is the rules of a card with no text.
    /// Every CardInstance gets its own object, so the ability lists belong to that one card.
    /// </summary>
    public class CardRules
    {
        public IdGenerator IdGenerator;

        /// <summary>
        /// Copies of a game share its CardRules. While a game makes abilities at run time, this
        /// thread's setting points at that game's generator, so a copy's ids come from the copy
        /// and the game the rules were made for draws only on its own moves.
        /// </summary>
        [ThreadStatic] public static IdGenerator IdGeneratorOfGameAtWork;
        public CardInfo Info;
        public CardRules FlipSideRules;
        public bool RequiresHost;
        public List<AdditionalCost> AdditionalCosts = new List<AdditionalCost>();

        private List<Ability> mSubroutines = new List<Ability>();
        private List<Ability> mPaidAbilities = new List<Ability>();
        private List<Ability> mPaidInterruptAbilities = new List<Ability>();
        private List<Ability> mTriggeredAbilities = new List<Ability>();
        private List<Ability> mTriggeredInterruptAbilities = new List<Ability>();
        private List<Ability> mPlayAbilities = new List<Ability>();
        private List<Ability> mStateBasedTriggers = new List<Ability>();
        private List<StaticAbility> mStaticAbilities = new List<StaticAbility>();
        private List<ReplacementEffect> mReplacementEffects = new List<ReplacementEffect>();
        private List<Func<AbilityInvocationData, bool>> mPlayOrInstallConditions = new List<Func<AbilityInvocationData, bool>>();

        #region Engine-facing

        public virtual void OnInstantiate()
        {
        }

        /// <summary>
        /// Catches an ability that was started but never given a step, a trigger with no event to
        /// fire on, and a static ability with no state effect.
        /// </summary>
        public void ValidateAbilityLayout()
        {
            var abilities = mSubroutines.Concat(mPaidAbilities).Concat(mPaidInterruptAbilities).Concat(mTriggeredAbilities)
                .Concat(mTriggeredInterruptAbilities).Concat(mPlayAbilities).Concat(mStateBasedTriggers);
            foreach (Ability ability in abilities)
            {
                Asserts.True(ability.Instructions.Count > 0, $"{Info.Title}: {ability.AbilityType} ability \"{ability.DescriptionString}\" has no instruction");
            }
            Asserts.True(mTriggeredAbilities.All(a => a.Triggers.Length > 0), Info.Title + ": triggered ability without a trigger");
            Asserts.True(mStaticAbilities.All(sa => sa.StateEffectGenerator != null), Info.Title + ": static ability without a state effect");
        }

        /// <summary>
        /// Creates the state effect of each static ability and puts it on the card. The game state
        /// gates it by the card being active and by the ability's OnlyActiveIf.
        /// </summary>
        public void SpawnStaticAbilityEffects(CardInstance card)
        {
            foreach (StaticAbility staticAbility in mStaticAbilities)
            {
                StateEffect stateEffect = staticAbility.StateEffectGenerator(card);
                stateEffect.Owner = card;
                stateEffect.StaticAbilitySource = staticAbility;
                stateEffect.Scope = RulesScope.Intrinsic;
                stateEffect.GameState = card.GameState;
                stateEffect.TimingEngine = card.TimingEngine;
                staticAbility.StateEffect = stateEffect;
                card.StateEffects.Add(stateEffect);
            }
            card.GameState.MarkStateEffectDirty();
        }

        /// <summary>
        /// Called at every checkpoint. Queues each state-based trigger whose conditions hold; the
        /// timing engine drops a trigger that is already waiting or resolving.
        /// </summary>
        public virtual void SpawnStateBasedTriggers(CardInstance card)
        {
            foreach (Ability ability in mStateBasedTriggers)
            {
                if (!card.TimingEngine.IsAbilityActive(card, ability))
                {
                    continue;
                }

                AbilityInvocationData data = new AbilityInvocationData(card.GameState, card.TimingEngine)
                {
                    SourceCard = card,
                    SourceAbility = ability
                };
                if (ability.TriggerConditionFuncs.All(func => func(data)))
                {
                    card.TimingEngine.TryToAddStaticTriggerActivation(ability, data);
                }
            }
        }

        public virtual void DoPregameSetup(CardInstance card)
        {
        }

        public virtual void DoHackySubroutineModification(CardInstance card)
        {
        }

        public virtual int MaxRecurringCredits(CardInstance card)
        {
            return 0;
        }

        public List<Ability> GetPrintedSubroutines()
        {
            return mSubroutines;
        }

        public List<Ability> GetPrintedPaidAbilities()
        {
            return mPaidAbilities;
        }

        public List<Ability> GetPaidInterruptAbilities()
        {
            return mPaidInterruptAbilities;
        }

        public List<Ability> GetTriggeredAbilities()
        {
            return mTriggeredAbilities;
        }

        public List<Ability> GetTriggeredInterruptAbilities()
        {
            return mTriggeredInterruptAbilities;
        }

        public List<Ability> GetPlayAbilities()
        {
            return mPlayAbilities;
        }

        public List<ReplacementEffect> GetReplacementEffects()
        {
            return mReplacementEffects;
        }

        public List<StaticAbility> GetStaticAbilities()
        {
            return mStaticAbilities;
        }

        public List<Func<AbilityInvocationData, bool>> GetPlayOrInstallConditions()
        {
            return mPlayOrInstallConditions;
        }

        /// <summary>
        /// Null means the card puts no limit of its own on X.
        /// </summary>
        public virtual Func<AbilityInvocationData, int> GetXCostMaxFunc()
        {
            return null;
        }

        /// <summary>
        /// A null server is a new remote.
        /// </summary>
        public virtual bool CanInstall(Server server)
        {
            return true;
        }

        public virtual bool CanHostCard(CardInstance host, CardInstance hosted)
        {
            return false;
        }

        public virtual bool CannotHostCard(CardInstance hosted)
        {
            return false;
        }

        public virtual bool CanBeInstalledToHost(CardInstance target)
        {
            return false;
        }

        /// <summary>
        /// 0 means the card has no limit on how many cards it hosts.
        /// </summary>
        public virtual int GetHostCapacity()
        {
            return 0;
        }

        /// <summary>
        /// 0 means hosted programs use the Runner's normal memory.
        /// </summary>
        public virtual int GetHostMUCapacity()
        {
            return 0;
        }

        public virtual int GetLimitPerDeck()
        {
            return Info.Type == CardType.Identity ? 1 : 3;
        }

        #endregion

        #region Ability construction

        private Ability CreateAbility(AbilityType type)
        {
            return new Ability(this)
            {
                AbilityId = (IdGeneratorOfGameAtWork ?? IdGenerator).GetNextId(),
                Controller = Info.Side,
                AbilityType = type
            };
        }

        protected Ability AddTriggeredAbility(params EventTrigger[] triggers)
        {
            Ability ability = CreateAbility(AbilityType.Triggered);
            ability.Triggers = triggers;
            mTriggeredAbilities.Add(ability);
            return ability;
        }

        protected StaticAbility AddStaticAbility(Func<CardInstance, StateEffect> stateEffectGenerator)
        {
            StaticAbility staticAbility = new StaticAbility() { StateEffectGenerator = stateEffectGenerator };
            mStaticAbilities.Add(staticAbility);
            return staticAbility;
        }

        /// <summary>
        /// The effect also applies while the card is inactive, e.g. to its own rez cost in hand.
        /// </summary>
        protected StaticAbility AddStaticAbility_AlwaysActive(Func<CardInstance, StateEffect> stateEffectGenerator)
        {
            StaticAbility staticAbility = AddStaticAbility(stateEffectGenerator);
            staticAbility.AlwaysActive = true;
            return staticAbility;
        }

        protected Ability AddPaidAbility(Costs cost)
        {
            Ability ability = CreateAbility(AbilityType.Paid);
            ability.ActivationCost = cost;
            mPaidAbilities.Add(ability);
            return ability;
        }

        /// <summary>
        /// A paid ability used while effects are pending; its RelevanceCondition says which.
        /// </summary>
        protected Ability AddPaidInterruptAbility(Costs cost)
        {
            Ability ability = CreateAbility(AbilityType.Paid);
            ability.ActivationCost = cost;
            ability.IsInterrupt = true;
            mPaidInterruptAbilities.Add(ability);
            return ability;
        }

        protected Ability AddSubroutineAbility(string description = null)
        {
            Ability ability = CreateIndependentSubroutineAbility();
            if (description != null)
            {
                ability.Description(description);
            }
            mSubroutines.Add(ability);
            return ability;
        }

        /// <summary>
        /// A subroutine that is not printed on the card, for subroutines a card adds at run time.
        /// </summary>
        protected Ability CreateIndependentSubroutineAbility()
        {
            return CreateAbility(AbilityType.Subroutine);
        }

        /// <summary>
        /// A trigger for SpawnDelayedTriggerEffect/RegisterDelayedTrigger; not kept on the card.
        /// </summary>
        protected Ability CreateDelayedTrigger(EventTrigger trigger, TriggerPersistence persistence)
        {
            Ability ability = CreateAbility(AbilityType.Triggered);
            ability.Triggers = new[] { trigger };
            ability.DelayedTriggerPersistence = persistence;
            return ability;
        }

        protected void AddAdditionalCost(string text, SpendingType type, Costs costs)
        {
            AdditionalCosts.Add(new AdditionalCost(text, type, costs));
        }

        protected void AddInstallCondition(Func<AbilityInvocationData, bool> condition)
        {
            mPlayOrInstallConditions.Add(condition);
        }

        #endregion

        #region Standard abilities

        /// <summary>
        /// Break subsBroken subroutines (0: any number) on ice of one of the subtypes (none given:
        /// any ice), while strong enough.
        /// </summary>
        protected Ability StandardIcebreakingAbility(int creditCost, int subsBroken, params Subtype[] iceSubtypes)
        {
            return StandardIcebreakingAbility(Costs.FromCredits(creditCost), subsBroken, iceSubtypes);
        }

        protected Ability StandardIcebreakingAbility(Costs cost, int subsBroken, params Subtype[] iceSubtypes)
        {
            string amount = subsBroken == 0 ? "any number of" : subsBroken == 1 ? "1" : "up to " + subsBroken;
            // CodeGate reads "code gate".
            string subtypes = iceSubtypes.Length == 0 ? "" : string.Join(" or ", iceSubtypes.Select(s => Regex.Replace(s.ToString(), "(?<=[a-z])(?=[A-Z])", " ").ToLower())) + " ";
            Ability ability = AddPaidAbility(cost)
                .Description($"Break {amount} {subtypes}subroutine{(subsBroken == 1 ? "" : "s")}.")
                .Tag(AbilityTag.Icebreaking);
            CardDefinitionUtilities.IcebreakingConditions(ability, iceSubtypes);
            CardDefinitionUtilities.Interface(ability);
            return CardDefinitionUtilities.IcebreakingInstruction(ability, subsBroken).AutoBreak(subsBroken);
        }

        /// <summary>
        /// +strength for the given duration. The auto-pump reads the StrengthModifierState from
        /// the first instruction's single effect.
        /// </summary>
        protected Ability StandardPumpAbility(int creditCost, int strength, RulesScope duration)
        {
            return StandardPumpAbility(Costs.FromCredits(creditCost), strength, duration);
        }

        protected Ability StandardPumpAbility(Costs cost, int strength, RulesScope duration)
        {
            return AddPaidAbility(cost)
                .Description($"+{strength} strength.")
                .Tag(AbilityTag.Pump)
                .AbilityCondition(data => data.GameState.EncounteredIce != null)
                .Instruction()
                .Effects(data => StateCreationEffect.CreateStrengthMod(duration, strength, data.SourceCard));
        }

        protected Ability Subroutine_EndTheRun()
        {
            return CardDefinitionUtilities.Instruction_EndTheRun(AddSubroutineAbility("End the run."));
        }

        protected Ability Subroutine_Damage(int amount, DamageType damageType, bool isPreventable)
        {
            return AddSubroutineAbility($"Do {amount} {damageType.ToString().ToLower()} damage.")
                .Instruction()
                .Effects(data => new DamageEffect(amount, damageType, isPreventable));
        }

        protected Ability Subroutine_TrashOneProgram()
        {
            return CardDefinitionUtilities.Targets_CorpPicksOneOf(AddSubroutineAbility("Trash 1 program.").Instruction(),
                    data => data.GameState.Rig.Where(c => c.IsProgram))
                .Effects(data => new TrashEffect(data.GetTarget()));
        }

        protected void StaticAbility_ModifyOwnStrength(Func<ModifyCardStrengthState.PredicateData, int> strengthFunc)
        {
            AddStaticAbility(card => new ModifyCardStrengthState(pData => pData.CardToModify == pData.CardSource ? strengthFunc(pData) : 0));
        }

        protected void StaticAbility_CanBeAdvanced()
        {
            AddStaticAbility(card => new CanBeAdvancedState(pData => pData.CardToAdvance == pData.CardSource));
        }

        /// <summary>
        /// Prevents up to amount damage of any type that is about to be dealt.
        /// </summary>
        protected void PaidInterruptAbility_PreventDamage(Costs cost, int amount)
        {
            AddPaidInterruptAbility(cost)
                .Description($"Prevent {amount} damage.")
                .RelevanceCondition((data, effects) => effects.Any(e => e is DamageEffect damage && damage.mIsPreventable))
                .Instruction()
                .Effects(data => new PreventDamageEffect(amount, (DamageType[])Enum.GetValues(typeof(DamageType))));
        }

        /// <summary>
        /// When the trigger happens, place the counters and mark the card as loaded, which arms
        /// WhenCountersEmpty_Trash.
        /// </summary>
        protected void LoadCounters(EventTrigger trigger, int amount, CounterType counterType)
        {
            AddTriggeredAbility(trigger)
                .Instruction()
                .Effects(data => new RulesEffect[]
                {
                    new MoveCounterEffect(amount, counterType, null, data.SourceCard),
                    new StoreLocalDataEffect(data.SourceCard, LoadedKey(counterType), true)
                });
        }

        /// <summary>
        /// Once a loaded card has no counters of the type left, it is trashed.
        /// </summary>
        protected void WhenCountersEmpty_Trash(CounterType counterType)
        {
            Ability ability = CreateAbility(AbilityType.StaticTrigger)
                .TriggerCondition(data => data.SourceCard.IsInstalled()
                    && data.SourceCard.HasLocalData(LoadedKey(counterType))
                    && GetCounters(data.SourceCard, counterType) == 0)
                .Instruction()
                .Effects(data => new TrashEffect(data.SourceCard));
            mStateBasedTriggers.Add(ability);
        }

        private static string LoadedKey(CounterType counterType)
        {
            return "loaded_" + counterType;
        }

        private static int GetCounters(CardInstance card, CounterType counterType)
        {
            switch (counterType)
            {
                case CounterType.Virus:
                    return card.VirusCounters;
                case CounterType.Power:
                    return card.PowerCounters;
                case CounterType.Agenda:
                    return card.AgendaCounters;
                case CounterType.Advancement:
                    return card.AdvancementTokens;
                default:
                    return card.BadPublicity;
            }
        }

        #endregion
    }
}
