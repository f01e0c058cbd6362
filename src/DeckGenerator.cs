using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Builds random decks in stages, each stage drawing from a fixed id pool with its own card-count
/// target and influence budget.
/// </summary>
public class DeckGenerator
{
    private readonly CardDatabase mCardDatabase;
    
	/// <summary>
	/// Extra identities and card pools are only added when this is set; it is never changed in this
	/// class.
	/// </summary>
	private static bool su21 = false;

	public DeckGenerator(CardDatabase cardDatabase)
	{
		mCardDatabase = cardDatabase;
	}
    
    Random mRnd = new Random();

    /// <summary>
    /// Picks one core identity, or from the extended set when su21 is on, then fills the deck.
    /// </summary>
    public Deck GenerateRandomCorpDeck()
    {
        var corpIds = new List<int> { 
            30035, // Haas-Bioroid: Engineering the Future 
            30043, // Jinteki: Potential Unleashed
            30051, // NBN: The World is Yours*
            30059 // Weyland Consortium: Builder of Nations
        }; 

        if (su21)
        {
            corpIds.AddRange(new List<int> { 
                31040, // Weyland Consortium: Built To Last
                31050, // Haas Onidek: Thrive
                31060, // NBN: Controlling The Message
                31070 // Jinteki: Reborn
            });
        }

        var deck = new Deck();
        deck.Name = deck.Filename = "Randomly Generated Corp Deck";

        deck.Identity = mCardDatabase.GetCardInfoFromId(corpIds.RandomEntry());

        DeckBuild(deck);
        return deck;
    }

    public Deck GenerateRandomRunnerDeck()
    {
        var runnerIds = new List<int>
        {
            30001, // Andromeda: Dispossessed Ristie
            30010, // Apex: Invasive Predator
            30019 // The Shadow: Pulling the Strings
        };

        if (su21)
        {
            runnerIds.AddRange(new[] {
                 31001, // Chaos Theory: Hacker Extraordinaire
                  31002, // Chaos Theory: Hacker Extraordinaire
                   31013, // Kit Peddler: Transhuman
                    31014, // Kit Peddler: Transhuman
                     31026, // Quetzal: Free Spirit
             });
        }
        var deck = new Deck();
        deck.Name = deck.Filename = "Randomly Generated Runner Deck";

        deck.Identity = mCardDatabase.GetCardInfoFromId(runnerIds.RandomEntry());
        DeckBuild(deck);
        return deck;
    }
      
    /// <summary>
    /// Only cards outside the identity's faction cost influence.
    /// </summary>
    int GetTotalInfluenceForDeck(Deck deck)
    {
        int inf = 0;
        foreach (var card in deck.NonIdCards) {
            if (card.Faction != deck.Identity.Faction)
                inf += card.InfluenceCost;
        }
        return inf;
    }

