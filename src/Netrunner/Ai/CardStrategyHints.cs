/*
 * Builds a table of hint functions keyed by CardStrategyHints.For purpose and queries it to pick
 * actions and order the grip. The constructor fills the table by chaining builder calls on a
 * CardStrategyHint created for each card name. GetBestAvailableActionModelOrNull runs every
 * function registered for a purpose and drops any result whose action model also comes back from
 * the Exclude purpose. It then returns the model with the highest primary, then secondary, then
 * tertiary score. The public fields are caches that other code reads and writes directly, and
 * GetGripPriorities falls back to one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// These collaborators are readonly and are set only in the constructor.
        /// </summary>
        private readonly CardDatabase mCardDatabase;
        private readonly AiKnowledgeStream mAiKnowledgeStream;
        private readonly StrategyStateCache mStrategyStateCache;
        /// <summary>
        /// Only the two type checks in the constructor assign this, so a strategy that is neither a
        /// CorpStrategy nor a RunnerStrategy leaves it at the enum's default value.
        /// </summary>
        private readonly PlayerSide mPlayerSide;
        /// <summary>
        /// Holds each purpose's hint functions in registration order; a purpose with no entry
        /// yields an empty list from GetHintResults rather than an error.
        /// </summary>
        private readonly Dictionary<CardStrategyHints.For, List<Func<CardStrategyHintData, List<HintResult>>>>
            mHintFunctionLists;

        public DecisionResponse CorpLastResponse;
        public DecisionResponse RunnerLastResponse;
        /// <summary>
        /// Both true and false keys are pre-seeded with null, so reading either key by indexer
        /// returns null instead of throwing KeyNotFoundException before a server has been cached.
        /// </summary>
        public Dictionary<bool, Server> CorpCachedServerToProtect = new Dictionary<bool, Server> {{true, null}, {false, null}};
        /// <summary>
        /// GetGripPriorities uses this list when its caller passes null; while the list is empty,
        /// that method returns the whole grip.
        /// </summary>
        public List<CardInstance> RunnerCachedCardsInHandWorthKeeping = new List<CardInstance>();
        public Dictionary<int, List<MCSTNode>> RunnerPathCache = new Dictionary<int, List<MCSTNode>>();
        public Dictionary<Server, StrategyServerCache> ServerList = new Dictionary<Server, StrategyServerCache>();
        public RunPlanning RunPlanning = new RunPlanning();

        public CardDatabase GetCardDatabase() => mCardDatabase;

        /// <summary>
        /// Fixes the side and collaborators, then registers each card's hints. Each
        /// AddCardStrategyHint call starts a fluent chain whose calls give that card name its
        /// conditions, choices and economy values.
        /// </summary>
        public CardStrategyHints(CardDatabase db, IStrategy strategy, AiKnowledgeStream knowledgeStream, StrategyStateCache strategyStateCache)
        {
            mCardDatabase = db;
            // The is operator also matches subclasses, so a strategy derived from CorpStrategy
            // counts as the Corporation side.
            if (strategy is CorpStrategy)
            {
                mPlayerSide = PlayerSide.Corporation;
            }
            else if (strategy is RunnerStrategy)
            {
                mPlayerSide = PlayerSide.Runner;
            }

            // This runs before the knowledge stream and state cache fields are assigned, so both
            // readonly fields are still null while this call executes.
            CardStrategyConnector.Setup(this, strategy);
            mAiKnowledgeStream = knowledgeStream;
            mStrategyStateCache = strategyStateCache;

            // The dictionary must exist before anything calls AddHintFunction, which indexes it
            // without a null check; every card registration below comes after this line.
            mHintFunctionLists = new Dictionary<CardStrategyHints.For, List<Func<CardStrategyHintData, List<HintResult>>>>();

            // Gives card economy 2 at play time. The play hint applies only when the filtered
            // available actions include a Play action, and the simple choice always answers 2.
            AddCardStrategyHint("Wildcat Strike")
                .ProvidesCardEconomy(2, CardStrategyHints.Timing.PlayEventOrOp)
                .OnlyPlayIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Play))
                .ChooseSimple((scfahd) => 2);

            AddCardStrategyHint("Carnivore")
                .ChooseCard((ccfahd) => ccfahd.FirstFriendlyIcebreakerHint());

            // Counts as a compatible breaker only for ice with exactly two subroutines; installing
            // is gated on a filtered Install action.
            AddCardStrategyHint("Botulus")
                .IsCompatibleBreakerIf((iihd) => iihd.Subroutines.Count == 2)
                .OnlyInstallIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Install));

            // Limited to one copy, with installing on the last click discouraged; the same pair
            // recurs for several cards below.
            AddCardStrategyHint("Buzzsaw")
                .OnlyInstallOneCopy()
                .AvoidInstallLastClick();

            AddCardStrategyHint("Cleaver")
                .OnlyInstallOneCopy()
                .AvoidInstallLastClick();

            // The credit value is read live from the card's DisplayCost on each evaluation. The
            // card is worth keeping only while our trash hints list at least one other friendly
            // card.
            AddCardStrategyHint("Fermenter")
                .ProvidesCreditEconomy((cshd) => cshd.GetCardInGame().DisplayCost,
                    CardStrategyHints.Timing.ClickAbility)
                .IsWorthKeepingIf((cshd) => cshd.OurTrashHints.FriendlyOtherCards.Count > 0)
                .OnlyActivateIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Card));

            // Compatible only with ice whose minimum possible strength is exactly 2. The card is
            // preferred over a run when its action card hint reports
            // CanBreakARemainingUnbrokenSubroutineWithoutBrokenOrPump.
            AddCardStrategyHint("Leech")
                .OnlyInstallIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Install))
                .IsWorthKeepingIf((cshd) => cshd.OurTrashHints.FriendlyOtherCards.Count > 0)
                .IsCompatibleBreakerIf((iihd) => iihd.Strength.MinimumPossible == 2)
                .IsBetterActionThanRunIf((arsahd) => arsahd.ActionCardHint.CanBreakARemainingUnbrokenSubroutineWithoutBrokenOrPump);

            // Worth keeping only when at least two grip cards carry an install hint, since the
            // test is Count > 1. It beats an install action when its own hint is the best install.
            AddCardStrategyHint("Cookbook")
                .IsBetterActionThanInstallIf((arcahd) => arcahd.ActionCardHint.IsBestInstall)
                .IsWorthKeepingIf((cshd) => cshd.GripHints.FriendlyCards.Count(ch => null != ch.InstallActionHint) > 1);

            // Worth keeping when a Corp server has ice that is DangerousToAgenda or Punishment and
            // reachable with better than even odds at a rating two above its local rating. For
            // example, ice with LocalRating 4 is tested at 6. At resolution the card takes a
            // random Select action.
            AddCardStrategyHint("Mutual Favor")
                .ChooseCard((ccfahd) => ccfahd.FirstFriendlyIcebreakerHint())
                .CanUse(CardStrategyHints.For.IcebreakerTutor)
                .OnlyPlayIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Play))
                .ChooseResolutionTimeAction((ahd) => ahd.RandomActionOfType(ActionType.Select))
                .IsWorthKeepingIf((cshd) =>
                    new HintChain(new [] { 
                        new HintFilter((ch) => ch.Ice.Additional.DangerousToAgenda || ch.Ice.Additional.Punishment, 
                            1),
                        new HintFilter((ch) => cshd.Probabilities.ChanceOfReachingServerForIceRating(ch.Ice.LocalRating + 2) > 0.5)
                    }).DoesAnyCorpServerHaveCardsMeetingConditions(cshd.CorpHints, false));

            // Run potential is the larger of the count of absent ice strengths and the average ice
            // strength; with 3 absent strengths and an average of 2.5 the value is 3.
            AddCardStrategyHint("Tread Lightly")
                .OnlyPlayIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Play))
                .ProvidesAdditionalRunPotential((csshd) => Math.Max(csshd.Probabilities.IceStrengthsNotPresent.Count, csshd.Probabilities.IceStrengthAverage), CardStrategyHints.Timing.PlayEventOrOp);

            // Extra access equals the number of unrezzed enemy ice in the server cache, or 0 when
            // there is no cache; two unrezzed out of three ice gives 2.
            AddCardStrategyHint("Docklands Pass")
                .ProvidesAdditionalAccess((csshd) => csshd.ServerCacheOrNull == null ? 0 : csshd.ServerCacheOrNull.EnemyIces.Count(ich => !ich.GetCardInGame().Rezzed), CardStrategyHints.Timing.Passive);

            // The credit value follows the card's current Power counter, so it shrinks or grows
            // with that counter.
            AddCardStrategyHint("Pennyshaver")
                .ProvidesCreditEconomy((cshd) => cshd.GetCardInGame().Power,
                    CardStrategyHints.Timing.ClickAbility, CardStrategyHints.Uses.Infinite /* Partially */)
                .OnlyActivateIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Card));

            // The last-click install penalty is lifted whenever a filtered Card action is
            // available.
            AddCardStrategyHint("Carmen")
                .OnlyInstallOneCopy()
                .AvoidInstallLastClickExceptIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Card));

            AddCardStrategyHint("Marjanah")
                .OnlyInstallOneCopy()
                .AvoidInstallLastClick();

            AddCardStrategyHint("Tranquilizer")
                .OnlyInstallIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Install));

            // Run potential is the credit expectation minus current credits minus a margin of 5,
            // floored at 0. An expectation of 12 with 4 credits gives 3; with 8 credits it gives 0
            // instead of -1.
            AddCardStrategyHint("Red Team")
                .ProvidesAdditionalRunPotential((csshd) => Math.Max(0, csshd.Probabilities.CreditExpectation - csshd.AvailableActionsHintData.AvailableCards.Credits - 5), CardStrategyHints.Timing.ClickAbility);

            // Triggers only while at least one unadvanced ready Corp card is worth talking about,
            // then chooses enough such cards.
            AddCardStrategyHint("Tāo Salonga: Telepresence Magician")
                .SelectTriggerIf((casahd) => casahd.CorpHints.EnemyUnadvancedReadyCardsWorthTalkingAbout.Count > 0)
                .ChooseCards((ccfahd) => ccfahd.ChooseEnoughCorpCardsWorthTalkingAbout());

            // Uses the same keeping test shape as above, but only Punishment ice qualifies; the
            // card provides 5 credits at play time.
            AddCardStrategyHint("Creative Commission")
                .IsWorthKeepingIf((cshd) =>
                    new HintChain(new[]
                    {
                        new HintFilter((ch) => ch.Ice.Additional.Punishment, 1),
                        new HintFilter((ch) => cshd.Probabilities.ChanceOfReachingServerForIceRating(ch.Ice.LocalRating + 2) > 0.5)
                    }).DoesAnyCorpServerHaveCardsMeetingConditions(cshd.CorpHints, false))
                .ProvidesCreditEconomy(5, CardStrategyHints.Timing.PlayEventOrOp)
                .OnlyPlayIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Play));

            // The keeping test is identical to the previous card's, but the card provides card
            // economy 4 instead of credits.
            AddCardStrategyHint("VRcation")
                .IsWorthKeepingIf((cshd) =>
                    new HintChain(new[]
                    {
                        new HintFilter((ch) => ch.Ice.Additional.Punishment, 1),
                        new HintFilter((ch) => cshd.Probabilities.ChanceOfReachingServerForIceRating(ch.Ice.LocalRating + 2) > 0.5)
                    }).DoesAnyCorpServerHaveCardsMeetingConditions(cshd.CorpHints, false))
                .ProvidesCardEconomy(4, CardStrategyHints.Timing.PlayEventOrOp)
                .OnlyPlayIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Play));

            // Worth keeping when more than one server is reachable or the recurring-install
            // heuristic value exceeds 0.02.
            AddCardStrategyHint("DZMZ Optimizer")
                .IsWorthKeepingIf((cshd) => cshd.ServersICanReach.Count > 1 || cshd.RunnerHints.HeuristicValueOfInstallRecurring > 0.02)
                .ProvidesCreditEconomy(1, CardStrategyHints.Timing.Passive, CardStrategyHints.Uses.Infinite /* Partially */)
                .OnlyInstallIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Install));

            AddCardStrategyHint("Pantograph")
                .ChooseResolutionTimeAction((ahad) => ahad.RandomActionOfType(ActionType.Select)); // "Choose any other remote server."

            // Registers two run-potential entries with different timings: the passive one uses the
            // credit expectation, the click-ability one the larger of absent strengths and average
            // strength. Keeping and trigger selection both need fewer agenda servers in jeopardy
            // than agenda servers. Keeping also needs more than one reachable server.
            AddCardStrategyHint("Conduit")
                .IsBetterActionThanRunIf((arsahd) => arsahd.ActionCardHint.CanBreakARemainingUnbrokenSubroutineWithoutBrokenOrPump)
                .IsWorthKeepingIf((cshd) => cshd.ServersICanReach.Count > 1 && cshd.CorpHints.NumberOfServersWithAgendasInJeopardy < cshd.CorpHints.NumberOfServersWithAgendas)
                .OnlyInstallOneCopy()
                .AvoidInstallLastClick()
                .ProvidesAdditionalRunPotential((csshd) => csshd.Probabilities.CreditExpectation, CardStrategyHints.Timing.Passive)
                .ProvidesAdditionalRunPotential((csshd) => Math.Max(csshd.Probabilities.IceStrengthsNotPresent.Count, csshd.Probabilities.IceStrengthAverage), CardStrategyHints.Timing.ClickAbility)
                .SelectTriggerIf((casahd) => casahd.CorpHints.NumberOfServersWithAgendasInJeopardy < casahd.CorpHints.NumberOfServersWithAgendas);

            AddCardStrategyHint("Echelon")
                .OnlyInstallOneCopy()
                .AvoidInstallLastClick();

            AddCardStrategyHint("Unity")
                .OnlyInstallOneCopy()
                .AvoidInstallLastClick();

            // Kept only while the Corp hints list a friendly agenda; gives 3 credits per click
            // ability from hosted credits, with 9 passed as the pool argument.
            AddCardStrategyHint("Telework Contract")
                .IsWorthKeepingIf((cshd) => cshd.CorpHints.FriendlyAgendas.Count > 0)
                .ProvidesCreditEconomy(3, CardStrategyHints.Timing.ClickAbility, CardStrategyHints.Uses.HostedCredits, 9);

            // Unlike the passive access entry above, this one applies at play time and only with a
            // filtered Play action.
            AddCardStrategyHint("Jailbreak")
                .OnlyPlayIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Play))
                .ProvidesAdditionalAccess((csshd) => csshd.ServerCacheOrNull == null ? 0 : csshd.ServerCacheOrNull.EnemyIces.Count(ich => !ich.GetCardInGame().Rezzed), CardStrategyHints.Timing.PlayEventOrOp); // Some analogue to Docklands Pass

            // Run assistance counts only when more than one server is reachable.
            AddCardStrategyHint("Overclock")
                .OnlyPlayIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Play))
                .ProvidesRunAssistance((cshd) => cshd.ServersICanReach.Count > 1, CardStrategyHints.Timing.PlayEventOrOp);

            // Worth keeping if any grip card lacks the DiscardRemainingCardsInGrip additional
            // cost.
            AddCardStrategyHint("Sure Gamble")
                .ProvidesCreditEconomy(9, CardStrategyHints.Timing.PlayEventOrOp)
                .IsWorthKeepingIf((cshd) => cshd.GripHints.FriendlyCards.Count(ch => !ch.Card.AdditionalCosts.DiscardRemainingCardsInGrip) > 0);

            // All three conditions must hold: more than one reachable server, fewer than 2 free
            // MU, and TrollTimelineIsActive false.
            AddCardStrategyHint("T400 Memory Diamond")
                .IsWorthKeepingIf((cshd) => cshd.ServersICanReach.Count > 1 && cshd.RunnerHints.FreeMUs < 2 && !cshd.RunnerHints.TrollTimelineIsActive)
                .IncreasesMaxHandSize(1);

            AddCardStrategyHint("Mayfly")
                .OnlyInstallOneCopy()
                .AvoidInstallLastClick()
                .OnlyActivateIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Card));

            // Activation needs a filtered Card action and at most 1 credit in the pool, so it is
            // skipped at 2 credits or more.
            AddCardStrategyHint("Smartware Distributor")
                .ProvidesCreditEconomy(1, CardStrategyHints.Timing.StartOfTurn, CardStrategyHints.Uses.HostedCredits, 0)
                .ProvidesCreditEconomy(0, CardStrategyHints.Timing.ClickAbility)
                .OnlyInstallIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Install))
                .OnlyActivateIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Card) && ahad.AvailableCards.Credits <= 1);

            AddCardStrategyHint("Verbal Plasticity")
                .ProvidesCardEconomy(1, CardStrategyHints.Timing.Passive);

            AddCardStrategyHint("Haas-Bioroid: Precision Design")
                .ChooseCard((ccfahd) => ccfahd.FirstEnemyAgendaOrAssetWorthTalkingAbout());

            AddCardStrategyHint("Nico Campaign")
                .ProvidesCreditEconomy(3, CardStrategyHints.Timing.StartOfTurn, CardStrategyHints.Uses.HostedCredits, 9);

            AddCardStrategyHint("Ansel 1.0")
                .IsCompatibleBreakerIf((iihd) => iihd.Strength.MinimumPossible == 3)
                .ChooseCard((ccfahd) => ccfahd.FirstSentryToTriggerOnThisRun() ??
                                        ccfahd.FirstBarrierToTriggerOnThisRun())
                .ChooseResolutionTimeAction((ahd) =>
                    ahd.FirstEnabledActionOfType(ActionType.Bypass) ??
                    ahd.RandomActionOfType(ActionType.IcebreakerBreakSelection));

            AddCardStrategyHint("Brân 1.0")
                .IsCompatibleBreakerIf((iihd) => iihd.Strength.MinimumPossible == 3 &&
                                                 (iihd.ThisCard.IsTraceIce || iihd.CorpCard.EmpIce))
                .ChooseResolutionTimeAction((ahd) =>
                    ahd.FirstEnabledActionOfType(ActionType.StartEffectSelection));

            // Fast-advance now requires at least 2 available credits; fast-advance later is
            // offered without a condition.
            AddCardStrategyHint("Seamless Launch")
                .CanUseIf(CardStrategyHints.For.FastAdvanceNow, (cshd) => cshd.AvailableActionsHintData.AvailableCards.Credits >= 2)
                .CanUse(CardStrategyHints.For.FastAdvanceLater);

            AddCardStrategyHint("Sprint")
                .ProvidesCardEconomy(3, CardStrategyHints.Timing.PlayEventOrOp)
                .ChooseCards((ccfahd) => ccfahd.FirstFriendlyCardsToDiscardOrTrash(1));

            AddCardStrategyHint("Manegarm Skunkworks")
                .ProvidesDefence((cshd) => cshd.Probabilities.HowLikelyToGetAndSurviveAgenda)
                .OnlyInstallIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Install))
                .OnlyRezIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                                        ahad.MyFilteredAvailableActionModels, ActionType.CorpPayOptional));

            // Builds a two-element list: first the best discard candidate's card, then the card
            // selected by the current resolution-time action.
            AddCardStrategyHint("Longevity Serum")
                .ChooseCards(ccfahd => new List<CardInstance> {ccfahd.CommonHints.GetBestCardToDiscardHint(false).GetCardInGame(), ccfahd.ResolutionTimeAction.SelectedCard.GetCardInGame()});

            // TrueForAll returns true on an empty ice list, so a server with no ice is treated
            // like one whose ice all rate 3 or less. Both give an advancement limit of 0 and mark
            // the card obsolete. Any ice rated above 3 raises the limit to 3.
            AddCardStrategyHint("Urtica Cipher")
                .LimitAdvancementTo(csad => csad.HintsIfRunning.ServerCache.Ices.TrueForAll(ch => ch.Ice.LocalRating <= 3) ? 0 : 3)
                .IsObsoleteIf(csad => csad.HintsIfRunning.ServerCache.Ices.TrueForAll(ch => ch.Ice.LocalRating <= 3))
                .OnlyTrashOnAccessIf((ahd) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(ahd.MyFilteredAvailableActionModels, ActionType.TargetSelection) || AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(ahd.MyFilteredAvailableActionModels, ActionType.Destroy));

            // A single accessible remote card must pass every test at once: ice rating 7 or more,
            // on a server flagged as probably holding both an agenda and an asset.
            AddCardStrategyHint("Diviner")
                .RunMultipleSimulationsIf(csad => csad.CorpHints.GetAccessibleRemoteCardsInstalled().FirstOrDefault(ch => ch.Ice.LocalRating >= 7 && ch.Server.IsProbablyHoldingAnAgenda && ch.Server.IsProbablyHoldingAnAsset) != null);

            AddCardStrategyHint("Hansei Review")
                .ProvidesCreditEconomy(10, CardStrategyHints.Timing.PlayEventOrOp, CardStrategyHints.Drawback.Discard)
                .OnlyPlayIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Play))
                .ChooseCard((ccfahd) => ccfahd.FirstFriendlyCardToDiscardOnlyWorkaroundAdditionalCostsExist());

            AddCardStrategyHint("Neurospike")
                .CanUse(CardStrategyHints.For.DamageOperation);

            // Defence is a fifth of the credit expectation, so 10 expected credits give 2. The
            // trigger needs at least three worth-talking-about Corp cards, while the choice takes
            // up to enough of them.
            AddCardStrategyHint("Anoetic Void")
                .ProvidesDefence(cshd => cshd.Probabilities.CreditExpectation * 0.2)
                .OnlyRezIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                                ahad.MyFilteredAvailableActionModels, ActionType.CorpPayOptional))
                .SelectTriggerIf((casahd) => casahd.CorpHints.EnemyUnadvancedReadyCardsWorthTalkingAbout.Count >= 3)
                .ChooseCards((ccfahd) => ccfahd.ChooseUpToEnoughCorpCardsWorthTalkingAbout())
                .CanUse(CardStrategyHints.For.ActivationIsRunSuccess);

            AddCardStrategyHint("NBN: Reality Plus")
                .ChooseSimple((scfsahd) => 1);

            // Activation is allowed only when no currently advanced friendly card has image code
            // 09105, which also holds when nothing is advanced. The choice passes the same code to
            // FirstFriendlyCardsNotEqualToId.
            AddCardStrategyHint("Spin Doctor")
                .OnlyInstallIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                   ahad.MyFilteredAvailableActionModels, ActionType.Install))
               .ProvidesCardEconomy(2, CardStrategyHints.Timing.Rez)
               .ActivateAbilityIf((csad) => csad.CorpHints.FriendlyCardsCurrentlyAdvanced.TrueForAll(ch => ch.Card.ImageCode != "09105"))
               .ChooseCards((ccfahd) => ccfahd.FirstFriendlyCardsNotEqualToId("09105"));

            // CorpPayOptional and Rez are combined by bitwise OR and passed as a single action
            // type argument.
            AddCardStrategyHint("Ping")
                .OnlyRezIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.CorpPayOptional|ActionType.Rez));

            AddCardStrategyHint("Predictive Planogram")
                .ProvidesCreditEconomy(3, CardStrategyHints.Timing.PlayEventOrOp)
                .ProvidesCardEconomy(3, CardStrategyHints.Timing.PlayEventOrOp)
                .OnlyPlayIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Play))
                .ChooseSimple((scfsahd) => 1);

            AddCardStrategyHint("Public Trail")
                .CanUse(CardStrategyHints.For.TagOperation)
                .ChooseSimple((scfsahd) => 1);

            // Defence is credits minus 4, clamped to the range 0 to 4: 3 credits give 0, 6 give 2
            // and 10 give 4.
            AddCardStrategyHint("AMAZE Amusements")
                .ProvidesDefence((cshd) => Math.Max(0, Math.Min(cshd.AvailableActionsHintData.AvailableCards.Credits - 4, 4)))
                .OnlyInstallIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Install))
                .OnlyRezIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.CorpPayOptional));

            AddCardStrategyHint("Above the Law")
                .ChooseCard((ccfahd) => ccfahd.FirstFriendlyCardToRemoveTagsFor());

            // The advancement limit is the available clicks capped at 6. The card counts as a win
            // condition only while EnemyHandHasNoUntrashEffects is false.
            AddCardStrategyHint("Clearinghouse")
                .LimitAdvancementTo(cshd => Math.Min(6, cshd.AvailableActionsHintData.AvailableCards.Clicks))
                .CanUse(CardStrategyHints.For.OverAdvance)
                .CanUseIf(CardStrategyHints.For.WinCondition, cshd => !cshd.CorpHints.EnemyHandHasNoUntrashEffects)
                .OnlyRezIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.CorpPayOptional));

            AddCardStrategyHint("Ballista")
                .ChooseSimple((scfsahd) => 1)
                .ChooseCard((ccfahd) => ccfahd.FirstIcebreakerToPumpOrBreak());

            // Uses the same click-based advancement limit, capped at 5 instead of 6.
            AddCardStrategyHint("Pharos")
                .LimitAdvancementTo(cshd => Math.Min(5, cshd.AvailableActionsHintData.AvailableCards.Clicks));

            AddCardStrategyHint("Government Subsidy")
                .ProvidesCreditEconomy(15, CardStrategyHints.Timing.PlayEventOrOp);

            AddCardStrategyHint("Retribution")
                .CanUse(CardStrategyHints.For.TagPunishment)
                .ChooseCard((ccfahd) => ccfahd.FirstFriendlyCardToCauseTagLoss());

            // The ScoringUpgrade use needs a Corp server whose cards pass the single always-true
            // filter; here the chain is called with true rather than false.
            AddCardStrategyHint("Malapert Data Vault")
                .CanUseIf(CardStrategyHints.For.ScoringUpgrade, (cshd) => 
                        new HintChain(new[] {
                            new HintFilter((ch) => true, 2) // One for A, one for B
                        }).DoesAnyCorpServerHaveCardsMeetingConditions(cshd.CorpHints, true))
                .ProvidesAbilityUseValue(0.05)
                .ChooseCard((ccfahd) => ccfahd.FirstFriendlyCardToTheServerToScoreToAdvance());

            AddCardStrategyHint("Send a Message")
                .ChooseResolutionTimeAction((ahad) => ahad.RandomActionOfType(ActionType.Select));

            // The trigger is selected only at 5 credits or more.
            AddCardStrategyHint("Superconducting Hub")
                .SelectTriggerIf((casahd) => casahd.AvailableActionsHintData.AvailableCards.Credits >= 5);

            // Installing is gated on an Install action, and the one-copy limit is waived when a
            // filtered Card action exists.
            AddCardStrategyHint("Regolith Mining License")
                .ProvidesCreditEconomy(3, CardStrategyHints.Timing.ClickAbility, CardStrategyHints.Uses.HostedCredits, 15)
                .OnlyInstallIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Install))
                .OnlyInstallOneCopyExceptIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Card));

            AddCardStrategyHint("Palisade")
                .OnlyInstallIf((ahad) => AvailableActionsActionSpecificForPurposeHintData.HasActionOfType(
                    ahad.MyFilteredAvailableActionModels, ActionType.Install));

            AddCardStrategyHint("Hedge Fund")
                .ProvidesCreditEconomy(9, CardStrategyHints.Timing.PlayEventOrOp);
        }

        /// <summary>
        /// Returns a fresh builder bound to this instance and the card name; the constructor uses
        /// the result only for its chained calls.
        /// </summary>
        private CardStrategyHint AddCardStrategyHint(string cardName)
        {
            return new CardStrategyHint(this, cardName);
        }

        /// <summary>
        /// Appends rather than replaces, so several cards can each add a function under the same
        /// purpose. Registering the same delegate twice doubles its results.
        /// </summary>
        public void AddHintFunction(CardStrategyHints.For forPurpose, Func<CardStrategyHintData, List<HintResult>> hintFunction)
        {
            if (!mHintFunctionLists.ContainsKey(forPurpose))
            {
                mHintFunctionLists[forPurpose] = new List<Func<CardStrategyHintData, List<HintResult>>>();
            }
            mHintFunctionLists[forPurpose].Add(hintFunction);
        }

        /// <summary>
        /// Runs each function for the purpose in registration order and concatenates their lists;
        /// an unregistered purpose returns an empty list.
        /// </summary>
        private List<HintResult> GetHintResults(CardStrategyHintData cardStrategyHintData, CardStrategyHints.For forPurpose)
        {
            List<HintResult> adviceResults = new List<HintResult>();
            if (mHintFunctionLists.TryGetValue(forPurpose, out List<Func<CardStrategyHintData, List<HintResult>>> hintFunctionList))
            {
                foreach (var hintFunction in hintFunctionList)
                {
                    adviceResults.AddRange(hintFunction(cardStrategyHintData));
                }
            }

            return adviceResults;
        }

        public AvailableActionModel GetBestAvailableActionModelOrNull(CardStrategyHintData cardStrategyHintData, CardStrategyHints.For forPurpose)
        {
            List<HintResult> adviceResults = GetHintResults(cardStrategyHintData, forPurpose);
            // With no candidates, the exclusion pass is never run.
            if (0 == adviceResults.Count)
            {
                return null;
            }

            // Set only now, after the purpose's own functions have run, so the Exclude functions
            // can see which purpose they are filtering. The value stays on the caller's data
            // object after return.
            cardStrategyHintData.ForPurpose = forPurpose;
            List<HintResult> exclusionList = GetHintResults(cardStrategyHintData, CardStrategyHints.For.Exclude);
            // Removes every candidate whose action model equals, by ==, the model of any exclusion
            // result, duplicates included.
            adviceResults = adviceResults.Where(shr =>
                !exclusionList.Exists(ehr => ehr.AvailableActionModel == shr.AvailableActionModel)).ToList();
            // If every candidate was excluded, the result is also null.
            if (0 == adviceResults.Count)
            {
                return null;
            }

            // LINQ ordering is stable, so among candidates tied on all three scores the earliest
            // registered one wins. Candidates scored (1,0,0) and (1,2,0) give the second.
            return adviceResults
                .OrderByDescending(adviceResult => adviceResult.PrimaryScore)
                .ThenByDescending((adviceResult) => adviceResult.SecondaryScore)
                .ThenByDescending((adviceResult) => adviceResult.TertiaryScore).First()
                .AvailableActionModel;
        }

        /// <summary>
        /// Returns a new list on each call, so callers can reorder it without touching the cache or
        /// the game state's grip.
        /// </summary>
        public List<CardInstance> GetGripPriorities(CGameState gameState, List<CardInstance> cardsInHandWorthKeeping = null)
        {
            // A null argument means the cached list is used; an explicitly passed empty list
            // behaves the same as an empty cache.
            if (cardsInHandWorthKeeping == null)
            {
                cardsInHandWorthKeeping = RunnerCachedCardsInHandWorthKeeping;
            }
            List<CardInstance> prioritised = new List<CardInstance>();

            // A non-empty keep list wins outright and the grip is ignored: with 2 kept cards out
            // of 5 in grip, only those 2 are returned.
            if (cardsInHandWorthKeeping.Count > 0)
            {
                prioritised.AddRange(cardsInHandWorthKeeping);
            }
            else
            {
                // With nothing marked worth keeping, every grip card is returned in grip order.
                prioritised.AddRange(gameState.Grip);
            }

            return prioritised;
        }
    }
}
