/*
 * Decides whether the client can answer a pending decision without asking the player, using the
 * request, the last game state received and the player's AutoPassSettings. It returns a response
 * to send, or null to leave the decision to the player. Full control mode and a missing request
 * always give null. The request kinds are checked in order and the first rule that matches
 * returns: Archives access, passing priority in timing windows unless a stop applies, forced
 * trigger ordering, Archives access order, optional install trashes and credit spending. Anything
 * that matches no rule falls through to null.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Netrunner.Client;
using Netrunner.Protocol;

namespace Netrunner.Client {

public static class AutoPass {
    /// <summary>
    /// Assumes autoReq, its Settings and LastGameStateRecieved are non-null, because they are read
    /// without checks. A null result is not an error: it means the player must answer.
    /// </summary>
    public static DecisionResponse GetAutoResponse(AutoPassRequest autoReq) {
        // Full control means nothing is answered automatically, so the stop settings below are
        // never reached in that mode.
        if (autoReq.Settings.IsInFullControlMode()) {
            return null;
        }

        

        DecisionRequest request = autoReq.Request;
        if (request == null) {
            Debug.Log("AutoPass: No valided Decision Request");
            return null;
        }
        
        // The conditions short-circuit, so AccessedCard is only read once the wait is an access
        // action during a run. This relies on a ReturnAccessedCard action being offered whenever
        // trash and steal are not, because First throws if no action matches.
        if (request is AvailableActionsRequest availableActionsRequest) {
            if (
                // If accessing a card...
                ((autoReq.LastGameStateRecieved.WaitReason == WaitReason.AccessAction) &&

                // ...during a run...
                (autoReq.LastGameStateRecieved.RunServer != null) &&

                // ...and the accessed card is in Archives...
                (autoReq.LastGameStateRecieved.AccessedCard.Zone == CardInstanceZoneType.Archives)) &&

                // ...and trash, steal
                // ...don't exist as options.
                (!availableActionsRequest.Actions.Any(a=>(a.Type == PlayerActionType.BasicAccessTrash) || (a.Type == PlayerActionType.StealAccessedCard)))) {

                // Return the accessed card
                return new AvailableActionsResponse() {
                    ChosenAction = availableActionsRequest.Actions.First(a=>(a.Type == PlayerActionType.ReturnAccessedCard))
                };
            }


            // Outside a timing window this whole block is skipped, and the request can still be
            // handled by the reaction-window rule below.
            if (autoReq.LastGameStateRecieved.WaitReason == WaitReason.TimingWindow)
            {
                // Without a PassPriority action there is nothing to auto-pass, so the player
                // decides.
                AvailableActionModel paw = availableActionsRequest.Actions.FirstOrDefault(a => a.Type == PlayerActionType.PassPriority);
                if (paw != null) {
                    // shouldStop starts true, and true leads to returning the pass action. Each
                    // matching stop condition below sets it false, which hands the decision back
                    // to the player.
                    bool shouldStop = true;

                    // Computed for every timing window but only used in the Corp start-of-turn
                    // branch.
                    var corpSotCard = autoReq.Settings.CalculateStopToRezAtStartOfTurn();
                    // Marks the window after the last ICE, when RunState is Movement_PaidAbility2
                    // and IceRemainingInRun is 0, which the before-access branch uses.
                    bool iceJustRezzedAtEncounter = (autoReq.LastGameStateRecieved.RunState == RunState.Movement_PaidAbility2) && (autoReq.LastGameStateRecieved.IceRemainingInRun == 0);

                    // The branches form an else-if chain, so only the first one that matches the
                    // current state can clear shouldStop.
                    if (autoReq.LastGameStateRecieved.TurnState == TurnState.CorpPreTurnBeginsWindow &&
                        autoReq.LastGameStateRecieved.WaitPlayer == PlayerSide.Corporation) {
                        // Always hands back unconditionally. Bluff hands back when any server has
                        // an installed card that is not rezzed. IfPossible hands back when more
                        // than one action is offered; for example, [Pass, Rez X] has a count of 2,
                        // so it stops.
                        switch(corpSotCard) {
                            case StopType.Always:
                                Debug.Log("Stopping at SOT because ALWAYS");
                                shouldStop = false;
                                break;
                            case StopType.Bluff:
                                if (autoReq.LastGameStateRecieved.Servers.Any(server=>{
                                    return server.Installed.Any(card=>{
                                        return (card.CardState != CardState.Rezzed);
                                    });
                                })) {
                                    Debug.Log("Stopping at SOT because BLUFF and unrezzed card");
                                    shouldStop = false;
                                }
                                break;
                            case StopType.IfPossible:
                                if (availableActionsRequest.Actions.Count > 1) {
                                    Debug.Log("Stopping at SOT because SMART and non-pass action");
                                    shouldStop = false;
                                }
                                break;
                        }

                        // Whatever the setting, an action other than pass or rez also hands back.
                        // For example, with Bluff, everything rezzed and only [Pass, Rez], the
                        // pass is sent automatically.
                        if (availableActionsRequest.Actions.Any(aa=>(aa.Type != PlayerActionType.PassPriority && aa.Type != PlayerActionType.Rez))) {
                            Debug.Log("Stopping at ICE REZ because non-pass non-rez action");
                            shouldStop = false;
                        }
                    }
                    // Rez ICE when Approaching
                    else if (autoReq.LastGameStateRecieved.RunState == RunState.ApproachIce_Window_RezIce &&
                        autoReq.LastGameStateRecieved.WaitPlayer == PlayerSide.Corporation) {
                        // In this run state GetApproachedIce returns
                        // RunServer.Ice[IceRemainingInRun - 1] rather than null. With 3 ICE
                        // remaining, that is index 2.
                        ClientCardInstance approachedIce = autoReq.LastGameStateRecieved.GetApproachedIce();
                        
                        switch(autoReq.Settings.CalculateStopToRezIceWhenApproaching()) {
                            case StopType.Always:
                                Debug.Log("Stopping at ICE REZ because ALWAYS");
                                shouldStop = false;
                                break;
                            case StopType.Bluff:
                                // Here Bluff looks only at the approached ICE, not at other cards
                                // in servers.
                                if (approachedIce.CardState != CardState.Rezzed) {
                                    Debug.Log("Stopping at ICE REZ because BLUFF and approached ICE is unrezzed");
                                    shouldStop = false;
                                }
                                break;
                            case StopType.IfPossible:
                                // IfPossible stops only if a Rez action targets this exact ICE
                                // instance, not just any rez.
                                if (availableActionsRequest.Actions.Any(action=>action.Type == PlayerActionType.Rez && action.Card1Id == approachedIce.InstanceId)) {
                                    Debug.Log("Stopping at ICE REZ because SMART and ICE can be rezzed");
                                    shouldStop = false;
                                }
                                break;
                        }

                        // This second switch runs whatever the first one decided, so either
                        // setting alone can hand control back. Its Bluff check looks at the
                        // Installed cards of every server, not at ICE.
                        switch(autoReq.Settings.CalculateStopToRezServerCardWhenApproachingIce()) {
                            case StopType.Always:
                                Debug.Log("Stopping at ICE REZ because ALWAYS");
                                shouldStop = false;
                                break;
                            case StopType.Bluff:
                                if ((autoReq.LastGameStateRecieved.Servers.Any(server=>{
                                    return server.Installed.Any(card=>{
                                        return (card.CardState != CardState.Rezzed);
                                    });
                                }))) {
                                    Debug.Log("Stopping at ICE REZ because BLUFF and unrezzed card in a server");
                                    shouldStop = false;
                                }
                                break;
                            case StopType.IfPossible:
                                if (availableActionsRequest.Actions.Count > 1) {
                                    Debug.Log("Stopping at ICE REZ because SMART and non-pass action");
                                    shouldStop = false;
                                }
                                break;
                        }

                        // As at start of turn, any action other than pass or rez hands control
                        // back.
                        if (availableActionsRequest.Actions.Any(aa=>(aa.Type != PlayerActionType.PassPriority && aa.Type != PlayerActionType.Rez))) {
                            Debug.Log("Stopping at ICE REZ because non-pass non-rez action");
                            shouldStop = false;
                        }
                    }
                    // Rez on approaching a server
                    else if (iceJustRezzedAtEncounter &&
                        autoReq.LastGameStateRecieved.WaitPlayer == PlayerSide.Corporation) {
                            // Same three-way rule as at start of turn, driven by the before-access
                            // setting.
                            switch(autoReq.Settings.CalculateStopToRezBeforeAccess()) {
                            case StopType.Always:
                                Debug.Log("Stopping at APPROACH SERVER because ALWAYS");
                                shouldStop = false;
                                break;
                            case StopType.Bluff:
                                if (autoReq.LastGameStateRecieved.Servers.Any(server=>{
                                    return server.Installed.Any(card=>{
                                        return (card.CardState != CardState.Rezzed);
                                    });
                                })) {
                                    Debug.Log("Stopping at APPROACH SERVER because BLUFF and unrezzed card in a server");
                                    shouldStop = false;
                                }
                                break;
                            case StopType.IfPossible:
                                if (availableActionsRequest.Actions.Count > 1) {
                                    Debug.Log("Stopping at APPROACH SERVER because SMART and non-pass action");
                                    shouldStop = false;
                                }
                                break;
                        }

                        if (availableActionsRequest.Actions.Any(aa=>(aa.Type != PlayerActionType.PassPriority && aa.Type != PlayerActionType.Rez))) {
                            Debug.Log("Stopping at APPROACH SERVER because non-pass non-rez action");
                            shouldStop = false;
                        }                        
                    }
                    // If runner is encountering a card...
                    else if (autoReq.LastGameStateRecieved.EncounteredCard != null &&
                             autoReq.LastGameStateRecieved.WaitPlayer == PlayerSide.Runner) {
                        shouldStop = false;
                    }
                    // Runner actions
                    else if (autoReq.LastGameStateRecieved.WaitPlayer == PlayerSide.Runner) {
                        // Any action whose Card1Id maps to a known card without the Icebreaker
                        // subtype hands back. Actions whose id is not in ClientCardMap get null
                        // and are ignored, so a window offering only icebreaker abilities is
                        // passed.
                        foreach (var action in availableActionsRequest.Actions)
                        {
                            ClientCardInstance sourceCard = autoReq.LastGameStateRecieved.GetCardInstanceById(action.Card1Id);
                            if (sourceCard != null && !sourceCard.Subtypes.Contains(Subtype.Icebreaker)) {
                                Debug.Log("Stopping becauses non-icebreaker runner ability");
                                shouldStop = false;
                            }
                        }
                    }
                    // A scorable agenda is important enough that we should stop.
                    else if (availableActionsRequest.Actions.Any(aa=>aa.Type == PlayerActionType.Score)) {
                        Debug.Log("Stopping because scorable agenda");
                        shouldStop = false;
                    }

                    // Nothing asked to stop, so the pass action itself is sent.
                    if (shouldStop) {
                        return new AvailableActionsResponse() {
                            ChosenAction = paw
                        };
                    }
                }
            }

            // If all possible actions resolve a trigger and none is optional,
            // choose by trigger step, then by card id
            if (autoReq.LastGameStateRecieved.WaitReason == WaitReason.ReactionWindow) {
                var actions = availableActionsRequest.Actions;
                // Applies only when every action is a trigger selection and none is optional, so
                // the ordering is forced. For example, steps (2, card 7), (1, card 9) and (1, card
                // 4) pick step 1 with card 4.
                if (actions.All(a => (a.Type == PlayerActionType.SelectTrigger))) {
                    if (actions.All(a => a.AutoTriggerStep != AutoTriggerStep.OptionalAbility))
                    {
                        var action = actions.OrderBy(a => a.AutoTriggerStep).ThenBy(a => a.Card1Id).First();
                        return new AvailableActionsResponse() {
                            ChosenAction = action
                        };
                    }
                }
            }
        }
        // During an Archives run, the first known card in the order given is accessed. This
        // assumes KnownCardIds is non-empty.
        if (request is ChooseNextAccessRequest chooseNextAccessRequest) {
            if (autoReq.LastGameStateRecieved.RunServer.ServerType == ServerType.Archives) {
                return new ChooseNextAccessResponse() {
                    ChoiceType = NextAccessChoiceType.KnownCard,
                    KnownCardId = chooseNextAccessRequest.KnownCardIds[0]
                };
            }
        }
        // Declines an install trash only when the setting is off, trashing is optional
        // (MinToChoose 0) and there are no constraints; the empty list chooses nothing.
        if (request is ChooseCardsRequest chooseCardsRequest) {
            if (!autoReq.Settings.PromptForInstallTrashWhenNotRequired) {
                if (chooseCardsRequest.Reason == ChooseCardsRequestReason.InstallTrash) {
                    if (chooseCardsRequest.MinToChoose == 0) {
                        if ((chooseCardsRequest.Constraints == null) || (chooseCardsRequest.Constraints.Count == 0)) {
                            return new ChooseCardsResponse() {
                                ChosenCards = new List<int>()
                            };
                        }
                    }
                }
            }
        }

        if (request is SelectCreditSourcesRequest selectCreditSourcesRequest) {
            if (autoReq.Settings.AutoselectCreditSpending) {
                // Sorting a copy leaves LegalSources in the order it arrived.
                var sources = selectCreditSourcesRequest.LegalSources.ToList();
                // Temp sources sort last, and card sources in the event/operation play zone sort
                // before other cards. Any pairing the comparer does not cover throws, which aborts
                // the sort and the whole call.
                sources.Sort(delegate(CreditSource a, CreditSource b) {
                    // If either is of this type, it goes last
                    if (a.Type == CreditSourceType.Temp) {
                        return 1;
                    }
                    if (b.Type == CreditSourceType.Temp) {
                        return -1;
                    }

                    // Arbitrarily... if both are card types, pull from events first
                    // If you spend from a program before an event, the event can cause the program
                    // to sneak away, so this is an edge preventer
                    // Otherwise, do whatever
                    if (a.Type == CreditSourceType.Card && b.Type == CreditSourceType.Card) {
                        // Sort by whether either is an event
                        var cardA = autoReq.LastGameStateRecieved.GetCardInstanceById(a.CardId);
                        var cardB = autoReq.LastGameStateRecieved.GetCardInstanceById(b.CardId);
                        if ((cardA.Zone == CardInstanceZoneType.EventOpPlayZone) && (cardB.Zone != CardInstanceZoneType.EventOpPlayZone)) {
                            return -1;
                        }
                        if ((cardB.Zone == CardInstanceZoneType.EventOpPlayZone) && (cardA.Zone != CardInstanceZoneType.EventOpPlayZone)) {
                            return 1;
                        }
                        return 0;
                    }

                    // Reached only when neither source is Temp and at least one is not a Card.
                    throw new Exception("Didn't recognize this credit type combo. Probably we started using temporary credits");
                });

                var response = new SelectCreditSourcesResponse();
                response.ChosenSources = new List<CreditSource>();

                // Greedy fill in sorted order. For example, paying 5 from [event 3, program 4,
                // temp 2] takes 3 from the event, then 2 from the program, and never touches temp.
                // It relies on the legal sources covering AmountToPay, or sources[i] runs past the
                // list. Paying 0 gives an empty list.
                int amountRemaining = selectCreditSourcesRequest.AmountToPay;
                int i = 0;
                while (amountRemaining > 0) {
                    var source = sources[i];
                    var sourceAmount = Math.Min(source.Amount, amountRemaining);
                    // New CreditSource objects are added with their amounts capped, so the sorted
                    // source entries are left unchanged.
                    response.ChosenSources.Add(new CreditSource() {
                        Type = source.Type,
                        CardId = source.CardId,
                        Amount  = sourceAmount
                    });
                    amountRemaining -= sourceAmount;
                    i++;
                }

                return response;
            }
        }

        // Nothing matched, so the player is prompted.
        return null;
    }
}

}
