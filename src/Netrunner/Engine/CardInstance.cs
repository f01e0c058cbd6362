/*
 * Models one card in play: its printed data, the rules object for its current face, its counters,
 * zone, server and host links, and a store of named values kept on the card. Most Final getters
 * start from the printed value in Info and fold in every state effect the game state returns, so
 * their results follow effects as they come and go. SetZone and SetCardState both recompute
 * whether the card is active, which keeps the game state's active-card list in step and marks
 * state effects dirty. Convert rebuilds the card inside another game state through a
 * ConversionContext, which maps cards, servers, effects and stored data to their counterparts
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Netrunner.Engine
{
    [System.Diagnostics.DebuggerDisplay("Name={Info.Title}")]
    public class CardInstance
    {
        /// <summary>
        /// Owning timing engine and game state. Convert swaps both for those of the context, and
        /// nearly every query below reads effects, zones or run state from them.
        /// </summary>
        private TimingEngine mTimingEngine;
        private CGameState mGameState;

        /// <summary>
        /// The flip side's rules are given this same object by the constructor, so changes here
        /// show on both faces.
        /// </summary>
        public CardInfo Info;

        //This points to the rules class of the current face its in, whether printed or flipped. Always drawn from this class
        //Instead of rules to call cardRules.
        //This is not written into remote saves, for remote saves just store the class name.
        public CardRules CardRules;

        //If this is a dual faceted card this holds the reference to the rules class of the non current instance it can change into.
        //Something calling flip cardinstance, will swap these two around.
        public CardRules FlipSideRules;

        /// <summary>
        /// Toggled by each FlipDualFaceCard call, so it is true after an odd number of flips.
        /// </summary>
        public bool Flipped { get { return mFlipped; } }

        /// <summary>
        /// Written only through SetCardState so that activity is recomputed on every change.
        /// </summary>
        private CardState mCardState;
        public CardState CardState { get { return mCardState; } }
        /// <summary>
        /// Set at construction and carried over unchanged by Convert.
        /// </summary>
        public int InstanceID { get; private set; }

        public ushort CardSpecificIndex { get; private set; }

        private bool mFlipped = false;

        /// <summary>
        /// Plain totals that callers change directly. This class puts no bounds on them, and
        /// Convert copies each by value.
        /// </summary>
        public int VirusCounters;
        public int PowerCounters;
        public int AgendaCounters;
        public int AdvancementTokens;
        public int Credits;
        public int BadPublicity;

        public bool Loaded;

        /// <summary>
        /// Written only through SetZone, which recomputes activity. LastZone below is not touched
        /// by SetZone.
        /// </summary>
        private CardInstanceZoneType mZone;

        public CardInstanceZoneType Zone { get { return mZone; } }

        public CardInstanceZoneType LastZone;

        public CardInstance HostParent;
        /// <summary>
        /// Builds this card's counterpart in the context's game state. The copy is added to
        /// AllCardInstances and registered with the context before any reference is mapped, so it
        /// is already registered when the later GetCardInstance calls run. Counters, state, zone
        /// and flags are copied by value. The subroutine lists and local storage get new
        /// containers, and each stored value is passed through context.GetStoredData. The active
        /// flag is copied directly rather than recomputed, so ActiveCardInstances in the target
        /// state is not updated here.
        /// </summary>
        public CardInstance Convert(ConversionContext context)
        {
            CardInstance convert = new CardInstance();

            //Convert everything it needs to convert.
            convert.mTimingEngine = context.TimingEngine;
            convert.mGameState = context.GameState;
            convert.InstanceID = InstanceID;
            convert.CardSpecificIndex = CardSpecificIndex;

            convert.Info = Info;
            convert.CardRules = CardRules;
            convert.FlipSideRules = FlipSideRules;
            // This mirrors the registration that the public constructor performs.
            context.GameState.AllCardInstances.Add(convert);

            context.AddCardInstance(convert);

            convert.InstanceID = InstanceID;
            convert.mCardState = mCardState;
            convert.mFlipped = mFlipped;
            convert.VirusCounters = VirusCounters;
            convert.PowerCounters = PowerCounters;
            convert.AgendaCounters = AgendaCounters;
            convert.AdvancementTokens = AdvancementTokens;
            convert.Credits = Credits;
            convert.BadPublicity = BadPublicity;
            convert.Loaded = Loaded;
            convert.mActive = mActive;
            convert.mZone = mZone;
            convert.LastZone = LastZone;

            // ToList gives the copy its own lists, so later grants on one card do not appear on
            // the other. The Ability objects inside are the same references.
            convert.VariableSubroutines = VariableSubroutines.ToList();
            convert.AddedSubroutines = AddedSubroutines.ToList();

            // Each entry is rebuilt, so changing Duration or Data on one card leaves the other's
            // entry alone.
            convert.mLocalStorage = mLocalStorage.ToDictionary(kvp => kvp.Key, kvp => new LocalStorageEntry
            {
                Data = context.GetStoredData(kvp.Value.Data),
                Duration = kvp.Value.Duration
            });

            //Convert following related references.
            convert.HostParent = context.GetCardInstance(HostParent);
            // Hosted children, effects, servers and version links are all mapped through the
            // context rather than shared with the source game state.
            convert.HostChildren = context.GetCardInstanceList(HostChildren);
            convert.StateEffects = context.GetStateEffectList(StateEffects);
            convert.Server = context.GetServer<Server>(Server);
            convert.LastServer = context.GetServer<Server>(LastServer);
            convert.NewVersion = context.GetCardInstance(NewVersion);
            convert.OldVersion = context.GetCardInstance(OldVersion);

            return convert;
        }
        /// <summary>
        /// GetFinalSubroutines appends these to the printed subroutines, with variable ones first
        /// and added ones after. GrantSubroutine_New fills AddedSubroutines.
        /// </summary>
        public List<Ability> VariableSubroutines = new List<Ability>();
        public List<Ability> AddedSubroutines = new List<Ability>();

        /// <summary>
        /// Named values kept on this card. Each entry carries a RulesScope, and
        /// RemoveScopedLocalData drops every entry with a matching scope.
        /// </summary>
        private Dictionary<string, LocalStorageEntry> mLocalStorage = new Dictionary<string, LocalStorageEntry>();
        public List<StateEffect> StateEffects = new List<StateEffect>();
        public List<CardInstance> HostChildren = new List<CardInstance>();

        /// <summary>
        /// Called only by Convert, which fills every field itself and so skips rules instantiation.
        /// </summary>
        private CardInstance()
        {

        }

        /// <summary>
        /// Adds itself to gameState.AllCardInstances before anything else. If info has no rules
        /// class it logs an error and uses the plain CardRules, the rules of a card with no text.
        /// </summary>
        public CardInstance(CardInfo info, TimingEngine rules, CGameState gameState, int instanceID, ushort index)
        {
            mTimingEngine = rules;
            mGameState = gameState;
            InstanceID = instanceID;
            CardSpecificIndex = index;

            Info = info;

            // The card is registered before its rules exist, so it is already in AllCardInstances
            // when SpawnStaticAbilityEffects(this) runs below.
            gameState.AllCardInstances.Add(this);

            // A missing rules class is logged but not fatal. The card falls back to the base
            // CardRules type.
            if (info.RulesClass == null)
            {
                Debug.LogError("No custom class for " + info.Title);
            }

            //Instantiate this card rules:
            CardRules instantiated = null;
            // The chosen type must derive from CardRules and have a parameterless constructor, or
            // the setup below cannot proceed.
            instantiated = Activator.CreateInstance(info.RulesClass ?? typeof(CardRules)) as CardRules;

            //Setup the rules:
            instantiated.IdGenerator = mGameState.IdGenerator;
            // The order is fixed: IdGenerator and Info are set before OnInstantiate, the layout is
            // validated next, and static effects are spawned last.
            instantiated.Info = info;
            instantiated.OnInstantiate();
            instantiated.ValidateAbilityLayout();
            instantiated.SpawnStaticAbilityEffects(this);

            //If this is a flip card, instantiate the flip side also:
            if (instantiated.FlipSideRules != null)
            {
                // FlipSideRules is read after OnInstantiate has run, so a flip side that
                // OnInstantiate creates still receives the same setup.
                instantiated.FlipSideRules.IdGenerator = mGameState.IdGenerator;
                instantiated.FlipSideRules.Info = info; //It will share the Info of the current one. DO NOT modify Info on instances.
                instantiated.FlipSideRules.OnInstantiate();
                instantiated.FlipSideRules.ValidateAbilityLayout();
                // Both faces spawn their static ability effects for this card at construction, not
                // only the face that is showing.
                instantiated.FlipSideRules.SpawnStaticAbilityEffects(this);
            }

            CardRules = instantiated;
            FlipSideRules = instantiated.FlipSideRules;
        }

        /// <summary>
        /// The card state can count toward activity, so RecalcActive must run on every change.
        /// </summary>
        public void SetCardState(CardState newState)
        {
            mCardState = newState;
            RecalcActive();
        }

        /// <summary>
        /// Swaps the two rule objects, so two calls restore the original face, and Flipped toggles
        /// in step. Activity and zone are not recomputed here.
        /// </summary>
        public void FlipDualFaceCard()
        {
            CardRules temp = FlipSideRules;
            //Should never be null:
            FlipSideRules = CardRules;
            CardRules = temp;

            mFlipped = !mFlipped;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so edits made by the caller change this
        /// card's storage.
        /// </summary>
        public Dictionary<string, LocalStorageEntry> GetLocalStorage_DEBUG()
        {
            return mLocalStorage;
        }

        /// <summary>
        /// An existing key is overwritten, including its scope. The default scope None is only
        /// removed by RemoveScopedLocalData(RulesScope.None).
        /// </summary>
        public void StoreLocalData(string variableName, object data, RulesScope duration = RulesScope.None)
        {
            LocalStorageEntry entry = new LocalStorageEntry()
            {
                Data = data,
                Duration = duration
            };
            mLocalStorage[variableName] = entry;
        }

        public bool HasLocalData(string variableName)
        {
            return mLocalStorage.ContainsKey(variableName);
        }

        /// <summary>
        /// Throws KeyNotFoundException when the name is absent, and InvalidCastException when the
        /// stored value is not a T.
        /// </summary>
        public T RetrieveLocalData<T>(string variableName)
        {
            T result = (T)mLocalStorage[variableName].Data;
            return result;
        }

        /// <summary>
        /// A missing name gives default(T), for example 0 for int or null for a reference type. A
        /// stored value of the wrong type still fails the cast.
        /// </summary>
        public T RetrieveLocalDataOrDefault<T>(string variableName)
        {
            LocalStorageEntry entry;
            if (mLocalStorage.TryGetValue(variableName, out entry))
            {
                return (T)entry.Data;
            }
            return default(T);
        }

        /// <summary>
        /// Keys are collected first and removed afterwards, because removing from a Dictionary
        /// while enumerating it invalidates the enumerator.
        /// </summary>
        public void RemoveScopedLocalData(RulesScope scope)
        {
            List<string> removeList = new List<string>();
            foreach (KeyValuePair<string, LocalStorageEntry> kvp in mLocalStorage)
            {
                if (kvp.Value.Duration == scope)
                {
                    removeList.Add(kvp.Key);
                }
            }

            foreach (string remove in removeList)
            {
                mLocalStorage.Remove(remove);
            }
        }

        public void GrantSubroutine_New(Ability newSubroutine)
        {
            AddedSubroutines.Add(newSubroutine);
        }

        /// <summary>
        /// Marks state effects dirty on every call, even when activity does not change. A card is
        /// active in either identity zone, in the Corp score pile, the hosted condition counter
        /// zone or the event/operation play zone, when face up in the Rig, and when rezzed or face
        /// up among Corp installed cards. The Runner score pile is not an active zone.
        /// </summary>
        private void RecalcActive()
        {
            mGameState.MarkStateEffectDirty();

            bool activeBefore = mActive;
            mActive = (Zone == CardInstanceZoneType.RunnerId || Zone == CardInstanceZoneType.CorpId ||
                    (Zone == CardInstanceZoneType.Rig && CardState == CardState.FaceUp) ||
                    (Zone == CardInstanceZoneType.CorpInstalled && CardState == CardState.Rezzed) ||
                    (Zone == CardInstanceZoneType.CorpInstalled && CardState == CardState.FaceUp) ||
                    (Zone == CardInstanceZoneType.CorpScorePile || Zone == CardInstanceZoneType.HostedConditionCounter) ||
                    Zone == CardInstanceZoneType.EventOpPlayZone);
            // The list changes only when the flag flips. Setting Rezzed twice on an installed Corp
            // card therefore adds it to ActiveCardInstances once and leaves no duplicate.
            if (mActive != activeBefore)
            {
                if (mActive)
                {
                    mGameState.ActiveCardInstances.Add(this);
                }
                else
                {
                    mGameState.ActiveCardInstances.Remove(this);
                }
            }
        }

        public void SetZone(CardInstanceZoneType newZone)
        {
            mZone = newZone;
            RecalcActive();
        }

        public bool IsActive { get { return mActive; } }

        private bool mActive;

        /// <summary>
        /// This set is broader than activity. It covers installed cards in any state and the Runner
        /// score pile, but excludes the play zone and the hosted condition counter zone.
        /// </summary>
        public bool IsInPlayArea()
        {
            return Zone == CardInstanceZoneType.RunnerId ||
                   Zone == CardInstanceZoneType.CorpId ||
                   Zone == CardInstanceZoneType.Rig ||
                   Zone == CardInstanceZoneType.CorpInstalled ||
                   Zone == CardInstanceZoneType.CorpScorePile ||
                   Zone == CardInstanceZoneType.RunnerScorePile;
        }

        public bool IsInstalled()
        {
            return Zone == CardInstanceZoneType.CorpInstalled || Zone == CardInstanceZoneType.Rig;
        }

        public bool IsIce { get { return Info.Type == CardType.ICE; } }

        public CGameState GameState { get { return mGameState; } }
        public TimingEngine TimingEngine { get { return mTimingEngine; } }

        public Server Server;
        public Server LastServer;

        public CardInstance NewVersion;
        public CardInstance OldVersion;

        public bool CorpVisibilityOverride;
        public bool RunnerVisibilityOverride;

        public bool IsRezzed { get { return CardState == CardState.Rezzed; } }
        public bool IsProgram { get { return Info.Type == CardType.Program; } }
        public bool IsProgramOrHardware { get { return (Info.Type == CardType.Program || Info.Type == CardType.Hardware); } }

        /// <summary>
        /// These use final subtypes, so a subtype granted by a state effect counts as well as a
        /// printed one.
        /// </summary>
        public bool IsVirus { get { return GetFinalSubtypes().Contains(Subtype.Virus); } }
        public bool IsBioroid { get { return GetFinalSubtypes().Contains(Subtype.Bioroid); } }
        public bool IsRunEvent { get { return (GetFinalSubtypes().Contains(Subtype.Run) && Info.Type == CardType.Event); } }

        public bool IsVirtualResource
        {
            get
            {
                return (GetFinalSubtypes().Contains(Subtype.Virtual) && Info.Type == CardType.Resource);
            }
        }

        public bool IsResource { get { return Info.Type == CardType.Resource; } }

        public bool CorpInstallable
        {
            get
            {
                return Info.Type == CardType.Agenda ||
                        Info.Type == CardType.Asset ||
                        Info.Type == CardType.ICE ||
                        Info.Type == CardType.Upgrade;
                //Note: Events play from hand, they cannot be installed.
            }
        }

        public bool CanBeInRoot
        {
            get
            {
                //RULES - You may not install ICE in a Central Server.
                //If this card is a subtype denotes ice, you cannot install in the root. This is denoted by CardType.ICE at top level and that card's class implementing
                //HasSubtype(Subtype.Ice)
                //RULES - Events and ice cannot be installed in root.
                return Info.Type == CardType.Agenda ||
                        Info.Type == CardType.Asset ||
                        Info.Type == CardType.Upgrade;
                //Note: Events play from hand, they cannot be installed.
            }
        }

        public bool RunnerInstallable
        {
            get
            {
                return Info.Type == CardType.Hardware ||
                        Info.Type == CardType.Resource ||
                        Info.Type == CardType.Program;
                //Note: Events play from hand, they cannot be installed.
            }
        }

        /// <summary>
        /// Agendas are not a rezzable type, even though they can be installed.
        /// </summary>
        public bool IsRezzableType
        {
            get
            {
                return Info.Type == CardType.Asset ||
                        Info.Type == CardType.ICE ||
                        Info.Type == CardType.Upgrade;
            }
        }

        /// <summary>
        /// Returns false as soon as any current state effect forbids lowering this card's strength.
        /// </summary>
        private bool CanLowerStrength()
        {
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (effect.StrengthCannotBeLowered(this))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Positive deltas always apply, and negative ones apply only if no effect forbids
        /// lowering. For example, with base 3 and effects of +2 and -1, the result is 4, or 5 when
        /// lowering is forbidden. CanLowerStrength scans all effects again for each negative delta.
        /// </summary>
        public int GetFinalStrength()
        {
            int strength = Info.Strength;
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                int delta = effect.GetStrengthModifier(this);
                //Only if it is negative can we check this, otherwise other things like Tai will interference.
                if (delta > 0 || (delta < 0 && CanLowerStrength()))
                {
                    strength += delta;
                }
            }
            return strength;
        }

        /// <summary>
        /// A card with no printed trash cost stays null whatever the effects. Unlike the
        /// advancement and memory costs, the total is not clamped at zero.
        /// </summary>
        public int? GetFinalTrashCost()
        {
            int? trashCost = Info.TrashCost;
            if (trashCost.HasValue)
            {
                foreach (StateEffect effect in mGameState.GetStateEffects())
                {
                    trashCost = trashCost + effect.GetTrashCostModifier(this);
                }
            }
            return trashCost;
        }

        /// <summary>
        /// The sum is clamped at zero. For example, a base of 3 with modifiers totalling -5 gives
        /// 0.
        /// </summary>
        public int GetFinalAdvancementCost()
        {
            int cost = Info.AdvancementCost;
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                cost += effect.GetAdvanceCostModifier(this);
            }
            return Math.Max(0, cost);
        }

        /// <summary>
        /// This works in two passes. Every set value overwrites the last, so the final effect in
        /// the list that returns one wins, and then every modifier is added. For example, printed
        /// 1, set to 2, plus a +1 modifier gives 3.
        /// </summary>
        public int GetFinalAgendaPoints()
        {
            int points = Info.AgendaPoints;
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                int? result = effect.GetAgendaPointSetValue(this, PlayerSide.Runner);
                if (result.HasValue)
                {
                    //Don't consider potentially multiple changes to the agenda points value here.
                    //Note not valid for the corp side cause agendas can't be scored in the corp side.
                    points = result.Value;
                }
            }
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                points += effect.GetAgendaPointModifier(this);
            }
            return points;
        }

        /// <summary>
        /// Memory cost counts unless any single effect says it should not.
        /// </summary>
        public bool CountMemoryCost()
        {
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (!effect.CountMemoryCost(this))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Modifiers are summed and the result is clamped at zero. For example, a base of 1 with a
        /// -2 modifier gives 0.
        /// </summary>
        public int GetFinalMemoryCost()
        {
            int baseCost = Info.MemoryCost;
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                baseCost += effect.GetMemoryCostModifier(this);
            }
            return Math.Max(0, baseCost);
        }

        /// <summary>
        /// One effect waiving influence is enough. Otherwise the printed influence is returned
        /// unchanged.
        /// </summary>
        public int GetFinalInfluenceCost()
        {
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (effect.CardCostsZeroInfluence(this))
                {
                    return 0;
                }
            }
            return Info.InfluenceCost;
        }

        /// <summary>
        /// With no granted subtypes this returns Info.SubTypes itself, so callers must not modify
        /// the result. The copy is made only on the first grant. AddRange does not remove
        /// duplicates, so a subtype can appear twice.
        /// </summary>
        public List<Subtype> GetFinalSubtypes()
        {
            List<Subtype> result = null;
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                List<Subtype> states = effect.GetAdditionalSubtypesModifier(this);
                if (states != null)
                {
                    if (result == null)
                    {
                        result = new List<Subtype>(Info.SubTypes);
                    }
                    result.AddRange(states);
                }
            }
            return result ?? Info.SubTypes;
        }

        public List<string> GetFinalSubroutineTextList()
        {
            return GetFinalSubroutines().Select(sub => sub.DescriptionString).ToList();
        }

        //Note: This one is less common than the printed one as we need to check statEffects which requires
        //full blown object instances. Prefer to access printed version where possible. Card specific index is fixed at definition.
        public List<Ability> GetFinalSubroutines()
        {
            // With nothing variable or added, the printed list is returned as is, uncopied.
            // Otherwise a new list is built in order: printed, then variable, then added.
            if (AddedSubroutines.Count == 0 && VariableSubroutines.Count == 0)
            {
                return CardRules.GetPrintedSubroutines();
            }
            List<Ability> subList = CardRules.GetPrintedSubroutines().ToList();
            subList.AddRange(VariableSubroutines);
            subList.AddRange(AddedSubroutines);
            return subList;
        }

        //This is called to determine paid ability availability.
        public List<Ability> GetFinalPaidAbilities()
        {
            List<Ability> result = null;
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                // Any effect that removes all abilities wins, even over grants gathered earlier in
                // the loop, and the printed abilities are dropped too.
                if (effect.LosesAllAbilities(this))
                {
                    //Return immediately.
                    return new List<Ability>();
                }
                List<Ability> grantedAbilities = effect.GetGrantedPaidAbilities(this);
                if (grantedAbilities != null)
                {
                    if (result == null)
                    {
                        result = new List<Ability>();
                    }
                    result.AddRange(grantedAbilities);
                }
            }
            //Pay attention to nulls, it implies the base case. Don't make a copy when you don't have to.
            if (result == null)
            {
                return CardRules.GetPrintedPaidAbilities();
            }
            // Printed abilities come first, followed by granted ones in effect order.
            return CardRules.GetPrintedPaidAbilities().Concat(result).ToList();
        }

        //This is called to determine triggered ability availability.
        public List<Ability> GetFinalTriggeredAbilities()
        {
            List<Ability> result = null;
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                // This follows the same rule as the paid abilities: a loss of all abilities from
                // any effect returns an empty list at once.
                if (effect.LosesAllAbilities(this))
                {
                    //Return immediately.
                    return new List<Ability>();
                }
                List<Ability> grantedAbilities = effect.GetGrantedTriggeredAbilities(this);
                if (grantedAbilities != null)
                {
                    if (result == null)
                    {
                        result = new List<Ability>();
                    }
                    result.AddRange(grantedAbilities);
                }
            }
            //Pay attention to nulls, it implies the base case. Don't make a copy when you don't have to.
            if (result == null)
            {
                return CardRules.GetTriggeredAbilities();
            }
            return CardRules.GetTriggeredAbilities().Concat(result).ToList();
        }

        /// <summary>
        /// Only agendas are advanceable by type, and any effect can add permission. Nothing in this
        /// method can take advancement away from an agenda.
        /// </summary>
        public bool GetFinalCanBeAdvanced()
        {
            bool advanceable = Info.Type == CardType.Agenda;
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (effect.IsAdvancingExplicitlyAllowed(this))
                {
                    return true;
                }
            }
            return advanceable;
        }

        /// <summary>
        /// Each condition gets fresh invocation data with this card as source, and each play
        /// ability then also carries itself as SourceAbility. The first failure returns false. A
        /// card with no conditions and no play abilities can always be played.
        /// </summary>
        public bool CanPlay()
        {
            foreach (Func<AbilityInvocationData, bool> check in CardRules.GetPlayOrInstallConditions())
            {
                AbilityInvocationData invocationData = new AbilityInvocationData(mGameState, mTimingEngine)
                {
                    SourceCard = this
                };
                if (!check(invocationData))
                {
                    return false;
                }
            }
            foreach (Ability playAbility in CardRules.GetPlayAbilities())
            {
                AbilityInvocationData invocationData = new AbilityInvocationData(mGameState, mTimingEngine)
                {
                    SourceCard = this,
                    SourceAbility = playAbility
                };
                if (!playAbility.MeetsHalfAssedNCIGSConditions(invocationData))
                {
                    return false;
                }
            }
            return true;
        }

        public bool CanInstallCardToThisServer_Unimplemented(Server target)
        {
            return true;
        }

        /// <summary>
        /// A null ProhibitedServers list means no server is prohibited for this action.
        /// </summary>
        public bool CanInstallCardToThisServer(AvailableAction action, Server target)
        {
            if (!CanInstallCardToThisServer_Unimplemented(target))
            {
                return false;
            }
            if (action.ProhibitedServers?.Contains(target) ?? false)
            {
                //The corp is not allowed to install this card in the chosen server.
                return false;
            }
            return true;
        }

        /// <summary>
        /// The effect check takes no card, so one such effect lifts the restriction for every card
        /// that asks.
        /// </summary>
        public bool IgnoreAgendaAssetRestriction()
        {
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (effect.IgnoreAgendaAssetRestriction())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Bypass is allowed unless some effect prohibits it for this card.
        /// </summary>
        public bool CanBypass()
        {
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (effect.ProhibitBypass(this))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Access and steal both need every current effect to allow them. With no effects at all,
        /// both are allowed.
        /// </summary>
        public bool CanAccess()
        {
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (!effect.CanAccess(this))
                {
                    return false;
                }
            }
            return true;
        }

        public bool CanSteal()
        {
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (!effect.CanSteal(this))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when any single effect allows trashing. Otherwise it returns false, with no
        /// default from the card itself.
        /// </summary>
        public bool TrashIsExplicitlyAllowed()
        {
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (effect.IsTrashingExplicitlyAllowed(this))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsRevealed()
        {
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (effect.IsRevealed(this))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only effects owned by this card are consulted. For each one, the card-specific check
        /// runs only with a target and the ability check only with an ability, and the type-only
        /// check runs always. The first match returns true.
        /// </summary>
        public bool CanPayForExpenditure(SpendingType type, CardInstance target, Ability ability_new = null)
        {
            foreach (StateEffect effect in mGameState.GetStateEffects())
            {
                if (effect.Owner == this)
                {
                    if (target != null && effect.CanPayForExpenditure_Card(type, target, ability_new))
                    {
                        return true;
                    }
                    if (ability_new != null && effect.CanPayForExpenditure_Ability(type, ability_new))
                    {
                        return true;
                    }
                    if (effect.CanPayForExpenditure_TypeOnly(type))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Names an installed corp card by its server and 1-based position, for example "… 2 ice
        /// 1". Remote servers are numbered from 1 in their order.
        /// </summary>
        public string GetAnonymizedName()
        {
            // Only remote servers consume a number, so central servers do not shift the remote
            // numbering, and their names carry no number. Root cards are searched before ice. An
            // installed card found in no server's Root or Ice list falls back to its title.
            if (Zone == CardInstanceZoneType.CorpInstalled)
            {
                int serverIndex = 1;
                foreach (Server server in mGameState.Servers)
                {
                    string serverName = (server is RemoteServer) ? (server.ToString() + " " + serverIndex++) : server.ToString();
                    for (int i = 0; i < server.Root.Count; i++)
                    {
                        if (this == server.Root[i])
                        {
                            return serverName + " card " + (i + 1);
                        }
                    }
                    for (int i = 0; i < server.Ice.Count; i++)
                    {
                        if (this == server.Ice[i])
                        {
                            return serverName + " ice " + (i+1);
                        }
                    }
                }
            }
            return Info.Title;
        }

        /// <summary>
        /// Checks that grant sight run first: revealed, looked at, or in the searching player's
        /// search pool. Then hidden zones return false. The Corp cannot see the Stack, Grip or
        /// R&amp;D. The Runner also sees the encountered ice and accessed cards, but not installed
        /// Corp cards that are neither rezzed nor face up, R&amp;D, HQ, the Stack or face-down
        /// Archives. Any zone not listed defaults to visible.
        /// </summary>
        public bool CanBeSeenByPlayer(PlayerSide side)
        {
            if (side == PlayerSide.Corporation)
            {
                if (IsRevealed())
                {
                    return true;
                }
                // A card counts as looked at if it appears in any entry's collection, whichever
                // key that entry has.
                if (mGameState.CorpLookedAt.Any(kvp => kvp.Value.Contains(this)))
                {
                    return true;
                }
                if (mGameState.SearchParams?.SearchPlayer == PlayerSide.Corporation)
                {
                    if (mGameState.SearchCardPool.Contains(this))
                    {
                        return true;
                    }
                }
                if (Zone == CardInstanceZoneType.Stack)
                {
                    return false;
                }
                if (Zone == CardInstanceZoneType.Grip)
                {
                    return false;
                }
                if (Zone == CardInstanceZoneType.RnD)
                {
                    return false;
                }
            }
            else if (side == PlayerSide.Runner)
            {
                if (IsRevealed())
                {
                    return true;
                }
                if (mGameState.RunnerLookedAt.Any(kvp => kvp.Value.Contains(this)))
                {
                    return true;
                }
                if (mGameState.SearchParams?.SearchPlayer == PlayerSide.Runner)
                {
                    if (mGameState.SearchCardPool.Contains(this))
                    {
                        return true;
                    }
                }
                if (mTimingEngine.GetEncounteredIce() == this)
                {
                    return true;
                }
                if (mTimingEngine.GetAccessedCard() == this)
                {
                    return true;
                }
                if (mTimingEngine.GetAllAccessedCards()?.Contains(this) ?? false)
                {
                    return true;
                }

                //A card that's installed and face up is also visible regardless of its other state.
                if (Zone == CardInstanceZoneType.CorpInstalled && CardState != CardState.Rezzed && CardState != CardState.FaceUp)
                {
                    return false;
                }
                if (Zone == CardInstanceZoneType.RnD)
                {
                    return false;
                }
                if (Zone == CardInstanceZoneType.HQ)
                {
                    return false;
                }
                if (Zone == CardInstanceZoneType.Stack)
                {
                    return false;
                }
                if (Zone == CardInstanceZoneType.Archives && CardState != CardState.FaceUp)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Hidden installed cards get a server-based name. Other hidden cards get the zone name and
        /// a 1-based position, for example the third card of HQ shows as "HQ card 3". A card not
        /// found in its zone's list shows position 0.
        /// </summary>
        public string GetDisplayedNameForPlayer(PlayerSide side)
        {
            if (CanBeSeenByPlayer(side))
            {
                return Info.Title;
            }
            return Zone == CardInstanceZoneType.CorpInstalled ? GetAnonymizedName() : Zone + " card " + (GetIndexInZone() + 1);
        }

        /// <summary>
        /// Returns a 0-based index into the list for the card's zone, or -1 when the zone is not
        /// covered or the card is absent from that list. Installed Corp cards need Server to be
        /// set: ice is looked up in the Ice list and root-capable types in Root.
        /// </summary>
        public int GetIndexInZone()
        {
            if (Zone == CardInstanceZoneType.Archives)
            {
                return mGameState.Archives.Discard.IndexOf(this);
            }
            if (Zone == CardInstanceZoneType.Grip)
            {
                return mGameState.Grip.IndexOf(this);
            }
            if (Zone == CardInstanceZoneType.Heap)
            {
                return mGameState.Heap.IndexOf(this);
            }
            if (Zone == CardInstanceZoneType.HQ)
            {
                return mGameState.HQ.Hand.IndexOf(this);
            }
            if (Zone == CardInstanceZoneType.RnD)
            {
                return mGameState.RnD.Deck.IndexOf(this);
            }
            if (Zone == CardInstanceZoneType.Stack)
            {
                return mGameState.Stack.IndexOf(this);
            }
            if (Zone == CardInstanceZoneType.CorpInstalled)
            {
                if (IsIce)
                {
                    return Server.Ice.IndexOf(this);
                }
                if (CanBeInRoot)
                {
                    return Server.Root.IndexOf(this);
                }
            }
            return -1;
        }

        public override string ToString()
        {
            return Info.Title;
        }

        /// <summary>
        /// Pairs a stored value with the RulesScope that RemoveScopedLocalData matches against.
        /// </summary>
        public class LocalStorageEntry
        {
            public object Data;
            public RulesScope Duration;
        }
    }
}
