/*
 * Defines effects that change game rules for as long as they are in force. The abstract base
 * declares many virtual query hooks, and most of them return a neutral default: zero, null, true
 * for the Can… hooks or false for the Prohibit… hooks. Each subclass overrides only the one or two
 * hooks it affects. Every effect carries its Owner card, its source activation, the game state and
 * the timing engine. Convert clones an effect into a ConversionContext and remaps those
 * references, and subclasses can remap extra references through PostConvert. Most subclasses wrap
 * a function supplied when they are built: at query time they pack the argument together with
 * Owner, AbilityActivationSource and GameState into a nested PredicateData and return what the
 * function gives back.
 */
using System;
using System.Collections.Generic;

namespace Netrunner.Engine
{
    /// <summary>
    /// Pairs a set of subroutine abilities with a cap. Lists of these are the result type of
    /// GetMaxSubBreaksFromSet, which returns null in the base class and is not overridden by any
    /// class here.
    /// </summary>
    public class MaxSubBreaksFromSet
    {
        public List<Ability> SubsInSet;
        public int MaxToBreak;
    }
    /// <summary>
    /// Base for all rule-altering effects. A subclass inherits a harmless answer for every query it
    /// does not override, so adding a new effect type means overriding only the hooks it changes.
    /// </summary>
    public abstract class StateEffect
    {
        /// <summary>
        /// The card the effect belongs to. Fixed-value subclasses compare the queried card to it so
        /// the effect applies only to that card, and predicate-based subclasses pass it along as
        /// CardSource.
        /// </summary>
        public CardInstance Owner;
        public StaticAbility StaticAbilitySource;
        public RulesScope Scope;
        /// <summary>
        /// Replaced with the context's game state on Convert. Predicates read it when they are
        /// queried, not when the effect is built, so effects built without it must have it assigned
        /// before they are queried.
        /// </summary>
        public CGameState GameState;
        public TimingEngine TimingEngine;
        public AbilityActivation AbilityActivationSource;
        public Func<AbilityInvocationData, bool> StateBasedExpirationFunc;
        /// <summary>
        /// Defaults to -1. Convert's shallow clone copies the value, so a converted effect keeps
        /// the same ID as its original.
        /// </summary>
        public int StateID = -1;
        /// <summary>
        /// Produces a copy of the effect bound to the objects in a converted state. MemberwiseClone
        /// copies every field shallowly, so predicates, Scope, StaticAbilitySource and any list
        /// held by a subclass stay shared between the original and the copy unless they are
        /// remapped below.
        /// </summary>
        public StateEffect Convert(ConversionContext context)
        {
            StateEffect converted = (StateEffect)this.MemberwiseClone();
            // Records the original-to-copy mapping in the context, so other converted objects can
            // look up this copy.
            context.AddStateEffect(this, converted);

            // Owner and the source activation are translated through the context, so the copy
            // points at their counterparts in the converted state rather than at the original
            // objects.
            converted.Owner = context.GetCardInstance(Owner);
            converted.AbilityActivationSource = context.GetAbilityActivation(AbilityActivationSource);
            converted.GameState = context.GameState;
            converted.TimingEngine = context.TimingEngine;

            // Runs last, so an override sees the base fields already remapped.
            // GrantAbilityRulesState uses it to remap its Target, which the base does not know
            // about.
            PostConvert(converted, context);
            return converted;
        }

        /// <summary>
        /// Does nothing by default. Only subclasses holding additional card or activation
        /// references need to override it.
        /// </summary>
        protected virtual void PostConvert(StateEffect converted, ConversionContext context) { }

        // Modify Card Stats
        public virtual int GetStrengthModifier(CardInstance context) { return 0; }

        // Cost Modifiers

        public virtual int GetCostModifier(CardInstance context) { return 0; }
        /// <summary>
        /// Overload for modifying the cost of a specific ability on a card rather than the card's
        /// own cost. ModifyAbilityCostState overrides this one and ModifyCardCostState overrides
        /// the card overload.
        /// </summary>
        public virtual int GetCostModifier(Ability abilityToModify, CardInstance cardWithAbilityToModify) { return 0; }
        public virtual int GetTrashCostModifier(CardInstance context) { return 0; }
        public virtual int GetAdvanceCostModifier(CardInstance context) { return 0; }
        public virtual int GetDamageModifier(CardInstance context, DamageType type) { return 0; }
        public int LiterallyZero(CardInstance context) { return 0; }