    /// <summary>
    /// Decides whether one more copy of cardId may go in. In-faction and zero-influence cards
    /// always pass outside exact mode. In exact mode they pass only when the budget is spent or
    /// more cards are still required after this one.
    /// </summary>
    bool IsLegalCardForDeckBuild(int cardId, Deck destinationDeck, int maxLength, int maxInfluence, int minLength, bool exactInfluence, int highestInfInPool, int totalInfluence)
    {
        int cardWeCanAffordWithoutBreakingInfluenceLimit = maxInfluence - totalInfluence;
        // Cards still required after adding this one; zero or negative means the minimum is
        // reached.
        int minimumMissingCards = minLength - destinationDeck.NonIdCards.Count - 1;

        var ci = mCardDatabase.GetCardInfoFromId(cardId);
        if (ci.Faction == destinationDeck.Identity.Faction || ci.InfluenceCost == 0) {
            if (exactInfluence) {
                if (cardWeCanAffordWithoutBreakingInfluenceLimit == 0 || minimumMissingCards > 0) {
                    return true;
                }
            } else {
                return true;
            }
        } else {
            // Outside exact mode the budget may be exceeded by 2. This drops to 0 for one-card
            // stages or once the budget is already used up.
            int allowedInfluenceOver = 2;
            if (maxLength < 2 || totalInfluence >= maxInfluence)
                allowedInfluenceOver = 0;

            bool shouldMeetExactInfluence = true;
            if (exactInfluence) {
                allowedInfluenceOver = 0;
                // ensure we can still fill our deck when prioritising influence cards
                int influenceNeededToAffordRestOfDeck = cardWeCanAffordWithoutBreakingInfluenceLimit - ci.InfluenceCost;
                if (minimumMissingCards > influenceNeededToAffordRestOfDeck && ci.InfluenceCost > 0) {
                    // cancel out because we would break the influence needed
                    shouldMeetExactInfluence = false;
                } else if (minimumMissingCards == 0 && influenceNeededToAffordRestOfDeck > 0 && ci.InfluenceCost < highestInfInPool) {
                    // cancel out because we want to prioritise influence over percentage of influence
                    // might have slightly extra inf but better for deck
                    shouldMeetExactInfluence = false;
                }
            }

            if (totalInfluence + ci.InfluenceCost <= maxInfluence + allowedInfluenceOver &&
                shouldMeetExactInfluence
            ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// maxLength is an absolute target for the deck size, so callers pass Count plus the number to
    /// add. maxInfluence is this stage's budget only, and totalInfluence starts at zero here.
    /// </summary>
    void DeckBuildRandomly(List<int> cardIds, Deck destinationDeck, int maxLength, int maxInfluence, int minLength, bool exactInfluence)
	{
        // Caps the number of draws, so a pool that cannot reach maxLength still ends.
        int escapeCounter = 10000;// abort deck build if it doesn't complete

		// Copies already in the deck from earlier stages count toward each title's limit.
		Dictionary<string, int> copiesOfEachTitleInDeck = new Dictionary<string, int>();
        foreach(var cardId in cardIds) {
			var ci = mCardDatabase.GetCardInfoFromId(cardId);
			copiesOfEachTitleInDeck[ci.Title] = 0;
			foreach (var dci in destinationDeck.NonIdCards) {
				if(ci.Title == dci.Title)
					copiesOfEachTitleInDeck[ci.Title]++;
			}
		}

		var outOfFactionLimitedSlottedCardTitles = new List<string>();
		int highestInfInPool = 0;
		// The most expensive out-of-faction influence card still available; exact mode uses it to
		// prefer costlier cards.
		foreach (var cardId in cardIds) {
			var ci = mCardDatabase.GetCardInfoFromId(cardId);
			if (ci.Faction != destinationDeck.Identity.Faction && ci.InfluenceCost > highestInfInPool && !outOfFactionLimitedSlottedCardTitles.Contains(ci.Title))
				highestInfInPool = ci.InfluenceCost;
		}

        int totalInfluence = 0;
        while (destinationDeck.NonIdCards.Count < maxLength && escapeCounter-->0) {

            int id = cardIds.RandomEntry();
            var ci = mCardDatabase.GetCardInfoFromId(id);

			// if we have max copies of a card in the deck, escape here and select another one
			if (copiesOfEachTitleInDeck[ci.Title] >= ci.LimitPerDeck) {
				if (!outOfFactionLimitedSlottedCardTitles.Contains(ci.Title)) {
					outOfFactionLimitedSlottedCardTitles.Add(ci.Title);
					highestInfInPool = 0;
					foreach (var cardId in cardIds) {
						var cici = mCardDatabase.GetCardInfoFromId(cardId);
						if (cici.Faction != destinationDeck.Identity.Faction && cici.InfluenceCost > highestInfInPool && !outOfFactionLimitedSlottedCardTitles.Contains(cici.Title))
							highestInfInPool = cici.InfluenceCost;
					}
				}
				continue;
			}

            if (IsLegalCardForDeckBuild(id, destinationDeck, maxLength, maxInfluence, minLength, exactInfluence, highestInfInPool, totalInfluence)) {
                if (ci.Faction != destinationDeck.Identity.Faction)
                    totalInfluence += ci.InfluenceCost;

                copiesOfEachTitleInDeck[ci.Title]++;
                destinationDeck.NonIdCards.Add(ci);
            } else if (exactInfluence && !cardIds.Any(c => {
                var cc = mCardDatabase.GetCardInfoFromId(c);
                return copiesOfEachTitleInDeck[cc.Title] < cc.LimitPerDeck &&
                    IsLegalCardForDeckBuild(c, destinationDeck, maxLength, maxInfluence, minLength, exactInfluence, highestInfInPool, totalInfluence);
            })) {
                // no card left in the pool fits the remaining budget, so treat the budget as spent
                maxInfluence = totalInfluence;
            }
        }

        if (escapeCounter<1) Utilities.Log("Deck build process timed out while selecting from: " + cardIds);
	}

    /// <summary>
    /// Adds agendas until the points reach agendaCount, never exceeding agendaCount + 1. For a size
    /// of 44 this is 2*8+2 = 18 points, with 19 as the cap.
    /// </summary>
    void DeckBuildRandomAgendas(List<int> cardIds, Deck destinationDeck, int deckSize)
    {
        int escapeCounter = 10000;// abort deck build if it doesn't complete
        int agendaCount = 2 * (int)Math.Floor(deckSize / 5.0) + 2;
        int maxAgendaPoints = agendaCount + 1;

        Dictionary<string, int> copiesOfEachTitleInDeck = new Dictionary<string, int>();
        foreach (var cardId in cardIds)
        {
            var ci = mCardDatabase.GetCardInfoFromId(cardId);
            copiesOfEachTitleInDeck[ci.Title] = 0;
            foreach (var dci in destinationDeck.NonIdCards)
            {
                if (ci.Title == dci.Title)
                    copiesOfEachTitleInDeck[ci.Title]++;
            }
        }
        bool firstRound = false;
        int totalAgendaPoints = 0;
        while (totalAgendaPoints < agendaCount && escapeCounter-- > 0)
        {
            int id = cardIds.RandomEntry();

            // The first draw always tries id 30069 before any random picks.
            if (!firstRound){
                id = 30069;//force Sapling First Round
                firstRound = true;
            }
            var ci = mCardDatabase.GetCardInfoFromId(id);

            if (copiesOfEachTitleInDeck[ci.Title] >= ci.LimitPerDeck)
            {
                continue;
            }

            bool isInFaction = ci.Faction == destinationDeck.Identity.Faction;
            bool isNeutral = ci.Faction == Faction.NeutralCorp;
            
            // Agendas that are neither in faction nor neutral are never added; drawing one only
            // uses up an attempt.
            if (isInFaction && (totalAgendaPoints + ci.AgendaPoints <= maxAgendaPoints))
            {
                totalAgendaPoints += ci.AgendaPoints;
                copiesOfEachTitleInDeck[ci.Title]++;
                destinationDeck.NonIdCards.Add(ci);
                continue;
            }
            if (isNeutral && (totalAgendaPoints + ci.AgendaPoints <= maxAgendaPoints))
            {
                totalAgendaPoints += ci.AgendaPoints;
                copiesOfEachTitleInDeck[ci.Title]++;
                destinationDeck.NonIdCards.Add(ci);
                continue;
            }
        }
        if (escapeCounter < 1) Utilities.Log("Deck build process timed out while selecting from: " + cardIds);
    }

    /// <summary>
    /// Both bounds are inclusive; RandomRange(1, 2) returns 1 or 2.
    /// </summary>
    int RandomRange(int from, int to)
    {
        return mRnd.Next(from, to + 1);
    }

    /// <summary>
    /// Stage order matters. Each stage counts copies already placed and sizes itself from the
    /// current Count. The last stage runs in exact-influence mode to reach the minimum deck size.
    /// </summary>
    void DeckBuild(Deck destinationDeck)
    {
        int totalDeckInfluence = 0;

        if (destinationDeck.Identity.Side == PlayerSide.Runner) {
            int currentTotalInfluence = 0;
            // This identity gets half the budget in the capped stages: (int)(0.5*5) = 2 and
            // (int)(0.5*9) = 4.
            double influenceOverflowPercent = 1;
            if (destinationDeck.Identity.Title=="Rielle \"Kit\" Peddler: Transhuman"){
                influenceOverflowPercent = 0.5;
            }
            var twoSlotted = new List<int> {
                30003, // Sure Gamble
                30023, // Easy Mark
                30014, // Feedback Filter
            };

            if(su21){
                twoSlotted.AddRange(new List<int>());
            }

            // A target of 1 means this stage adds at most one card, and only while the deck is
            // still empty.
            DeckBuildRandomly(twoSlotted, destinationDeck, 1, 0, 0, false);
            var taos = new List<int> { 
                30006, // The Maker's Eye

                30016 // Lucky Find
            }; 

            if (su21)
            {
                taos.AddRange(new List<int> {
                    31006 // Ice Wallow
                });
            }
            
            DeckBuildRandomly(taos, destinationDeck, destinationDeck.NonIdCards.Count + RandomRange(1, 2), 3, 0, false);

            var toSlot = new List<int> {
                30005, // Leave No Trace
                30026  // Reclamation Order
            };

            if(su21){
                toSlot.AddRange(new List<int> {
                    31021, // Peace in Our Time
                    31033, // Reconnect
                });
            }
            int maximumToSlot = RandomRange(1, 2);
            if (destinationDeck.Identity.Title=="Rielle \"Kit\" Peddler: Transhuman"){
                maximumToSlot = RandomRange(2, 3);
            }
            DeckBuildRandomly(toSlot, destinationDeck, destinationDeck.NonIdCards.Count + maximumToSlot, 3, 0, false);

            var twoInRunnerProgramsAndToSlot = new List<int> {
                30015, // Buzzsaw
                30025, // Cloak
            };

            if (su21){
                twoInRunnerProgramsAndToSlot.AddRange(new List<int> {
                    31008, // Gravedigger
                    31022 // Rezeki
                });
            }

            DeckBuildRandomly(twoInRunnerProgramsAndToSlot, destinationDeck, destinationDeck.NonIdCards.Count + RandomRange(1, 2), 3, 0, false);
            
            var remainingCardsFiveMaximumInf = new List<int> {
                30007, // Déjà Vu
                30018, // Knowledge is Power
                30020, // Notoriety
                30027, // Rache
                30029, // Rebirth
                30030, // Reverse Infection
                30033 // Sacrificial Construct
            };

            if (su21)
            {
                remainingCardsFiveMaximumInf.AddRange(new List<int> {
                    31010, // Black Bat
                   31011, // Code Siphon
                   31015, // Indexing (18)
                   31024, // Reboot
                   31034, // So Good It's Disturbing
                   31035, // Stimhack
                   31037, // The Twinning Gambit
                   31038 // The Warmaster
                });
            }
            // Stage budgets are whatever remains of the 5 or 9 cap after the influence already
            // spent.
            currentTotalInfluence = GetTotalInfluenceForDeck(destinationDeck);
            DeckBuildRandomly(remainingCardsFiveMaximumInf, destinationDeck, destinationDeck.NonIdCards.Count + RandomRange(9, 11), (int)(influenceOverflowPercent * 5) - currentTotalInfluence, 0, false);
            
            var remainingCardsNineMaximumInf = new List<int> {
                30002, // Account Siphon
                30011, // Article 13 Part D Section 47 Subsection Seven
                30021, // Paper Tripping
                30034 // Security Testing
            };

            if (su21)
            {
                remainingCardsNineMaximumInf.AddRange(new List<int> {
                    31004, //3.0
                    31027, // Rolodex
                    31028, // Russian Infrastructure
                    31036, // The Rumor Mill
                    31039 // Tread Gently
                });
            }

            currentTotalInfluence = GetTotalInfluenceForDeck(destinationDeck);
            DeckBuildRandomly(remainingCardsNineMaximumInf, destinationDeck, destinationDeck.NonIdCards.Count + RandomRange(4, 5), (int)(influenceOverflowPercent * 9) - currentTotalInfluence, 0, false);

            var remainingCardsUnlimitedInf = new List<int>
            {
                30002, // Account Siphon
                30003, // Sure Gamble
                30004, // Armitage Codebusting
                30005, // Leave No Trace
                30006, // The Maker's Eye
                30007, // Déjà Vu
                30008, // Datasucker
                30009, // Deep Thought
                30011, // Article 13 Part D Section 47 Subsection Seven
                30012, // The Class Act
                30013, // Crescentus
                30014, // Feedback Filter
                30015, // Buzzsaw
                30016, // Lucky Find
                30017, // Endurance
                30018, // Knowledge is Power
                30020, // Notoriety
                30021, // Paper Tripping
                30022, // Fermenter
                30023, // Easy Mark
                30024, // Hippo
                30025, // Cloak
                30026, // Reclamation Order
                30027, // Rache
                30028, // Ravana 1.0
                30029, // Rebirth
                30030, // Reverse Infection
                30031, // Sneakdoor Beta
                30032, // Sure Gamble
                30033, // Sacrificial Construct
                30034 // Security Testing
            };

            if (su21)
            {
                remainingCardsUnlimitedInf.AddRange(new List<int>
                {
                    31003, // Kati Jones
                    31004, // 3.0
                    31005, // Amped Up
                    31006, // Ice Wallow
                    31007, // Anarch Initiation
                    31008, // Gravedigger
                    31009, // Zahya DiBella
                    31010, // Black Bat
                    31011, // Code Siphon
                    31012, // Cache (2)
                   31015, // Indexing (18)
                   31016, // Chosen Research (4)
                   31017, // The Stock Must Flow 
                   31018, // Outlander (6)
                   31019, // Cyberdex Sandbox
                   31020, // Mad Hatter
                   31021, // Peace in Our Time
                   31022, // Rezeki
                   31023, // DZMZ Optimizer
                   31024, // Reboot
                   31027, // Rolodex (21)
                   31028, // Russian Infrastructure
                   31029, // Nisei MK II (14)
                   31030, // Push Your Luck
                   31031, // As Seen on Hostfeed (28)
                   31032, // GLABL1TZ WARFARE (16)
                   31033, // Reconnect
                   31034, // So Good It's Disturbing
                   31035, // Stimhack
                   31036, // The Rumor Mill
                   31037, // The Twinning Gambit
                   31038, // The Warmaster
                   31039 // Tread Gently
                });
            }

            currentTotalInfluence = GetTotalInfluenceForDeck(destinationDeck);
            // Fills up to the identity's minimum size using its full remaining influence limit.
            DeckBuildRandomly(remainingCardsUnlimitedInf, destinationDeck,
                              destinationDeck.Identity.MinimumDeckSize, destinationDeck.Identity.InfluenceLimit - currentTotalInfluence, destinationDeck.Identity.MinimumDeckSize, true);
        } else {
            // Corp decks aim 4 cards above the identity minimum.
            int basicDeckSize = destinationDeck.Identity.MinimumDeckSize + 4;

            var agendas = new List<int> {
                30060, // Braintrust (3)
                30044, // Geothermal Fracking (1)
                30036, // Clone Retirement
                30067, // Sapling (Core)
                30068, // Sapling (Core)
                30069, // Sapling (Core)
                30070, // Sapling (Core)
                30052, // TGTBT (3)
            };

            if (su21){
                agendas.AddRange(new List<int>
                {
                    31041, // An Offer You Can't Refuse
                    31051, // Istvan Mesza
                    31052, // Istvan Mesza
                    31061, // PDS Phase 2
                    31062, // PDS Phase 2
                    31071, // Sasha Mirsky
                    31072, // Sasha Mirsky
                    31073 // Send a Message
                });
            }

            DeckBuildRandomAgendas(agendas, destinationDeck, basicDeckSize);

            // Indexed by AgendaPoints, so a card worth more than 6 points would throw. Only
            // agendas are in the deck at this point.
            var agendaCounter = new List<int> { 
                // number of cards in the deck per agenda point value
                0, // 0 point agendas 
                0, // 1 point agendas 
                0, // 2 point agendas 
                0, // 3 point agendas 
                0, // 4 point agendas 
                0, // 5 point agendas 
                0  // 6 point agendas
            };
            destinationDeck.NonIdCards.ForEach(cardInfo => {
                agendaCounter[cardInfo.AgendaPoints]++;
            });

            var nonAssets = new List<int> {
                30037, // Corporate Troubleshooter (1)
                30048, // Hedge Fund (3)
                30056, // News Hound (3)
                30064, // Rex Campaign (3)
                30071, // Surveillance Sweeps (3)
                30075 // Watchdog (3)
            };

            if (su21)
            {
                nonAssets.AddRange(new List<int> {
                    31042, // BOOM! (3)
                    31057, // PDS Peace Forum (3)
                    31080, // Traffic Analysis (3)
                    31082 // Zero Safety (3)
                });
            }

            DeckBuildRandomly(nonAssets, destinationDeck, destinationDeck.NonIdCards.Count + RandomRange(9, 11), 3, 0, false);

            totalDeckInfluence = GetTotalInfluenceForDeck(destinationDeck);

            int remainingCount = RandomRange(15, 17);
            
            var otherCards = new List<int> {
                30038, // *A. Philips: Provider of As-a-Service
                30062, // *A. Philips: A New Line of Products
                30039, // Daily Business Show 
                30046, // Haas Arcology: AI Access
                30054, // PAD Campaign
                30047, // Haas Arcology: Searchlight
                30072, // Special Offer
                30063, // Quarantine Systems
                30055, // PÄD Factory
                30073, // The Cleaners
                30074 // The Helpers
            };

            if (su21)
            {
                otherCards.AddRange(new List<int> {
                    31043, // *A. Philips: B&A Invaders
                    31044, // Ateshga (2)
                    31046, // BLADES: Corporate Security 
                    31055, // PDS Bevy of Lawyers (2)

                    31056, // PDS Northwest HQ (3)
                    31065, // Roget Khumalo
                    31066, // Roget Khumalo
                    31067,  // Roget Khumalo

                    31076, // Steering Commitee
                    31077, // Steering Commitee
                    31081 // Transparency Initiatives
                });
                if (destinationDeck.Identity.Faction == Faction.HaasBioroid) {
                    otherCards.Add(31045);
                }

                if (agendaCounter[1] > 2){
                    otherCards.Add(31075);
                }
            }

            // Non-agenda stages share a budget of 9 minus the influence spent so far.
            int nonAgendaSpace = 9 - totalDeckInfluence;

            DeckBuildRandomly(otherCards, destinationDeck, destinationDeck.NonIdCards.Count + remainingCount, nonAgendaSpace, 0, false);

            totalDeckInfluence = GetTotalInfluenceForDeck(destinationDeck);

            // The final pool repeats earlier pools, so it may add more copies of their titles up
            // to each card's limit.
            var allCardsNoMaxInf = nonAssets.Concat(otherCards).ToList();
            allCardsNoMaxInf.AddRange(
                new List<int> {
                    30040, // *A. Philips: Leader in Innovative Third Agenda Method
                    30041, // *A. Philips: Third Agenda is Our Specialty
                    30042, // *A. Philips: The Pollsters Lie!
                    30045, // DEVELOPMENTS!
                    30049, // Hedge Fund Redux
                    30050, // Hedge Fund Redux
                    30053, // Plan A (3)
                    30058, // SCORCHED EARTH!
                    30061, // Real Talk
                    30066 // True Trust
                });
            if (su21){
                allCardsNoMaxInf.AddRange(
                    new List<int> {
                        31047, // *A. Philips: Reconstructing Prave
                        31048, // Global Security
                        31049, // Global Security
                        31053, // Plan D
                        31054, // Plan D
                        31058, // PDS Phase 3
                        31059, // PDS Phase 3
                        31063, // Rex Campaign
                        31064, // Rex Campaign
                        31068, // Spin the Message
                        31069, // Spin the Message
                        31079 // Traffic Analysis
                    });
                if (agendaCounter[1] > 2){
                    allCardsNoMaxInf.Add(31074); // Talion
                }
                if (agendaCounter[3] >= (agendaCounter[1] + agendaCounter[0])){
                    allCardsNoMaxInf.Add(31078); // Trick of Light
                }
            }
            DeckBuildRandomly(allCardsNoMaxInf, destinationDeck,
                              basicDeckSize, destinationDeck.Identity.InfluenceLimit - totalDeckInfluence, basicDeckSize, true);
        }
        // Log only; the shuffle does not change the deck order.
        List<string> titleList = new List<string>{ destinationDeck.Identity.Title };
        Random rng = new Random();
        titleList.AddRange(destinationDeck.NonIdCards.Select(x => x.Title).OrderBy(c => rng.NextDouble()));
                    
        Utilities.Log(string.Join("\n", titleList));

    }

}
