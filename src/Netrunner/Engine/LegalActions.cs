/*
 * Turns the timing engine's current wait state into one decision request for the waiting player.
 * DetermineLegalActions resets mCurrentRequest, then runs independent sections keyed on the wait
 * reason and on trace, psi and search state. Each section either appends list actions through
 * AddAvailableAction or installs one specialised request through SetDecisionRequest, and most also
 * write Prompt, OpponentPrompt or PassInformation on the game state. The two routes exclude each
 * other: both throw once the other has filled mCurrentRequest. Helpers build cost-payment,
 * install-trash and auto-break offers, and the static ProcessProposedAction expands actions
 * proposed by an executing ability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Netrunner.Engine
{
    /// <summary>
    /// Holds one request under construction at a time: DetermineLegalActions clears it, its
    /// sections fill it, and the caller gets it back. The AddAvailableAction overloads and
    /// SetDecisionRequest are public and write the same field, so a call made outside a
    /// DetermineLegalActions pass acts on whatever request is still stored from the last pass.
    /// </summary>
    public class LegalActions
    {
        /// <summary>
        /// Session handle through which every check reads the game state, the timing engine, the
        /// players' interfaces and ConvenientMode; the constructor sets it and nothing in this
        /// class reassigns it.
        /// </summary>
        private GameSession mGameSession;
        /// <summary>
        /// Holds one of three things: null (nothing offered yet), an AvailableActionsRequest
        /// collecting list-style actions, or a single specialised request such as a numeric or
        /// card-choice request. It is not cleared when DetermineLegalActions returns, only at the
        /// start of the next call.
        /// </summary>
        private Protocol.DecisionRequest mCurrentRequest;
        public LegalActions(GameSession gs)
        {
            mGameSession = gs;
        }

        /// <summary>
        /// Re-reads the session's game state on every access, so it is the same object reached
        /// elsewhere as mGameSession.GameState; the code uses the two spellings interchangeably.
        /// </summary>
        private CGameState GameState
        {
            get { return mGameSession.GameState; }
        }

        /// <summary>
        /// Installs a specialised request that stands alone. It throws if anything is already
        /// stored, including an AvailableActionsRequest begun by AddAvailableAction. Within one
        /// pass, therefore, at most one section may take this route, and no list actions may come
        /// before it.
        /// </summary>
        public void SetDecisionRequest(Protocol.DecisionRequest req)
        {
            if (mCurrentRequest != null)
                throw new Exception("Already have a request set. This means there are simultaneous possible request, which is not legal");

            mCurrentRequest = req;
        }

        /// <summary>
        /// Copies an engine-side AvailableAction into the full overload. Only the type, both cards,
        /// the server, the ability activation source, the pending trigger and the auto-trigger step
        /// are carried over. Other fields of the AvailableAction do not reach the model through
        /// this path.
        /// </summary>
        public void AddAvailableAction(AvailableAction original)
        {
            this.AddAvailableAction(original.Type, original.Card1, original.Card2, original.Server, original.AbilityActivationSource, original.PendingTrigger, original.AutoTriggerStep);
        }
        /// <summary>
        /// The short overloads that follow all forward to the four-argument form, passing null for
        /// each part they omit; a null card or server later becomes -1 in the model.
        /// </summary>
        public void AddAvailableAction(PlayerActionType type)
        {
            AddAvailableAction(type, null, null, null);
        }
        public void AddAvailableAction(PlayerActionType type, CardInstance card)
        {
            AddAvailableAction(type, card, null, null);
        }

        public void AddAvailableAction(PlayerActionType type, CardInstance card1, CardInstance card2)
		{
            AddAvailableAction(type, card1, card2, null);
        }

        public void AddAvailableAction(PlayerActionType type, CardInstance card, Server server)
        {
            AddAvailableAction(type, card, null, server);
        }

        public void AddAvailableAction(PlayerActionType type, Server server)
        {
            AddAvailableAction(type, null, null, server);
        }

        /// <summary>
        /// Builds a model in which every ID field defaults to -1 for an absent part. AbilityId is
        /// fixed at -1 here, so offers that name a specific paid ability build their own
        /// AvailableActionModel and call the model overload directly.
        /// </summary>
        public void AddAvailableAction(PlayerActionType type, CardInstance card1, CardInstance card2, Server server, AbilityActivation abilityActivationSource = null, AbilityActivation pendingTrigger = null,
            AutoTriggerStep autoTriggerStep = AutoTriggerStep.None)
        {
            var action = new Protocol.AvailableActionModel()
            {
                Type = type,
                Card1Id = card1?.InstanceID ?? -1,
                Card2Id = card2?.InstanceID ?? -1,
                AbilityId = -1,
                ServerId = server?.InstanceID ?? -1,
                AbilityActivationSourceId = abilityActivationSource != null ? abilityActivationSource.AbilityActivationId : -1,
                TriggerId = pendingTrigger != null ? pendingTrigger.AbilityActivationId : -1,
                AutoTriggerStep = autoTriggerStep,
            };

            AddAvailableAction(action);
        }

        /// <summary>
        /// Appends to a list request and creates it on the first call of a pass. If a specialised
        /// request from SetDecisionRequest is already stored, the cast below yields null and the
        /// method throws, so list actions never mix with a specialised request.
        /// </summary>
        public void AddAvailableAction(Protocol.AvailableActionModel action)
        {
            if (mCurrentRequest == null)
            {
                mCurrentRequest = new Protocol.AvailableActionsRequest()
                {
                    Actions = new List<Protocol.AvailableActionModel>()
                };
            }

            var actionRequest = mCurrentRequest as Protocol.AvailableActionsRequest;
            if (actionRequest == null)
                throw new Exception("Already have a request set. This means there are simultaneous possible request, which is not legal");

            actionRequest.Actions.Add(action);
        }


        /// <summary>
        /// The sections below are separate if-blocks, not an else chain, so several may contribute
        /// in one pass. For example, a Click wait collects actions from the shared click section,
        /// the side-specific section and the Wish offer. The trace, psi and search sections test
        /// game state rather than the wait reason, so they can run alongside any other section. If
        /// one of them adds a specialised request after list actions were collected,
        /// SetDecisionRequest throws.
        /// </summary>
        public Protocol.DecisionRequest DetermineLegalActions()
        {
            // Starts every pass from nothing. Without this reset, a second call would find the
            // previous request and either append to it or make SetDecisionRequest throw.
            mCurrentRequest = null;

            // The wait state supplies both the reason, which selects the sections that apply, and
            // the player, who becomes DecidingPlayer on the returned request.
            var ws = mGameSession.TimingEngine.GetWaitState();
            var decidingPlayer = ws.Player;
            var activePlayer = GameState.GetActivePlayer();

            // Mulligan is a fixed two-option choice with both options enabled and exactly one to
            // pick.
            if (ws.Reason == WaitReason.Mulligan)
            {
                var req = new Protocol.SelectSimpleOptionRequest()
                {
                    Options = new List<string>()
                    {
                        "Keep Hand", "Take a Mulligan"
                    },
                    EnabledOptions = new List<bool>()
                    {
                        true,
                        true
                    },
                    Minimum = 1,
                    Maximum = 1
                };
                mGameSession.GameState.Prompt = "Mulligan?";
                mGameSession.GameState.OpponentPrompt = "Waiting for opponent to mulligan...";
                SetDecisionRequest(req);
            }

            // Click actions shared by both sides. Drawing is offered only when the side's basic
            // draw ability passes CanActivateAbility. Gaining a credit is added with no check at
            // all.
            if (ws.Reason == WaitReason.Click)
            {
                mGameSession.GameState.Prompt = "Take an action";
                mGameSession.GameState.OpponentPrompt = "Waiting for opponent to take an action...";
                // The basic draw ability comes from the deciding side's interface and has no
                // source card, so CanActivateAbility receives null for the card.
                Ability DrawAbility = decidingPlayer == PlayerSide.Runner ? mGameSession.RunnerInterface.GetBasicDrawAbility() : mGameSession.CorpInterface.GetBasicDrawAbility();
                if (CanActivateAbility(decidingPlayer, null, DrawAbility))
                {
                    AddAvailableAction(PlayerActionType.ClickToDraw);
                }

                AddAvailableAction(PlayerActionType.ClickForCredit);

                // Despite the variable name, this is the deciding side's hand: HQ.Hand for the
                // Corp, Grip for the Runner.
                var identityCard = decidingPlayer == PlayerSide.Corporation ? mGameSession.GameState.HQ.Hand : mGameSession.GameState.Grip;
                foreach (var card in identityCard)
                {
                    // Events and operations can produce three kinds of offer for a playable card.
                    // There is one offer per in-play card that IsValidHostedInstall accepts as a
                    // host, one per target of a single-target play ability, and the untargeted
                    // play.
                    if (card.Info.Type == CardType.Event || card.Info.Type == CardType.Operation)
                    {
                        // GetEventOrOpPlayCostWithClick folds the click into the cost, so the
                        // payability check covers the whole play action.
                        var finalCost = GameState.GetEventOrOpPlayCostWithClick(card);
                        var canPay = GameState.CanPayCosts(card, finalCost, SpendingType.Play, decidingPlayer);
                        if (card.CanPlay() && canPay && canPay)
                        {
                            // Each accepted host is sent in Card2, the same slot the single-target
                            // offers below use for their target.
                            foreach (var cardInstance in GameState.AllCardInstances)
                            {
                                var reqSatisfied = mGameSession.GameState.IsValidHostedInstall(card, cardInstance);
                                if (cardInstance.IsInPlayArea() && reqSatisfied)
                                {
                                    AddAvailableAction(PlayerActionType.PlayEventOrOp, card, cardInstance);
                                }
                            }

                            if (!card.CardRules.RequiresHost)
                            {
                                // Targets are expanded in advance only in one narrow case: exactly
                                // one play ability, whose first instruction has exactly one target
                                // generator with Min and Max both 1. Example: such a card with
                                // three valid targets yields three targeted PlayEventOrOp actions
                                // plus the untargeted one added after this block.
                                if (card.CardRules.GetPlayAbilities().Count == 1)
                                {
                                    var playAbility = card.CardRules.GetPlayAbilities().First();
                                    if (playAbility != null)
                                    {
                                        var instructionDef = playAbility.Instructions.First();

                                        if (instructionDef.TargetGenerators?.Length == 1)
                                        {
                                            var data = new AbilityInvocationData(GameState, mGameSession.TimingEngine)
                                            {
                                                SourceCard = card,
                                                SourceAbility = playAbility
                                            };
                                            // The generator runs against fresh invocation data
                                            // that carries only the source card and ability, with
                                            // null as the second argument; its ValidTargets list
                                            // is what gets offered.
                                            var targetDefinition = instructionDef.TargetGenerators[0](data, null);

                                            if (targetDefinition.Min == 1 && targetDefinition.Max == 1)
                                            {
                                                foreach (var target in targetDefinition.ValidTargets)
                                                {
                                                    AddAvailableAction(PlayerActionType.PlayEventOrOp, card, target);
                                                }
                                                
                                            }

                                        }

                                    }
                                    
                                }
                                // Added for every host-free card that got this far, whether or not
                                // targeted offers were also produced.
                                AddAvailableAction(PlayerActionType.PlayEventOrOp, card);
                                
                            }
                            
                        }

                    }
                }

                // Paid abilities that cost at least one click are offered here, in the click wait.
                // Those with no click cost are handled by the timing-window section further down.
                foreach (var card in GameState.AllCardInstances)
                {
                    foreach (var ability in card.GetFinalPaidAbilities())
                    {
                        if (ability.ActivationCost.Clicks > 0 && mGameSession.TimingEngine.IsAbilityActive(card, ability))
                        {
                            if(CanActivateAbility(decidingPlayer, card, ability))
                            {
                                // The model is built by hand because the AddAvailableAction
                                // overloads leave AbilityId at -1.
                                var actionModel = new Protocol.AvailableActionModel
                                {
                                    Type = PlayerActionType.Activate,
                                    Card1Id = card?.InstanceID ?? -1,
                                    Card2Id = -1,
                                    AbilityId = ability.AbilityId,
                                    ServerId = -1
                                };

                                AddAvailableAction(actionModel);
                            }
                            
                        }
                    }
                }
            }

            // Corp-only click actions: advancing, purging, trashing resources while the Runner is
            // tagged, and installing from HQ.
            if (ws.Reason == WaitReason.Click && decidingPlayer == PlayerSide.Corporation)
            {
                foreach (var card in GameState.AllCardInstances)
                {
                    // Advancing costs a flat 1 credit and 1 click here. A card is offered only if
                    // it is installed for the Corp, can be advanced, and that cost is payable, and
                    // only if no state effect refuses click-advancing.
                    var cost = new Costs { Credits = 1, Clicks = 1 };
                    var canPay = GameState.CanPayCosts(card, cost, SpendingType.Advance, decidingPlayer);
                    // Negating Any over a negated test is the same as All. A single effect whose
                    // CanClickToAdvance is false therefore removes every advance offer, while an
                    // empty effect list allows advancing.
                    var clickAdvanceAllowed = !GameState.GetStateEffects().Any(x => !x.CanClickToAdvance());

                    if (card.Zone == CardInstanceZoneType.CorpInstalled && card.GetFinalCanBeAdvanced() && canPay && clickAdvanceAllowed)
                    {
                        AddAvailableAction(PlayerActionType.Advance, card);
                    }
                }

                // Purge is gated only on the Corp having at least 3 remaining clicks; no credit
                // check is made.
                if (GameState.GetRemainingClicks(PlayerSide.Corporation) >= 3)
                {
                    AddAvailableAction(PlayerActionType.Purge);
                }

                // Tag trashing needs the Runner to be tagged. Each installed Rig resource is
                // offered when the Corp can pay its GetFinalTagTrashCost, checked with no source
                // card.
                if(GameState.IsRunnerTagged())
				{
                    foreach (var card in GameState.AllCardInstances)
                    {
                        if (card.Zone == CardInstanceZoneType.Rig && card.Info.Type == CardType.Resource)
                        {
                            var cost = GameState.GetFinalTagTrashCost(card);
                            if (GameState.CanPayCosts(null, cost, SpendingType.TrashRunner, PlayerSide.Corporation))
                                AddAvailableAction(PlayerActionType.TagTrash, card);

                        }

                    }

                }

                // ICE in HQ produces one InstallCorp per server that passes both CanInstall and
                // CanInstallCardToThisServer_Unimplemented, plus a server-less offer checked
                // below.
                foreach (var card in mGameSession.GameState.HQ.Hand)
                {
                    if (card.Info.Type == CardType.ICE && card.CanPlay())
                    {
                        // Checks that a Corp click wait still has at least one click left before
                        // any ICE install is offered.
                        Asserts.True(mGameSession.GameState.GetRemainingClicks(PlayerSide.Corporation) > 0);
                        foreach (var server in GameState.Servers)
                        {
                            var canInstall = card.CardRules.CanInstall(server) && card.CanInstallCardToThisServer_Unimplemented(server);
                            var finalCost = GameState.GetIceInstallCost(server);
                            var canPay = GameState.CanPayCosts(card, finalCost, SpendingType.Install, decidingPlayer);

                            if (canInstall)
                            {
                                AddAvailableAction(PlayerActionType.InstallCorp, card, server);
                            }
                        }

                        // Passing null as the server asks whether the ICE may be installed without
                        // an existing server chosen. This offer also requires the null-server
                        // install cost to be payable, and its model carries ServerId -1.
                        var canInstallHQ = card.CardRules.CanInstall(null) && card.CanInstallCardToThisServer_Unimplemented(null);
                        var costHQ = GameState.GetIceInstallCost(null);
                        var canPayHQ = GameState.CanPayCosts(card, costHQ, SpendingType.Install, decidingPlayer);

                        if (canInstallHQ && canPayHQ)
                        {
                            AddAvailableAction(PlayerActionType.InstallCorp, card);
                        }
                    }
                }

                // Assets, agendas and upgrades use one cost,
                // GetAssetOrAgendaInstallCostPlusClick(null), for every server, so payability does
                // not vary with the destination.
                foreach (var card in mGameSession.GameState.HQ.Hand)
                {
                    if ((card.Info.Type == CardType.Asset || card.Info.Type == CardType.Agenda || card.Info.Type == CardType.Upgrade) && card.CanPlay())
                    {
                        foreach (var server in GameState.Servers)
                        {
                            // Only upgrades may go into a server that is not remote. Example: an
                            // asset aimed at HQ gives false and is skipped, while an upgrade aimed
                            // at HQ gives true and then depends on the other checks.
                            var isRemote = server is RemoteServer || card.Info.Type == CardType.Upgrade;
                            var canInstall = card.CardRules.CanInstall(server) && card.CanInstallCardToThisServer_Unimplemented(server);
                            var finalCost = GameState.GetAssetOrAgendaInstallCostPlusClick(null);
                            var canPay = GameState.CanPayCosts(card, finalCost, SpendingType.Install, decidingPlayer);

                            if (canInstall && canPay && isRemote)
                            {
                                AddAvailableAction(PlayerActionType.InstallCorp, card, server);
                            }
                        }

                        // Same server-less offer as for ICE, with ServerId -1 in the model.
                        var canInstallHQ = card.CardRules.CanInstall(null) && card.CanInstallCardToThisServer_Unimplemented(null);
                        var costHQ = GameState.GetAssetOrAgendaInstallCostPlusClick(null);
                        var canPayHQ = GameState.CanPayCosts(card, costHQ, SpendingType.Install, decidingPlayer);

                        if (canInstallHQ && canPayHQ)
                        {
                            AddAvailableAction(PlayerActionType.InstallCorp, card);
                        }
                    }
                }
            }

            // Runner-only click actions: running, removing a tag and installing from the Grip.
            if (ws.Reason == WaitReason.Click && decidingPlayer == PlayerSide.Runner)
            {
                foreach (var server in GameState.Servers)
                {
                    // A server is runnable only if every state effect agrees through CanRun; with
                    // no effects, All is true.
                    var allStateEffectsAllow = GameState.GetStateEffects().All(e => e.CanRun(server));
                    if (allStateEffectsAllow)
                    {
                        var cost = GameState.GetRunCost(server);
                        // The click for the run action itself is added to the server's run cost
                        // before the payability check. Example: a run cost of 2 credits and 0
                        // clicks is checked as 2 credits and 1 click.
                        cost.Clicks++;
                        var canPay = GameState.CanPayCosts(null, cost, SpendingType.Run, decidingPlayer);

                        if (canPay)
                        {
                            AddAvailableAction(PlayerActionType.Run, server);
                        }
                    }
                }

                {
                    // Removing a tag costs a flat 2 credits and 1 click and is offered only while
                    // the Runner has at least one tag.
                    var cpCost = new Costs() { Credits = 2, Clicks = 1 };
                    var canPay = GameState.CanPayCosts(null, cpCost, SpendingType.RemoveTag, decidingPlayer);

                    if (GameState.Tags > 0 && canPay)
                    {
                        AddAvailableAction(PlayerActionType.ShakeTag);
                    }
                }

                // Hardware, programs and resources get one InstallRunner per in-play card accepted
                // as a host, with the host in Card2. They also get an unhosted offer when the card
                // does not require a host.
                foreach (var card in mGameSession.GameState.Grip)
                {
                    var isValidInstallType = card.Info.Type == CardType.Hardware || card.Info.Type == CardType.Program || card.Info.Type == CardType.Resource;

                    // This click check runs for every Grip card, before the type check, so it
                    // applies even when the Grip holds nothing installable.
                    Asserts.True(mGameSession.GameState.GetRemainingClicks(PlayerSide.Runner) > 0);
                    var cost = GameState.GetInstallRunnerCardCost(card);
                    var canPay = GameState.CanPayCosts(card, cost, SpendingType.Install, decidingPlayer);
                    if (card.CanPlay() && isValidInstallType && canPay)
                    {
                        foreach (var target in GameState.AllCardInstances)
                        {
                            var reqSatisfied = mGameSession.GameState.IsValidHostedInstall(card, target);
                            if (target.IsInPlayArea() && reqSatisfied)
                            {
                                AddAvailableAction(PlayerActionType.InstallRunner, card, target);
                            }
                        }

                        if (!card.CardRules.RequiresHost)
                        {
                            AddAvailableAction(PlayerActionType.InstallRunner, card);
                        }
                    }
                }
            }

            // Wish is offered on every Click wait, for either side, without conditions.
            if (ws.Reason == WaitReason.Click)
            {
                AddAvailableAction(PlayerActionType.Wish);
            }

            // With ConvenientMode on, a Click wait also receives the paid-ability, rez and score
            // offers that otherwise appear only in timing windows.
            var intervene = mGameSession.ConvenientMode && ws.Reason == WaitReason.Click;
            // The prompt names the most specific phase. The turn-state name is overwritten by the
            // run state while a run is in progress, and that in turn by the encounter state during
            // an encounter.
            if (ws.Reason == WaitReason.TimingWindow)
            {
                var turnPhasePart = mGameSession.GameState.TurnState.GetPlayerFacingName();
                if (mGameSession.GameState.RunState != RunState.None)
                    turnPhasePart = mGameSession.GameState.RunState.GetPlayerFacingName();
                if (mGameSession.GameState.EncounterState != EncounterState.None)
                    turnPhasePart = mGameSession.GameState.EncounterState.GetPlayerFacingName();

                mGameSession.GameState.Prompt = "Activate paid abilities\n(" + turnPhasePart + ")";
                mGameSession.GameState.OpponentPrompt = "Waiting for opponent... \n(" + turnPhasePart + ")";
                // Passing is offered in every timing window, so this wait does not end with an
                // empty list.
                AddAvailableAction(PlayerActionType.PassPriority);

                if (mGameSession.GameState.EncounteredIce != null && mGameSession.GameState.EncounterState == EncounterState.EncounteredIcePaidAbility)
                {
                    // GetBrokenSubroutines yields one flag per subroutine, true for broken.
                    // Example: the flags true, false, false give a count of 2 and the text '2
                    // subroutines will fire'. A count of 0 leaves PassInformation untouched.
                    var unbrokenSubroutineCount = mGameSession.TimingEngine.GetBrokenSubroutines().Where(x => !x).Count();
                    if (unbrokenSubroutineCount == 1)
                        mGameSession.GameState.PassInformation = "1 subroutine will fire";
                    else if (unbrokenSubroutineCount > 1)
                        mGameSession.GameState.PassInformation = $"{unbrokenSubroutineCount} subroutines will fire";
                }

            }

            // Available Actions
            if (ws.Reason == WaitReason.TimingWindow || intervene)
            {
                // Paid Abilities
                foreach (var card in GameState.AllCardInstances)
                {
                    // Auto-break shortcuts are considered only for the Runner and only for cards
                    // with IsActive set. AddAutobreakActions returns early unless ICE is being
                    // encountered.
                    if (decidingPlayer == PlayerSide.Runner && card.IsActive)
                    {
                        AddAutobreakActions(card);
                    }

                    var instancePaidAbilities = card.GetFinalPaidAbilities();
                    foreach (var ability in instancePaidAbilities)
                    {
                        // Only zero-click abilities qualify here, and access abilities are
                        // excluded. This keeps these offers apart from those made by the click
                        // section and the AccessAction section.
                        var basicActionLegal = ability.ActivationCost.Clicks == 0;

                        var abilityActive = mGameSession.TimingEngine.IsAbilityActive(card, ability);

                        var canActivate = false;
                        if (basicActionLegal && abilityActive && !ability.IsAccessAbility)
                            canActivate = CanActivateAbility(decidingPlayer, card, ability);

                        // Every activatable ability is marked Suggested by default. A pump ability
                        // keeps the mark only when its card has exactly one icebreaking ability
                        // that meets all of these: no click cost, passes
                        // MeetsHalfAssedNCIGSConditions, payable, fails MeetsAbilityConditions yet
                        // passes once AbilityConditionFlags.Interface is ignored; the pump must
                        // also be controlled by the decider. Cards with no icebreakers, or
                        // several, leave their pump suggested.
                        var suggestBreak = false;

                        if (canActivate)
                        {
                            suggestBreak = true;

                            if (ability.Tags.Contains(AbilityTag.Pump))
                            {
                                var iceBreakers = card.GetFinalPaidAbilities().Where(ia => ia.Tags.Contains(AbilityTag.Icebreaking));
                                if (iceBreakers.Count() == 1)
                                {
                                    var iceBreaker = iceBreakers.First();
                                    var data = new AbilityInvocationData(mGameSession.GameState, mGameSession.TimingEngine) { SourceCard = card, SourceAbility = iceBreaker };

                                    var opMeetsInitialConditions = iceBreaker.MeetsHalfAssedNCIGSConditions(data);
                                    var opMeetsConditions = iceBreaker.MeetsAbilityConditions(data);
                                    var opMeetsConditionsIgnoringClick = iceBreaker.MeetsAbilityConditionsWithIgnoreFlags(data, AbilityConditionFlags.Interface);
                                    var iceBreakerCost = mGameSession.GameState.GetModifiedCostForPaidAbility(iceBreaker, card);

                                    var paidChosenIceBreaker =
                                        (iceBreakerCost.Clicks == 0 && !iceBreaker.IsAccessAbility) &&
                                        opMeetsInitialConditions &&
                                        GameState.CanPayCosts(card, iceBreakerCost, SpendingType.Use, decidingPlayer, iceBreaker) &&
                                        ability.Controller == decidingPlayer;
                                    suggestBreak = !opMeetsConditions && opMeetsConditionsIgnoringClick && paidChosenIceBreaker;
                                }
                            }
                        }

                        // Built directly so the model can carry AbilityId and the Suggested flag.
                        if (canActivate)
                        {
                            var actionModel = new Protocol.AvailableActionModel
                            {
                                Type = PlayerActionType.Activate,
                                Card1Id = card?.InstanceID ?? -1,
                                Card2Id = -1,
                                AbilityId = ability.AbilityId,
                                ServerId = -1,
                                Suggested = suggestBreak,
                            };

                            AddAvailableAction(actionModel);
                        }
                    }
                }
            }

            if (ws.Reason == WaitReason.TimingWindow || intervene)
            {
                // Rez offers for the Corp. A card must be installed, unrezzed and payable, must be
                // let through by the current window, and must not be blocked by any ProhibitRez
                // effect.
                if (decidingPlayer == PlayerSide.Corporation)
                {
                    var approachedIce = mGameSession.TimingEngine.GetApproachedIce();
                    var stateAllowsNonIceRez = mGameSession.TimingEngine.CurrentWindowAllowsNonIceRez();
                    foreach (var card in GameState.AllCardInstances)
                    {
                        var stateAllowsRez = GameState.GetStateEffects().Any(e => e.AllowRez(card));
                        var stateBlocksRez = GameState.GetStateEffects().Any(e => e.ProhibitRez(card));
                        var cost = GameState.GetRezCost(card);
                        var canPay = GameState.CanPayCosts(card, cost, SpendingType.Rez, decidingPlayer);
                        var isAssetOrUpgrade = card.Info.Type == CardType.Asset || card.Info.Type == CardType.Upgrade;
                        
                        var regularlyLegal = card.Zone == CardInstanceZoneType.CorpInstalled && card.CardState == CardState.Unrezzed && canPay;
                        // The window admits a card in three ways: an asset or upgrade whenever
                        // CurrentWindowAllowsNonIceRez holds, the ICE currently being approached,
                        // or any card that some effect explicitly allows. Example: unrezzed ICE
                        // elsewhere in the server, with no such effect, is not offered even if its
                        // rez cost is payable.
                        var windowAllowsRez = (isAssetOrUpgrade && stateAllowsNonIceRez) || approachedIce == card || stateAllowsRez;
                        
                        var rezAllowed = regularlyLegal && windowAllowsRez && !stateBlocksRez;
                        if (rezAllowed)
                        {
                            AddAvailableAction(PlayerActionType.Rez, card);
                        }
                    }
                }
            }

            // Score actions
            if (ws.Reason == WaitReason.TimingWindow || intervene)
            {
                if (decidingPlayer == PlayerSide.Corporation)
                {
                    // Scoring is offered only in these three Corp turn states. It applies to
                    // installed agendas whose tokens reach the final advancement cost, whose score
                    // cost is payable, and which no ProhibitScore effect covers.
                    if (GameState.TurnState == TurnState.CorpAction || GameState.TurnState == TurnState.CorpActionPhaseTimingWindow
                        || GameState.TurnState == TurnState.CorpPreTurnBeginsWindow)
                    {
                        foreach (var card in GameState.AllCardInstances)
                        {
                            // Although named stateAllowsRez, this holds whether any effect
                            // prohibits scoring the card, which is why it is negated below.
                            var stateAllowsRez = GameState.GetStateEffects().Any(e => e.ProhibitScore(card));
                            var cost = GameState.GetScoreCost(card);
                            var canPay = GameState.CanPayCosts(card, cost, SpendingType.Score, decidingPlayer);

                            // Example: an agenda with a final advancement cost of 3 is offered at
                            // 3 or more tokens and not at 2.
                            if (card.Info.Type == CardType.Agenda &&
                                (card.Zone == CardInstanceZoneType.CorpInstalled) &&
                                !stateAllowsRez &&
                                canPay &&
                                card.AdvancementTokens >= card.GetFinalAdvancementCost())
                            {
                                AddAvailableAction(PlayerActionType.Score, card);
                            }
                        }
                    }
                }
            }

            // Prevention actions
            if (ws.Reason == WaitReason.PreventionWindow)
            {
                // Prevention windows offer two kinds of choice: paid interrupt abilities from
                // cards, and pending prevention triggers controlled by the decider.
                mGameSession.GameState.Prompt = "Activate interrupts";
                mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(Activate interrupts)";

                foreach (var card in GameState.AllCardInstances)
                {
                    foreach (var ability in card.CardRules.GetPaidInterruptAbilities())
                    {
                        if (mGameSession.TimingEngine.IsAbilityActive(card, ability))
                        {
                            var data = new AbilityInvocationData(mGameSession.GameState, mGameSession.TimingEngine) { SourceCard = card, SourceAbility = ability };

                            // Relevance is judged against the effects the timing engine reports as
                            // imminent, so whether an interrupt is offered depends on what is
                            // about to happen.
                            var abilityRelevance = ability.AbilityRelevanceFunc(data, mGameSession.TimingEngine.GetImminentEffects());
                            var meetsInitialConditions = ability.MeetsAbilityConditions(data);

                            var prohibit = mGameSession.GameState.GetStateEffects().Any(e => e.IsAbilityActivationProhibited(ws.Player, card, ability));

	                        // The cost is taken after modifiers and checked against the ability's
	                        // controller. The last test then requires that controller to be the
	                        // decider.
	                        var adjustedCostIfIAmInterrupt = mGameSession.GameState.GetModifiedCostForPaidAbility(ability, card);
                            if (ability.IsInterrupt && abilityRelevance && meetsInitialConditions && !prohibit
                                && mGameSession.GameState.CanPayCosts(card, adjustedCostIfIAmInterrupt, SpendingType.Use, ability.Controller, ability)
                                && ability.Controller == decidingPlayer)
                            {
                                var actionModel = new Protocol.AvailableActionModel
                                {
                                    Type = PlayerActionType.Activate,
                                    Card1Id = card?.InstanceID ?? -1,
                                    Card2Id = -1,
                                    AbilityId = ability.AbilityId,
                                    ServerId = -1
                                };

                                AddAvailableAction(actionModel);
                            }
                        }
                    }
                }

                // Only triggers controlled by the decider are listed. A trigger is offered when it
                // is relevant to the imminent effects, its conditions hold, and any nested cost on
                // its first instruction is payable.
                var preventionTriggerInstances = mGameSession.TimingEngine.GetPreventionTriggerInstances().Where(ti => ti.Controller == decidingPlayer).ToList();
                // Starts true and is cleared once an offered trigger is not optional.
                // PassPrevention therefore appears only when every offered trigger is optional or
                // none was offered.
                bool anyMandatoryOption = true;
                foreach (var ti in preventionTriggerInstances)
                {
                    var data = ti.Data;
                    var abilityRelevance = ti.Ability.AbilityRelevanceFunc(data, mGameSession.TimingEngine.GetImminentEffects());
                    var meetsInitialConditions = ti.Ability.MeetsAbilityConditions(data);
                    var npNsConditions = ti.Ability.MeetsHalfAssedNCIGSConditions(data);
                    var nestedCostsArePayable = true;
                    var firstInstruction = ti.Ability.Instructions[0];
                    if (firstInstruction.NestedCost != null)
                    {
                        // Single() requires the nested-cost generator to yield exactly one cost
                        // option here; zero options or several throw.
                        var options = firstInstruction.NestedCost.NestedCostGenerator(ti.Data);
                        nestedCostsArePayable = data.GameState.CanPayCosts(data.SourceCard, options.CostOptions.Single(), options.SpendingType, options.Side, ti.Ability,data);
                    }

                    if (abilityRelevance && meetsInitialConditions && nestedCostsArePayable)
                    {
                        if (!ti.Optional)
                        {
                            anyMandatoryOption = false;
                        }

                        // Going through the AvailableAction overload puts the pending trigger's
                        // AbilityActivationId into the model as TriggerId.
                        var action = new AvailableAction()
                        {
                            Type = PlayerActionType.SelectTrigger,
                            Card1 = ti.Data.SourceCard,
                            PendingTrigger = ti,
                        };

                        AddAvailableAction(action);
                    }
                }

                if (anyMandatoryOption)
                {
                    AddAvailableAction(new AvailableAction()
                    {
                        Type = PlayerActionType.PassPrevention
                    });
                }
            }

            // The access choice is built only for the player returned by
            // GetPlayerThatCanChooseAccess. It lists which kinds of next access are open and which
            // specific unaccessed cards are known, then installs a ChooseNextAccessRequest.
            if (decidingPlayer == GameState.GetPlayerThatCanChooseAccess() && ws.Reason == WaitReason.ChooseAccess)
            {
                var availableTypes = new List<NextAccessChoiceType>();
                var knownCards = new List<CardInstance>();

                var serverToAccess = mGameSession.TimingEngine.GetBreachedServer();
                bool canAccessRoot = mGameSession.TimingEngine.CanAccessRootInCurrentBreach();

                string prompt = "";
                
                if (serverToAccess is RnD rnd)
                {
                    // Random accesses left are the limit minus those used. Example: a limit of 3
                    // with 1 used leaves 2 and keeps NextRnD open. With one unaccessed root card,
                    // the prompt reads '1 from root and 2 from R&D left'.
                    var maxAccesses = GameState.RandomAccessLimit;
                    var timesAccessed = GameState.RandomAccessesUsed;
                    var remainingAccesses = maxAccesses - timesAccessed;
                    if (timesAccessed < maxAccesses)
                    {
                        availableTypes.Add(NextAccessChoiceType.NextRnD);
                    }

                    if (canAccessRoot)
                    {
                        var unaccessedRootCards = rnd.Root.Where(card => !GameState.AccessedCards.Contains(card));
                        knownCards.AddRange(unaccessedRootCards);
                    }

                    prompt = GetAccessCountPrompt(knownCards.Count, remainingAccesses, "R&D");
                }
                else if (serverToAccess is HQ hq)
                {
                    // HQ reads the same RandomAccessLimit and RandomAccessesUsed counters as R&D
                    // and offers NextHQ while any accesses remain.
                    var maxAccesses = GameState.RandomAccessLimit;
                    var timesAccessed = GameState.RandomAccessesUsed;
                    var remainingAccesses = maxAccesses - timesAccessed;
                    if (timesAccessed < maxAccesses)
                    {
                        availableTypes.Add(NextAccessChoiceType.NextHQ);
                    }

                    if (canAccessRoot)
                    {
                        var unaccessedRootCards = hq.Root.Where(card => !GameState.AccessedCards.Contains(card));

                        knownCards.AddRange(unaccessedRootCards);
                    }

                    prompt = GetAccessCountPrompt(knownCards.Count, remainingAccesses, "HQ");

                }
                else if (serverToAccess is Archives archives)
                {
                    // Archives cards are offered individually: every unaccessed discard card joins
                    // the known cards, and the prompt counts root cards and discard cards
                    // separately.
                    var unaccessedDiscardedCards = archives.Discard.Where(card => !GameState.AccessedCards.Contains(card)).ToList();
                    var selfArchivesAccessCount = 0;
                    if (canAccessRoot)
                    {
                        var unaccessedRootCards = archives.Root.Where(card => !GameState.AccessedCards.Contains(card)).ToList();
                        selfArchivesAccessCount = unaccessedRootCards.Count;
                        knownCards.AddRange(unaccessedRootCards);
                    }
                    knownCards.AddRange(unaccessedDiscardedCards);

                    prompt = GetAccessCountPrompt(selfArchivesAccessCount, unaccessedDiscardedCards.Count, "Archives");
                }
                else if (serverToAccess is RemoteServer remote)
                {
                    if (canAccessRoot)
                    {
                        var unaccessedRootCards = remote.Root.Where(card => !GameState.AccessedCards.Contains(card));
                        knownCards.AddRange(unaccessedRootCards);
                    }

                    // A remote server has no random part, so the prompt counts only root cards;
                    // with none left, GetAccessCountPrompt throws.
                    prompt = GetAccessCountPrompt(knownCards.Count, 0, "");
                }
                else
                {
                    // Any breached server that is not R&D, HQ, Archives or a remote server throws.
                    throw new Exception("How?");
                }

                // KnownCard is added as a choice only when at least one specific card can be
                // picked.
                if (knownCards.Count > 0)
                {
                    availableTypes.Add(NextAccessChoiceType.KnownCard);
                }

                mGameSession.GameState.Prompt = "Choose next cards to access\n(" + prompt + ")";
                mGameSession.GameState.OpponentPrompt = "Waiting for runner to choose next access...";

                SetDecisionRequest(new Protocol.ChooseNextAccessRequest()
                {
                    AccessedServerId = serverToAccess.InstanceID,
                    AvailableTypes = availableTypes,
                    KnownCardIds = knownCards.Select(card => card.InstanceID).ToList()
                });
            }
            // Read on every pass but used only by the AccessAction section below.
            var actionCard = GameState.AccessedCard;
            if (ws.Reason == WaitReason.AccessAction)
			{
                mGameSession.GameState.Prompt = "Choose what to do with accessed card";
                mGameSession.GameState.OpponentPrompt = "Waiting for runner to take access action...";

                // Stealing needs an agenda that no effect refuses through CanSteal, plus a payable
                // steal cost. Trashing needs CanTrashAccessedCard to pass and a payable trash
                // cost.
                var shouldStealLegally = CanStealAccessedCard(actionCard);
                var shouldStealCosts = GameState.GetStealCost(actionCard);
                var shouldStealShouldPay = GameState.CanPayCosts(actionCard, shouldStealCosts, SpendingType.Steal, decidingPlayer);


                var shouldTrashFinalCosts = GameState.GetFinalCardAccessTrashCosts(actionCard);
                var shouldTrashLegally = CanTrashAccessedCard(actionCard);
                var shouldTrashShouldPay = GameState.CanPayCosts(actionCard, shouldTrashFinalCosts, SpendingType.TrashCorp, decidingPlayer);

                var canStealAccessdCardAccess = shouldStealLegally && shouldStealShouldPay;
                var canTrashAccessedCardAccess = shouldTrashLegally && shouldTrashShouldPay;
                // Return is withheld only when the card is an agenda with no steal cost and at
                // least one of steal or trash is available. Example: a stealable agenda with no
                // steal cost gets StealAccessedCard, plus trash if possible, but no return. An
                // agenda with a steal cost, or any non-agenda, also gets ReturnAccessedCard.
                var agendaIsStealable = actionCard.Info.Type == CardType.Agenda && shouldStealCosts.IsNone();

                var noGoodAccessActions = !(canStealAccessdCardAccess || canTrashAccessedCardAccess) || !agendaIsStealable;
                
                if (canStealAccessdCardAccess)
                {
                    AddAvailableAction(PlayerActionType.StealAccessedCard);
                }

                if (canTrashAccessedCardAccess)
                {
                    AddAvailableAction(PlayerActionType.BasicAccessTrash);
                }

                if (noGoodAccessActions)
                {
                    AddAvailableAction(PlayerActionType.ReturnAccessedCard);
                }
                // Access abilities from active cards are offered alongside the basic choices, each
                // checked with CanActivateAbility.
                foreach (var card in GameState.ActiveCardInstances)
                {
                    foreach (var ability in card.GetFinalPaidAbilities())
                    {
                        if (ability.IsAccessAbility && CanActivateAbility(decidingPlayer, card, ability))
                        {
                            var actionModel = new Protocol.AvailableActionModel
                            {
                                Type = PlayerActionType.Activate,
                                Card1Id = card?.InstanceID ?? -1,
                                Card2Id = -1,
                                AbilityId = ability.AbilityId,
                                ServerId = -1
                            };

                            AddAvailableAction(actionModel);
                        }
                    }
                }
			}

            // End-of-turn discard asks for exactly one card from the deciding side's hand per
            // request.
            if (ws.Reason == WaitReason.Discard)
            {
                if (decidingPlayer == PlayerSide.Corporation)
                {
                    mGameSession.GameState.Prompt = "Over hand limit. Discard";
                    mGameSession.GameState.OpponentPrompt = "Waiting for corp to discard...";
                    SetDecisionRequest(new Protocol.ChooseCardsRequest()
                    {
                        Reason = Protocol.ChooseCardsRequestReason.EotDiscard,
                        OptionIds = GameState.HQ.Hand.Select(card => card.InstanceID).ToList(),
                        MinToChoose = 1,
                        MaxToChoose = 1,
                    });
                }
                else
                {
                    mGameSession.GameState.Prompt = "Over hand limit. Discard";
                    mGameSession.GameState.OpponentPrompt = "Waiting for runner to discard...";
                    SetDecisionRequest(new Protocol.ChooseCardsRequest()
                    {
                        Reason = Protocol.ChooseCardsRequestReason.EotDiscard,
                        OptionIds = GameState.Grip.Select(card => card.InstanceID).ToList(),
                        MinToChoose = 1,
                        MaxToChoose = 1,
                    });
                }
            }

            if (ws.Reason == WaitReason.JackOut)
            {
                // The wording depends on whether more than one piece of ICE remains in the run.
                // Either way the same JackOutOrContinueDecisionRequest is sent, with CanJackOut
                // false when any effect forbids jacking out.
                if (mGameSession.GameState.IceRemainingInRun > 1)
                {
                    mGameSession.GameState.Prompt = "Jack out before approaching next piece of ice?";
                    mGameSession.GameState.OpponentPrompt = "Waiting for runner to jack out or continue...";
                }
                else
                {
                    mGameSession.GameState.Prompt = "Jack out before approaching server?";
                    mGameSession.GameState.OpponentPrompt = "Waiting for runner to jack out or continue...";
                }
                SetDecisionRequest(new Protocol.JackOutOrContinueDecisionRequest
                {
                    CanJackOut = CanJackOut(),
                });
            }

            // Trace steps are driven by TraceState, not by the wait reason. Each step asks for
            // either a boost amount or the credit sources that pay it.
            switch (GameState.TraceState)
            {
                case TraceState.CorpDeclare:
                    mGameSession.GameState.Prompt = $"Boost trace (Strength: {GameState.TraceBaseStrength}, Link:{GameState.GetTotalBaseLink()})";
                    mGameSession.GameState.OpponentPrompt = "Waiting for corp to boost trace";
                    // The Corp may boost by up to all of its credits usable for traces.
                    // MaxRunnerLinkIfTracing adds the Runner's base link to the Runner's trace
                    // credits. Example: base link 1 and 4 Runner credits give 5.
                    SetDecisionRequest(new Protocol.NumericDecisionRequest
                    {
                        Minimum = 0,
                        Maximum = GameState.GetTotalCreditsForExpenditure(decidingPlayer, SpendingType.Trace),
                        MaxRunnerLinkIfTracing = GameState.GetTotalBaseLink() + GameState.GetTotalCreditsForExpenditure(PlayerSide.Runner, SpendingType.Trace),
                    });
                    break;
                case TraceState.CorpPay:
                    var corpSourcesForTrace = mGameSession.GameState.GetLegalCreditSources(PlayerSide.Corporation, SpendingType.Trace);
                    // After declaring, the Corp chooses which legal credit sources pay the
                    // declared TraceCorpBoost.
                    var corpSelectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
                    {
                        AmountToPay = GameState.TraceCorpBoost,
                        DecidingPlayer = PlayerSide.Corporation,
                        LegalSources = corpSourcesForTrace,
                    };
                    mGameSession.GameState.Prompt = $"Pay {GameState.TraceCorpBoost} for trace boost";
                    mGameSession.GameState.OpponentPrompt = "Waiting for corp to pay for trace boost";
                    SetDecisionRequest(corpSelectCreditSourcesRequest);
                    break;
                case TraceState.RunnerDeclare:
                    // The Runner sees the boosted strength. Example: base strength 3 and a Corp
                    // boost of 2 show 'Strength: 5'.
                    mGameSession.GameState.Prompt = $"Boost Link (Strength: {GameState.TraceBaseStrength + GameState.TraceCorpBoost}, Link:{GameState.GetTotalBaseLink()})";
                    mGameSession.GameState.OpponentPrompt = "Waiting for runner to boost link";
                    SetDecisionRequest(new Protocol.NumericDecisionRequest
                    {
                        Minimum = 0,
                        Maximum = GameState.GetTotalCreditsForExpenditure(decidingPlayer, SpendingType.Trace),
                    });
                    break;
                case TraceState.RunnerPay:
                    var runnerSourcesForTrace = mGameSession.GameState.GetLegalCreditSources(PlayerSide.Runner, SpendingType.Trace);
                    var runnerSelectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
                    {
                        AmountToPay = GameState.TraceRunnerBoost,
                        DecidingPlayer = PlayerSide.Runner,
                        LegalSources = runnerSourcesForTrace,
                    };
                    mGameSession.GameState.Prompt = $"Pay {GameState.TraceRunnerBoost} for link boost";
                    mGameSession.GameState.OpponentPrompt = "Waiting for runner to pay for link boost";
                    SetDecisionRequest(runnerSelectCreditSourcesRequest);
                    break;
            }

            switch (GameState.PsiState)
            {
                case PsiState.CorpDeclare:
                    mGameSession.GameState.Prompt = "Choose amount of secret credits";
                    mGameSession.GameState.OpponentPrompt = "Waiting for corp to choose credits (will not be revealed)";
                    // Psi bids are capped at 2 and at the credits usable for psi. Example: a Corp
                    // with 1 such credit may bid 0 or 1.
                    var maxCorpPsi = Math.Min(GameState.GetTotalCreditsForExpenditure(PlayerSide.Corporation, SpendingType.Psi), 2);
                    SetDecisionRequest(new Protocol.NumericDecisionRequest()
                    {
                        Minimum = 0,
                        Maximum = maxCorpPsi
                    });
                    break;
                case PsiState.RunnerDeclare:
                    mGameSession.GameState.Prompt = "Choose amount of secret credits";
                    mGameSession.GameState.OpponentPrompt = "Waiting for runner to choose credits";
                    var maxRunnerPsi = Math.Min(GameState.GetTotalCreditsForExpenditure(PlayerSide.Runner, SpendingType.Psi), 2);
                    SetDecisionRequest(new Protocol.NumericDecisionRequest()
                    {
                        Minimum = 0,
                        Maximum = maxRunnerPsi
                    });
                    break;
                case PsiState.CorpPay:
                case PsiState.RunnerPay:
					var sourcesForBid = mGameSession.GameState.GetLegalCreditSources(decidingPlayer, SpendingType.Psi);
					// Both pay states share one branch; the decider's side picks which recorded
					// bid must be paid.
					var amountToPay = decidingPlayer == PlayerSide.Corporation ? GameState.CorpPsiBid : GameState.RunnerPsiBid;
					var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
					{
						AmountToPay = amountToPay,
						DecidingPlayer = decidingPlayer,
						LegalSources = sourcesForBid,
					};
					SetDecisionRequest(selectCreditSourcesRequest);
                    break;
            }

            // Searching is triggered by SearchParams being set, not by the wait reason, and allows
            // choosing none or one of the candidates.
            if (mGameSession.GameState.SearchParams != null)
            {
                var options = mGameSession.TimingEngine.GetSearchCandidates();

                SetDecisionRequest(new Protocol.ChooseCardsRequest()
                {
                    Reason = Protocol.ChooseCardsRequestReason.Search,
                    DecidingPlayer = mGameSession.GameState.SearchParams.SearchPlayer,
                    OptionIds = options.Select(c => c.InstanceID).ToList(),
                    MinToChoose = 0,
                    MaxToChoose = 1
                });
            }

            if (ws.Reason == WaitReason.ReactionWindow)
			{
				// Each activatable reaction trigger becomes a SelectTrigger. Optional triggers are
				// tagged AutoTriggerStep.OptionalAbility, and mandatory ones take the step their
				// ability declares.
				var triggers = mGameSession.TimingEngine.GetActivatableReactionWindowInstances();

				var mandatoryTriggerCount = triggers.Count(trigger => !trigger.Optional);
				var optionalTriggerCount = triggers.Count(trigger => trigger.Optional);
				
				var noMandatoryTriggers = mandatoryTriggerCount == 0;
	            foreach (var trigger in triggers)
	            {
		            var availableAction = new AvailableAction()
		            {
			            Type = PlayerActionType.SelectTrigger,
			            Card1 = trigger.Data.SourceCard,
			            PendingTrigger = trigger,
			            AutoTriggerStep = trigger.Optional ? AutoTriggerStep.OptionalAbility : trigger.Ability.AutoTriggerStep
		            };

		            AddAvailableAction(availableAction);
	            }

	            // Passing is allowed only when no mandatory triggers are left, and its
	            // PassInformation counts how many optional triggers would be declined. An empty
	            // trigger list reaches Asserts.Unreachable here.
	            if (noMandatoryTriggers)
	            {
		            AddAvailableAction(new AvailableAction()
		            {
			            Type = PlayerActionType.PassPriority
		            });

	                if (optionalTriggerCount == 1)
		                mGameSession.GameState.PassInformation = "You will decline 1 optional trigger";
	                else if (optionalTriggerCount > 1)
		                mGameSession.GameState.PassInformation = $"You will decline {optionalTriggerCount} optional triggers";
		            else
					{
						Asserts.Unreachable();
					}
				}

				var mandatoryString = "";
	            // Example: 2 mandatory triggers and 1 optional give 'Choose trigger (2 mandatory
	            // and 1 optional left)'.
	            if (mandatoryTriggerCount > 0 && optionalTriggerCount > 0)
					mandatoryString = $"{mandatoryTriggerCount} mandatory and {optionalTriggerCount} optional left";
	            else if (mandatoryTriggerCount > 0)
					mandatoryString = $"{mandatoryTriggerCount} mandatory left";
	            else if (optionalTriggerCount > 0)
					mandatoryString = $"{optionalTriggerCount} optional left";
	            else
	            {
					Asserts.Unreachable();
				}

				mGameSession.GameState.Prompt = $"Choose trigger ({mandatoryString})";
				mGameSession.GameState.OpponentPrompt = "waiting for opponent to choose triggers";
			}

            if (ws.Reason == WaitReason.NestedCostDecision)
            {
                // The decision belongs to the newest entry on the top execution context's
                // ContextStack, which must be a NestedCostContext. An empty stack or any other
                // kind of entry reaches Asserts.Unreachable.
                var executionContext = mGameSession.TimingEngine.GetTopExecutionContextOrNull();
                var holder = executionContext.ContextStack.LastOrDefault() as NestedCostContext;
                if (holder != null)
                {
                    var nestedCostRequest = new Protocol.SelectSimpleOptionRequest()
                    {
                        Options = new List<string>()
                    {
                    },
                        EnabledOptions = new List<bool>()
                    {
                    },
                        Minimum = 1,
                        Maximum = 1
                    };
                    // One option per cost alternative, each enabled only if payable with the
                    // activation's source card, ability and data, followed by a Decline option
                    // that is always enabled. Example: two alternatives with only the first
                    // affordable give the enabled flags true, false, true.
                    foreach (var costOption in holder.CalculatedNestedCost.CostOptions)
                    {
                        var payable = GameState.CanPayCosts(executionContext.AbilityActivation.Data.SourceCard, costOption, holder.CalculatedNestedCost.SpendingType, holder.CalculatedNestedCost.Side, executionContext.AbilityActivation.Ability, executionContext.AbilityActivation.Data);

                        nestedCostRequest.Options.Add("Pay: " + costOption);
                        nestedCostRequest.EnabledOptions.Add(payable);
                    }

                    nestedCostRequest.Options.Add("Decline");
                    nestedCostRequest.EnabledOptions.Add(true);

                    mGameSession.GameState.Prompt = "Pay nested cost for " + executionContext.AbilityActivation.Data.SourceCard.Info.Title + " trigger?";
                    mGameSession.GameState.OpponentPrompt = "Waiting for opponent to pay nested cost or decline";
                    SetDecisionRequest(nestedCostRequest);
                }
                else
                {
                    Asserts.Unreachable();
                }
            }


            if (ws.Reason == WaitReason.PickTargets)
			{
				// Target picking takes its bounds from the current instruction's target
				// definition.
				var td = mGameSession.TimingEngine.GetTargetDefinitionForCurrentInstruction();
				var cpr = new Protocol.ChooseCardsRequest()
				{
					Reason = Protocol.ChooseCardsRequestReason.ChooseTargets,
					OptionIds = td.ValidTargets.Select(ci => ci.InstanceID).ToList(),
					MinToChoose = td.Min,
					MaxToChoose = td.Max,
                    AllowDuplicates = td.AllowDuplicates,
				};

                // Without duplicates each target can be picked once, so both bounds are capped at
                // the number of valid targets. Example: Min 2 and Max 3 with one valid target
                // become Min 1 and Max 1. With duplicates allowed, the bounds stay as defined.
                if (!td.AllowDuplicates)
                {
                    cpr.MaxToChoose = Math.Min(td.Max, td.ValidTargets.Count);
                    cpr.MinToChoose = Math.Min(td.Min, td.ValidTargets.Count);
                }

                Asserts.True(cpr.MinToChoose <= cpr.MaxToChoose);

                var actionAce = mGameSession.TimingEngine.GetExecutingAbilityActivation();
				var actionSource = actionAce.Data.SourceCard;
				
				mGameSession.GameState.Prompt = $"Pick Target for {actionSource.Info.Title}";
				mGameSession.GameState.OpponentPrompt = $"Waiting for opponent...\n({mGameSession.GameState.Prompt})";

				SetDecisionRequest(cpr);
			}

            if ( ws.Reason == WaitReason.EffectChoice)
			{
				// The source title falls back to '???' when the executing activation has no source
				// card or no card info.
				var actionAce = mGameSession.TimingEngine.GetExecutingAbilityActivation();
                CardInstance actionSource = actionAce.Data.SourceCard;
                string actionSourceTitle = actionSource?.Info?.Title ?? "???";
				
				// The newest context on the top execution context decides the form of the request.
				// An OptionSelectionContext shows every option enabled, and a ModeSelectionContext
				// disables modes already used. Anything else passes on the timing engine's own
				// current decision.
				var ec = mGameSession.TimingEngine.GetTopExecutionContextOrNull();
				var optionContext = ec.ContextStack.LastOrDefault() as OptionSelectionContext;
                if (optionContext != null)
                {
                    var cpr = new Protocol.SelectSimpleOptionRequest()
					{
						DecidingPlayer = ws.Player,
						Minimum = 1,
						Maximum = 1,
						Options = optionContext.Node.Options.Select(o => o.Text).ToList(),
						EnabledOptions = optionContext.Node.Options.Select(o => true).ToList(),
					};
				
					mGameSession.GameState.Prompt = $"Choose option for {actionSourceTitle}";
					mGameSession.GameState.OpponentPrompt = $"Waiting for opponent...\n({mGameSession.GameState.Prompt})";

					SetDecisionRequest(cpr);
				}
                else
				{
					var lastContext = ec.ContextStack.LastOrDefault();

                    var msc = lastContext as ModeSelectionContext;
					if (msc != null)
					{
						// Example: three modes with UsedChoiceIndexes holding 1 give the enabled
						// flags true, false, true.
						var enabledOptions = Enumerable.Range(0, msc.Node.Modes.Count).Select(i => !msc.UsedChoiceIndexes.Contains(i)).ToList();
						var cpr = new Protocol.SelectSimpleOptionRequest()
						{
							DecidingPlayer = ws.Player,
							Minimum = 1,
							Maximum = 1,
							Options = msc.Node.Modes.Select(o => o.Text).ToList(),
							EnabledOptions = enabledOptions,
						};

                        mGameSession.GameState.Prompt = $"Choose mode for {actionSourceTitle}";
                        mGameSession.GameState.OpponentPrompt = $"Waiting for opponent...\n({mGameSession.GameState.Prompt})";

						SetDecisionRequest(cpr);
					}
					else
					{
						var request = mGameSession.TimingEngine.GetCurrentDecision();

						mGameSession.GameState.Prompt = $"Make resolution time choice for {actionSourceTitle}";
						mGameSession.GameState.OpponentPrompt = $"Waiting for opponent...\n({mGameSession.GameState.Prompt})";

						SetDecisionRequest(request);
					}
				}
			}

			// Resolution-time actions: the executing ability proposes actions, and
			// ProcessProposedAction expands each into zero or more concrete offers that must still
			// pass legality and cost checks.
			if (ws.Reason == WaitReason.RTA_NEW)
			{
				var data = mGameSession.TimingEngine.GetExecutingAbilityActivation().Data;
				var rtaActionSource = data.SourceCard;

				// Uses the engine's own prompt text when it has one, prefixed by the source card's
				// title.
				var m = mGameSession.TimingEngine.GetResolutionTimeActionsPrompt();

				if (m != null)
				{
					mGameSession.GameState.Prompt = $"{rtaActionSource.Info.Title}: {m}";
				}
				else
				{
					mGameSession.GameState.Prompt = $"Perform resolution-time actions from {rtaActionSource.Info.Title}";
				}

				mGameSession.GameState.OpponentPrompt = $"Waiting for opponent...\n({mGameSession.GameState.Prompt})";

				foreach (var rta in mGameSession.TimingEngine.GetResolutionTimeActions())
				{
					var processed = ProcessProposedAction(decidingPlayer, rta, GameState);
					foreach (var outcome in processed)
					{
						AddAvailableAction(outcome);
					}
				}
			}

			if (ws.Reason == WaitReason.InstallTrash)
			{
				OfferTrashOnInstallActions();
			}

			// Cost payment, including nested costs. An X cost becomes a numeric choice; every
			// other cost goes to OfferPayCostsActions.
			if (ws.Reason == WaitReason.PayCosts || ws.Reason == WaitReason.PayNestedCost)
			{
				if (mGameSession.TimingEngine.PendingCosts.XCredits)
				{
					// X may use the credits available for any spending, less the fixed credits
					// already pending. It is capped by MaxX unless MaxX is 0, and, for events and
					// operations, by the card's X cost max function. Example: 7 credits, 2
					// pending, MaxX 3 and a card max of 2 give a maximum of 2.
					var amount = mGameSession.GameState.GetTotalCreditsForExpenditure(ws.Player, SpendingType.None) - mGameSession.TimingEngine.PendingCosts.Credits;
					if (amount > mGameSession.TimingEngine.PendingCosts.MaxX && mGameSession.TimingEngine.PendingCosts.MaxX != 0)
					{
						amount = mGameSession.TimingEngine.PendingCosts.MaxX;
					}

					var ap = mGameSession.TimingEngine.GetActionProcedure();
                    if (ap != null)
                    {
                        if (ap.PendingAction?.Type == PlayerActionType.PlayEventOrOp)
                        {
                            var card = ap.PendingAction.Card1;
                            var data = new AbilityInvocationData(GameState, mGameSession.TimingEngine) { SourceCard = card };
                            var xCostMaxFunc = card.CardRules.GetXCostMaxFunc();
                            if (xCostMaxFunc != null)
                            {
                                amount = Math.Min(xCostMaxFunc.Invoke(data), amount);
                            }
                        }
                    }

                    var cpr = new Protocol.NumericDecisionRequest()
					{
						Minimum = 0,
						Maximum = amount,
					};

					mGameSession.GameState.Prompt = "Pick a value for X";
					mGameSession.GameState.OpponentPrompt = $"Waiting for opponent...\n({mGameSession.GameState.Prompt})";

					SetDecisionRequest(cpr);
				}
				else
				{
					OfferPayCostsActions(ws);
				}
			}

			// Stamps the deciding player on whatever request was built. A pass that built no
			// request throws, unless GetResolutionTimeActions returns a non-null collection; in
			// that case null is returned.
			if (mCurrentRequest != null)
				mCurrentRequest.DecidingPlayer = decidingPlayer;
			else if (mGameSession.TimingEngine.GetResolutionTimeActions() == null)
                throw new Exception("Found no legal actions");

			return mCurrentRequest;
		}

		/// <summary>
		/// Summarises the remaining accesses. Examples: (1, 2, 'R&amp;D') gives '1 from root and 2
		/// from R&amp;D left'; (0, 2, 'HQ') gives '2 from HQ'; (3, 0, any name) gives '3 from
		/// root'. Both counts at 0 throws.
		/// </summary>
		private string GetAccessCountPrompt(int rootCount, int nonRootCount, string serverName)
		{
			var rootString = $"{rootCount} from root";
			var nonRootString = $"{nonRootCount} from {serverName}";

			var hasRoot = rootCount > 0;
			var hasNonRoot = nonRootCount > 0;
			if (hasRoot && hasNonRoot)
			{
				return rootString + " and " + nonRootString + " left";
			}
			else if (hasRoot)
			{
				return rootString;
			}
			else if (hasNonRoot)
			{
				return nonRootString;
			}
			else
			{
				throw new Exception("How?");
			}
		}

		/// <summary>
		/// Builds the payment request for whatever the action procedure is waiting on. The pending
		/// action's type picks the spending type passed to GetLegalCreditSources. Where a zero
		/// credit cost is tested, pending effect costs that need card choices are offered instead.
		/// A pending access trash or steal and a nested-cost payment are handled afterwards. Each
		/// of these parts uses SetDecisionRequest, so if two of them produce a request in one pass,
		/// the second throws.
		/// </summary>
		private void OfferPayCostsActions(WaitState ws)
		{
			var actionProcedure = mGameSession.TimingEngine.GetActionProcedure();
			var pendingAction = actionProcedure?.PendingAction;
			var pendingAccess = actionProcedure?.PendingAccessAction;
			if (pendingAction != null)
			{
				var attemptedCosts = mGameSession.TimingEngine.PendingCosts;
				// ICE installs request the pending credits even when that amount is 0.
				if (pendingAction.Type == PlayerActionType.InstallCorp && pendingAction.Card1.Info.Type == CardType.ICE)
				{
					int iceInstallCost = attemptedCosts.Credits;
					var sourcesForIceInstall = mGameSession.GameState.GetLegalCreditSources(PlayerSide.Corporation, SpendingType.Install, pendingAction.Card1);
					var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
					{
						AmountToPay = iceInstallCost,
						LegalSources = sourcesForIceInstall,
					};

					mGameSession.GameState.Prompt = "Pay for ice install";
					mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
					SetDecisionRequest(selectCreditSourcesRequest);
				}
				else if (pendingAction.Type == PlayerActionType.InstallCorp && pendingAction.Card1.Info.Type != CardType.ICE)
				{
					// Non-ICE Corp installs request a credit-source selection with AmountToPay 0,
					// whatever the pending credits are.
					int iceInstallCost = 0;
					var sourcesForIceInstall = mGameSession.GameState.GetLegalCreditSources(PlayerSide.Corporation, SpendingType.Install, pendingAction.Card1);
					var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
					{
						AmountToPay = iceInstallCost,
						LegalSources = sourcesForIceInstall,
					};

					mGameSession.GameState.Prompt = "Pay for card install";
					mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
					SetDecisionRequest(selectCreditSourcesRequest);
				}
				else if ((pendingAction.Type == PlayerActionType.InstallRunner && pendingAction.Card1.Info.Side == PlayerSide.Runner))
				{
					// Runner installs match only when the card belongs to the Runner side. Credits
					// above 0 ask for sources; otherwise any pending effect costs ask for cards.
					int installCost = attemptedCosts.Credits;
					if (installCost > 0)
					{
						var sourcesForInstall = mGameSession.GameState.GetLegalCreditSources(PlayerSide.Runner, SpendingType.Install, pendingAction.Card1);
						var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
						{
							AmountToPay = installCost,
							LegalSources = sourcesForInstall,
						};

						mGameSession.GameState.Prompt = "Pay for install";
						mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
						SetDecisionRequest(selectCreditSourcesRequest);
					}
					else if(PendingEffectCostsExist())
					{
						PublishPendingEffectCostCardChoice();
					}
				}
				else if ((pendingAction.Type == PlayerActionType.Activate && !pendingAccess.HasValue))
				{
					// Ability payments take this branch only when no access action is pending;
					// with one pending, the access part below handles the payment.
					var abilityCost = attemptedCosts.Credits;
					if (abilityCost > 0)
					{
						var sourcesForInstall = mGameSession.GameState.GetLegalCreditSources(ws.Player, SpendingType.Use, pendingAction.Card1, pendingAction.Ability);
						var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
						{
							AmountToPay = abilityCost,
							LegalSources = sourcesForInstall,
						};

						mGameSession.GameState.Prompt = "Pay for ability";
						mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
						SetDecisionRequest(selectCreditSourcesRequest);
					}
					else if (PendingEffectCostsExist())
					{
						PublishPendingEffectCostCardChoice();
					}
				}
				else if (pendingAction.Type == PlayerActionType.Rez)
				{
					var rezCost = attemptedCosts.Credits;
					if (rezCost > 0)
					{
						var sourcesForRez = mGameSession.GameState.GetLegalCreditSources(ws.Player, SpendingType.Rez, pendingAction.Card1);
						var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
						{
							AmountToPay = rezCost,
							LegalSources = sourcesForRez,
						};

						mGameSession.GameState.Prompt = "Pay for rez";
						mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
						SetDecisionRequest(selectCreditSourcesRequest);
					}
                    else if (PendingEffectCostsExist())
                    {
                        PublishPendingEffectCostCardChoice();
                    }
                }
				else if (pendingAction.Type == PlayerActionType.Score)
				{
					var scoreCost = attemptedCosts.Credits;
					if (scoreCost > 0)
					{
						var sourcesForRez = mGameSession.GameState.GetLegalCreditSources(ws.Player, SpendingType.Score, pendingAction.Card1);
						var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
						{
							AmountToPay = scoreCost,
							LegalSources = sourcesForRez,
						};

						mGameSession.GameState.Prompt = "Pay for score";
						mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
						SetDecisionRequest(selectCreditSourcesRequest);
					}
					else if(PendingEffectCostsExist())
					{
						PublishPendingEffectCostCardChoice();
					}
				}
				else if (pendingAction.Type == PlayerActionType.ShakeTag)
				{
					// Tag removal and run payments ask for credit sources even when the pending
					// amount is 0, unlike rez, score and event payments.
					var tagCost = attemptedCosts.Credits;
					{
						var sourcesForRez = mGameSession.GameState.GetLegalCreditSources(ws.Player, SpendingType.RemoveTag);
						var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
						{
							AmountToPay = tagCost,
							LegalSources = sourcesForRez,
						};

						mGameSession.GameState.Prompt = "Pay for losing tag";
						mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
						SetDecisionRequest(selectCreditSourcesRequest);
					}
				}
				else if (pendingAction.Type == PlayerActionType.Advance)
				{
					var advanceCost = attemptedCosts.Credits;
					var sourcesForRez = mGameSession.GameState.GetLegalCreditSources(ws.Player, SpendingType.Advance, pendingAction.Card1);
					var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
					{
						AmountToPay = advanceCost,
						LegalSources = sourcesForRez,
					};

					mGameSession.GameState.Prompt = "Pay for advance";
					mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
					SetDecisionRequest(selectCreditSourcesRequest);
				}
				else if (pendingAction.Type == PlayerActionType.PlayEventOrOp)
				{
					var playCost = attemptedCosts.Credits;
					if (playCost > 0)
					{
						var sourcesForPlay = mGameSession.GameState.GetLegalCreditSources(ws.Player, SpendingType.Play, pendingAction.Card1);
						var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
						{
							AmountToPay = playCost,
							LegalSources = sourcesForPlay,
						};

						mGameSession.GameState.Prompt = "Pay for event/op";
						mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
						SetDecisionRequest(selectCreditSourcesRequest);
					}
					else if(PendingEffectCostsExist())
					{
						PublishPendingEffectCostCardChoice();
					}
				}
				else if (pendingAction.Type == PlayerActionType.Run)
				{
					var runCost = attemptedCosts.Credits;
					{
						var sourcesForRez = mGameSession.GameState.GetLegalCreditSources(ws.Player, SpendingType.Run);
						var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
						{
							AmountToPay = runCost,
							LegalSources = sourcesForRez,
						};

						mGameSession.GameState.Prompt = "Pay for run";
						mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
						SetDecisionRequest(selectCreditSourcesRequest);
					}
				}
			}

			// Access payments use the accessed card and the TrashCorp or Steal spending type. Zero
			// credits fall through to the effect-cost card choice.
			if (pendingAccess.HasValue)
			{
				var attemptedPendingCost = mGameSession.TimingEngine.PendingCosts;
				var accessedCard = mGameSession.GameState.AccessedCard;
				var pendingAccessAction = pendingAccess.Value;

				if (pendingAccessAction == AccessAction.Trash)
				{
					var cost = attemptedPendingCost.Credits;
					if (cost > 0)
					{
						var sourcesForRez = mGameSession.GameState.GetLegalCreditSources(ws.Player, SpendingType.TrashCorp, accessedCard);
						var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
						{
							AmountToPay = cost,
							LegalSources = sourcesForRez,
						};

						mGameSession.GameState.Prompt = "Pay for trash";
						mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
						SetDecisionRequest(selectCreditSourcesRequest);
					}
                    else if (PendingEffectCostsExist())
                    {
                        PublishPendingEffectCostCardChoice();
                    }
                }

				if (pendingAccessAction == AccessAction.Steal)
				{
					var cost = attemptedPendingCost.Credits;
					if (cost > 0)
					{
						var sourcesForRez = mGameSession.GameState.GetLegalCreditSources(ws.Player, SpendingType.Steal, accessedCard);
						var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
						{
							AmountToPay = cost,
							LegalSources = sourcesForRez,
						};

						mGameSession.GameState.Prompt = "Pay for steal";
						mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
						SetDecisionRequest(selectCreditSourcesRequest);
					}
                    else if (PendingEffectCostsExist())
                    {
                        PublishPendingEffectCostCardChoice();
                    }
                }
			}

            if (ws.Reason == WaitReason.PayNestedCost)
            {
                // Nested costs take their spending type from the current instruction's nested
                // cost. The effect-cost card choice receives the executing activation's data for
                // building its context.
                int cost = mGameSession.TimingEngine.PendingCosts.Credits;
                var currentActionAce = mGameSession.TimingEngine.GetExecutingAbilityActivation();
                if (cost > 0)
                {
                    var nestedCost = mGameSession.TimingEngine.GetNestedCostForCurrentInstruction();
                    var sourcesForRez = mGameSession.GameState.GetLegalCreditSources(ws.Player, nestedCost.SpendingType, currentActionAce.Data.SourceCard, currentActionAce.Ability);
                    var selectCreditSourcesRequest = new Protocol.SelectCreditSourcesRequest()
                    {
                        AmountToPay = cost,
                        LegalSources = sourcesForRez,
                    };

                    mGameSession.GameState.Prompt = "Pay for nested cost";
                    mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
                    SetDecisionRequest(selectCreditSourcesRequest);
                }
                else if (PendingEffectCostsExist())
                {
                    PublishPendingEffectCostCardChoice(currentActionAce.Data);
                }
            }
        }

		/// <summary>
		/// Offers cards to trash while installing. Three independent checks apply: ICE installs,
		/// other Corp installs and Runner program installs, each setting a ChooseCardsRequest.
		/// </summary>
		private void OfferTrashOnInstallActions()
		{
			var actionProcedure = mGameSession.TimingEngine.GetActionProcedure();

			var action = actionProcedure?.PendingAction;
			var cardToInstall = action.Card1;
			if (cardToInstall.Info.Type == CardType.ICE)
			{
				// The target server comes from the pending install action, and its ICE are the
				// candidates.
				var installTo = action.Server;

				var fulfilledCost = mGameSession.GameState.GetIceInstallActionCost(action, action.Server).Credits;
				var currentCreditsOnSources = mGameSession.GameState.GetTotalCreditsForExpenditure(PlayerSide.Corporation, SpendingType.Install, cardToInstall);
				// The minimum number of trashes equals the install credits not covered by
				// available credits, floored at 0. Example: a cost of 5 with 3 available gives a
				// minimum of 2; a cost of 2 with 3 available gives 0.
				var shiftsNeeded = fulfilledCost - currentCreditsOnSources;
				//Ensure result isn't negative. If it is negative it is treated as equaling 0
				shiftsNeeded = Math.Max(shiftsNeeded, 0);
				var request = new Protocol.ChooseCardsRequest()
				{
					Reason = Protocol.ChooseCardsRequestReason.InstallTrash,
					OptionIds = installTo.Ice.Select(card => card.InstanceID).ToList(),
					MaxToChoose = installTo.Ice.Count,
					MinToChoose = shiftsNeeded
				};

				mGameSession.GameState.Prompt = "Trash cards for install";
				mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
				SetDecisionRequest(request);
			}

			if (action.Type == PlayerActionType.InstallCorp && cardToInstall.Info.Type != CardType.ICE)
			{
				// Other Corp installs may trash any number of the server's installed cards that
				// are not already marked in PendingInstallTrashes.
				var installs = actionProcedure.PendingAction.Server.GetInstalledCards().Where(ic => !actionProcedure.PendingInstallTrashes.Contains(ic)).ToList();
				var request = new Protocol.ChooseCardsRequest()
				{
					Reason = Protocol.ChooseCardsRequestReason.InstallTrash,
					OptionIds = installs.Select(card => card.InstanceID).ToList(),
					MaxToChoose = installs.Count,
					MinToChoose = 0
				};

				mGameSession.GameState.Prompt = "Trash cards for install";
				mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
				SetDecisionRequest(request);
			}

			// Program installs offer installed Rig programs as trash candidates. Weighted
			// constraints describe how much program credit may be given up and how much MU or host
			// room must be freed.
			if (cardToInstall.IsProgram)
			{
				var hostCard = action.Card2;

				int creditCost = GameState.GetInstallRunnerCardActionCost(action).Credits;
				int seatedCredits = mGameSession.GameState.GetTotalCreditsForExpenditure(PlayerSide.Runner, SpendingType.Install, cardToInstall);

				// MU is required when the program is unhosted or when its MU still counts while
				// hosted; otherwise it is 0.
				int memoryRequired = hostCard == null || (GameState.WillProgramMUCountIfHosted(cardToInstall, hostCard)) ? cardToInstall.GetFinalMemoryCost() : 0;
				int freeMemory = GameState.GetAvailableMemoryForProgram(cardToInstall);

                List<CardInstance> hostCardUsageList = GameState.Rig.Where(c => c.IsProgram).ToList();

                // Exclude the host card and its parents from the usage list
                for (CardInstance parentalCard = hostCard; parentalCard != null; parentalCard = parentalCard.HostParent)
                {
                    // Example: installing onto A, which is hosted on B, removes A and then B from
                    // the candidates; the walk stops at the first card with no HostParent.
                    hostCardUsageList.Remove(parentalCard);
                }

                List<Protocol.WeightedConstraint> constraints = new List<Protocol.WeightedConstraint>();

				// Of the seatedCredits total, availableCredits sit on installed programs that can
				// pay for this install. shiftsNeededForCredits is the cost left once the other
				// sources are spent, floored at 0, and retainedCreditAllowance is how much program
				// credit the chosen programs may hold. Example: a cost of 4 and 5 seated with 2 on
				// programs means other sources cover 3, so 1 is needed and the allowance is 1.
				var creditConstrainTargets = GameState.InstalledPrograms().Where(program => program.CanPayForExpenditure(SpendingType.Install, cardToInstall));
				var availableCredits = creditConstrainTargets.Sum(programCreditSource => programCreditSource.Credits);
				var shiftsNeededForCredits = creditCost - (seatedCredits - availableCredits);
				shiftsNeededForCredits = Math.Max(0, shiftsNeededForCredits);
				int retainedCreditAllowance = availableCredits - shiftsNeededForCredits;
				if (shiftsNeededForCredits > 0)
				{
					// Each candidate weighs its credits if it is one of those sources, else 0, and
					// the chosen weights may total at most the allowance.
					var constraint = new Protocol.WeightedConstraint()
					{
                        Category = "Retain Credits",
                        MinimumSum = 0,
						MaximumSum = retainedCreditAllowance,
						Weights = new List<int>(),
					};

					foreach (var c in hostCardUsageList)
					{
						constraint.Weights.Add(creditConstrainTargets.Contains(c) ? c.Credits : 0);
					}

					constraints.Add(constraint);
				}

				// Example: 2 MU required with 1 free gives a minimum of 1. Each candidate weighs
				// its memory cost when that cost counts, else 0.
				var shiftsNeededForMemory = Math.Max(memoryRequired - freeMemory, 0);
				if (shiftsNeededForMemory > 0)
				{
					var constraint = new Protocol.WeightedConstraint()
					{
						Category = "Free up memory",
						MinimumSum = shiftsNeededForMemory,
						MaximumSum = Int32.MaxValue,
						Weights = new List<int>(),
					};

					foreach (var c in hostCardUsageList)
					{
						constraint.Weights.Add(c.CountMemoryCost() ? c.GetFinalMemoryCost() : 0);
					}

					constraints.Add(constraint);
				}

				if(hostCard != null)
                {
					int hostCardSlotUtilized = hostCard.HostChildren.Count;
					int hostCardSlotCapacity = hostCard.CardRules.GetHostCapacity();
					int hostCardSlotFree = hostCardSlotCapacity - hostCardSlotUtilized;
					// A full host with nonzero capacity requires at least one of its own hosted
					// programs to be chosen, each weighing 1.
					if(hostCard.CardRules.GetHostCapacity() > 0 && hostCardSlotFree == 0)
                    {
						var constraint = new Protocol.WeightedConstraint()
						{
							Category = "Free up host slots",
							MinimumSum = 1,
							MaximumSum = Int32.MaxValue,
							Weights = new List<int>(),
						};

						foreach (var c in hostCardUsageList)
						{
							constraint.Weights.Add(hostCard.HostChildren.Contains(c) ? 1 : 0);
						}

						constraints.Add(constraint);
					}

					int hostCardMemoryUtilized = hostCard.HostChildren.Sum(card => card.GetFinalMemoryCost());
					int hostCardMemoryCapacity = hostCard.CardRules.GetHostMUCapacity();
					int hostCardMemoryFree = hostCardMemoryCapacity - hostCardMemoryUtilized;
					// Example: a host MU capacity of 2, with children using 2, and a 1-MU program
					// give a minimum of 1 MU from the host's children.
					if (hostCard.CardRules.GetHostMUCapacity() > 0 && hostCardMemoryFree < cardToInstall.GetFinalMemoryCost())
					{
						var constraint = new Protocol.WeightedConstraint()
						{
							Category = "Free up host MU",
							MinimumSum = cardToInstall.GetFinalMemoryCost() - hostCardMemoryFree,
							MaximumSum = Int32.MaxValue,
							Weights = new List<int>(),
						};

						foreach (var c in hostCardUsageList)
						{
							constraint.Weights.Add(hostCard.HostChildren.Contains(c) ? c.GetFinalMemoryCost() : 0);
						}

						constraints.Add(constraint);
					}
				}

                // The bounds here are loose, from none to all candidates; the constraints carry
                // the real limits.
                var request = new Protocol.ChooseCardsRequest()
                {
                    Reason = Protocol.ChooseCardsRequestReason.InstallTrash,
                    OptionIds = hostCardUsageList.Select(card => card.InstanceID).ToList(),
                    MaxToChoose = hostCardUsageList.Count,
                    MinToChoose = 0,
                    Constraints = constraints,
                };

				mGameSession.GameState.Prompt = "Trash cards for install";
				mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
				SetDecisionRequest(request);
			}
		}



		/// <summary>
		/// Offers up to three shortcuts for a breaker facing the encountered ICE: AutoPump,
		/// AutoBreak and AutoPumpAndBreak. It works only when the card has exactly one icebreaking
		/// ability, and it uses a pump ability only if there is exactly one.
		/// </summary>
		private void AddAutobreakActions(CardInstance card)
        {
            if (GameState.EncounteredIce == null)
                return;

            var decidingPlayer = PlayerSide.Runner;

            var iceBreakers = card.GetFinalPaidAbilities().Where(ia => ia.Tags.Contains(AbilityTag.Icebreaking));
            var pumpBreakers = card.GetFinalPaidAbilities().Where(ia => ia.Tags.Contains(AbilityTag.Pump));
            
            if (iceBreakers.Count() != 1)
                return;
            
            Ability pumpAbility = null;
            AbilityInvocationData pumpData = null;
            var pumpAvailable = false;
            if (pumpBreakers.Count() == 1)
            {
                pumpAbility = pumpBreakers.First();
                pumpData = new AbilityInvocationData(mGameSession.GameState, mGameSession.TimingEngine) { SourceCard = card, SourceAbility = pumpAbility };
                
                var pumpMeetsConditions = pumpAbility.MeetsAbilityConditions(pumpData);
                var pumpMeetsHalfAssedConditions = pumpAbility.MeetsHalfAssedNCIGSConditions(pumpData);
                // The pump counts as available when it is not an access ability, meets both
                // condition checks and is controlled by the Runner.
                pumpAvailable = pumpAbility.IsAccessAbility == false && pumpMeetsConditions && pumpMeetsHalfAssedConditions 
                    && pumpAbility.Controller == decidingPlayer;
            }

            var autoBreakSufficent = card.GetFinalStrength() >= GameState.EncounteredIce.GetFinalStrength();

            var ability = iceBreakers.First();
            var data = new AbilityInvocationData(mGameSession.GameState, mGameSession.TimingEngine) { SourceCard = card, SourceAbility = ability };
            var opMeetsHalfAssedConditions = ability.MeetsHalfAssedNCIGSConditions(data);
            var opMeetsConditions = ability.MeetsAbilityConditions(data);
            var opMeetsConditionsIgnoringClick = ability.MeetsAbilityConditionsWithIgnoreFlags(data, AbilityConditionFlags.Interface);
            var adjustedCost = mGameSession.GameState.GetModifiedCostForPaidAbility(ability, card);
            var paidChosenIceBreaker =
                (adjustedCost.Clicks == 0 && !ability.IsAccessAbility) &&
                opMeetsHalfAssedConditions &&
                GameState.CanPayCosts(card, adjustedCost, SpendingType.Use, decidingPlayer, ability) &&
                ability.Controller == decidingPlayer;


            // The pump route applies when all of the following hold. The single break ability is
            // usable except for a condition that AbilityConditionFlags.Interface would skip. The
            // pump is available. The card's strength is below the ICE's.
            var pumpBreakAvailable = paidChosenIceBreaker && !opMeetsConditions && opMeetsConditionsIgnoringClick && pumpAvailable && autoBreakSufficent == false;
            // An AutoBreakAmount of -1 turns auto-breaking off.
            var normalBreakAvailable = ability.AutoBreakAmount != -1;
            var strengthIncreaseBanned = false;
            // Any effect that returns a limit from GetMaxSubBreaksFromSet for the encountered ICE
            // sets strengthIncreaseBanned, which suppresses the AutoBreak suggestion.
            foreach (var se in GameState.GetStateEffects())
            {
                if (se.GetMaxSubBreaksFromSet(GameState.EncounteredIce) != null)
                {
                    strengthIncreaseBanned = true;
                }
            }
            var suggestedAutoPump = pumpBreakAvailable && pumpAvailable;
            // Auto-break is suggested when it is enabled and not limited, and either the pump
            // route applies or the break ability meets its conditions now.
            var suggestedAutoBreak = normalBreakAvailable && !strengthIncreaseBanned && (suggestedAutoPump || (paidChosenIceBreaker && opMeetsConditions));

            Costs pumpTotalCost = Costs.NONE;
            Costs breakOnlyCost = Costs.NONE;
            Costs pumpThenBreakCost = Costs.NONE;

            if (suggestedAutoPump)
            {
                var pumpEffect = pumpAbility.Instructions[0].EffectsFunc(pumpData);
                if(pumpEffect.Length == 1)
                {
                    var strengthState = (pumpEffect[0] as StateCreationEffect)?.StateEffect as StrengthModifierState;
                    if (strengthState != null)
                    {
                        // The pump count rounds the strength gap up to whole pumps. Example: ICE
                        // strength 5, card strength 2 and a pump of +2 give (3 + 1) / 2 = 2 pumps.
                        // The cost stays NONE unless the pump's first instruction yields exactly
                        // one effect that creates a StrengthModifierState.
                        int numPumps = (GameState.EncounteredIce.GetFinalStrength() - card.GetFinalStrength() + strengthState.Modifier - 1) / strengthState.Modifier;
                        for (int n = 0; n < numPumps; n++)
                        {
                            var updatedCost = mGameSession.GameState.GetModifiedCostForPaidAbility(pumpAbility, card);
                            pumpTotalCost = Costs.Combine(pumpTotalCost, updatedCost);
                        }
                    }
                }
            }

            if (suggestedAutoBreak)
            {
                int unbrokenSubroutines = mGameSession.TimingEngine.GetBrokenSubroutines().Where(isBroken => !isBroken).Count();
                int totalBreaksNeeded = 1;
                if (ability.AutoBreakAmount != 0)
                {
                    // Breaks round the unbroken subroutines up to whole activations, and an
                    // AutoBreakAmount of 0 means one activation. Example: 3 unbroken with 2 per
                    // activation give (3 + 1) / 2 = 2 activations.
                    totalBreaksNeeded = (unbrokenSubroutines + ability.AutoBreakAmount - 1) / ability.AutoBreakAmount;
                }
                for (int n = 0; n < totalBreaksNeeded; n++)
                {
                    breakOnlyCost = Costs.Combine(breakOnlyCost, adjustedCost);
                }

                if (suggestedAutoPump)
                {
                    pumpThenBreakCost = Costs.Combine(pumpTotalCost, breakOnlyCost);
                }
            }

            // AutoBreak alone is offered only when there is no pump route. With a pump route,
            // AutoPump and AutoPumpAndBreak are each offered if their own totals are payable.
            var suggestedAutoPumpPayable = suggestedAutoPump && GameState.CanPayCosts(card, pumpTotalCost, SpendingType.Use, decidingPlayer, pumpAbility);
            var suggestedAutoBreakPayable = (! suggestedAutoPump) && suggestedAutoBreak && GameState.CanPayCosts(card, breakOnlyCost, SpendingType.Use, decidingPlayer, ability);
            var suggestedAutoPumpAndBreakPayable = suggestedAutoPump && suggestedAutoBreak && GameState.CanPayCosts(card, pumpThenBreakCost, SpendingType.Use, decidingPlayer, ability);
            if (suggestedAutoPumpPayable)
            {
                var actionModel = new Protocol.AvailableActionModel
                {
                    Type = PlayerActionType.AutoPump,
                    Card1Id = card.InstanceID,
                };

                AddAvailableAction(actionModel);
            }

            if (suggestedAutoBreakPayable)
            {
                var actionModel = new Protocol.AvailableActionModel
                {
                    Type = PlayerActionType.AutoBreak,
                    Card1Id = card.InstanceID,
                };

                AddAvailableAction(actionModel);
            }

            if (suggestedAutoPumpAndBreakPayable)
            {
                var actionModel = new Protocol.AvailableActionModel
                {
                    Type = PlayerActionType.AutoPumpAndBreak,
                    Card1Id = card.InstanceID,
                };

                AddAvailableAction(actionModel);
            }
        }

        /// <summary>
        /// Expands an action proposed by an executing ability into concrete offers, copying its
        /// AbilityActivationSourceId and, for most types, its cost-override flags. Costs come from
        /// methods that take the proposal itself, such as GetRezActionCost. It handles Rez, both
        /// install kinds, Run, PlayEventOrOp, PassPriority and Score; any other type reaches
        /// Asserts.Fail. The returned list may be empty.
        /// </summary>
        public static List<Protocol.AvailableActionModel> ProcessProposedAction(PlayerSide decidingPlayer, AvailableAction proposedAction, CGameState gameState)
        {
            var rval = new List<Protocol.AvailableActionModel>();
            if (proposedAction.Type == PlayerActionType.Rez)
            {
                var cost = gameState.GetRezActionCost(proposedAction);
				var stateBlocksRez = gameState.GetStateEffects().Any(e => e.ProhibitRez(proposedAction.Card1));
				var canPay = gameState.CanPayCosts(proposedAction.Card1, cost, SpendingType.Rez, decidingPlayer);

                // Rez here checks only the card's state, prohibitions and payment; the zone and
                // the timing window are not consulted.
                if (proposedAction.Card1.CardState == CardState.Unrezzed && !stateBlocksRez && canPay)
                {
                    rval.Add(new Protocol.AvailableActionModel()
                    {
                        Type = PlayerActionType.Rez,
                        Card1Id = proposedAction.Card1.InstanceID,
                        AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
                        IgnoreAllCosts = proposedAction.IgnoreAllCosts,
                        IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
						IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
                        IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
                        CreditCostModifier = proposedAction.CreditCostModifier,
                    });
                }

            }
			else if (proposedAction.Type == PlayerActionType.InstallRunner)
			{
				// Nothing is offered unless the card is RunnerInstallable, CanPlay holds and the
				// install cost is payable.
				if(proposedAction.Card1.RunnerInstallable)
                {
					var cost = gameState.GetInstallRunnerCardActionCost(proposedAction);
					var canPay = gameState.CanPayCosts(proposedAction.Card1, cost, SpendingType.Install, decidingPlayer);

					if (proposedAction.Card1.CanPlay() && canPay)
					{
						foreach (var cardInstance in gameState.AllCardInstances)
						{
							var reqSatisfied = gameState.IsValidHostedInstall(proposedAction.Card1, cardInstance);
							if (cardInstance.IsInPlayArea() && reqSatisfied)
							{
								rval.Add(new Protocol.AvailableActionModel()
								{
									Type = PlayerActionType.InstallRunner,
									Card1Id = proposedAction.Card1.InstanceID,
									Card2Id = cardInstance?.InstanceID ?? -1,
									AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
									IgnoreAllCosts = proposedAction.IgnoreAllCosts,
									IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
									IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
									IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
									CreditCostModifier = proposedAction.CreditCostModifier,
								});
							}
						}

						// If hosting is not required, show unhosted option
						if (!proposedAction.Card1.CardRules.RequiresHost)
						{
							rval.Add(new Protocol.AvailableActionModel()
							{
								Type = PlayerActionType.InstallRunner,
								Card1Id = proposedAction.Card1?.InstanceID ?? -1,
								AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
								IgnoreAllCosts = proposedAction.IgnoreAllCosts,
								IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
								IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
								IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
								CreditCostModifier = proposedAction.CreditCostModifier,
							});
						}

					}
				}
            }
			else if (proposedAction.Type == PlayerActionType.InstallCorp)
			{
                var card = proposedAction.Card1;
				if (card.Info.Type == CardType.ICE && card.CanPlay())
				{
					if (proposedAction.Server != null)
					{
						Server server = null;
						var serverId = -1;
						// A server whose InstanceID is -1 counts as no specific server: server
						// stays null and the model carries ServerId -1.
						if (proposedAction.Server.InstanceID != -1)
						{
							server = proposedAction.Server;
							serverId = proposedAction.Server.InstanceID;
						}
						var canInstall = card.CardRules.CanInstall(server) && card.CanInstallCardToThisServer(proposedAction, server);
						var finalCost = gameState.GetIceInstallActionCost(proposedAction, server);

						if (canInstall)
						{
							rval.Add(new Protocol.AvailableActionModel()
							{
								Type = PlayerActionType.InstallCorp,
								Card1Id = card?.InstanceID ?? -1,
								ServerId = serverId,
								AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
								DestinationIndex = proposedAction.DestinationIndex,
								IgnoreAllCosts = proposedAction.IgnoreAllCosts,
								IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
								IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
								IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
								CreditCostModifier = proposedAction.CreditCostModifier,
							});
						}

					}
					else
					{
                        // Without a proposed server, every server passing the two install checks
                        // is offered, followed by a server-less offer that also needs its cost to
                        // be payable.
                        foreach (var server in gameState.Servers)
                        {
                            var canInstall = card.CardRules.CanInstall(server) && card.CanInstallCardToThisServer(proposedAction, server);
                            var finalCost = gameState.GetIceInstallActionCost(proposedAction, server);

                            if (canInstall)
                            {
                                rval.Add(new Protocol.AvailableActionModel()
                                {
                                    Type = PlayerActionType.InstallCorp,
                                    Card1Id = card?.InstanceID ?? -1,
                                    ServerId = server?.InstanceID ?? -1,
                                    AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
                                    DestinationIndex = proposedAction.DestinationIndex,
                                    IgnoreAllCosts = proposedAction.IgnoreAllCosts,
                                    IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
									IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
	                                IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
	                                CreditCostModifier = proposedAction.CreditCostModifier,
                                });
                            }
                        }

                        var canInstallHQ = card.CardRules.CanInstall(null) && card.CanInstallCardToThisServer(proposedAction, null);
                        var costHQ = gameState.GetIceInstallActionCost(proposedAction, null);
                        var canPayHQ = gameState.CanPayCosts(card, costHQ, SpendingType.Install, decidingPlayer);

                        if (canInstallHQ && canPayHQ)
                        {
                            rval.Add(new Protocol.AvailableActionModel()
                            {
                                Type = PlayerActionType.InstallCorp,
                                Card1Id = card?.InstanceID ?? -1,
                                ServerId = -1,
                                AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
                                DestinationIndex = proposedAction.DestinationIndex,
                                IgnoreAllCosts = proposedAction.IgnoreAllCosts,
                                IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
								IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
	                            IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
	                            CreditCostModifier = proposedAction.CreditCostModifier,
                            });
                        }
                    }
				}
				else if ((card.Info.Type == CardType.Asset || card.Info.Type == CardType.Agenda || card.Info.Type == CardType.Upgrade) && card.CanPlay())
				{
					if (proposedAction.Server != null)
					{
						Server server = null;
						var serverId = -1;
						if (proposedAction.Server.InstanceID != -1)
						{
							server = proposedAction.Server;
							serverId = proposedAction.Server.InstanceID;
						}

						// A null server counts as remote here, so the server-less case goes on to
						// the other checks.
						var isRemote = server is RemoteServer || card.Info.Type == CardType.Upgrade || server == null;
						var canInstall = card.CardRules.CanInstall(server) && card.CanInstallCardToThisServer(proposedAction, server);
						var finalCost = gameState.GetAssetOrAgendaInstallActionCost(proposedAction, server);
						var canPay = gameState.CanPayCosts(card, finalCost, SpendingType.Install, decidingPlayer);
						if (canInstall && canPay && isRemote)
						{
							rval.Add(new Protocol.AvailableActionModel()
							{
								Type = PlayerActionType.InstallCorp,
								Card1Id = card?.InstanceID ?? -1,
								ServerId = serverId,
								AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
								IgnoreAllCosts = proposedAction.IgnoreAllCosts,
								IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
								IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
								IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
								CreditCostModifier = proposedAction.CreditCostModifier,
							});
						}

					}
					else
					{
                        foreach (var server in gameState.Servers)
                        {
                            var isRemote = server is RemoteServer || card.Info.Type == CardType.Upgrade;
                            var canInstall = card.CardRules.CanInstall(server) && card.CanInstallCardToThisServer(proposedAction, server);
                            var finalCost = gameState.GetAssetOrAgendaInstallActionCost(proposedAction, server);
                            var canPay = gameState.CanPayCosts(card, finalCost, SpendingType.Install, decidingPlayer);
                            if (canInstall && canPay && isRemote)
                            {
                                rval.Add(new Protocol.AvailableActionModel()
                                {
                                    Type = PlayerActionType.InstallCorp,
                                    Card1Id = card?.InstanceID ?? -1,
                                    ServerId = server?.InstanceID ?? -1,
                                    AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
                                    IgnoreAllCosts = proposedAction.IgnoreAllCosts,
                                    IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
									IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
                                    IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
                                    CreditCostModifier = proposedAction.CreditCostModifier,
                                });
                            }
                        }

                        var canInstallHQ = card.CardRules.CanInstall(null) && card.CanInstallCardToThisServer(proposedAction, null);
                        var costHQ = gameState.GetAssetOrAgendaInstallActionCost(proposedAction, null);
                        var canPayHQ = gameState.CanPayCosts(card, costHQ, SpendingType.Install, decidingPlayer);

                        if (canInstallHQ && canPayHQ)
                        {
                            rval.Add(new Protocol.AvailableActionModel()
                            {
                                Type = PlayerActionType.InstallCorp,
                                Card1Id = card?.InstanceID ?? -1,
                                ServerId = -1,
                                AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
                                IgnoreAllCosts = proposedAction.IgnoreAllCosts,
                                IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
								IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
                                IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
                                CreditCostModifier = proposedAction.CreditCostModifier,
                            });
                        }
                    }
				}
			}
			else if (proposedAction.Type == PlayerActionType.Run)
			{
				if (proposedAction.Server != null)
				{
					// With a proposed server only that server is checked; otherwise every server
					// is. Each needs a payable run cost and agreement from every effect's CanRun.
					var cost = gameState.GetRunActionCost(proposedAction, proposedAction.Server);
					var canPay = gameState.CanPayCosts(null, cost, SpendingType.Run, decidingPlayer);

					var allStateEffectsAllow = gameState.GetStateEffects().All(e => e.CanRun(proposedAction.Server));
					if (allStateEffectsAllow && canPay)
					{
						rval.Add(new Protocol.AvailableActionModel()
						{
							Type = PlayerActionType.Run,
							ServerId = proposedAction.Server.InstanceID,
							AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
							IgnoreAllCosts = proposedAction.IgnoreAllCosts,
							IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
							IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
							IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
							CreditCostModifier = proposedAction.CreditCostModifier,
						});
					}
				}
				else
				{
					foreach (var server in gameState.Servers)
					{
						var cost = gameState.GetRunActionCost(proposedAction, server);
						var canPay = gameState.CanPayCosts(null, cost, SpendingType.Run, decidingPlayer);

						var allStateEffectsAllow = gameState.GetStateEffects().All(e => e.CanRun(server));
						if (allStateEffectsAllow && canPay)
						{
							rval.Add(new Protocol.AvailableActionModel()
							{
								Type = PlayerActionType.Run,
								ServerId = server?.InstanceID ?? -1,
								AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
								IgnoreAllCosts = proposedAction.IgnoreAllCosts,
								IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
								IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
								IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
								CreditCostModifier = proposedAction.CreditCostModifier,
							});
						}
					}
				}
			}
			else if (proposedAction.Type == PlayerActionType.PlayEventOrOp)
			{
				var card = proposedAction.Card1;
				var finalCost = gameState.GetEventOrOpPlayActionCost(proposedAction);
				var canPay = gameState.CanPayCosts(card, finalCost, SpendingType.Play, decidingPlayer);
				// Playable events or operations yield host offers, plus an untargeted one when no
				// host is required, as in the click section but without expanding targets in
				// advance.
				if (card.CanPlay() && canPay && canPay)
				{
					foreach (var target in gameState.AllCardInstances)
					{
						var reqSatisfied = gameState.IsValidHostedInstall(card, target);
						if (target.IsInPlayArea() && reqSatisfied)
						{
							rval.Add(new Protocol.AvailableActionModel()
							{
								Type = PlayerActionType.PlayEventOrOp,
								Card1Id = card.InstanceID,
								Card2Id = target.InstanceID,
								AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
								IgnoreAllCosts = proposedAction.IgnoreAllCosts,
								IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
								IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
								IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
								CreditCostModifier = proposedAction.CreditCostModifier,
							});
						}
					}

                    if (!card.CardRules.RequiresHost)
                    {
                        rval.Add(new Protocol.AvailableActionModel()
                        {
                            Type = PlayerActionType.PlayEventOrOp,
                            Card1Id = card.InstanceID,
                            AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
                            IgnoreAllCosts = proposedAction.IgnoreAllCosts,
                            IgnoreCreditCosts = proposedAction.IgnoreCreditCosts,
							IgnoreAdditionalCosts = proposedAction.IgnoreAdditionalCosts,
                            IgnoreInstallCosts = proposedAction.IgnoreInstallCosts,
                            CreditCostModifier = proposedAction.CreditCostModifier,
                        });
                    }
                }
            }
            else if (proposedAction.Type == PlayerActionType.PassPriority)
            {
                // Pass is accepted without checks and carries only the activation source.
                rval.Add(new Protocol.AvailableActionModel()
                {
	                Type = PlayerActionType.PassPriority,
	                AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1,
                });
            }
            else if (proposedAction.Type == PlayerActionType.Score)
            {
                var card = proposedAction.Card1;

                // Same checks as the score section of DetermineLegalActions, without its
                // turn-state test; the variable named stateAllowsRez holds whether any effect
                // prohibits scoring.
                var stateAllowsRez = gameState.GetStateEffects().Any(e => e.ProhibitScore(card));
                var cost = gameState.GetScoreCost(card);
                var canPay = gameState.CanPayCosts(card, cost, SpendingType.Score, decidingPlayer);

                if (card.Info.Type == CardType.Agenda
                    && (card.Zone == CardInstanceZoneType.CorpInstalled)
                    && !stateAllowsRez
                    && canPay
                    && card.AdvancementTokens >= card.GetFinalAdvancementCost())
                {
                    rval.Add(new Protocol.AvailableActionModel()
                    {
                        Type = PlayerActionType.Score,
                        Card1Id = card.InstanceID,
                        AbilityActivationSourceId = proposedAction.AbilityActivationSource?.AbilityActivationId ?? -1
                    });
                }
            }
            else
			{
				Asserts.Fail($"Unhandle action type {proposedAction.Type} when processing proposed actions");
			}

            return rval;
        }
        /// <summary>
        /// A null list and an empty list both count as no effect costs.
        /// </summary>
        private bool PendingEffectCostsExist()
        {
            return mGameSession.TimingEngine.PendingCosts.EffectCosts != null && mGameSession.TimingEngine.PendingCosts.EffectCosts.Count > 0;
        }

        /// <summary>
        /// Only the first pending effect cost is offered per request, with its own Min and Max.
        /// When it has no SelectionFunc, no request is set here.
        /// </summary>
        private void PublishPendingEffectCostCardChoice(AbilityInvocationData nestedCostAbilityInvocationData = null)
        {
            var eCost = mGameSession.TimingEngine.PendingCosts.EffectCosts[0];
            if (eCost.SelectionFunc != null)
            {
                var ctx = mGameSession.TimingEngine.CreateEffectCostContextForPendingActionOrAbilityInProgress(nestedCostAbilityInvocationData);
                mGameSession.GameState.Prompt = "Choose cards for effect cost";
                mGameSession.GameState.OpponentPrompt = "Waiting for opponent...\n(" + mGameSession.GameState.Prompt + ")";
                SetDecisionRequest(new Protocol.ChooseCardsRequest()
                {
                    Reason = Protocol.ChooseCardsRequestReason.EffectCost,
                    MinToChoose = eCost.Min,
                    MaxToChoose = eCost.Max,
                    OptionIds = eCost.SelectionFunc(ctx).Select(card => card.InstanceID).ToList(),
                });
            }
        }

        /// <summary>
        /// True unless some effect's CanJackOut is false; with no effects, jacking out is allowed.
        /// </summary>
        private bool CanJackOut()
        {
            return ! GameState.GetStateEffects().Any(e => !e.CanJackOut());
        }
        /// <summary>
        /// Only agendas can be stolen, and every effect must accept the steal through CanSteal.
        /// </summary>
        private bool CanStealAccessedCard(CardInstance card)
        {
            if (card.Info.Type != CardType.Agenda)
                return false;

            return GameState.GetStateEffects().All(e => e.CanSteal(card));
        }

        /// <summary>
        /// Checks run in order. Cards in Archives can't be trashed here, and a prohibiting effect
        /// wins next. After that, an explicit allowance or a trash cost makes trashing possible.
        /// Example: a card with a trash cost under a ProhibitTrash effect gives false.
        /// </summary>
        private bool CanTrashAccessedCard(CardInstance card)
        {
            if (card.Zone == CardInstanceZoneType.Archives)
                return false;

            if (GameState.GetStateEffects().Any(e => e.ProhibitTrash(card)))
            {
                return false;
            }

            if (card.TrashIsExplicitlyAllowed())
                return true;

            if (card.GetFinalTrashCost().HasValue)
                return true;

            return false;
        }

        /// <summary>
        /// Shared gate for offering an ability. It must be payable after modifiers, not prohibited
        /// for the player, controlled by that player, and pass both MeetsAbilityConditions and
        /// MeetsHalfAssedNCIGSConditions. The card may be null, as for the basic draw ability.
        /// </summary>
        private bool CanActivateAbility(PlayerSide player, CardInstance card, Ability ability)
        {
            var adjustedCost = mGameSession.GameState.GetModifiedCostForPaidAbility(ability, card);
            var canPay = GameState.CanPayCosts(card, adjustedCost, SpendingType.Use, player, ability);
            var prohibit = mGameSession.GameState.GetStateEffects().Any(e => e.IsAbilityActivationProhibited(player, card, ability));

            if (!canPay || prohibit || ability.Controller != player)
            {
                return false;
            }

            var data = new AbilityInvocationData(mGameSession.GameState, mGameSession.TimingEngine) { SourceCard = card, SourceAbility = ability };
            if (!ability.MeetsAbilityConditions(data))
            {
                return false;
            }

            if (!ability.MeetsHalfAssedNCIGSConditions(data))
            {
                return false;
            }

            return true;
        }
	}
}