        public virtual int GetMemoryCostModifier(CardInstance context) { return 0; }
        /// <summary>
        /// Unlike the other numeric hooks, this default returns the owning card's influence cost
        /// rather than zero, and it reads Owner.Info, so Owner must be set when it is called.
        /// </summary>
        public virtual int GetInfluenceModifier(CardInstance context) { return this.Owner.Info.InfluenceCost; }
        public virtual int GetMemoryModifier() { return 0; }
        public virtual int GetBaseLinkModifier() { return 0; }

        // Access Modifiers
        public virtual int GetAccessModifier(Server breachedServer) { return 0; }
        /// <summary>
        /// Zero here and null from GetTotalAccessMaximum both mean the effect places no limit on
        /// accesses. CannotAccessMoreThanState is the subclass that supplies a concrete maximum.
        /// </summary>
        public virtual int GetTotalAccessReduction() { return 0; }
        public virtual int? GetTotalAccessMaximum() { return null; }

        // Content
        public virtual int? GetDrawLimitThisTurn(PlayerSide player) { return null; }
        public virtual int GetBadPublicityModifier() { return 0; }
        public virtual int GetVirusCountersConsideredHosted() { return 0; }

        public virtual int GetClickModifier(PlayerSide side) { return 0; }
        public virtual int GetHandSizeModifier(PlayerSide side) { return 0; }
        public virtual int GetStartingHandSizeModifier(PlayerSide side) { return 0; }
        public virtual int GetWinningTotalModifier(PlayerSide side) { return 0; }
        public virtual int GetAgendaPointModifier(CardInstance context) { return 0; }
        /// <summary>
        /// Null means the effect does not fix the agenda's point value. A non-null result is a
        /// replacement value, unlike GetAgendaPointModifier, which returns an amount to add.
        /// </summary>
        public virtual int? GetAgendaPointSetValue(CardInstance context, PlayerSide side) { return null; }

        /// <summary>
        /// Pairs with GetMemoryModifier: None is the default, and MemoryModifierState keeps None
        /// unless a subtype is passed.
        /// </summary>
        public virtual Subtype GetMemoryModifierSubtype() { return Subtype.None; }
        /// <summary>
        /// Null from these list hooks means the effect adds nothing. AddAdditionalCostState returns
        /// an empty list instead of null when it has nothing to add.
        /// </summary>
        public virtual List<AdditionalCost> GetAdditionalCostModifier(CardInstance context, Server server) { return null; }
        public virtual List<Subtype> GetAdditionalSubtypesModifier(CardInstance context) { return null; }
        public virtual List<Ability> GetGrantedPaidAbilities(CardInstance candidate) { return null; }
        public virtual List<Ability> GetGrantedTriggeredAbilities(CardInstance candidate) { return null; }
        public virtual bool CardCostsZeroInfluence(CardInstance ci) { return false; }
        public virtual bool IsDeckLegal(PlayerSide playerside) { return true; }
        public virtual bool IsRunnerTagged() { return false; }
        public virtual bool CanRun(Server targetServer) { return true; }
        public virtual bool ProhibitRez(CardInstance context) { return false; }
        public virtual bool CanSpendAmountOfCredits(PlayerSide side, int amount) { return true; }
        public virtual bool CanSteal(CardInstance context) { return true; }
        public virtual bool ProhibitTrash(CardInstance context) { return false; }
        public virtual bool ProhibitScore(CardInstance context) { return false; }
        public virtual bool CanJackOut() { return true; }
        public virtual bool ProhibitSubroutineBreak(CardInstance ice, CardInstance icebreaker, Ability subroutineToBreak) { return false; }
        public virtual bool ProhibitBypass(CardInstance context) { return false; }
        public virtual bool CanAccess(CardInstance context) { return true; }
        public virtual bool CanClickToAdvance() { return true; }

        public virtual bool IsTrashingExplicitlyAllowed(CardInstance context) { return false; }
        public virtual bool ProhibitInstallToServer(CardInstance context, Server target) { return false; }
        public virtual bool PreventAllDamage(DamageType type) { return false; }
        public virtual bool StrengthCannotBeLowered(CardInstance context) { return false; }
        public virtual bool CountMemoryCost(CardInstance context) { return true; }
        public virtual bool IgnoreAgendaAssetRestriction() { return false; }

