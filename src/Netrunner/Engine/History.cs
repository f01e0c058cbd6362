/*
 * Keeps a timestamped log of game events that rules code writes to and later queries. Each Add
 * method builds one record subtype and passes it to AddHistoricalRecord, which stamps it with the
 * bound game state's next timestamp and appends it. Several Add methods also put the same record
 * object into the resolution history of the ability activation or effect that caused it. Queries
 * filter the list by record type and an optional predicate, and the run and damage helpers are
 * built on those queries. Convert copies the log for another game state by cloning each record
 * shallowly, then letting the conversion context and any PostConvert override remap its
 * references.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    /// <summary>
    /// Base of every log entry. It holds only the timestamp and the shallow-clone conversion that
    /// subclasses can extend through PostConvert.
    /// </summary>
    public class HistoricalRecord
    {
        /// <summary>
        /// Set by History.AddHistoricalRecord when the record is added, not when it is created, so
        /// a record built but never added keeps 0.
        /// </summary>
        public ulong Timestamp;

        public HistoricalRecord Convert(ConversionContext context)
        {
            // MemberwiseClone copies every field by reference; the context then remaps the card,
            // server and effect references into the converted state.
            var converted = (HistoricalRecord) MemberwiseClone();
            // The context remaps the fields on the clone, so the source record keeps its own
            // references and stays valid in the source state.
            context.Convert(converted);
            // PostConvert runs after the context, so a subclass override has the last word on any
            // field both of them set.
            PostConvert(converted, context);
            return converted;
        }

        /// <summary>
        /// Subclasses override this to remap references into the converted state.
        /// </summary>
        protected virtual void PostConvert(HistoricalRecord converted, ConversionContext context) {}
    }
    
    // Note: IF YOU ADD A NEW TYPE OF RECORD HERE, MAKE SURE TO CHECK ConversionContext.Convert()
    // TO MAKE SURE ANY CARD INSTANCE REFERENCES CONVERT CORRECTLY
    public class History
    {
        /// <summary>
        /// Records in insertion order. The field is private and only AddHistoricalRecord and
        /// Convert add to it, so nothing here ever removes or reorders entries.
        /// </summary>
        private List<HistoricalRecord> mRecords = new List<HistoricalRecord>();

        /// <summary>
        /// Source of timestamps for every record added here. Convert binds the new log to the
        /// context's game state, so the copy draws later stamps from that state.
        /// </summary>
        private CGameState mGameState;

        public History(CGameState gameState)
        {
            mGameState = gameState;
        }

        /// <summary>
        /// Builds a new log bound to the context's game state and converts each record in order,
        /// so record order and timestamps match the source log.
        /// </summary>
        public History Convert(ConversionContext context)
        {
            var replacement = new History(context.GameState);

            foreach (var record in mRecords)
            {
                // The clones go straight into the list instead of through AddHistoricalRecord,
                // which is why no new timestamps are drawn and the source stamps survive.
                replacement.mRecords.Add(record.Convert(context));
            }

            return replacement;
        }

        /// <summary>
        /// Logs the install in this history and also in the activation's resolution history, so
        /// that ability's own log can see what it installed.
        /// </summary>
        public void AddInstallRecord(CardInstance installedCard, Server targetServer, AbilityActivation abilityActivationSource)
        {
            var record = new InstallRecord
            {
                InstalledCard = installedCard,
                TargetServer = targetServer,
                AbilityActivationSource = abilityActivationSource
            };
            
            AddHistoricalRecord(record);
            
            if (abilityActivationSource != null)
            {
                // Each null-conditional step skips quietly when the activation has no data or no
                // resolution history. Both logs then hold the very same record object rather than
                // a copy.
                abilityActivationSource.Data?.ResolutionHistory?.AddHistoricalRecord(record);
            }
        }

        public void AddRezRecord(CardInstance rezzedCard)
        {
            AddHistoricalRecord(new RezRecord
            {
                RezzedCard = rezzedCard
            });
        }

        public void AddDerezRecord(CardInstance derezzedCard)
        {
            AddHistoricalRecord(new DerezRecord
            {
                DerezzedCard = derezzedCard
            });
        }
        
        /// <summary>
        /// Same double logging as an install, but the record does not keep the activation, so it
        /// cannot be traced back from the record itself.
        /// </summary>
        public void AddAdvanceRecord(CardInstance advancedCard, AbilityActivation abilityActivationSource)
        {
            var record = new AdvanceRecord
            {
                AdvancedCard = advancedCard
            };

            AddHistoricalRecord(record);

            if (abilityActivationSource != null)
            {
                abilityActivationSource.Data?.ResolutionHistory?.AddHistoricalRecord(record);
            }
        }

        public void AddEventOpRecord(CardInfo eventOpCardInfo)
        {
            AddHistoricalRecord(new EventOpRecord
            {
                EventOpCardInfo = eventOpCardInfo
            });
        }
        
        /// <summary>
        /// Destination and Source are both kept so that queries can match a token movement from
        /// either end. Either one may be null when it does not apply.
        /// </summary>
        public void AddTokenRecord(CounterType tokenType, CardInstance destination, CardInstance source, RulesEffect effect)
        {
            AddHistoricalRecord(new TokenRecord
            {
                Destination = destination,
                Effect = effect,
                Source = source,
                TokenType = tokenType
            });
        }

        public void AddPurgeVirusRecord()
        {
            AddHistoricalRecord(new PurgeVirusRecord());
        }
        
        public void AddRunStartRecord(Run run, Server initialTarget, RulesEffect effect)
        {
            AddHistoricalRecord(new RunStartRecord
            {
                Run = run,
                InitialTarget = initialTarget,
                Effect = effect
            });
        }

        public void AddRunEndRecord(Run run, Server finalTarget, RunSuccessState successState)
        {
            AddHistoricalRecord(new RunEndRecord
            {
                Run = run,
                FinalTarget = finalTarget,
                SuccessState = successState
            });
        }

        public void AddServerApproachedRecord(Run run, Server server)
        {
            AddHistoricalRecord(new ServerApproachedRecord
            {
                Run = run,
                Server = server
            });
        }

        /// <summary>
        /// The record goes into the main log and into the resolution history of the ability behind
        /// the damage effect, when that chain exists. The caller's CardsTrashed list is stored by
        /// reference, not copied.
        /// </summary>
        public void AddDamageRecord(DamageType type, int amountAttempted, int amountSuccessful, RulesEffect source, List<CardInstance> cardsTrashed)
        {
            var record = new DamageRecord
            {
                Type = type,
                AmountAttempted = amountAttempted,
                AmountSuccessful = amountSuccessful,
                Source = source,
                CardsTrashed = cardsTrashed
            };

            AddHistoricalRecord(record);
            source?.AbilitySource?.Data?.ResolutionHistory?.AddHistoricalRecord(record);
        }

        /// <summary>
        /// Logs the draw in the main log and, through the effect's ability source, in that
        /// ability's resolution history when one exists.
        /// </summary>
        public void AddCardDrawRecord(CardInstance card, RulesEffect effect)
        {
            var record = new CardDrawRecord
            {
                Card = card,
                Effect = effect
            };

            AddHistoricalRecord(record);
            effect?.AbilitySource?.Data?.ResolutionHistory?.AddHistoricalRecord(record);
        }

        public void AddAgendaStolenRecord(CardInstance originalCard, CardInstance cardInScorePile, RulesEffect effect)
        {
            AddHistoricalRecord(new AgendaStolenRecord
            {
                OriginalCard = originalCard,
                CardInScorePile = cardInScorePile,
                Effect = effect
            });
        }
        
        public void AddAgendaScoredRecord(CardInstance originalCard, CardInstance cardInScorePile, RulesEffect effect)
        {
            AddHistoricalRecord(new AgendaScoredRecord
            {
                OriginalCard = originalCard,
                CardInScorePile = cardInScorePile,
                Effect = effect
            });
        }
        
        public void AddForfeitRecord(CardInstance agenda, AbilityActivation abilitySource)
        {
            AddHistoricalRecord(new ForfeitRecord
            {
                Agenda = agenda,
                AbilityActivationSource = abilitySource
            });
        }
        
        /// <summary>
        /// Only the Encounter is stored. AddAllSubroutinesBrokenRecord later uses the newest of
        /// these records as the boundary for the current encounter.
        /// </summary>
        public void AddIceEncounteredRecord(CardInstance ice, Encounter encounter)
        {
            AddHistoricalRecord(new IceEncounteredRecord
            {
                Encounter = encounter
            });
        }
        
        public void AddIcePassedRecord(CardInstance ice)
        {
            AddHistoricalRecord(new IcePassedRecord
            {
                Ice = ice
            });
        }

        public void AddServerCreatedRecord(Server server)
        {
            AddHistoricalRecord(new ServerCreatedRecord
            {
                Server = server
            });
        }

        public void AddSubroutineBreakRecord(CardInstance ice, RulesEffect effect, int index)
        {
            AddHistoricalRecord(new SubroutineBrokenRecord
            {
                Ice = ice,
                Effect = effect,
                Index = index
            });
        }

        /// <summary>
        /// Collects the effects of every subroutine break recorded after the newest ice encounter.
        /// It needs at least one IceEncounteredRecord in this log, because Last throws on an empty
        /// sequence.
        /// </summary>
        public void AddAllSubroutinesBrokenRecord(CardInstance ice)
        {
            List<RulesEffect> allEffects = new List<RulesEffect>();

            // Add an AllSubroutinesBrokenRecord after all the SubroutineBrokenRecords 
            // corresponding to the last IceEncounteredRecord
            foreach (var record in mRecords)
            {
                // The boundary is compared by Timestamp, not by list position. For example, with
                // an encounter at 10 and breaks at 8, 11 and 12, only the effects from 11 and 12
                // are collected. Last is computed again on each pass, but the result does not
                // change, because the list is not changed inside the loop.
                if (record is SubroutineBrokenRecord breakRecord &&
                    record.Timestamp > mRecords.OfType<IceEncounteredRecord>().Last().Timestamp)
                {
                    allEffects.Add(breakRecord.Effect);
                }
            }

            // If this ice is protecting a server, check whether it is outermost.
            // It is outermost if and only if it is the last piece of ice
            // on that server.
            bool wasOutermost = ice.Server != null && ice.Server.Ice.Last() == ice;

            AddHistoricalRecord(new AllSubroutinesBrokenRecord
            {
                Effects = allEffects,
                Ice = ice,
                WasOutermost = wasOutermost
            });
        }

        public void AddTagRecord(int expectedTags, int actualTags)
        {
            AddHistoricalRecord(new TagRecord
            {
                ExpectedTags = expectedTags,
                ActualTags = actualTags
            });
        }

        /// <summary>
        /// The trash is attributed through SourceEffect, which IsAttributedToPlayer reads, and also
        /// through AbilityActivationSource.
        /// </summary>
        public void AddTrashRecord(CardInstance cardTrashed, RulesEffect sourceEffect, AbilityActivation abilitySource, TrashReason reason)
        {
            var record = new TrashRecord
            {
                SourceEffect = sourceEffect,
                AbilityActivationSource = abilitySource,
                TrashedCard = cardTrashed,
                Reason = reason
            };

            // Here the resolution log gets the record before the main log. Both hold the same
            // object, so if both logs stamp Timestamp, the value set by the main log is the one
            // that stays.
            if (abilitySource != null)
            {
                abilitySource.Data?.ResolutionHistory?.AddHistoricalRecord(record);
            }

            AddHistoricalRecord(record);
        }

        /// <summary>
        /// CardWasInstalled and ActiveRunWhenUsed capture the state at the time of use, so queries
        /// need not rebuild it later from other records.
        /// </summary>
        public void AddAbilityUsedRecord(CardInstance cardWithAbility, Ability abilityUsed, bool wasInstalled, Run run)
        {
            AddHistoricalRecord(new AbilityUsedRecord
            {
                Card = cardWithAbility,
                AbilityUsed = abilityUsed,
                CardWasInstalled = wasInstalled,
                ActiveRunWhenUsed = run
            });
        }

        public void AddCardAccessedRecord(CardInstance cardAccessed)
        {
            AddHistoricalRecord(new CardAccessedRecord
            {
                CardAccessed = cardAccessed
            });
        }

        public void AddBreachRecord(Server breachedServer)
        {
            AddHistoricalRecord(new BreachRecord
            {
                BreachedServer = breachedServer
            });
        }

        /// <summary>
        /// OriginalCard and NewCardInZone are kept apart so that queries can follow a card across
        /// the move. The resolution log receives the record first, as in AddTrashRecord.
        /// </summary>
        public void AddCardMovedRecord(CardInstance originalCard, CardInstance newCardInZone, CardInstanceZoneType sourceZone, CardInstanceZoneType destinationZone, RulesEffect sourceEffect)
        {
            var record = new CardMovedRecord
            {
                OriginalCard = originalCard,
                NewCardInZone = newCardInZone,
                SourceZone = sourceZone,
                DestinationZone = destinationZone,
                SourceEffect = sourceEffect
            };

            sourceEffect?.AbilitySource?.Data?.ResolutionHistory?.AddHistoricalRecord(record);
            AddHistoricalRecord(record);
        }
        
        /// <summary>
        /// Logs the loss against the side that lost credits. As with moves, it reaches the source
        /// ability's resolution history before the main log.
        /// </summary>
        public void AddLoseCreditsRecord(PlayerSide player, int amountLost, RulesEffect sourceEffect)
        {
            var record = new LoseCreditsRecord
            {
                Player = player,
                AmountLost = amountLost,
                SourceEffect = sourceEffect
            };
            sourceEffect?.AbilitySource?.Data?.ResolutionHistory?.AddHistoricalRecord(record);
            AddHistoricalRecord(record);
        }

        /// <summary>
        /// Stores the caller's list of exposed cards by reference. Changing that list later also
        /// changes what this record reports.
        /// </summary>
        public void AddExposeRecord(List<CardInstance> exposedCards, RulesEffect sourceEffect)
        {
            var record = new ExposeRecord
            {
                ExposedCards = exposedCards,
                SourceEffect = sourceEffect
            };

            sourceEffect?.AbilitySource?.Data?.ResolutionHistory?.AddHistoricalRecord(record);
            AddHistoricalRecord(record);
        }

        /// <summary>
        /// Only the main log gets this record. No resolution history is updated, even when Source
        /// belongs to an ability.
        /// </summary>
        public void AddSpendCreditsRecord(PlayerSide playerSide, int numCredits, CardInstance source)
        {
            var record = new SpendCreditsRecord
            {
                Side = playerSide,
                NumCredits = numCredits,
                Source = source
            };

            AddHistoricalRecord(record);
        }

        public void AddActionTakenRecord(AvailableAction actionTaken)
        {
            var record = new ActionTakenRecord
            {
                ActionTaken = actionTaken
            };

            AddHistoricalRecord(record);
        }
        
        /// <summary>
        /// Stores the side that caused the reveal with the revealed cards. The resolution log, when
        /// present, gets the same object after the main log.
        /// </summary>
        public void AddCardsRevealedRecord(PlayerSide instigator, List<CardInstance> cardsRevealed, RulesEffect sourceEffect)
        {
            var record = new CardsRevealedRecord
            {
                Instigator = instigator,
                SourceEffect = sourceEffect,
                RevealedCards = cardsRevealed
            };

            AddHistoricalRecord(record);
            sourceEffect?.AbilitySource?.Data?.ResolutionHistory?.AddHistoricalRecord(record);
        }

        /// <summary>
        /// The single entry point for adding records. It stamps the record with the next timestamp
        /// from the game state and appends it, so list order follows the order of the calls.
        /// </summary>
        private void AddHistoricalRecord(HistoricalRecord record)
        {
            record.Timestamp = mGameState.GetNextTimestamp();
            mRecords.Add(record);
        }
        
        /// <summary>
        /// Constrained only to class, so T can also be an interface that some records implement.
        /// This returns false on an empty log.
        /// </summary>
        public bool Any<T>() where T : class
        {
            return mRecords.Any(hr => hr is T);
        }
        
        public bool Any<T>(System.Func<T, bool> predicate) where T : HistoricalRecord
        {
            // The type test runs before the cast, so the predicate only ever sees records of type
            // T.
            return mRecords.Any(hr => hr is T && predicate((T) hr));
        }
        
        public bool None<T>() where T : class
        {
            // The exact negation of Any<T>, so it returns true on an empty log.
            return mRecords.Any(hr => hr is T) == false;
        }
        
        public bool None<T>(System.Func<T, bool> predicate) where T : HistoricalRecord
        {
            return mRecords.Any(hr => hr is T && predicate((T) hr)) == false;
        }

        public int CountWhere<T>(System.Func<T, bool> predicate) where T : HistoricalRecord
        {
            // Counts only the records of type T that match. Records of other types never reach the
            // predicate.
            return mRecords.Count(hr => hr is T && predicate((T) hr));
        }
        
        public int CountWhere<T>() where T : HistoricalRecord
        {
            return mRecords.Count(hr => hr is  T);
        }
        
        public List<T> Where<T>(System.Func<T, bool> predicate) where T : HistoricalRecord
        {
            // Filters by type first, then casts, then applies the predicate, returning a new list
            // in log order. Changing that list does not change the log.
            return mRecords
                .Where(hr => hr is T)
                .Cast<T>()
                .Where(typedHr => predicate(typedHr))
                .ToList();
        }
        
        // Returns all records matching a given type
        public List<T> OfType<T>() where T : HistoricalRecord
        {
            return mRecords.Where(hr => hr is T).Cast<T>().ToList();
        }
        
        // Returns the last item in `history` matching a given type (or null if none exist)
        public T LastOfTypeOrNull<T>() where T : HistoricalRecord
        {
            // LastOrDefault gives null when no record of type T exists, because T is a reference
            // type.
            return mRecords.Where(hr => hr is T).Cast<T>().LastOrDefault();
        }

        public RunStartRecord GetMostRecentRunStart()
        {
            // Builds the full list of run starts before taking the last one, so the cost grows
            // with the log. It returns null when no run has started.
            return OfType<RunStartRecord>().LastOrDefault();
        }

        public bool Run()
        {
            // True as soon as any run has started in this log, whether or not that run has ended.
            return Any<RunStartRecord>();
        }

        public bool CentralRun()
        {
            // Checks where the run began. SuccessfulCentralRun checks where it ended, so a run
            // whose target changed is classified differently by the two.
            return Any<RunStartRecord>(r => r.InitialTarget is CentralServer);
        }

        public bool SuccessfulRun()
        {
            // Looks only at run end records, so a run that is still in progress counts as neither
            // successful nor unsuccessful.
            return Any<RunEndRecord>(r => r.SuccessState == RunSuccessState.Successful);
        }

        public bool UnsuccessfulRun()
        {
            return Any<RunEndRecord>(r => r.SuccessState == RunSuccessState.Unsuccessful);
        }

        public bool SuccessfulHQRun()
        {
            return Any<RunEndRecord>(r => r.SuccessState == RunSuccessState.Successful && r.FinalTarget is HQ);
        }

        public bool SuccessfulRnDRun()
        {
            return Any<RunEndRecord>(r => r.SuccessState == RunSuccessState.Successful && r.FinalTarget is RnD);
        }

        public bool SuccessfulArchivesRun()
        {
            return Any<RunEndRecord>(r => r.SuccessState == RunSuccessState.Successful && r.FinalTarget is Archives);
        }

        public bool SuccessfulCentralRun()
        {
            return Any<RunEndRecord>(r => r.SuccessState == RunSuccessState.Successful && r.FinalTarget is CentralServer);
        }
        
        public bool SuccessfulRunOn(Server server)
        {
            // Matches the final target against the given server with ==. The start of the run
            // plays no part.
            return Any<RunEndRecord>(r => r.SuccessState == RunSuccessState.Successful && r.FinalTarget == server);
        }

        public int TotalMeatDamageAttempted()
        {
            // Adds up what was attempted, whatever was prevented. For example, one meat damage
            // record with 3 attempted and 2 successful gives 3 here and 2 from
            // TotalMeatDamageTaken. With no records the total is 0.
            return Where<DamageRecord>(dr => dr.Type == DamageType.Meat).Sum(dr => dr.AmountAttempted);
        }

        public int TotalNetDamageAttempted()
        {
            return Where<DamageRecord>(dr => dr.Type == DamageType.Net).Sum(dr => dr.AmountAttempted);
        }

        public int TotalCoreDamageAttempted()
        {
            return Where<DamageRecord>(dr => dr.Type == DamageType.Core).Sum(dr => dr.AmountAttempted);
        }

        public int TotalMeatDamageTaken()
        {
            // Adds up AmountSuccessful, the damage that went through after prevention, for meat
            // damage records only.
            return Where<DamageRecord>(dr => dr.Type == DamageType.Meat).Sum(dr => dr.AmountSuccessful);
        }

        public int TotalNetDamageTaken()
        {
            return Where<DamageRecord>(dr => dr.Type == DamageType.Net).Sum(dr => dr.AmountSuccessful);
        }

        public int TotalCoreDamageTaken()
        {
            return Where<DamageRecord>(dr => dr.Type == DamageType.Core).Sum(dr => dr.AmountSuccessful);
        }
    }

    public class InstallRecord : HistoricalRecord
    {
        /// <summary>
        /// The installed card, the server it went to, and the activation that caused the install,
        /// which may be null.
        /// </summary>
        public CardInstance InstalledCard;
        public Server TargetServer;
        public AbilityActivation AbilityActivationSource;
    }

    public class RezRecord : HistoricalRecord
    {
        public CardInstance RezzedCard;
    }
    
    public class DerezRecord : HistoricalRecord
    {
        public CardInstance DerezzedCard;
    }

    public class AdvanceRecord : HistoricalRecord
    {
        public CardInstance AdvancedCard;
    }
    
    public class TokenRecord : HistoricalRecord
    {
        /// <summary>
        /// The kind of counter this record is about.
        /// </summary>
        public CounterType TokenType;
        
        // For example, for Erica's Encore
        public CardInstance Destination;
        
        // For example, for Imp Infestation
        public CardInstance Source;
        
        public RulesEffect Effect;
    }

    public class PurgeVirusRecord : HistoricalRecord
    {
        
    }

    public class RunStartRecord : HistoricalRecord
    {
        public Run Run;
        public Server InitialTarget;
        public RulesEffect Effect;
    }

    public class RunEndRecord : HistoricalRecord
    {
        public Server FinalTarget;
        public RunSuccessState SuccessState;
        public Run Run;
    }

    public class ServerApproachedRecord : HistoricalRecord
    {
        public Server Server;
        public Run Run;
    }

    public class DamageRecord : HistoricalRecord
    {
        public DamageType Type;
        /// <summary>
        /// The damage requested, before any prevention.
        /// </summary>
        public int AmountAttempted;
        /// <summary>
        /// The damage that was actually dealt. The damage totals rely on this field being kept
        /// apart from AmountAttempted.
        /// </summary>
        public int AmountSuccessful;
        public RulesEffect Source;
        /// <summary>
        /// The cards trashed by this damage, as the list object the caller passed in.
        /// </summary>
        public List<CardInstance> CardsTrashed;
    }

    public class CardDrawRecord : HistoricalRecord
    {
        public CardInstance Card;
        public RulesEffect Effect;
    }

    public class AgendaStolenRecord : HistoricalRecord
    {
        public CardInstance OriginalCard;
        public CardInstance CardInScorePile; // Could be null if replaced with non-scoreable agenda
        public RulesEffect Effect; // Could be null for the Runner stealing Blacklist
    }

    public class ForfeitRecord : HistoricalRecord
    {
        public CardInstance Agenda;
        public AbilityActivation AbilityActivationSource;
    }

    public class AgendaScoredRecord : HistoricalRecord
    {
        public CardInstance OriginalCard;
        public CardInstance CardInScorePile; // Could be null if replaced with a non-scoreable agenda
        public RulesEffect Effect;
    }

    public class EventOpRecord : HistoricalRecord
    {
        public CardInfo EventOpCardInfo;
    }

    public class IceEncounteredRecord : HistoricalRecord
    {
        public global::Netrunner.Engine.Encounter Encounter;
    }

    public class IcePassedRecord : HistoricalRecord
    {
        public CardInstance Ice;
    }

    public class ServerCreatedRecord : HistoricalRecord
    {
        public Server Server;
    }

    public class SubroutineBrokenRecord : HistoricalRecord
    {
        public CardInstance Ice;
        public RulesEffect Effect;
        /// <summary>
        /// The position of the broken subroutine on the ice, as passed in by the caller.
        /// </summary>
        public int Index;
        
        /// <summary>
        /// Remaps Ice and Effect from this source record's own fields. Whatever the context set on
        /// those two fields of the clone is replaced here.
        /// </summary>
        protected override void PostConvert(HistoricalRecord converted, ConversionContext context)
        {
            var convertedBreakRecord = (SubroutineBrokenRecord) converted;
            convertedBreakRecord.Ice = context.GetCardInstance(Ice);
            convertedBreakRecord.Effect = context.GetRulesEffect(Effect);
        }
    }

    public class AllSubroutinesBrokenRecord : HistoricalRecord
    {
        public CardInstance Ice;
        /// <summary>
        /// A new list is built for each record, so it does not change as later breaks are logged.
        /// </summary>
        public List<RulesEffect> Effects; // The list of effects that broke subroutines as of this encounter
        /// <summary>
        /// Fixed when the record was made, so later changes in the order of the ice do not change
        /// it.
        /// </summary>
        public bool WasOutermost;
    }

    public class TagRecord : HistoricalRecord
    {
        /// <summary>
        /// The number of tags the effect tried to give, kept beside ActualTags so queries can tell
        /// when fewer tags were given.
        /// </summary>
        public int ExpectedTags;
        public int ActualTags;
    }

    public class TrashRecord : HistoricalRecord
    {
        public CardInstance TrashedCard;
        public AbilityActivation AbilityActivationSource;
        public TrashReason Reason;
        public RulesEffect SourceEffect;

        /// <summary>
        /// A record with no SourceEffect is attributed to no side, because the null-conditional
        /// gives null and that does not equal side.
        /// </summary>
        public bool IsAttributedToPlayer(PlayerSide side)
        {
            return SourceEffect?.Instigator == side;
        }
    }

    public class AbilityUsedRecord : HistoricalRecord
    {
        public CardInstance Card;
        public Ability AbilityUsed;
        /// <summary>
        /// Whether the card was installed at the moment the ability was used.
        /// </summary>
        public bool CardWasInstalled;
        public Run ActiveRunWhenUsed;
    }

    public class CardAccessedRecord : HistoricalRecord
    {
        public CardInstance CardAccessed;
    }

    public class BreachRecord : HistoricalRecord
    {
        public Server BreachedServer;
    }

    public class CardMovedRecord : HistoricalRecord
    {
        public CardInstance OriginalCard;
        /// <summary>
        /// The original card stays in OriginalCard, so both identities can be queried.
        /// </summary>
        public CardInstance NewCardInZone; // This is a different object than the original, reflecting the card's new CardID
        public CardInstanceZoneType SourceZone;
        public CardInstanceZoneType DestinationZone;
        public RulesEffect SourceEffect;
    }

    public class LoseCreditsRecord : HistoricalRecord
    {
        public PlayerSide Player;
        public int AmountLost;
        public RulesEffect SourceEffect;
    }

    public class ExposeRecord : HistoricalRecord
    {
        public List<CardInstance> ExposedCards;
        public RulesEffect SourceEffect;
    }

    public class SpendCreditsRecord : HistoricalRecord
    {
        public int NumCredits;
        public CardInstance Source;
        public PlayerSide Side;
    }

    public class ActionTakenRecord : HistoricalRecord
    {
        public AvailableAction ActionTaken;
    }

    public class CardsRevealedRecord : HistoricalRecord
    {
        public RulesEffect SourceEffect;
        public List<CardInstance> RevealedCards;
        /// <summary>
        /// The side that caused the reveal, which is not necessarily the owner of the revealed
        /// cards.
        /// </summary>
        public PlayerSide Instigator;
    }
}
