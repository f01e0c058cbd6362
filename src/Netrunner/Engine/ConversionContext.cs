/*
 * Keeps the lookup tables that one session copy shares across all Convert calls, so a source
 * object reached by several paths or through a cycle resolves to the copy made first. A Convert
 * method registers its copy through an AddX call, then remaps its own references through GetX
 * calls. Each GetX returns the registered copy or starts a new conversion. Cards have their own
 * table keyed by InstanceID, and every other kind shares one table keyed by object identity.
 * Historical records are remapped in place, field by field, through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Netrunner.Engine
{
    /// <summary>
    /// The memo of a deep copy of a game session (GameSession.CreateCopy). Each GetX returns null
    /// for null, the copy already made for that object, or else converts the object, whose Convert
    /// registers the copy here before remapping its own references. Cards are keyed by InstanceID,
    /// everything else by reference.
    /// </summary>
    public class ConversionContext
    {
        /// <summary>
        /// RulesStateMachine.Convert reads GameSession to point each copied machine at the new
        /// session.
        /// </summary>
        public GameSession GameSession;
        public CRulesInterface RulesInterface;
        public CGameState GameState;
        public TimingEngine TimingEngine;

        private Dictionary<int, CardInstance> mCardInstances = new Dictionary<int, CardInstance>();
        /// <summary>
        /// Reference comparison keeps two distinct objects apart even when their type overrides
        /// Equals.
        /// </summary>
        private Dictionary<object, object> mConverted = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

        public void InitCardInstanceConversion(int count)
        {
            // Replaces the table and drops any cards registered earlier, so it belongs before the
            // first card conversion; count only presizes the table.
            mCardInstances = new Dictionary<int, CardInstance>(count);
        }

        public void AddCardInstance(CardInstance converted)
        {
            // A second card with the same InstanceID overwrites the first entry.
            mCardInstances[converted.InstanceID] = converted;
        }

        public CardInstance GetCardInstance(CardInstance source)
        {
            if (source == null)
                return null;
            CardInstance converted;
            // The lookup is by InstanceID, not by reference, so a different CardInstance object
            // with the same ID also gets this copy.
            if (mCardInstances.TryGetValue(source.InstanceID, out converted))
                return converted;
            // This method stores nothing itself; the entry comes from the card's Convert calling
            // AddCardInstance.
            return source.Convert(this);
        }

        public List<CardInstance> GetCardInstanceList(List<CardInstance> source)
        {
            // A null list stays null; otherwise a new list is built in the same order, with null
            // entries kept as null.
            return source?.Select(GetCardInstance).ToList();
        }

        public void AddServer(Server source, Server converted)
        {
            mConverted[source] = converted;
        }

        public T GetServer<T>(T source) where T : Server
        {
            return Memo(source, () => (T)source.Convert(this));
        }

        public List<T> GetServerList<T>(List<T> source) where T : Server
        {
            return source?.Select(GetServer).ToList();
        }

        public void AddStateEffect(StateEffect source, StateEffect converted)
        {
            mConverted[source] = converted;
        }

        public StateEffect GetStateEffect(StateEffect source)
        {
            return Memo(source, () => source.Convert(this));
        }

        public List<StateEffect> GetStateEffectList(List<StateEffect> source)
        {
            return source?.Select(GetStateEffect).ToList();
        }

        public void AddRulesEffect(RulesEffect source, RulesEffect converted)
        {
            mConverted[source] = converted;
        }

        public RulesEffect GetRulesEffect(RulesEffect source)
        {
            return Memo(source, () => source.Convert(this));
        }

        public void AddAbilityActivation(AbilityActivation source, AbilityActivation converted)
        {
            mConverted[source] = converted;
        }

        public AbilityActivation GetAbilityActivation(AbilityActivation source)
        {
            return Memo(source, () => source.Convert(this));
        }

        public List<AbilityActivation> GetAbilityActivationList(List<AbilityActivation> source)
        {
            return source?.Select(GetAbilityActivation).ToList();
        }

        public void AddAbilityInvocationData(AbilityInvocationData source, AbilityInvocationData converted)
        {
            mConverted[source] = converted;
        }

        public AbilityInvocationData GetAbilityInvocationData(AbilityInvocationData source)
        {
            return Memo(source, () => source.Convert(this));
        }

        /// <summary>
        /// Serves every kind except cards. Like GetCardInstance, it never stores the result: the
        /// entry must come from the matching AddX inside convert. Registering there, before
        /// references are remapped, lets a cycle find the copy instead of converting again without
        /// end.
        /// </summary>
        private T Memo<T>(T source, Func<T> convert) where T : class
        {
            if (source == null)
                return null;
            object converted;
            if (mConverted.TryGetValue(source, out converted))
                return (T)converted;
            return convert();
        }

        /// <summary>
        /// Data a card or an ability stored for later: cards and servers are remapped to their
        /// copies, card lists are copied, anything else is kept as it is.
        /// </summary>
        public object GetStoredData(object data)
        {
            // Patterns are tried in order. A subclass of CardInstance or Server matches its base
            // case, while null and lists of other element types fall to default and come back
            // unchanged.
            switch (data)
            {
                case CardInstance card:
                    return GetCardInstance(card);
                case List<CardInstance> cards:
                    return GetCardInstanceList(cards);
                case Server server:
                    return GetServer(server);
                default:
                    return data;
            }
        }

        /// <summary>
        /// Public instance fields per record type, shared by every context and filled on first use;
        /// the lock serialises access because the cache is static.
        /// </summary>
        private static Dictionary<Type, FieldInfo[]> sRecordFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Remaps every reference a copied historical record holds into the converted state:
        /// cards, card lists, servers, state machines, effects, activations and actions.
        /// </summary>
        public void Convert(HistoricalRecord record)
        {
            FieldInfo[] fields;
            lock (sRecordFields)
            {
                if (!sRecordFields.TryGetValue(record.GetType(), out fields))
                {
                    // Only public instance fields are remapped; references held in properties or
                    // non-public fields keep pointing at the source state.
                    fields = record.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                    sRecordFields[record.GetType()] = fields;
                }
            }

            foreach (FieldInfo field in fields)
            {
                // A null field matches no case and stays null, as does a field of any type not
                // listed.
                switch (field.GetValue(record))
                {
                    case CardInstance card:
                        field.SetValue(record, GetCardInstance(card));
                        break;
                    case List<CardInstance> cards:
                        field.SetValue(record, GetCardInstanceList(cards));
                        break;
                    case Server server:
                        field.SetValue(record, GetServer(server));
                        break;
                    case RulesStateMachine stateMachine:
                        field.SetValue(record, GetRulesStateMachine(stateMachine));
                        break;
                    case RulesEffect effect:
                        field.SetValue(record, GetRulesEffect(effect));
                        break;
                    case List<RulesEffect> effects:
                        // The effect list is rebuilt rather than edited, so the source record's
                        // list is left unchanged.
                        field.SetValue(record, effects.Select(GetRulesEffect).ToList());
                        break;
                    case AbilityActivation activation:
                        field.SetValue(record, GetAbilityActivation(activation));
                        break;
                    case AvailableAction action:
                        field.SetValue(record, action.Convert(this));
                        break;
                }
            }
        }

        public void AddRulesStateMachine(RulesStateMachine source, RulesStateMachine converted)
        {
            mConverted[source] = converted;
        }

        public T GetRulesStateMachine<T>(T source) where T : RulesStateMachine
        {
            // RulesStateMachine.Convert registers the copy before PostConvert, so an Encounter and
            // a Breach that point at one Run receive the same Run copy.
            return Memo(source, () => (T)source.Convert(this));
        }
    }
}