        public virtual bool IgnoreAllAdditionalCosts(CardInstance context) { return false; }
        public virtual bool IsAdvancingExplicitlyAllowed(CardInstance cardToAdvance) { return false; }

        public virtual bool LosesAllAbilities(CardInstance candidate) { return false; }
        public virtual bool IsAbilityActivationProhibited(PlayerSide playerSide, CardInstance desiredCard, Ability desiredAbility) { return false; }

        /// <summary>
        /// These three default to false: an effect enables an alternative way to pay only by
        /// overriding one of them.
        /// </summary>
        public virtual bool CanPayForExpenditure_Card(SpendingType type, CardInstance target, Ability ability) { return false; }
        public virtual bool CanPayForExpenditure_Ability(SpendingType type, Ability ability) { return false; }
        public virtual bool CanPayForExpenditure_TypeOnly(SpendingType type) { return false; }

        public virtual bool AllowRez(CardInstance cardToRez) { return false; }

        public virtual bool CanRunBeDeclaredSuccessful(Run run) { return true; }
        /// <summary>
        /// PlayerSide.None means the effect does not change which player makes the choice.
        /// </summary>
        public virtual PlayerSide GetPlayerToChooseOverride() { return PlayerSide.None; }

        /// <summary>
        /// Null means the set of accessible cards in HQ is left as normal.
        /// </summary>
        public virtual HashSet<CardInstance> GetAccessibleHQCardsOverride() { return null; }

        public virtual List<MaxSubBreaksFromSet> GetMaxSubBreaksFromSet(CardInstance ice) { return null; }

        public virtual Ability GetReplacementSubroutine(Ability ability) { return null; }

        public virtual bool IsRevealed(CardInstance card) { return false; }
    }


    /// <summary>
    /// Adds a fixed strength bonus to its Owner only. For example, a modifier of 2 yields 2 when
    /// queried for Owner and 0 for any other card.
    /// </summary>
    public class StrengthModifierState : StateEffect
    {
        public int Modifier { get; private set; }
        public StrengthModifierState(int modifier)
        {
            Modifier = modifier;
        }

        public override int GetStrengthModifier(CardInstance context)
        {
            if (context != Owner) { return 0; }
            return Modifier;
        }
    }

    public class SubtypeModiferState : StateEffect
    {
        /// <summary>
        /// Chains to the list constructor. mSubtypes is created by its field initializer before
        /// that constructor's body runs, so AddRange always has a list to fill.
        /// </summary>
        public SubtypeModiferState(Subtype subtype) : this(new List<Subtype>() { subtype } ) { }
        private List<Subtype> mSubtypes = new List<Subtype>();
        public SubtypeModiferState(List<Subtype> subtypes)
        {
            // Copies the elements, so later changes to the caller's list do not alter the effect.
            // Convert's shallow clone does share this list between an original and its copy.
            this.mSubtypes.AddRange(subtypes);
        }

        public override List<Subtype> GetAdditionalSubtypesModifier(CardInstance context)
        {
            if (context != this.Owner) { return null; }
            // Returns the internal list itself, not a copy, and returns null for any card other
            // than Owner.
            return mSubtypes;
        }
    }

    /// <summary>
    /// Changes memory by a fixed amount regardless of which card is being considered. The subtype
    /// is exposed separately so the amount can be tied to a subtype.
    /// </summary>
    public class MemoryModifierState : StateEffect
    {
        private int mModifier;
        private Subtype mSubtype;
        public MemoryModifierState(int modifier) : this(modifier, Subtype.None) { }
        public MemoryModifierState(int modifier, Subtype subtype)
        {
            mModifier = modifier;
            mSubtype = subtype;
        }
        public override int GetMemoryModifier()
        {
            return mModifier;
        }
        public override Subtype GetMemoryModifierSubtype()
        {
            return mSubtype;
        }
    }

    public class BaseLinkModifierStateEffect : StateEffect
    {
        private int mModifier;
        public BaseLinkModifierStateEffect(int modifier)
        {
            mModifier = modifier;
        }
        public override int GetBaseLinkModifier()
        {
            return mModifier;
        }
    }

    /// <summary>
    /// Changes clicks for one side only. For example, with modifier 1 stored for one side, querying
    /// that side returns 1 and querying the other side returns 0.
    /// </summary>
    public class ClickModifierStateEffect : StateEffect
    {
        private int mModifier;
        private PlayerSide mSide;
        public ClickModifierStateEffect(int modifier, PlayerSide side)
        {
            mModifier = modifier;
            mSide = side;
        }

