/*
 * Supplies the card-specific callbacks behind the AI's strategy hints. Predicates decide whether a
 * card, server or action suits a purpose, and choosers pick cards or actions for an ability. Most
 * callbacks hand off to shared helpers of this partial class, such as trash scoring,
 * Archives/HQ/R&D move ranking, install ranking and rez valuation, and pass them fixed counts and
 * flags. When nothing qualifies, the choosers that return an action fall back to the PassPriority
 * action, so a pass must be among the offered actions or First throws. RankedInstallFlags carries
 * options into the install ranking.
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
        /// Returns true when run potential exceeds 1.5. Otherwise it returns true only if a card
        /// titled "Mayfly" is in the grip.
        /// </summary>
        private bool HasHighRunPotentialOrMayflyInGrip(AvailableActionsActionSpecificForPurposeHintData data)
        {
            // Because the comparison is negated, a potential of exactly 1.5, or NaN, falls through
            // to the grip check.
            if (!(this.RunPlanning.Potential > 1.5))
            {
                return data.GameState.Grip.Any(c => c.Info.Title == "Mayfly");
            }
            return true;
        }

        private CardInstance ChooseCardToMoveFromArchivesToHQ(CardChoiceForAbilityHintData data)
        {
            return GetBestCardToMoveFromArchivesToHQ(data.GameState, data.CardInstances, null, true);
        }

        private CardInstance ChooseBestTrashChoiceA(CardChoiceForAbilityHintData data)
        {
            // ChooseBestTrashChoiceB, C, D and E make this same call with the same arguments.
            return GetBestTrashChoice(data.GameState, data.CardInstances, false, ChooseCardsRequestReason.None);
        }

        /// <summary>
        /// Prefers installing from Archives over HQ. Each zone's options are ranked separately, and
        /// the method passes only when neither zone gives a choice.
        /// </summary>
        private AvailableActionModel ChooseCorpInstallFromArchivesThenHQ(AvailableActionsHintData data)
        {
            List<AvailableActionModel> installActions = data.AvailableActionModels.Where(aam => aam.Type == PlayerActionType.InstallCorp).ToList();
            // The zone is read from the card instance looked up by the action's Card1Id.
            List<AvailableActionModel> archivesActions = GetActionsWithoutDuplicateCardName(data.GameState,
                installActions.Where(aam => data.GameState.GetInstanceFromId(aam.Card1Id).Zone == CardInstanceZoneType.Archives).ToList());
            AvailableActionModel archivesChoice = null;
            if (archivesActions.Count > 0)
            {
                // The object initializer uses the struct's default state, so PriorityOnly stays
                // false here. Archives is ranked with Inhibit false and HQ with Inhibit true.
                RankedInstallFlags flags = new RankedInstallFlags { Inhibit = false };
                // If the ranking returns nothing, FirstOrDefault and ?. give null and control
                // moves on to the HQ group.
                archivesChoice = GetRankedCorpInstallOptions(data.GameState, archivesActions, flags, null).FirstOrDefault()?.Action;
            }
            if (archivesChoice != null)
            {
                return archivesChoice;
            }
            List<AvailableActionModel> hqActions = GetActionsWithoutDuplicateCardName(data.GameState,
                installActions.Where(aam => data.GameState.GetInstanceFromId(aam.Card1Id).Zone == CardInstanceZoneType.HQ).ToList());
            AvailableActionModel hqChoice = null;
            if (hqActions.Count > 0)
            {
                RankedInstallFlags flags = new RankedInstallFlags { Inhibit = true };
                hqChoice = GetRankedCorpInstallOptions(data.GameState, hqActions, flags, null).FirstOrDefault()?.Action;
            }
            if (hqChoice != null)
            {
                return hqChoice;
            }
            return data.AvailableActionModels.First(aam => aam.Type == PlayerActionType.PassPriority);
        }

        /// <summary>
        /// Keeps only offered corp installs whose rez cost is payable now and that
        /// IsIceWorthRezzing approves for the current run server. It then takes the highest printed
        /// cost, and ties go to Archives cards.
        /// </summary>
        private AvailableActionModel ChooseIceToInstallAndRez(AvailableActionsHintData data)
        {
            List<CardInstance> iceCards = data.AvailableActionModels
                .Where(aam => aam.Type == PlayerActionType.InstallCorp)
                .Select(aam => data.GameState.GetInstanceFromId(aam.Card1Id))
                .ToList();
            // Example: two 5-cost cards both pass, one in Archives (key 0) and one in HQ (key 1).
            // ThenBy sorts the Archives card first.
            iceCards = iceCards.Where(c =>
                data.GameState.CanPayCosts(c, data.GameState.GetRezCost(c), SpendingType.Rez, PlayerSide.Corporation, null, null)
                && IsIceWorthRezzing(data.GameState, c, GetRunServer(data.GameState), null)).ToList();
            if (iceCards.Count < 1)
            {
                return data.AvailableActionModels.First(aam => aam.Type == PlayerActionType.PassPriority);
            }
            // The chosen card is mapped back to its action by Card1Id. If several actions share
            // that card, the first one offered wins.
            return data.AvailableActionModels.First(aam => aam.Card1Id == iceCards
                .OrderByDescending(c => c.Info.Cost)
                .ThenBy(c => c.Zone == CardInstanceZoneType.Archives ? 0 : 1)
                .First().InstanceID);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the test is (agenda or Hostile, with more than one
        /// advancement left below its limit) or useful for over-advancing. Example: limit 5 with 3
        /// tokens gives a gap of 2 and qualifies, while 4 tokens gives a gap of 1 and does not.
        /// </summary>
        private bool HasCardWorthOverAdvancing(CardSpecificHintData data)
        {
            return data.GameState.GetInstalledCorpCards().Any(card =>
                (card.Info.Type == CardType.Agenda || card.GetFinalSubtypes().Contains(Subtype.Hostile))
                && GetAdvancementLimit(data.GameState, card) - card.AdvancementTokens > 1
                || IsCardUsefulFor(data.GameState, card, For.OverAdvance));
        }

        private List<CardInstance> ChooseTwoCardsToMoveFromHQToRnD(CardChoiceForAbilityHintData data)
        {
            return GetBestCardsToMoveFromHQToRnD(data.GameState, data.CardInstances, 2, -1);
        }

        /// <summary>
        /// Returns true only for a scoring server with no "Manegarm Skunkworks" in its root.
        /// </summary>
        private bool IsScoringServerWithoutSkunkworks(AvailableActionsActionSpecificForPurposeHintData data)
        {
            if (IsScoringServer(data.GameState, data.AvailableAction.Server))
            {
                return !data.AvailableAction.Server.Root.Any(c => c.Info.Title == "Manegarm Skunkworks");
            }
            return false;
        }

        private List<CardInstance> ChooseCardsToMoveToRnD(CardChoiceForAbilityHintData data)
        {
            // The zone of the first offered card decides the source. An empty list gives null here
            // and below, so the method returns an empty list.
            if (data.CardInstances.FirstOrDefault()?.Zone == CardInstanceZoneType.HQ)
            {
                // Moves the number of cards by which HQ exceeds hand size, capped at 3. Example: 8
                // cards against a hand size of 5 gives 3, and 6 cards gives 1. At or below hand
                // size the count is zero or negative.
                return GetBestCardsToMoveFromHQToRnD(data.GameState, data.CardInstances,
                    Math.Min(3, data.GameState.HQ.Hand.Count - data.GameState.GetHandSize(PlayerSide.Corporation)), 3);
            }
            if (data.CardInstances.FirstOrDefault()?.Zone == CardInstanceZoneType.Archives)
            {
                return GetBestCardsToMoveFromArchivesToRnD(data.GameState, data.CardInstances, 0, 3, false);
            }
            return new List<CardInstance>();
        }

        private bool IsThisCardKnownToRunner(CardSpecificHintData data)
        {
            return IsCardKnownToRunner(data.GameState, data.ThisCard);
        }

        /// <summary>
        /// ReferenceEquals requires the very same Server object as the current server, not just an
        /// equal one.
        /// </summary>
        private bool IsThisCardKnownInCurrentServer(CardSpecificHintData data)
        {
            return ReferenceEquals(data.ThisCard.Server, data.GameState.CurrentServer) && IsCardKnownToRunner(data.GameState, data.ThisCard);
        }

        private CardInstance ChooseBestTrashChoiceB(CardChoiceForAbilityHintData data)
        {
            return GetBestTrashChoice(data.GameState, data.CardInstances, false, ChooseCardsRequestReason.None);
        }

        private List<CardInstance> ChooseTwoCardsToTrash(CardChoiceForAbilityHintData data)
        {
            return GetBestTrashChoices(data.GameState, data.CardInstances, 2, -1, ChooseCardsRequestReason.None);
        }

        /// <summary>
        /// Static, so it can be called without a hints instance. It needs the card to be installed,
        /// no Ambush card in its server root, at least one other card in the server or root, and at
        /// least two non-agenda cards in HQ.
        /// </summary>
        internal static bool HasUnprotectedCompanionsAndSpareHQCards(CGameState gameState, CardInstance thisCard)
        {
            if (!thisCard.IsInstalled())
            {
                return false;
            }
            if (!thisCard.Server.Root.Any(c => c.GetFinalSubtypes().Contains(Subtype.Ambush))
                && thisCard.Server.GetCardsInServerOrRoot().Any(c => !ReferenceEquals(c, thisCard)))
            {
                return gameState.HQ.Hand.Count(c => c.Info.Type != CardType.Agenda) >= 2;
            }
            return false;
        }

        private bool CanRecycleArchivesOutsideScoringServer(AvailableActionsActionSpecificForPurposeHintData data)
        {
            // Tests the whole Archives discard with the last flag true, whereas the chooser below
            // ranks only the offered cards with false.
            return GetBestCardsToMoveFromArchivesToRnD(data.GameState, data.GameState.Archives.Discard, 0, 2, true).Count > 0
                && !IsScoringServer(data.GameState, data.AvailableAction.Server);
        }

        private List<CardInstance> ChooseCardsToMoveFromArchivesToRnD(CardChoiceForAbilityHintData data)
        {
            return GetBestCardsToMoveFromArchivesToRnD(data.GameState, data.CardInstances, 0, 2, false);
        }

        private bool IsAgendaHeavyServerWithoutAmaze(AvailableActionsActionSpecificForPurposeHintData data)
        {
            Server server = data.AvailableAction.Server;
            // A server qualifies if it is a scoring server, or if it is non-null and non-empty
            // with agendas at least equal to non-agendas. Example: 2 agendas and 2 others
            // qualifies, but 1 agenda and 2 others does not.
            if (IsScoringServer(data.GameState, server)
                || server != null
                && server.GetCardsInServerOrRoot().Count > 0
                && server.GetCardsInServerOrRoot().Count(c => c.Info.Type == CardType.Agenda) >= server.GetCardsInServerOrRoot().Count(c => c.Info.Type != CardType.Agenda))
            {
                // A qualifying server is still rejected when "AMAZE Amusements" sits in its root.
                return !server.Root.Any(c => c.Info.Title == "AMAZE Amusements");
            }
            return false;
        }

        private CardInstance ChooseBestTrashChoiceC(CardChoiceForAbilityHintData data)
        {
            return GetBestTrashChoice(data.GameState, data.CardInstances, false, ChooseCardsRequestReason.None);
        }

        private bool IsFullyAdvanced(CardSpecificHintData data)
        {
            // Uses >= so that a card advanced past its limit also counts as full.
            return data.ThisCard.AdvancementTokens >= GetAdvancementLimit(data.GameState, data.ThisCard);
        }

        private CardInstance ChooseBestTrashChoiceD(CardChoiceForAbilityHintData data)
        {
            return GetBestTrashChoice(data.GameState, data.CardInstances, false, ChooseCardsRequestReason.None);
        }

        private CardInstance ChooseBestTrashChoiceE(CardChoiceForAbilityHintData data)
        {
            return GetBestTrashChoice(data.GameState, data.CardInstances, false, ChooseCardsRequestReason.None);
        }

        private bool HasNonAgendaCardInRnDToMoveToHQ(CardSpecificHintData data)
        {
            // Searches the whole R&D deck with the flag true, while the chooser below searches
            // only the offered cards with false.
            return GetBestNonAgendaCardToMoveToHQOrNull(data.GameState, data.GameState.RnD.Deck, true) != null;
        }

        private CardInstance ChooseNonAgendaCardToMoveToHQ(CardChoiceForAbilityHintData data)
        {
            return GetBestNonAgendaCardToMoveToHQOrNull(data.GameState, data.CardInstances, false);
        }

        private AvailableActionModel ChooseIceToRez(AvailableActionsHintData data)
        {
            return GetBestICEToRez(data);
        }

        private bool ShouldInstallForEconomy(AvailableActionsActionSpecificForPurposeHintData data)
        {
            // Installing for economy is allowed when the purpose is a credit-economy action, corp
            // economy is insufficient, or the card is in Archives. In every case the target server
            // must not be reserved.
            return (data.ForPurpose == For.CreditEconomyAction
                    || !IsSufficientEconomy(data.GameState, PlayerSide.Corporation, false, 0)
                    || data.ThisCard.Zone == CardInstanceZoneType.Archives)
                && !IsReservedServer(data.GameState, data.AvailableAction.Server);
        }

        /// <summary>
        /// The constructor defaults inhibit to true, but `new RankedInstallFlags { ... }` uses the
        /// struct's zeroed state. Both fields then start false unless they are set.
        /// </summary>
        public struct RankedInstallFlags
        {
            public bool PriorityOnly { get; set; }
            public bool Inhibit { get; set; }
            public RankedInstallFlags(bool priorityOnly = false, bool inhibit = true)
            {
                this.PriorityOnly = priorityOnly;
                this.Inhibit = inhibit;
            }
        }
    }
}
