using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
    /// <summary>
    /// This interface helps encapsulate all the state-modifying methods we need for executing Netrunner Effects.
    /// IMPORTANT: when mutating game state, always use these methods to do so (instead of just modifying the gamestate directly!)
    /// Modifying GameState and not using these methods will break everything
    /// </summary>
    public class CRulesInterface
    {
        private GameSession mGameSession;

        public CRulesInterface(GameSession gs)
        {
            mGameSession = gs;
        }

        public void DrawStartingHand(PlayerSide player)
        {
            for (int i = 0; i < mGameSession.GameState.GetStartingHandSize(player); ++i)
            {
                switch (player)
                {
                    case PlayerSide.Runner:
                        MOVE_CARD_INTERNAL(mGameSession.GameState.Stack[0], CardInstanceZoneType.Grip);
                        break;
                    case PlayerSide.Corporation:
                        MOVE_CARD_INTERNAL(mGameSession.GameState.RnD.Deck[0], CardInstanceZoneType.HQ);
                        break;
                }

            }
        }

        public void TrashCardsDirect(List<CardInstance> cardsToTrash, RulesEffect sourceEffect, TrashReason reason)
        {
            // An empty list returns before OnGroupTrashed fires, so listeners never see an empty
            // group; the recursive call for hosted cards relies on this to end.
            if(cardsToTrash.Count == 0)
            {
                return;
            }

            // Cards already in a discard pile or ColdStorage are dropped, so trashing an
            // already-trashed card is a no-op and never makes a second copy.
            List<CardInstance> filteredCardsToTrash = cardsToTrash.Where((card) => card.Zone != CardInstanceZoneType.Archives && card.Zone != CardInstanceZoneType.Heap && card.Zone != CardInstanceZoneType.ColdStorage)
                .ToList();

            List<CardInstance> trashedCards = new List<CardInstance>();

            //Create the trashed cards
            foreach(CardInstance card in filteredCardsToTrash)
            {
                // A trashed card is a fresh CardInstance with new ids; the original is parked in
                // ColdStorage and linked via NewVersion/OldVersion below, so listeners can tell
                // the two apart.
                CardInstance trashedCard = new CardInstance(card.Info, mGameSession.TimingEngine, mGameSession.GameState, mGameSession.GameState.GetNextId(), mGameSession.GameState.GetNextCardIndex());

                // Corp cards that were unrezzed, face down or in a hidden zone (state None) land
                // face down in Archives; every Runner card and every rezzed or face-up Corp card
                // lands face up.
                bool trashedFaceDown = trashedCard.Info.Side == PlayerSide.Corporation && (card.CardState == CardState.Unrezzed || card.CardState == CardState.FaceDown || card.CardState == CardState.None);
                if(trashedFaceDown)
                {
                    trashedCard.SetCardState(CardState.FaceDown);
                }
                else
                {
                    trashedCard.SetCardState(CardState.FaceUp);
                }

                trashedCards.Add(trashedCard);

                //Hand has to be manually hidden after a card is trashed
                if(card.Zone == CardInstanceZoneType.HQ)
                {
                    foreach(CardInstance c in mGameSession.GameState.HQ.Hand)
                    {
                        c.RunnerVisibilityOverride = false;
                    }
                }

                //Copy visibility: The trashed card is the new representation of the old
                //This allows you to trash cards in the stack while being able to see the remaining cards
                //without allowing you to cheat by trashing non-first cards in the stack
                trashedCard.CorpVisibilityOverride = card.CorpVisibilityOverride;
                trashedCard.RunnerVisibilityOverride = card.RunnerVisibilityOverride;
            }

            // OnGroupTrashed fires once for the whole batch, before any per-card trigger and
            // before any card moves, so group listeners still see every original in its old zone.
            mGameSession.TimingEngine.FireTrigger(new TriggerParameters()
            {
                TriggerType = EventTrigger.OnGroupTrashed,
                OriginalCardList = filteredCardsToTrash,
                SubjectCardList = trashedCards,
                EffectSource = sourceEffect
            });

            // trashedCards was built in the same order as filteredCardsToTrash, so index i pairs
            // each original with its copy.
            for(int i = 0; i < filteredCardsToTrash.Count; ++i)
            {
                CardInstance originalCardToTrash = filteredCardsToTrash[i];
                CardInstance trashedCard = trashedCards[i];

                //EventTrigger.OnOtherTrashed for other abilities to listen to trash
                mGameSession.TimingEngine.FireTrigger(new TriggerParameters()
                {
                    TriggerType = EventTrigger.OnOtherTrashed,
                    OriginalCard = originalCardToTrash,
                    SubjectCard = trashedCard,
                    EffectSource = sourceEffect,
                    TrashReason = reason
                });

                //EventTrigger.OnTrashed for the card to listen to itself being trashed. This has to come before revealing. InfoVigil redirect must be direct triggered inbetween
                mGameSession.TimingEngine.FireDirectTrigger(trashedCard, new TriggerParameters()
                {
                    TriggerType = EventTrigger.OnTrashed,
                    OriginalCard = originalCardToTrash,
                    SubjectCard = trashedCard,
                    EffectSource = sourceEffect,
                    TrashReason = reason
                });

                //OnCardRemoved -- Uninstalling fires uninstall event when it gets moved
                if (originalCardToTrash.Zone == CardInstanceZoneType.CorpInstalled || originalCardToTrash.Zone == CardInstanceZoneType.Rig)
                {
                    mGameSession.TimingEngine.FireTrigger(new TriggerParameters()
                    {
                        TriggerType = EventTrigger.OnCardUninstalled,
                        OriginalCard = originalCardToTrash,
                        SubjectCard = trashedCard,
                        EffectSource = sourceEffect
                    });
                }

                // Persistent abilities of the card being accessed are kept as delayed triggers
                // lasting until the run ends, so they still apply after the card leaves play.
                foreach(Ability ability in originalCardToTrash.GetFinalTriggeredAbilities())
                {
                    if(ability.IsPersistentAbility && mGameSession.TimingEngine.GetAccessedCard() == originalCardToTrash)
                    {
                        ability.DelayedTriggerCreationData = new AbilityInvocationData(mGameSession.GameState, mGameSession.TimingEngine)
                        {
                            SourceCard = originalCardToTrash
                        };
                        ability.DelayedTriggerDuration = RulesScope.Run;
                        mGameSession.GameState.DelayedTriggers.Add(ability);
                    }
                }

                //Determine if the card was in front of the current run position 
                //Do this before moving because we have to check its current position
                int originalIndex = -1;
                // The position must be read before the move below, since the card is no longer in
                // the server's ice list afterwards.
                if(mGameSession.GameState.CurrentServer != null)
                {
                    originalIndex = mGameSession.GameState.CurrentServer.Ice.IndexOf(originalCardToTrash);
                }
                // Ice inward of the outermost remaining ice has already been passed. Removing it
                // shifts the remaining count down by one. For example, with IceRemainingInRun = 3,
                // trashing ice at index 0 or 1 lowers it to 2, but trashing index 2, the ice now
                // in front of the runner, does not.
                bool isOutermostIceUpdate = originalIndex != -1 && originalIndex < mGameSession.GameState.IceRemainingInRun - 1;
                //Check for ice encounter being updated
                CardInstance originalIceEncounter = mGameSession.TimingEngine.GetEncounteredIce();
                CardInstance originalIceApproach = mGameSession.TimingEngine.GetApproachedIce();

                // Runner cards go to the Heap and Corp cards to Archives, whatever zone they left.
                CardInstanceZoneType resultZone = originalCardToTrash.Info.Side == PlayerSide.Runner ? CardInstanceZoneType.Heap : CardInstanceZoneType.Archives;

                //Add move record to history
                mGameSession.GameState.TurnHistory.AddTrashRecord(originalCardToTrash, sourceEffect, sourceEffect?.AbilitySource, reason);
                // The history record uses the zone the card is in before the move, so it must be
                // written before MOVE_CARD_INTERNAL.
                mGameSession.GameState.TurnHistory.AddCardMovedRecord(originalCardToTrash, trashedCard, originalCardToTrash.Zone, resultZone, sourceEffect);

                //Check if we're currently accessing this. If we are stop access
                if (mGameSession.GameState.AccessedCard == originalCardToTrash)
                {

                    //Move these to abilities queue in case triggers have broken access -- have to stop access rather than just
                    //going to take advantage of sunset etc
                    mGameSession.TimingEngine.ForceEndAccess();
                    // A card trashed while being accessed has been seen by the runner, so it goes
                    // to Archives face up even if it was face down.
                    trashedCard.SetCardState(CardState.FaceUp);
                }
                
                //Check for cards that require clean up after trashing
                if(originalIceApproach == originalCardToTrash)
                {
                    mGameSession.TimingEngine.CleanUpEncounterOrApproachDueToUninstall(originalCardToTrash);
                }
                else if(originalIceEncounter == originalCardToTrash)
                {
                    mGameSession.TimingEngine.CleanUpEncounterOrApproachDueToUninstall(originalCardToTrash);
                }
                //Check for updating ice remaining in run
                //This has to happen AFTER cards are removed -- otherwise we might move back a position into an uninstalled ice next turn
                else if (isOutermostIceUpdate)
                {
                    --mGameSession.GameState.IceRemainingInRun;
                }

                // Zone, index and server are captured before the move because the AI knowledge
                // event needs the card's old location.
                CardInstanceZoneType resultCoreZone = originalCardToTrash.Zone;
                int resultIndex = originalCardToTrash.GetIndexInZone();
                Server resultServer = originalCardToTrash.Server;

                //Execute the move
                MOVE_CARD_INTERNAL(trashedCard, resultZone);
                // The original goes to ColdStorage instead of being deleted, so references held by
                // pending triggers still resolve and keep their last server.
                MOVE_CARD_INTERNAL(originalCardToTrash, CardInstanceZoneType.ColdStorage);

                //AI KNowledge system
                mGameSession.AIKnowledgeEventStream?.CardMoved(originalCardToTrash, trashedCard, resultCoreZone, resultZone, resultIndex, resultServer, trashedCard.GetIndexInZone(), null, null);


                //Stack and Archives are not retained upon next retrieval
                originalCardToTrash.NewVersion = trashedCard;
                trashedCard.OldVersion = originalCardToTrash;

                //NotifyIdChange touches this list -- we cannot clear as we still need it
                mGameSession.GameState.IdChanges.Add(originalCardToTrash.InstanceID, trashedCard.InstanceID);

                //Recursive trash!
                List<CardInstance> hostedCards = originalCardToTrash.HostChildren.ToList();
                originalCardToTrash.HostChildren.Clear();
                if (originalCardToTrash.HostParent != null)
                {
                    originalCardToTrash.HostParent.HostChildren.Remove(originalCardToTrash);
                    originalCardToTrash.HostParent = null;
                }
                List<CardInstance> unTrashedHostedCards = hostedCards.Where(hc => !filteredCardsToTrash.Contains(hc)).ToList();
                TrashCardsDirect(unTrashedHostedCards, null, TrashReason.IllegalHost);

            }


        }

        /// <summary>
        /// Moves a card with all rule side effects: visibility transfer, run-position bookkeeping,
        /// version linking, history, AI knowledge and install, score or steal triggers. newCard may
        /// equal originalCard for an in-place move. inwardOfIndex shifts the outermost-index check
        /// by one when an install is counted against an index one step further in.
        /// </summary>
        public void MoveCardWithSideEffects(CardInstance originalCard, CardInstance newCard, CardInstanceZoneType zone, CardMoveType moveType, Server server, int position, CardInstance host = null, bool moveToFront = false, RulesEffect sourceEffect = null, bool inwardOfIndex = false)
        {
            //Before moving, store these states in case this move would re-point them to new locations
            //It's expected that Move effect will either move to 
            //Encounter:
            //  (1) Trash current -> set to null in trashing function
            //  (2) Move within run -> will undo update and redirect to moved card
            //  (3) Out of run -> runner will pack / blank state for DidEncounterCurrentIceUpdate and other cards using encounter ice will clean up
            //  (4) Install on any server -> should not remove runner from run
            //Approach:
            //  (1) Trash current -> set to null in trashing function
            //  (2) Move rez in new outermost position of same server -> runner will breach regardless
            //  (3) Move to outermost position of new server -> runner will breach regardless
            //  (4) Move to different position in same server -> runner will breach regardless
            //  (5) Move to different server but not outermost -> runner will fail to breach
            //Store whether the card was in front of the current run position or not
            //  (1) derez has to happen before move bc we need to grab the position
            //  (2) Trashing -- cleanup still happens after trash in the TrashCards handler
            //  (3) All other operatiosn except advancement will not leave run so dont have to worry about updated runs
            //Strictly speaking "currently derezzed" is not necc to know about: The derez event should have happened before the first move
            bool isOutermostIceUpdate = false;
            bool approachedIceUpdate = false;
            bool encounteredIceUpdate = false;
            // This only means the card goes from installed to installed, which may be the same
            // server. It drives the rerouting of approached or encountered ice below.
            bool movingToNewNonCentralServer = originalCard.Zone == CardInstanceZoneType.CorpInstalled && zone == CardInstanceZoneType.CorpInstalled;
            bool movingOutOfServer = (originalCard.Zone == CardInstanceZoneType.CorpInstalled && zone != CardInstanceZoneType.CorpInstalled) || (originalCard.Zone == CardInstanceZoneType.Rig && zone != CardInstanceZoneType.Rig);
            CardInstanceZoneType originalZone = originalCard.Zone;

            // Run identity and the ice index must be captured before the move; afterwards the
            // card's old position is gone.
            if (mGameSession.TimingEngine.GetRunState() != RunState.None)
            {

                Server runServer = mGameSession.TimingEngine.GetRunServer();
                CardInstance approachedIce = mGameSession.TimingEngine.GetApproachedIce();
                CardInstance encounteredIce = mGameSession.TimingEngine.GetEncounteredIce();

                //Update idenitity bits, as well as all ice remaining stuff
                approachedIceUpdate = originalCard == approachedIce;
                encounteredIceUpdate = originalCard == encounteredIce;
                int originalIndex = runServer.Ice.IndexOf(originalCard);
                isOutermostIceUpdate = originalIndex != -1 && originalIndex < mGameSession.GameState.IceRemainingInRun - 1;

                // When it is approached or encountered, the ice must be the outermost remaining
                // ice, index IceRemainingInRun - 1. The asserts check that approach, encounter and
                // passed-ice states are mutually exclusive.
                bool isOutermostIce = (originalIndex + 1 == mGameSession.GameState.IceRemainingInRun);
                Asserts.True(!approachedIceUpdate || !encounteredIceUpdate);
                Asserts.True(!approachedIceUpdate || !isOutermostIceUpdate);
                Asserts.True(!encounteredIceUpdate || !isOutermostIceUpdate);
                Asserts.True((!encounteredIceUpdate && !approachedIceUpdate) || isOutermostIce);
            }


            // Access is ended before the move so the access flow never holds a card that has left
            // its zone.
            if (mGameSession.TimingEngine.GetAccessedCard() == originalCard)
            {
                mGameSession.TimingEngine.ForceEndAccess();
            }

            // Visibility is decided here from the origin zone, before the move, using the original
            // card's overrides and state.
            if(originalZone == CardInstanceZoneType.Grip)
            {
                //This means transform to the run
                if(zone == CardInstanceZoneType.Stack)
                {
                    //Runner knows this to be the first card in stack
                    newCard.RunnerVisibilityOverride = true;

                    //Forfeit fix: Trashing works this way -- visible for runner, invisible for corp, before transforming into archives or stack
                    //When forfeited from grip -> stack the cards become invisible for corp because this means we should hide the top
                    //card after forfeit until the runner reveals they forfeited to make sure the corp doesnt cheat
                    mGameSession.GameState.Grip.ForEach((x) => { x.CorpVisibilityOverride = false; });
                }
                else
                {
                    //Pass down the zone from before
                    newCard.CorpVisibilityOverride = originalCard.CorpVisibilityOverride;
                }
            }
            else if(originalZone == CardInstanceZoneType.HQ)
            {
                
                // Each move out of HQ except Steal hides the rest of HQ from the runner, because
                // the runner can no longer tell which revealed cards remain.
                if(moveType == CardMoveType.Install)
                {
                    //Most rules allow installing without selecting the card
                    Asserts.True(zone == CardInstanceZoneType.CorpInstalled);
                    //All HQ cards located in hq become invisible
                    mGameSession.GameState.HQ.Hand.ForEach((x) => { x.RunnerVisibilityOverride = false; });
                }
                else if(moveType == CardMoveType.Play)
                {
                    Asserts.True(zone == CardInstanceZoneType.EventOpPlayZone);
                    //All HQ cards located in hq become invisible
                    mGameSession.GameState.HQ.Hand.ForEach((x) => { x.RunnerVisibilityOverride = false; });
                }
                else if(moveType == CardMoveType.Trash)
                {
                    Asserts.True(zone == CardInstanceZoneType.Archives);
                    //All HQ cards located in hq become invisible
                    mGameSession.GameState.HQ.Hand.ForEach((x) => { x.RunnerVisibilityOverride = false; });
                }
                //We dont check for Steal becaust the unique case (Jackpot) should keep it revealed
                else if (moveType != CardMoveType.Steal)
                {
                    // A card moved from HQ to R&D is known to the Corp, so the Corp override is
                    // set on the new instance.
                    if(zone == CardInstanceZoneType.RnD)
                    {
                        //All HQ cards located in hq become invisible
                        mGameSession.GameState.HQ.Hand.ForEach((x) => { x.RunnerVisibilityOverride = false; });
                        //Hide top based on the original instance -- this is probably placed down immensely
                        newCard.CorpVisibilityOverride = true;
                    }
                    else if(zone == CardInstanceZoneType.CorpScorePile)
                    {
                        //All HQ cards located in hq become invisible
                        mGameSession.GameState.HQ.Hand.ForEach((x) => { x.RunnerVisibilityOverride = false; });
                    }
                    else if(zone == CardInstanceZoneType.CorpExile)
                    {
                        //All HQ cards located in hq become invisible
                        mGameSession.GameState.HQ.Hand.ForEach((x) => { x.RunnerVisibilityOverride = false; });
                    }
                    else
                    {
                        // Any other destination from HQ with a non-steal move type breaks the
                        // expected move set.
                        Asserts.Unreachable();
                    }
                }
            }
            else if(originalZone == CardInstanceZoneType.Heap)
            {
                //Pass down last zone as heap does not retain runner visibility
                newCard.CorpVisibilityOverride = originalCard.CorpVisibilityOverride;
            }
            else if(originalZone == CardInstanceZoneType.RnD)
            {
                //Both sides lose knowledge of the card when it moves within the deck
                if(zone == CardInstanceZoneType.RnD)
                {
                    originalCard.CorpVisibilityOverride = false;
                    originalCard.RunnerVisibilityOverride = false;
                }
                else
                {
                    newCard.CorpVisibilityOverride = originalCard.CorpVisibilityOverride;
                    newCard.RunnerVisibilityOverride = originalCard.RunnerVisibilityOverride;
                }
            }
            else if(originalZone == CardInstanceZoneType.Stack)
            {
                //Both sides lose knowledge of the card when it moves within the deck
                if(zone == CardInstanceZoneType.Stack)
                {
                    originalCard.CorpVisibilityOverride = false;
                    originalCard.RunnerVisibilityOverride = false;
                }
                else
                {
                    newCard.CorpVisibilityOverride = originalCard.CorpVisibilityOverride;
                    newCard.RunnerVisibilityOverride = originalCard.RunnerVisibilityOverride;
                }
            }
            else if(originalZone == CardInstanceZoneType.Archives)
            {
                //Runner knows the card if it was faceup in archives
                newCard.RunnerVisibilityOverride = originalCard.CardState == CardState.FaceUp;
                if(originalCard.CardState == CardState.FaceDown)
                {
                    mGameSession.GameState.Archives.Discard.ForEach((x) => { x.RunnerVisibilityOverride = false; });
                }
            }
            else if(originalZone == CardInstanceZoneType.CorpInstalled)
            {
                //Runner should know the card location if it's rezzed, faceup, or runnerOverriden (CustomBiotics)
                newCard.RunnerVisibilityOverride = originalCard.CardState == CardState.FaceUp || originalCard.CardState == CardState.Rezzed || originalCard.RunnerVisibilityOverride;
                //Corp should always know the card location
                newCard.CorpVisibilityOverride = true;
            }
            else if(originalZone == CardInstanceZoneType.Rig)
            {
                //Should always be visible to corp. We'll maintain the runner
                newCard.CorpVisibilityOverride = originalCard.CardState == CardState.FaceUp || originalCard.CorpVisibilityOverride;
                newCard.RunnerVisibilityOverride = true;
            }

     
            // The old index and server are read before the move for the AI knowledge event.
            int resultIndex = originalCard.GetIndexInZone();
            Server resultServer = originalCard.Server;

            MOVE_CARD_INTERNAL(newCard, zone, server, position, host, moveToFront);

            //Tell the AI engine to know about the move-- notice that if it downloads it starts knowing about the card, but dosent know what it is
            mGameSession.AIKnowledgeEventStream?.CardMoved(originalCard, newCard, originalZone, zone, resultIndex, resultServer, newCard.GetIndexInZone(), server, host);

            //Update run states
            if (isOutermostIceUpdate)
            {
                --mGameSession.GameState.IceRemainingInRun;
            }
            if (approachedIceUpdate)
            {
                //Check if we moved from the server (uninstall) or whether we changed server/position (same-server move)
                //See above: In both cases the runner gets to breach, so it's about what to do w/ ice
                if(movingToNewNonCentralServer || movingOutOfServer)
                {
                    //Uninstall current approaching ice behavior. In this case just reroute the update to handle
                    mGameSession.TimingEngine.CleanUpEncounterOrApproachDueToUninstall(originalCard);
                }
            }
            else if (encounteredIceUpdate)
            {
                //Check if we moved from the server (uninstall) or whether we changed server/position (same-server move)
                //See above: In a moving out of the server case, the runner needs to pack.
                //In a case of moving outward it should go into approaching
                if(movingOutOfServer)
                {
                    mGameSession.TimingEngine.CleanUpEncounterOrApproachDueToUninstall(originalCard);
                }
                else if(movingToNewNonCentralServer)
                {
                    //In this case we will move to the outermost location -- runner will need to re-approach
                    mGameSession.TimingEngine.FollowMovedEncounteredIce();
                }
            }

            //Cards should always trash, even if they move to the heap
            if (newCard != originalCard)
            {
                //Stack and Archives are not retained upon next retrieval
                MOVE_CARD_INTERNAL(originalCard, CardInstanceZoneType.ColdStorage);
                originalCard.NewVersion = newCard;
                newCard.OldVersion = originalCard;
                mGameSession.GameState.IdChanges.Add(originalCard.InstanceID, newCard.InstanceID);
            }

            //Broadcast leaving the run
            if(movingOutOfServer)
            {
                mGameSession.TimingEngine.FireTrigger(new TriggerParameters()
                {
                    TriggerType = EventTrigger.OnCardUninstalled,
                    OriginalCard = originalCard,
                    SubjectCard = newCard,
                    EffectSource = sourceEffect,
                });
            }

            mGameSession.GameState.TurnHistory.AddCardMovedRecord(originalCard, newCard, originalZone, zone, sourceEffect);

            //Install and va -- assume that uniqueness can wait till GameState.Finalize!
            if (moveType == CardMoveType.Install  && zone == CardInstanceZoneType.CorpInstalled)
            {
                Asserts.True(newCard != null, "Installing null card in server");
                //Assertion to guard against puttuing cards into centrals - shouldnt be a checked state in game.
                Asserts.True(newCard.Info.Type == CardType.Upgrade || server is RemoteServer || newCard.IsIce, "Installing null card or non-Upgrade in a central server");
                // Only ice may be placed at a non-zero position, and the position can be at most
                // Ice.Count, which appends as the outermost ice.
                Asserts.True(position >= 0);
                Asserts.True(position == 0 || newCard.IsIce);
                Asserts.True(server == null || position <= server.Ice.Count);

                //Public and revealed agendas start revealed
                if(newCard.Info.Type == CardType.Agenda && newCard.GetFinalSubtypes().Contains(Subtype.Public))
                {
                    newCard.SetCardState(CardState.FaceUp);
                    mGameSession.AIKnowledgeEventStream?.CardSeen(newCard, CardInstanceZoneType.CorpInstalled, newCard.Server, newCard.GetIndexInZone());
                }
                else
                {
                    newCard.SetCardState(CardState.Unrezzed);
                }

                //Update run ice remaining if the runner is currently running
                //This should only ever involve corp card installs!
                if (newCard.IsIce && mGameSession.TimingEngine.GetRunState() != RunState.None && mGameSession.GameState.CurrentServer == server)
                {
                    // Installing ice inward of the current outermost remaining ice adds one to the
                    // ice left to pass. For example, with IceRemainingInRun = 2 the outermost
                    // index is 1; installing at position 0 raises it to 3, while installing at
                    // position 2 or beyond does not.
                    int originalOutermostIndex = mGameSession.GameState.IceRemainingInRun - 1;
                    if(inwardOfIndex)
                    {
                        originalOutermostIndex += 1;
                    }
                    if (position < originalOutermostIndex)
                    {
                        mGameSession.GameState.IceRemainingInRun += 1;
                    }
    
                }
                mGameSession.TimingEngine.FireTrigger(EventTrigger.OnOtherCorpCardInstalled, newCard);
            }
            else if (moveType == CardMoveType.Install && zone == CardInstanceZoneType.Rig)
            {
                if(host != null)
                {
                    mGameSession.GameState.HostCard(host.InstanceID, newCard.InstanceID);
                }
                // Recurring credits are granted on install for runner cards. For Corp cards this
                // happens in RezCard instead.
                newCard.Credits += newCard.CardRules.MaxRecurringCredits(newCard);
                mGameSession.TimingEngine.FireDirectTrigger(newCard, EventTrigger.OnInstall);
                mGameSession.TimingEngine.FireTrigger(EventTrigger.OnOtherInstalled, newCard);

                //Assert which cards are installed and place bindings/handle uniqueness
                if (newCard.Info.IsUnique)
                {
                    List<CardInstance> uninstallList = new List<CardInstance>();
                    foreach (CardInstance card in mGameSession.GameState.AllCardInstances)
                    {
                        if (card != newCard && card.Info.Title == newCard.Info.Title && card.Zone == CardInstanceZoneType.Rig)
                        {
                            uninstallList.Add(card);
                        }
                    }
                    TrashCardsDirect(uninstallList, null, TrashReason.UniquenessViolation);
                }
            }
            else if (moveType == CardMoveType.Score)
            {
                mGameSession.TimingEngine.FireTrigger(new TriggerParameters()
                {
                    TriggerType = EventTrigger.OnOtherScored,
                    OriginalCard = originalCard,
                    SubjectCard = newCard
                });
                //Make sure OnScore is a direct trigger so it always lands before OnOtherScored
                mGameSession.TimingEngine.FireDirectTrigger(newCard, new TriggerParameters()
                {
                    TriggerType = EventTrigger.OnScore,
                    OriginalCard = originalCard,
                    SubjectCard = newCard
                });
                mGameSession.GameState.TurnHistory.AddAgendaScoredRecord(originalCard, newCard, null);
                // This flag is set after both triggers have fired, so a current is marked for
                // trashing only once the score or steal is complete.
                mGameSession.TimingEngine.TrashCurrentDueToAgendaScoreOrSteal = true;

            }
            else if(moveType == CardMoveType.Steal)
            {
                mGameSession.TimingEngine.FireTrigger(EventTrigger.OnOtherStolen, newCard);

                //Make sure OnSteal is a direct trigger so it always lands before OnOtehrStolen
                mGameSession.TimingEngine.FireDirectTrigger(newCard, EventTrigger.OnStolen);
                mGameSession.GameState.TurnHistory.AddAgendaStolenRecord(originalCard, newCard, sourceEffect);
                mGameSession.TimingEngine.TrashCurrentDueToAgendaScoreOrSteal = true;
            } else if(moveType == CardMoveType.Forfeit)
            {
                // sourceEffect is dereferenced here without a null check, so forfeits must always
                // pass an effect.
                mGameSession.GameState.TurnHistory.AddForfeitRecord(newCard, sourceEffect.AbilitySource);

            }
        }

        //SwapWithRunCheck -- for archived stuff, runs
        public void SwapCardLocations(CardInstance a, CardInstance b)
        {
            bool aInstalled = a.Zone == CardInstanceZoneType.CorpInstalled || a.Zone == CardInstanceZoneType.Rig;
            bool bInstalled = b.Zone == CardInstanceZoneType.CorpInstalled || b.Zone == CardInstanceZoneType.Rig;

            if(aInstalled && bInstalled)
            {
                if(a.Info.Type != CardType.ICE || b.Info.Type != CardType.ICE)
                {
                    throw new NotImplementedException("Swapping of 2 installed cards only supports 2 ice being swapped");
                }
                if (a.Zone == CardInstanceZoneType.CorpInstalled && b.Zone == CardInstanceZoneType.CorpInstalled)
                {
                    Server aServer = mGameSession.GameState.GetServerByCardInstance(a);
                    int aIndex = aServer.Ice.IndexOf(a);

                    Server bServer = mGameSession.GameState.GetServerByCardInstance(b);
                    int bIndex = bServer.Ice.IndexOf(b);

                    CardInstance approachIce = mGameSession.TimingEngine.GetApproachedIce();
                    CardInstance encounteredIce = mGameSession.TimingEngine.GetEncounteredIce();

                    // History is written before the swap so each record holds the card's zone
                    // before it moved.
                    mGameSession.GameState.TurnHistory.AddCardMovedRecord(a, a, a.Zone,b.Zone, null);
                    mGameSession.GameState.TurnHistory.AddCardMovedRecord(b, b, b.Zone,a.Zone, null);
                    //Swaps.
                    MOVE_CARD_INTERNAL(a, CardInstanceZoneType.CorpInstalled, bServer, bIndex, null, false);
                    MOVE_CARD_INTERNAL(b, CardInstanceZoneType.CorpInstalled, aServer, aIndex, null, false);

                    //This is when it matters what the zone is now -- we dont want to force the runner to uninstall ice if they
                    //are being swapped in-run
                    if (encounteredIce == a || encounteredIce == b)
                    {
                        mGameSession.TimingEngine.FollowMovedEncounteredIce();
                    }
               
                }
                else
                {
                    Asserts.Unreachable();
                }
            }
            else if (aInstalled || bInstalled)
            {
                //Current encountered or approached that is being swapped out
                CardInstance encounteredIce = mGameSession.TimingEngine.GetEncounteredIce();
                CardInstance approachedIce = mGameSession.TimingEngine.GetApproachedIce();

                CardInstance installed = aInstalled ? a : b;
                CardInstance nonInstalled = aInstalled ? b : a;
                

                //Setup variables we need in order to swap
                Server server = installed.Server;
                // Non-ice cards go into the root, where the position is unused, so -1 stays for
                // them.
                int positionInServer = -1;

                //Preconditions for needing to swap stuff
                Asserts.True(installed.IsIce == nonInstalled.IsIce, "Can't mix and match ice/non-ice when swapping");
                if(installed.IsIce)
                {
                    positionInServer = server.Ice.IndexOf(installed);
                }

                //Move the installed one to its resulting zone
                MOVE_CARD_INTERNAL(installed, nonInstalled.Zone);

                //Do logic specific to what the non installed ice is
                if(nonInstalled.IsIce)
                {
                    //Reinstall the non-installed ice into the server at the desired position
                    MOVE_CARD_INTERNAL(nonInstalled, CardInstanceZoneType.CorpInstalled, server, positionInServer, null, false);
                    // Swapped-in cards always enter unrezzed, whatever state they had before.
                    nonInstalled.SetCardState(CardState.Unrezzed);

                    //Make sure the run specific fields (encountered / approached etc) stay consistent and correct 
                    //Shouldnt happen but consider swapping ice outside of run going from outermost to some other position
                    if(encounteredIce == installed)
                    {
                        mGameSession.TimingEngine.CleanUpEncounterOrApproachDueToUninstall(installed);
                    }
                    mGameSession.TimingEngine.FireTrigger(EventTrigger.OnOtherCorpCardInstalled, nonInstalled);
                }
                else if (nonInstalled.CanBeInRoot)
                {
                    //Reinstall the non-installed ice into the server at the desired position
                    MOVE_CARD_INTERNAL(nonInstalled, CardInstanceZoneType.CorpInstalled, server, 0, null, false);
                    nonInstalled.SetCardState(CardState.Unrezzed);
                    mGameSession.TimingEngine.FireTrigger(EventTrigger.OnOtherCorpCardInstalled, nonInstalled);

                }
                else if (nonInstalled.RunnerInstallable)
                {
                    throw new NotImplementedException("Runner card swapping not implemented");
                }
                else
                {
                    Asserts.Unreachable();
                }

            }
            else
            {
                throw new NotImplementedException("Swapping of 2 non-installed cards not supported");
            }

           
        }

        //No side-effect call to move a card in gamestate. This is the only place this should ever happen. DO NOT MUTATE GAMESTATE
        //OUTSIDE OF THIS FUNCTION
        public void MOVE_CARD_INTERNAL(CardInstance card, CardInstanceZoneType zone)
        {
            MOVE_CARD_INTERNAL(card, zone, null, 0, null, false);
        }

        public void MOVE_CARD_INTERNAL(CardInstance card, CardInstanceZoneType zone, Server server, int position, CardInstance host, bool moveToFront)
        {
            Asserts.True(card != null);
            // moveToFront only applies to decks, a host only to installed zones, and a server only
            // to Corp installs.
            Asserts.True(!moveToFront || zone == CardInstanceZoneType.RnD || zone == CardInstanceZoneType.Stack);
            Asserts.True(zone == CardInstanceZoneType.CorpInstalled || zone == CardInstanceZoneType.Rig || host == null);
            Asserts.True(zone == CardInstanceZoneType.CorpInstalled || server == null);
            card.LastServer = card.Server;

            // Handle hosting (only for cards that can host)
            if (card.HostParent != null)
            {
                card.HostParent.HostChildren.Remove(card);
                card.HostParent = null;
            }

            //Remove the card from wherever it currently is
            mGameSession.GameState.RunnerScorePile.Remove(card);
            mGameSession.GameState.CorpScorePile.Remove(card);
            mGameSession.GameState.Rig.Remove(card);
            mGameSession.GameState.Grip.Remove(card);
            mGameSession.GameState.Heap.Remove(card);
            mGameSession.GameState.HQ.Ice.Remove(card);
            mGameSession.GameState.HQ.Hand.Remove(card);
            mGameSession.GameState.HQ.Root.Remove(card);
            mGameSession.GameState.RnD.Ice.Remove(card);
            mGameSession.GameState.RnD.Deck.Remove(card);
            mGameSession.GameState.RnD.Root.Remove(card);
            mGameSession.GameState.Archives.Ice.Remove(card);
            mGameSession.GameState.Archives.Discard.Remove(card);
            mGameSession.GameState.Archives.Root.Remove(card);
            mGameSession.GameState.Stack.Remove(card);
            mGameSession.GameState.SetAside.Remove(card);
            foreach (RemoteServer remoteServer in mGameSession.GameState.RemoteServers)
            {
                remoteServer.Ice.Remove(card);
                remoteServer.Root.Remove(card);
            }
            card.Server = null;

            //Remove from runner and corp looked at
            foreach (List<CardInstance> cardlist in mGameSession.GameState.CorpLookedAt.Values)
            {
                cardlist.Remove(card);
            }
            foreach (List<CardInstance> cardlist in mGameSession.GameState.RunnerLookedAt.Values)
            {
                cardlist.Remove(card);
            }

            // LastZone and LastServer keep the origin for ColdStorage and for effects that check
            // where a card came from.
            card.LastZone = card.Zone;
            // Handle adding the card to its new zone
            if(server != null)
            {
                card.Server = server;
                // The insert position must be within 0..Ice.Count, or List.Insert throws.
                if (card.IsIce)
                {
                    server.Ice.Insert(position, card);
                }
                else
                {
                    //Currently do not support ice and non-ice in the same server
                    server.Root.Add(card);
                }
            }

            switch (zone)
            {
                case CardInstanceZoneType.CorpId:
                    card.SetCardState(CardState.FaceUp);
                    mGameSession.GameState.CorpId = card;
                    break;
                case CardInstanceZoneType.HQ:
                    card.SetCardState(CardState.None);
                    //Some cards assume the card is Set to the server when moved -- add this here
                    mGameSession.GameState.HQ.Hand.Add(card);
                    card.Server = mGameSession.GameState.HQ;
                    break;
                case CardInstanceZoneType.RnD:
                    //RnD cards are face down
                    card.SetCardState(CardState.None);
                    //Some cards assume the card is Set to the server when moved -- add this here
                    if (moveToFront)
                    {
                        mGameSession.GameState.RnD.Deck.Insert(0, card);
                    }
                    else
                    {
                        mGameSession.GameState.RnD.Deck.Add(card);
                    }
                    card.Server = mGameSession.GameState.RnD;
                    break;
                case CardInstanceZoneType.Archives:
                    // Archives keeps face-down or face-up status: unrezzed goes face down, rezzed
                    // goes face up, and None (from a hidden zone) is left unchanged.
                    CardState archiveState = card.CardState;
                    switch (archiveState)
                    {
                        case CardState.Unrezzed:
                        case CardState.FaceDown:
                            card.SetCardState(CardState.FaceDown);
                            break;
                        //Assert is that all cards that are faceup ALWAYS have the same zone state as archives
                        case CardState.FaceUp:
                        case CardState.None:
                            break;
                        case CardState.Rezzed:
                            card.SetCardState(CardState.FaceUp);
                            break;
                        default:
                            {
                                //Should be unreachable
                                break;
                            }

                    }

                    mGameSession.GameState.Archives.Discard.Add(card);
                    card.Server = mGameSession.GameState.Archives;
                    break;
                case CardInstanceZoneType.CorpScorePile:
                    card.SetCardState(CardState.FaceUp);
                    mGameSession.GameState.CorpScorePile.Add(card);
                    break;
                case CardInstanceZoneType.CorpExile:
                    card.SetCardState(CardState.FaceUp);
                    mGameSession.GameState.CorpExile.Add(card);
                    break;
                case CardInstanceZoneType.RunnerId:
                    card.SetCardState(CardState.FaceUp);
                    mGameSession.GameState.RunnerId = card;
                    break;
                case CardInstanceZoneType.RunnerScorePile:
                    card.SetCardState(CardState.FaceUp);

                    mGameSession.GameState.RunnerScorePile.Add(card);
                    break;
                case CardInstanceZoneType.RunnerExile:
                    card.SetCardState(CardState.FaceUp);
                    mGameSession.GameState.RunnerExile.Add(card);
                    break;
                case CardInstanceZoneType.Stack:
                    //Stack cards are face down
                    card.SetCardState(CardState.None);
                    if (moveToFront)
                    {
                        mGameSession.GameState.Stack.Insert(0, card);
                    }
                    else
                    {
                        mGameSession.GameState.Stack.Add(card);
                    }
                    break;
                case CardInstanceZoneType.Grip:
                    card.SetCardState(CardState.None);
                    mGameSession.GameState.Grip.Add(card);
                    break;
                case CardInstanceZoneType.Rig:
                    card.SetCardState(CardState.FaceUp);
                    mGameSession.GameState.Rig.Add(card);
                    break;
                case CardInstanceZoneType.Heap:
                    card.SetCardState(CardState.FaceUp);
                    mGameSession.GameState.Heap.Add(card);
                    break;
                case CardInstanceZoneType.EventOpPlayZone:
                    //FaceDown shenanigans
                    card.SetCardState(CardState.FaceUp);
                    break;
                case CardInstanceZoneType.ColdStorage:
                    //Pass along the last server
                    card.Server = card.LastServer;
                    break;
                case CardInstanceZoneType.SetAside:
                    mGameSession.GameState.SetAside.Add(card);
                    break;

            }

            // SetZone runs last, so the zone only changes once the lists are consistent.
            card.SetZone(zone);
        }

        /// <summary>
        /// Moves a card by id with no triggers and tells the AI. Zone and index are read before the
        /// move.
        /// </summary>
        public void MoveCardInstanceToZoneBack(int id, CardInstanceZoneType zone)
        {
            CardInstance card = mGameSession.GameState.GetInstanceFromId(id);

            //Add to AI knowledge -- want to get this before it's moved to ensure the correct ordering
            CardInstanceZoneType originalZone = card.Zone;
            int resultIndex = card.GetIndexInZone();
            Server resultServer = card.Server;

            MOVE_CARD_INTERNAL(card, zone);

            mGameSession.AIKnowledgeEventStream?.CardMoved(card, card, originalZone, zone, resultIndex, resultServer, card.GetIndexInZone(), null, null);
        }


        public void MoveIceToServer_Outermost(CardInstance ice, Server server)
        {
            //Determine where the outermost position is -- take the current size of the list as that position unless
            //the card is already in the list -- then do -1
            int desiredIceInsertionIndex = server.Ice.Count;
            if (server.Ice.Contains(ice))
            {
                --desiredIceInsertionIndex;
            }

            MoveCardWithSideEffects(ice, ice, CardInstanceZoneType.CorpInstalled, CardMoveType.Move, server, desiredIceInsertionIndex, null, false, null);
        }

        public void StartSearch(SearchEffect.SearchParams searchParams)
        {
            // Any zone other than R&D searches the Stack. The pool is the live deck list, not a
            // copy.
            List<CardInstance> sourceZone = searchParams.SearchZone == CardInstanceZoneType.RnD ? mGameSession.GameState.RnD.Deck : mGameSession.GameState.Stack;
            mGameSession.GameState.SearchCardPool = sourceZone;
            mGameSession.GameState.SearchParams = searchParams;
        }

        /// <summary>
        /// Shuffles either RnD or Stack
        /// </summary>
        public void Shuffle(CardInstanceZoneType zone)
        {
            //Winding on faceup state when resuffled
            //RefacingRuthless -- should keep cards invisible to runner
            List<CardInstance> deck = zone == CardInstanceZoneType.RnD ? mGameSession.GameState.RnD.Deck : mGameSession.GameState.Stack;

            // A Fisher–Yates shuffle: each step swaps a random index in [0, bound) into the last
            // unfixed slot. A deck of 0 or 1 card is left as is.
            int bound = deck.Count;
            while (bound > 1)
            {
                //Bound is exclusive, [0,bond)
                int x = mGameSession.GameState.RNG.Next(0, bound);
                --bound;

                var temp = deck[x];
                deck[x] = deck[bound];
                deck[bound] = temp;

            }

            // The AI hears about the shuffle before the overrides reset. Both sides then lose all
            // knowledge of card order.
            mGameSession.AIKnowledgeEventStream?.DeckShuffled(zone, deck);

            //Make hidden for both sides: Shuffling randomly ressets faceup state
            foreach (CardInstance card in deck)
            {
                card.CorpVisibilityOverride = false;
                card.RunnerVisibilityOverride = false;
            }
            mGameSession.TimingEngine.FireTrigger(EventTrigger.OnShuffle);
        }

        public void PayCreditsFromSources(PlayerSide side, List<CreditSource> sources, Ability abilityCause, CardInstance cardCause)
        {
            foreach (CreditSource creditSource in sources)
            {
                // Card-held credits, where CardId is not -1, are taken off those cards; the pool
                // amount is handled separately.
                if (creditSource.CardId != -1)
                {
                    mGameSession.GameState.GetInstanceFromId(creditSource.CardId).Credits -= creditSource.Amount;
                }
            }

            // Only the first Pool source is used; the total is 0 if there is none.
            int bulkCredits = sources.FirstOrDefault((x) => x.Type == CreditSourceType.Pool)?.Amount ?? 0;

            int totalCorpCredits = mGameSession.GameState.GetBaseCreditPoolForPlayer(side);
            //We've already resolved. Check we arent violating any assumptions

            Asserts.True(bulkCredits <= totalCorpCredits, "Shouldn't be spending more credits than we have");

            if (bulkCredits > 0)
            {
                switch (side)
                {
                    case PlayerSide.Corporation:
                        mGameSession.GameState.CorpCredits -= bulkCredits;
                        break;
                    case PlayerSide.Runner:
                        RemoveCreditsFromRunnerPool(bulkCredits);
                        break;
                }
            }

            // Spend triggers and history fire only if something was actually paid, so a zero-cost
            // payment is silent.
            if (sources.Sum((s) => s.Amount) > 0)
            {
                //OnSpecificCreditSource is fired in-line with payment request
                mGameSession.TimingEngine.FireTrigger(new TriggerParameters()
                {
                    TriggerType = EventTrigger.OnCreditsSpent,
                    SubjectAbility = abilityCause,
                    SubjectCard = cardCause,
                    Player = side
                });

                foreach (CreditSource creditSource in sources)
                {
                    if (creditSource.Amount > 0 && creditSource.CardId != -1)
                    {
                        CardInstance sourceCard = mGameSession.GameState.GetInstanceFromId(creditSource.CardId);
                        mGameSession.TimingEngine.FireTrigger(new TriggerParameters()
                        {
                            TriggerType = EventTrigger.OnCreditsSpentFromCard,
                            SubjectAbility = abilityCause,
                            Player = side,
                            SubjectCard = sourceCard
                        });
                    }
                }

                foreach (CreditSource creditSource in sources)
                {
                    if (creditSource.Amount > 0)
                    {
                        CardInstance sourceCard = null;
                        if (creditSource.CardId != -1)
                        {
                            sourceCard = mGameSession.GameState.GetInstanceFromId(creditSource.CardId);
                        }
                        mGameSession.GameState.TurnHistory.AddSpendCreditsRecord(side, creditSource.Amount, sourceCard);
                    }
                }
            }
        }

        public void RegisterGlobalStateEffect(StateEffect stateEffect)
        {
            stateEffect.GameState = mGameSession.GameState;
            stateEffect.TimingEngine = mGameSession.TimingEngine;
            stateEffect.StateID = mGameSession.GameState.GetNextId();
            mGameSession.GameState.GlobalStateEffects.Add(stateEffect);
            mGameSession.GameState.MarkStateEffectDirty();
        }

        public void AddStateEffectToCard(StateEffect stateEffect, CardInstance card)
        {
            stateEffect.GameState = mGameSession.GameState;
            stateEffect.TimingEngine = mGameSession.TimingEngine;
            stateEffect.StateID = mGameSession.GameState.GetNextId();
            card.StateEffects.Add(stateEffect);
            mGameSession.GameState.MarkStateEffectDirty();
            stateEffect.Owner = card;
        }


        public void PayNonCreditCosts(CardInstance context, Costs costs, PlayerSide side, Ability abilityCause)
        {
            //Might not be necessary -- we register credit payment in the game session payment pipeline.
            //But we can reuse this function for credit payment -- in which credit disincentives go here
            Asserts.True(costs.Credits == 0, "We've refactored all these cases into the credit source path. No credits should be spent here.");
            // TrashThis runs first, before counters are taken from the same context card, so
            // counter costs apply to the card after it has been trashed.
            if (costs.TrashThis)
            {
                TrashCardsDirect(new List<CardInstance>() { context }, null, TrashReason.Cost);
            }

            if (costs.Clicks > 0)
            {
                SpendClicks(side, costs.Clicks);
            }

            if (costs.VirusCounters > 0)
            {
                RemoveVirusCounter(context, costs.VirusCounters);
            }

            if (costs.AgendaCounters > 0)
            {
                RemoveAgendaCounter(context, costs.AgendaCounters);
            }

            if (costs.PowerCounters > 0)
            {
                RemovePowerCounter(context, costs.PowerCounters);
            }

            if (costs.AdvancementTokens > 0)
            {
                RemoveAdvancementToken(context, costs.AdvancementTokens);
            }
        }

        public void RezCard(CardInstance card)
        {
            card.SetCardState(CardState.Rezzed);
            mGameSession.AIKnowledgeEventStream?.CardSeen(card, card.Zone, card.Server, card.GetIndexInZone());
            // Recurring credits are added on each rez, on top of whatever the card already holds.
            card.Credits += card.CardRules.MaxRecurringCredits(card);
            mGameSession.TimingEngine.FireDirectTrigger(card, EventTrigger.OnRez);
            mGameSession.TimingEngine.FireTrigger(EventTrigger.OnOtherRezzed, card);
            mGameSession.GameState.TurnHistory.AddRezRecord(card);


            //Naming uniqueness
            List<CardInstance> uninstallList = new List<CardInstance>();
            if (card.Info.IsUnique)
            {
                foreach (CardInstance otherCard in mGameSession.GameState.AllCardInstances)
                {
                    if (otherCard != card && otherCard.Info.Title == card.Info.Title && otherCard.Zone == CardInstanceZoneType.CorpInstalled && otherCard.CardState == CardState.Rezzed)
                    {
                        uninstallList.Add(otherCard);
                    }
                }
            }
            TrashCardsDirect(uninstallList, null, TrashReason.UniquenessViolation);
        }

        public void StartTrace(TraceEffect source, int strength, Ability traceAssociatedAbility)
        {
            //Set up for corp adjusting input
            mGameSession.GameState.TraceState = TraceState.CorpDeclare;
            mGameSession.GameState.TraceBaseStrength = strength;
            mGameSession.GameState.TraceCorpBoost = 0;
            mGameSession.GameState.TraceRunnerBoost = 0;
            mGameSession.GameState.TraceAssociatedAbility = traceAssociatedAbility;
            mGameSession.GameState.TraceSource = source;
            mGameSession.TimingEngine.FireTrigger(EventTrigger.OnTrace);
        }

        public void EndTrace()
        {
            // The trace succeeds only if Corp strength is strictly greater. For example, base 3
            // plus boost 2 = 5 against link 2 plus boost 3 = 5 fails.
            int totalCorpTraceStrength = mGameSession.GameState.TraceBaseStrength + mGameSession.GameState.TraceCorpBoost;
            int totalRunnerTraceStrength = mGameSession.GameState.GetTotalBaseLink() + mGameSession.GameState.TraceRunnerBoost;
            //Note -- triggers may change base strength -- need to use the variables instead (Mask effect) -- worth in future maybe make these internal variables all read only and 
            if(totalCorpTraceStrength > totalRunnerTraceStrength)
            {
                mGameSession.TimingEngine.FireTrigger(EventTrigger.OnTraceSuccessful);
            }
            TriggerParameters traceResultEvent = new TriggerParameters()
            {
                TriggerType = EventTrigger.OnTraceResult,
                CorpTraceStrength = totalCorpTraceStrength,
                RunnerTraceStrength = totalRunnerTraceStrength
            };
            mGameSession.TimingEngine.FireTrigger(traceResultEvent);

            //I assume this is the correct order to do this
            if (mGameSession.GameState.TraceAssociatedAbility != null)
            {
                // The ability linked to the trace gets the same result event as the global
                // listeners, after them.
                mGameSession.TimingEngine.FireAbilityTrigger(mGameSession.GameState.TraceAssociatedAbility, traceResultEvent);
            }

            
            // Trace state is reset before the checkpoint so state checks never see an ended trace
            // as still active.
            mGameSession.GameState.TraceState = TraceState.None;
            mGameSession.GameState.TraceBaseStrength = 0;
            mGameSession.GameState.TraceCorpBoost = 0;
            mGameSession.GameState.TraceRunnerBoost = 0;
            mGameSession.GameState.TraceAssociatedAbility = null;
            mGameSession.GameState.TraceSource = null;
            mGameSession.TimingEngine.Checkpoint();
        }

        public void StartPsi(PsiEffect source)
        {
            mGameSession.GameState.PsiState = PsiState.CorpDeclare;
            mGameSession.GameState.CorpPsiBid = 0;
            mGameSession.GameState.RunnerPsiBid = 0;
            mGameSession.GameState.PsiSource = source;

        }
        public void EndPsi()
        {
            CGameState state = mGameSession.GameState;
            //Note -- triggers may change base strength -- hence the need to have them return to the gamestate
            //Should really make these readonly from the outside -- in that case i think public methods in the game net owner do this already
            mGameSession.TimingEngine.FireTrigger(new TriggerParameters() { TriggerType = EventTrigger.OnPsiRevealed, EffectSource = state.PsiSource, CorpPsiBid = state.CorpPsiBid, RunnerPsiBid = state.RunnerPsiBid});
            state.PsiState = PsiState.None;
            state.CorpPsiBid = 0;
            state.RunnerPsiBid = 0;
            state.PsiSource = null;
            mGameSession.TimingEngine.Checkpoint();
        }

        public void BreakSubroutine(int index, RulesEffect effect)
        {
            mGameSession.TimingEngine.BreakSubroutine(index, effect);
            mGameSession.GameState.TurnHistory.AddSubroutineBreakRecord(mGameSession.GameState.EncounteredIce, effect, index);

            if (mGameSession.GameState.AllSubroutinesBroken())
            {
                mGameSession.GameState.TurnHistory.AddAllSubroutinesBrokenRecord(mGameSession.GameState.EncounteredIce);
            }
        }

        public void DerezCard(CardInstance card)
        {
            card.SetCardState(CardState.Unrezzed);
            mGameSession.TimingEngine.FireDirectTrigger(card, EventTrigger.OnDerez);
            mGameSession.TimingEngine.FireTrigger(EventTrigger.OnOtherDerezzed, card);
            mGameSession.GameState.TurnHistory.AddDerezRecord(card);
            mGameSession.AIKnowledgeEventStream?.CardHidden(card);
        }

        public void SpendClicks(PlayerSide playerSide, int amount)
        {
            CGameState state = mGameSession.GameState;

            // Spending is capped at the clicks left, and with no clicks left nothing is spent and
            // no trigger fires. For example, 3 clicks asked with 2 left spends 2.
            if(amount > 0 && state.GetRemainingClicks(playerSide) > 0)
            {
                switch (playerSide)
                {
                    case PlayerSide.Corporation:
                        state.CorpClicksSpent += Math.Min(state.GetRemainingClicks(playerSide), amount);
                        break;
                    case PlayerSide.Runner:
                        state.RunnerClicksSpent += Math.Min(state.GetRemainingClicks(playerSide), amount);
                        break;
                }
                mGameSession.TimingEngine.FireTrigger(EventTrigger.OnClickSpent, playerSide);
            }
        }

        //Do not allow these to go below 0: While there are effects that do become negative, we dont have a way
        //to calculate that at this current point in time: Usually it is used for effect total remaining.
        public void RemoveTags(int amount)
        {
            // Removal is capped at the current count so the value never goes below 0.
            int actualChange = Math.Min(mGameSession.GameState.Tags, amount);
            if(actualChange > 0)
            {
                mGameSession.GameState.Tags -= actualChange;
            }
        }

        public void AddBadPublicity(int amount)
        {
            if(amount > 0)
            {
                // The trigger fires before the bad publicity count is increased.
                mGameSession.TimingEngine.FireTrigger(EventTrigger.OnBadPublicity);
                mGameSession.GameState.BadPublicity += amount;
            }
        }

        public void RemoveBadPublicity(int amount)
        {
            int actualChange = Math.Min(amount, mGameSession.GameState.BadPublicity);
            if (actualChange > 0)
            {
                mGameSession.GameState.BadPublicity -= actualChange;
            }

        }
        public Server CreateNewRemoteServer()
        {
            Server resultServer = new RemoteServer(mGameSession, mGameSession.GameState.GetNextId());
            mGameSession.GameState.RemoteServers.Add(resultServer as RemoteServer);
            mGameSession.TimingEngine.FireTrigger(EventTrigger.OnServerCreated);
            mGameSession.GameState.TurnHistory.AddServerCreatedRecord(resultServer);
            return resultServer;
        }

        public void MoveCounter(CounterType type, int amount, CardInstance source, CardInstance destinationCard, PlayerSide destinationPlayer = PlayerSide.None)
        {
            // With a source, the move is capped at what the source holds. With no source, the
            // whole amount is created on the destination.
            int actualChange = amount;
            if (source != null)
            {
                int existingCounters = 0;
                if (type == CounterType.Agenda)
                {
                    existingCounters = source.AgendaCounters;
                }
                if (type == CounterType.Power)
                {
                    existingCounters = source.PowerCounters;
                }
                if (type == CounterType.Virus)
                {
                    existingCounters = source.VirusCounters;
                }
                if (type == CounterType.Advancement)
                {
                    existingCounters = source.AdvancementTokens;
                }
                if(type == CounterType.BadPublicity)
                {
                    existingCounters = source.BadPublicity;
                }
                actualChange = Math.Min(existingCounters, amount);

                //Negative counters do not register
                if (type == CounterType.Agenda)
                {
                    source.AgendaCounters -= actualChange;
                }
                if (type == CounterType.Power)
                {
                    source.PowerCounters -= actualChange;
                }
                if (type == CounterType.Virus)
                {
                    source.VirusCounters -= actualChange;
                }
                if (type == CounterType.Advancement)
                {
                    source.AdvancementTokens -= actualChange;
                }
                if (type == CounterType.BadPublicity)
                {
                    source.BadPublicity -= actualChange;
                }
            }
            if (destinationCard != null && actualChange > 0)
            {
                if (type == CounterType.Agenda)
                {
                    destinationCard.AgendaCounters += actualChange;
                }
                if (type == CounterType.Power)
                {
                    destinationCard.PowerCounters += actualChange;
                }
                if (type == CounterType.Virus)
                {
                    destinationCard.VirusCounters += actualChange;
                }
                if (type == CounterType.Advancement)
                {
                    destinationCard.AdvancementTokens += actualChange;
                }
                if (type == CounterType.BadPublicity)
                {
                    destinationCard.BadPublicity += actualChange;
                }
            }

            //Only currently support automatically adding bad publicity to gamestate
            if (type == CounterType.BadPublicity && actualChange > 0)
            {
                // Bad publicity counters can go into the Corp pool total, but never to the Runner.
                Asserts.True(destinationPlayer != PlayerSide.Runner);
                if (destinationPlayer == PlayerSide.Corporation)
                {
                    mGameSession.RulesInterface.AddBadPublicity(actualChange);
                }
            }

        }

        public void PlaceAdvancementToken(CardInstance target, int amount)
        {
            MoveCounter(CounterType.Advancement, amount, null, target, PlayerSide.None);
        }

        public void RemoveAdvancementToken(CardInstance source, int amount = 1)
        {
            MoveCounter(CounterType.Advancement, amount, source, null, PlayerSide.None);
        }

        public void MoveAdvancementToken(CardInstance source, CardInstance target, int amount)
        {
            MoveCounter(CounterType.Advancement, amount, source, target, PlayerSide.None);
        }

        public void PlaceAgendaCounter(CardInstance target, int amount = 1)
        {
            MoveCounter(CounterType.Agenda, amount, null, target, PlayerSide.None);
        }
        public void RemoveAgendaCounter(CardInstance source, int amount = 1)
        {
            MoveCounter(CounterType.Agenda, amount, source, null, PlayerSide.None);
        }

        public void PlaceVirusCounter(CardInstance target, int amount = 1)
        {
            MoveCounter(CounterType.Virus, amount, null, target, PlayerSide.None);
        }
        public void RemoveVirusCounter(CardInstance source, int amount = 1)
        {
            MoveCounter(CounterType.Virus, amount, source, null, PlayerSide.None);
        }
        public void MoveVirusCounter(CardInstance source, CardInstance target, int amount)
        {
            MoveCounter(CounterType.Virus, amount, source, target, PlayerSide.None);
        }
        public void PlacePowerCounter(CardInstance target, int amount = 1)
        {
            MoveCounter(CounterType.Power, amount, null, target,PlayerSide.None);
        }
        public void RemovePowerCounter(CardInstance source, int amount = 1)
        {
            MoveCounter(CounterType.Power, amount, source, null, PlayerSide.None);
        }

        public void AddCreditsToPool(PlayerSide player, int amount)
        {
            // Unlike GainCredits, this asserts on negative amounts and ignores PlayerSide.Both.
            Asserts.True(amount >= 0, "Gaining negative credits");
            switch(player)
            {
                case PlayerSide.Corporation:
                    mGameSession.GameState.CorpCredits += amount;
                    break;
                case PlayerSide.Runner:
                    mGameSession.GameState.RunnerCredits += amount;
                    break;
            }
        }

        public void GainCredits(PlayerSide playerSide, int amount)
        {
            if(amount > 0)
            {
                switch (playerSide)
                {
                    case PlayerSide.Corporation:
                        mGameSession.GameState.CorpCredits += amount;
                        break;
                    case PlayerSide.Runner:
                        mGameSession.GameState.RunnerCredits += amount;
                        break;
                    case PlayerSide.Both:
                        mGameSession.GameState.CorpCredits += amount;
                        mGameSession.GameState.RunnerCredits += amount;
                        break;
                }
            }
        }

        public void LoseCredits(PlayerSide playerSide, int amount, RulesEffect sourceEffect)
        {
            // The loss is capped at the base pool, so a player never goes below zero. For example,
            // losing 5 with 3 credits removes 3 and records 3.
            int totalCredits = mGameSession.GameState.GetBaseCreditPoolForPlayer(playerSide);
            int actualChange = Math.Min(amount, totalCredits);
            if(actualChange > 0)
            {
                switch (playerSide)
                {
                    case PlayerSide.Corporation:
                        mGameSession.GameState.CorpCredits -= actualChange;
                        break;
                    case PlayerSide.Runner:
                        RemoveCreditsFromRunnerPool(actualChange);
                        break;
                }

                mGameSession.TimingEngine.FireTrigger(new TriggerParameters()
                {
                    TriggerType = EventTrigger.OnCreditsLost,
                    EffectSource = sourceEffect,
                    Player = playerSide
                }
                );
                mGameSession.GameState.TurnHistory.AddLoseCreditsRecord(playerSide, actualChange, sourceEffect);
            }
        }

        private void RemoveCreditsFromRunnerPool(int amount)
        {
            //Remove bp creds first
            int bpCreds = Math.Min(amount, mGameSession.GameState.RunnerBadPublicityCredits);
            int mainCreds = amount - bpCreds;
            mGameSession.GameState.RunnerCredits -= mainCreds;
            mGameSession.GameState.RunnerBadPublicityCredits -= bpCreds;
        }
        public void DrawCards(PlayerSide playerSide, int amount, RulesEffect sourceEffect)
        {

            //Decking: Game should *theoretically* never allow you to draw more than what's in the deck.
            //This is because the runner can always win before the corp is put in that position
            if(playerSide == PlayerSide.Corporation && mGameSession.GameState.RnD.Deck.Count < amount)
            {
                mGameSession.TimingEngine.EndGame(PlayerSide.Runner, MatchEndReason.RunnerWinViaDeck);
            }

            //@ASSUMPTION since this is an instant -> the card order does not recompute and we just care about the current
            //state of the RnD/Stack which we can obtain here without much issue
            List<CardInstance> results = playerSide == PlayerSide.Corporation ? mGameSession.GameState.RnDTop(amount) : mGameSession.GameState.StackTop(amount);
            //We'd prefer to use the move cards interface
            CardInstanceZoneType destinationZone = playerSide == PlayerSide.Corporation ? CardInstanceZoneType.HQ : CardInstanceZoneType.Grip;
            // Each card is moved one at a time and reported to the AI before OnCardsDrawn fires
            // for the group.
            foreach (CardInstance card in results)
            {
                MoveCardInstanceToZoneBack(card.InstanceID, destinationZone);
            }

            //Run OnCardsDrawn
            mGameSession.TimingEngine.FireTrigger(new TriggerParameters()
            {
                TriggerType = EventTrigger.OnCardsDrawn,
                SubjectCardList = results,
                EffectSource = sourceEffect
            });

            foreach(var card in results)
            {
                mGameSession.GameState.TurnHistory.AddCardDrawRecord(card, sourceEffect);
            }
        }

    }
}