        public override int GetClickModifier(PlayerSide side)
        {
            if (side != mSide) { return 0; }
            return mModifier;
        }
    }

    /// <summary>
    /// Works in one of two modes depending on the constructor used: a fixed amount for a stored
    /// side, or a function computed at query time.
    /// </summary>
    public class HandSizeModifierStateEffect : StateEffect
    {
        public class PredicateData
        {
            public PlayerSide SideToModify;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }
        /// <summary>
        /// Set only by the function constructor. When it is set, mModifier and mSide keep their
        /// defaults and are ignored.
        /// </summary>
        private Func<PredicateData, int> mModifierFunc;
        private int mModifier;
        private PlayerSide mSide;
        public HandSizeModifierStateEffect(int modifier, PlayerSide side)
        {
            mModifier = modifier;
            mSide = side;
        }
        public HandSizeModifierStateEffect(Func<PredicateData, int> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        public override int GetHandSizeModifier(PlayerSide side)
        {
            // Function mode takes precedence, and no side filter is applied in it. The function
            // receives the side in SideToModify and must return 0 itself for sides it does not
            // affect.
            if (mModifierFunc != null)
            {
                var data = new PredicateData() { SideToModify = side, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState};
                return mModifierFunc(data);
            }
            else
            {
                if (side != mSide) { return 0; }
                return mModifier;
            }
        }
    }

    /// <summary>
    /// Computes a change to the agenda-point total needed to win, always through the supplied
    /// function. The side being asked about is passed so the function can limit the change to one
    /// player.
    /// </summary>
    public class ModifyWinningAgendaPointAmountState : StateEffect
    {
        public class PredicateData
        {
            public PlayerSide SideToModify;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }
        private Func<PredicateData, int> mModifierFunc;
        public ModifyWinningAgendaPointAmountState(Func<PredicateData, int> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        public override int GetWinningTotalModifier(PlayerSide playerSide)
        {
            var data = new PredicateData() { SideToModify = playerSide, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mModifierFunc(data);
        }
    }

    /// <summary>
    /// Gives the Owner strength equal to its current advancement tokens. The tokens are read on
    /// every query, so the bonus follows them: with 3 tokens Owner gets +3, and any other card gets
    /// 0.
    /// </summary>
    public class StrengthPerAdvancementState : StateEffect
    {
        public override int GetStrengthModifier(CardInstance context)
        {
            if (Owner != context) { return 0; }
            return Owner.AdvancementTokens;
        }
    }

    public class CannotAccessMoreThanState : StateEffect
    {
        /// <summary>
        /// Nullable to match the hook's return type. The only constructor takes a plain int, so
        /// this class never returns null.
        /// </summary>
        private int? mLimit;
        public CannotAccessMoreThanState(int limit)
        {
            mLimit = limit;
        }
        public override int? GetTotalAccessMaximum()
        {
            return mLimit;
        }
    }


    /// <summary>
    /// Blocks runs on every server: the target is ignored and the answer is always false while the
    /// effect is in force.
    /// </summary>
    public class CannotRunState : StateEffect
    {
        public override bool CanRun(Server targetServer)
        {
            return false;
        }
    }

    /// <summary>
    /// Unconditional, like the other Cannot…State classes that take no predicate.
    /// </summary>
    public class CannotJackOutState : StateEffect
    {
        public override bool CanJackOut()
        {
            return false;
        }
    }

    public class CannotAdvanceCardsState : StateEffect
    {
        public override bool CanClickToAdvance()
        {
            return false;
        }
    }

    /// <summary>
    /// Has two modes. The parameterless constructor leaves the predicate null, which blocks scoring
    /// for every card. The other constructor makes the prohibition depend on the card being scored.
    /// </summary>
    public class CannotScoreAgendasState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToScore;
            public AbilityActivation AbilityActivationSource;
            public CGameState GameState;
        }
        /// <summary>
        /// A public field, so it can be replaced after construction. A null value means a blanket
        /// prohibition.
        /// </summary>
        public Func<PredicateData, bool> mProhibitPredicate;

        public CannotScoreAgendasState()
        {

        }
        public CannotScoreAgendasState(Func<PredicateData, bool> prohibitPredicate)
        {
            mProhibitPredicate = prohibitPredicate;
        }

        public override bool ProhibitScore(CardInstance cardToScore)
        {
            // With no predicate, every card is prohibited from being scored.
            if (mProhibitPredicate == null)
            { 
                return true;
            }

            var pData = new PredicateData()
            {
                CardToScore = cardToScore,
                AbilityActivationSource = AbilityActivationSource,
                GameState = GameState
            };

            return mProhibitPredicate(pData);
        }
    }

    public class CannotAccessState : StateEffect
    {
        public override bool CanAccess(CardInstance context)
        {
            return false;
        }
    }

    /// <summary>
    /// The predicate answers "is stealing prohibited", and CanSteal negates it, because the hook
    /// asks the opposite question. A predicate returning true for a card therefore makes CanSteal
    /// return false for it.
    /// </summary>
    public class CannotStealState : StateEffect
    {
        public class PredicateData
        {
            /// <summary>
            /// Carries only the card and the activation, with no GameState or Owner, so a predicate
            /// that needs those must capture them itself.
            /// </summary>
            public CardInstance CardToSteal;
            public AbilityActivation AbilityActivationSource;
        }

        public Func<PredicateData, bool> mProhibitPredicate;
        public CannotStealState(Func<PredicateData, bool> prohibitPredicate)
        {
            mProhibitPredicate = prohibitPredicate;
        }

        public override bool CanSteal(CardInstance cardToSteal)
        {
            PredicateData data = new PredicateData() { CardToSteal = cardToSteal, AbilityActivationSource = AbilityActivationSource };
            return !mProhibitPredicate(data);
        }
    }

    /// <summary>
    /// A predicate returning true prohibits trashing the given card. The owning card is passed as
    /// CardSource so the predicate can exempt or target cards relative to it.
    /// </summary>
    public class CannotTrashState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToTrash;
            public AbilityActivation AbilityActivationSource;
            public CardInstance CardSource;
        }

        public Func<PredicateData, bool> mProhibitPredicate;
        public CannotTrashState(Func<PredicateData, bool> prohibitPredicate)
        {
            mProhibitPredicate = prohibitPredicate;
        }

        public override bool ProhibitTrash(CardInstance cardToTrash)
        {
            var pData = new PredicateData() { CardToTrash = cardToTrash, AbilityActivationSource = AbilityActivationSource, CardSource = this.Owner };
            return mProhibitPredicate(pData);
        }
    }

    /// <summary>
    /// The predicate receives only the request (side, card, ability) and none of the effect's own
    /// context, so any condition on Owner or the game state must be captured when it is built.
    /// </summary>
    public class CannotUseAbilityState : StateEffect
    {
        public class PredicateData
        {
            public PlayerSide PlayerSide;
            public CardInstance DesiredCard;
            public Ability DesiredAbility;
        }

        public Func<PredicateData, bool> mProhibitPredicate;
        public CannotUseAbilityState(Func<PredicateData, bool> prohibitPredicate)
        {
            mProhibitPredicate = prohibitPredicate;
        }

        public override bool IsAbilityActivationProhibited(PlayerSide playerSide, CardInstance desiredCard, Ability desiredAbility)
        {
            var pData = new PredicateData() { PlayerSide = playerSide, DesiredCard = desiredCard, DesiredAbility = desiredAbility };
            return mProhibitPredicate(pData);
        }
    }

    /// <summary>
    /// Takes the queried card directly instead of a PredicateData. A true result means every
    /// additional cost for that card is ignored.
    /// </summary>
    public class IgnoreAllAdditionalCostsState : StateEffect
    {
        public Func<CardInstance, bool> mIgnorePredicate;
        public IgnoreAllAdditionalCostsState(Func<CardInstance, bool> ignorePredicate)
        {
            mIgnorePredicate = ignorePredicate;
        }

        public override bool IgnoreAllAdditionalCosts(CardInstance card)
        {
            return mIgnorePredicate(card);
        }
    }

    /// <summary>
    /// Cancels the Owner's memory cost while total base link is 2 or more. For example, with
    /// MemoryCost 1 and total link 2 it returns -1, giving a net cost of 0; with link 1 it returns
    /// 0.
    /// </summary>
    public class CloudICEBreakerState : StateEffect
    {
        /// <summary>
        /// Sets Owner in the constructor. GameState is not set here, so it must be assigned before
        /// GetMemoryCostModifier is called.
        /// </summary>
        public CloudICEBreakerState(CardInstance owner)
        {
            Owner = owner;
        }
        public override int GetMemoryCostModifier(CardInstance context)
        {
            if (Owner != context || GameState.GetTotalBaseLink() < 2) { return 0; }

            return -Owner.Info.MemoryCost;
        }
    }

    /// <summary>
    /// Adds points to the Owner only while it sits in the runner's score pile. For example, with
    /// points set to 1, Owner in that pile yields 1; Owner elsewhere, or any other card, yields 0.
    /// </summary>
    public class WorthPointsInRunnerScoreAreaState : StateEffect
    {
        private int mPoints;
        public WorthPointsInRunnerScoreAreaState(int points)
        {
            mPoints = points;
        }

        public override int GetAgendaPointModifier(CardInstance context)
        {
            if (context != Owner || context.Zone != CardInstanceZoneType.RunnerScorePile) { return 0; }

            return mPoints;
        }
    }

    /// <summary>
    /// Runs the function for every queried card, not just Owner, unlike SubtypeModiferState, which
    /// filters to its Owner. The function decides which cards gain subtypes and returns null or a
    /// list.
    /// </summary>
    public class ModifyCardSubtypeState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToModify;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        public Func<PredicateData, List<Subtype>> mModifierFunc;
        public ModifyCardSubtypeState(Func<PredicateData, List<Subtype>> modifierFunc, CardInstance owner)
        {
            Owner = owner;
            mModifierFunc = modifierFunc;
        }

        public override List<Subtype> GetAdditionalSubtypesModifier(CardInstance context)
        {
            PredicateData data = new PredicateData() { CardToModify = context, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mModifierFunc(data);
        }
    }

    /// <summary>
    /// Grants one ability to cards accepted by Condition. The ability's type routes it: Paid
    /// abilities come back only through the paid hook and Triggered abilities only through the
    /// triggered hook. Any other type yields null from both.
    /// </summary>
    internal class GrantAbilityRulesState : StateEffect
    {
        // For converter
        protected override void PostConvert(StateEffect converted, ConversionContext context)
        {
            // Target is not a base field, so without this step the copy made by Convert would
            // still point at the original card.
            var typed = (GrantAbilityRulesState)converted;
            typed.Target = context.GetCardInstance(Target);
        }



        public Ability Ability;
        public CardInstance Target;
        public class PredicateData
        {
            public CardInstance Candidate;
            public CardInstance CardSource;
            public CardInstance Target;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }
        /// <summary>
        /// Optional. When null, the ability is granted to every candidate that is queried.
        /// </summary>
        public Func<PredicateData, bool> Condition;
        public GrantAbilityRulesState(Ability ability, CardInstance target, Func<PredicateData, bool> condition)
        {
            Ability = ability;
            Target = target;
            Condition = condition;
        }


        public override List<Ability> GetGrantedPaidAbilities(CardInstance candidate)
        {
            if (Ability.AbilityType == AbilityType.Paid)
            {
                return GetGrantedAbilities(candidate);
            }
            return null;
        }

        public override List<Ability> GetGrantedTriggeredAbilities(CardInstance candidate)
        {
            if (Ability.AbilityType == AbilityType.Triggered)
            {
                return this.GetGrantedAbilities(candidate);
            }
            return null;
        }

        private List<Ability> GetGrantedAbilities(CardInstance candidate)
        {
            PredicateData data = new PredicateData()
            {
                Candidate = candidate,
                CardSource = Owner,
                SourceAbility = AbilityActivationSource,
                GameState = GameState,
                Target = Target
            };

            // A non-null Condition that returns false withholds the grant. Null skips the check.
            if (Condition != null && !Condition(data))
            {
                return null;
            }

            // A new list is built on every call, but it holds the same Ability object each time.
            return new List<Ability>() { this.Ability };
        }
    }

    // "Each program loses all abilities and has its name, text box, keywords and subtypes retained."
    public class LoseAllAbilitiesState : StateEffect
    {
        /// <summary>
        /// Unlike most PredicateData types here, this one includes the TimingEngine, so the
        /// condition can depend on timing state.
        /// </summary>
        public class PredicateData
        {
            public CardInstance Candidate;
            public CGameState GameState;
            public TimingEngine TimingEngine;
            public CardInstance CardSource;
        }

        public Func<PredicateData, bool> mCondition;

        public LoseAllAbilitiesState(Func<PredicateData, bool> condition)
        {
            mCondition = condition;
        }

        /// <summary>
        /// The condition alone decides. There is no Owner filter, so it is evaluated for every
        /// candidate card that is queried.
        /// </summary>
        public override bool LosesAllAbilities(CardInstance candidate)
        {
            PredicateData data = new PredicateData() { Candidate = candidate, GameState = GameState, TimingEngine = TimingEngine, CardSource = Owner };
            return mCondition(data);
        }
    }

    /// <summary>
    /// Changes a card's own cost through the function. The result is added as a modifier, so
    /// negative values make a card cheaper.
    /// </summary>
    public class ModifyCardCostState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToModify;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
            public TimingEngine TimingEngine;
        }

        private Func<PredicateData, int> mModifierFunc;
        public ModifyCardCostState(Func<PredicateData, int> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        public override int GetCostModifier(CardInstance context)
        {
            PredicateData data = new PredicateData() { CardToModify = context, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState, TimingEngine = TimingEngine };
            return mModifierFunc(data);
        }
    }

    /// <summary>
    /// Adds at most one additional cost per query, chosen by the function from the card and the
    /// target server.
    /// </summary>
    public class AddAdditionalCostState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToModify;
            public Server Server;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
            public TimingEngine TimingEngine;
        }

        private Func<PredicateData, AdditionalCost> mModifierFunc;
        public AddAdditionalCostState(Func<PredicateData, AdditionalCost> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        public override List<AdditionalCost> GetAdditionalCostModifier(CardInstance context, Server server)
        {
            PredicateData data = new PredicateData() { CardToModify = context, Server = server, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState, TimingEngine = TimingEngine };
            AdditionalCost outCost = mModifierFunc(data);
            // A null cost from the function becomes an empty list rather than null, so this effect
            // never returns the base class's null.
            if (outCost != null)
            {
                return new List<AdditionalCost>() { outCost };
            }
            return new List<AdditionalCost>();
        }
    }

    /// <summary>
    /// A true result explicitly allows advancing the given card, which the base class never does.
    /// </summary>
    public class CanBeAdvancedState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToAdvance;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        private Func<PredicateData, bool> mModifierFunc;
        public CanBeAdvancedState(Func<PredicateData, bool> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        public override bool IsAdvancingExplicitlyAllowed(CardInstance cardToAdvance)
        {
            PredicateData data = new PredicateData() { CardToAdvance = cardToAdvance, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mModifierFunc(data);
        }
    }

    /// <summary>
    /// Explicitly allows trashing when the function returns true. The card being queried is passed
    /// in the CardToAdvance field.
    /// </summary>
    public class ExplicitlyAllowTrashState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToAdvance;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        private Func<PredicateData, bool> mAllowFunc;
        public ExplicitlyAllowTrashState(Func<PredicateData, bool> allowFunc)
        {
            mAllowFunc = allowFunc;
        }

        public override bool IsTrashingExplicitlyAllowed(CardInstance cardToTrash)
        {
            PredicateData data = new PredicateData() { CardToAdvance = cardToTrash, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mAllowFunc(data);
        }
    }

    /// <summary>
    /// Overrides the ability-cost overload, not the card-cost one, so it affects only costs asked
    /// about per ability.
    /// </summary>
    public class ModifyAbilityCostState : StateEffect
    {
        public class PredicateData
        {
            public Ability AbilityToModify;
            public CardInstance CardSource;
            public CardInstance CardWithAbilityToModify;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        private Func<PredicateData, int> mModifierFunc;
        public ModifyAbilityCostState(Func<PredicateData, int> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        public override int GetCostModifier(Ability abilityToModify, CardInstance cardWithAbilityToModify)
        {
            PredicateData data = new PredicateData() { AbilityToModify = abilityToModify, CardSource = Owner, CardWithAbilityToModify = cardWithAbilityToModify, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mModifierFunc(data);
        }
    }

    public class ModifyAccessAmountState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
            public Server BreachedServer;
        }

        private Func<PredicateData, int> mModifierFunc;
        public ModifyAccessAmountState(Func<PredicateData, int> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        // Makes sense to have some helper functions, since this is a pretty common set of logic.
        public static ModifyAccessAmountState AgainstHQ(int amount)
        {
            // For example, AgainstHQ(1) adds one access when the breached server is HQ and 0 for
            // any other server. The amount is captured by the lambda.
            return new ModifyAccessAmountState(pData => pData.BreachedServer is HQ ? amount : 0);
        }

        public static ModifyAccessAmountState AgainstRnD(int amount)
        {
            return new ModifyAccessAmountState(pData => pData.BreachedServer is RnD ? amount : 0);
        }
        public static ModifyAccessAmountState AgainstHQOrRnD(int amount)
        {
            // Matches either server type. For example, AgainstHQOrRnD(2) yields 2 for HQ or R&D
            // and 0 for any other server.
            return new ModifyAccessAmountState(pData => pData.BreachedServer is HQ || pData.BreachedServer is RnD ? amount : 0);
        }

        // Worm, informant.
        public override int GetAccessModifier(Server breachedServer)
        {
            // The breached server is passed through so the function can choose which servers it
            // affects.
            PredicateData data = new PredicateData() { CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState, BreachedServer = breachedServer };
            return mModifierFunc(data);
        }
    }

    /// <summary>
    /// Unlike StrengthModifierState, the function is asked about every card, so it must return 0
    /// for cards it does not modify.
    /// </summary>
    public class ModifyCardStrengthState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToModify;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        private Func<PredicateData, int> mModifierFunc;
        public ModifyCardStrengthState(Func<PredicateData, int> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        public override int GetStrengthModifier(CardInstance context)
        {
            PredicateData data = new PredicateData() { CardToModify = context, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mModifierFunc(data);
        }
    }

    /// <summary>
    /// The function returns an amount added to the queried card's trash cost, and it is consulted
    /// for every card.
    /// </summary>
    public class ModifyTrashCostState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToModify;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        private Func<PredicateData, int> mModifierFunc;
        public ModifyTrashCostState(Func<PredicateData, int> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        public override int GetTrashCostModifier(CardInstance context)
        {
            PredicateData data = new PredicateData() { CardToModify = context, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mModifierFunc(data);
        }
    }

    /// <summary>
    /// A true result forbids bypassing the given card.
    /// </summary>
    public class ProhibitBypassState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToModify;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        private Func<PredicateData, bool> mProhibitFumc;
        public ProhibitBypassState(Func<PredicateData, bool> modifierFunc)
        {
            mProhibitFumc = modifierFunc;
        }

        public override bool ProhibitBypass(CardInstance context)
        {
            PredicateData data = new PredicateData() { CardToModify = context, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mProhibitFumc(data);
        }
    }

    /// <summary>
    /// Requires a function, unlike CannotScoreAgendasState, and also passes the owning card as
    /// CardSource.
    /// </summary>
    public class ProhibitScoreState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToScore;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        private Func<PredicateData, bool> mProhibitFunc;
        public ProhibitScoreState(Func<PredicateData, bool> prohibitFunc)
        {
            mProhibitFunc = prohibitFunc;
        }

        public override bool ProhibitScore(CardInstance context)
        {
            PredicateData data = new PredicateData() { CardToScore = context, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mProhibitFunc(data);
        }
    }

    /// <summary>
    /// The function returns null when it does not fix the value. The side argument of the hook is
    /// not passed to it.
    /// </summary>
    public class SetAgendaPointState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToModify;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        private Func<PredicateData, int?> mModifierFunc;
        public SetAgendaPointState(Func<PredicateData, int?> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        public override int? GetAgendaPointSetValue(CardInstance context, PlayerSide side)
        {
            PredicateData data = new PredicateData() { CardToModify = context, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState };
            return mModifierFunc(data);
        }
    }

    /// <summary>
    /// The function's result is added to the agenda's points for any queried card. There is no
    /// score-pile check, unlike WorthPointsInRunnerScoreAreaState.
    /// </summary>
    public class ModifyAgendaPointState : StateEffect
    {
        public class PredicateData
        {
            public CardInstance CardToModify;
            public CardInstance CardSource;
            public AbilityActivation SourceAbility;
            public CGameState GameState;
        }

        private Func<PredicateData, int> mModifierFunc;
        public ModifyAgendaPointState(Func<PredicateData, int> modifierFunc)
        {
            mModifierFunc = modifierFunc;
        }

        public override int GetAgendaPointModifier(CardInstance context)
        {
            PredicateData data = new PredicateData() { CardToModify = context, CardSource = Owner, SourceAbility = AbilityActivationSource, GameState = GameState};
            return mModifierFunc(data);
        }
    }
}
