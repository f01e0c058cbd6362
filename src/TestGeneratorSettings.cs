/*
 * Serializable settings for building test decks from newline-separated card names. Each side
 * combines its named cards with an identity, then tops the deck up in order from a fixed filler
 * list until it reaches the identity's minimum deck size. The GetInvalid methods return the names
 * the database cannot resolve. Both sides use the shared static AssembleDeck.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class TestGeneratorSettings
{
    /// <summary>
    /// One card name per line; the split helper drops blank lines, and an identity line replaces
    /// the default identity.
    /// </summary>
    public string CorpDeck = "";
    public string RunnerDeck = "";
    public bool EnableTestMode = false;
    /// <summary>
    /// Fillers are taken in order from the first entry, and a name listed more than once adds that
    /// many copies.
    /// </summary>
    private string[] mRunnerFillerCards =
    {
        "The Maker's Eye",
        "Sure Gamble",
        "Datasucker",
        "Akamatsu Mem Chip",
        "Datasucker",
        "Aesop's Pawnshop",
        "Inside Job",
        "Sure Gamble",
        "Inside Job",
        "Gordian Blade",
        "Magnum Opus",
        "Infiltration",
        "The Toolbox",
        "Sure Gamble",
        "Armitage Codebusting",
        "Infiltration",
        "Diesel",
        "Femme Fatale",
        "The Personal Touch",
        "Diesel",
        "Sacrificial Construct",
        "Aesop's Pawnshop",
        "The Toolbox",
        "Corroder",
        "Diesel",
        "Modded",
        "Akamatsu Mem Chip",
        "Modded",
        "The Personal Touch",
        "Modded",
        "Akamatsu Mem Chip",
        "The Maker's Eye",
        "Corroder",
        "Armitage Codebusting",
        "Sacrificial Construct",
        "The Toolbox",
        "The Maker's Eye",
        "Magnum Opus",
        "Tinkering",
        "Rabbit Hole",
        "Gordian Blade",
        "Armitage Codebusting",
        "Femme Fatale",
        "Aesop's Pawnshop",
        "Tinkering",
    };
    private string[] mFillerCorpCards =
    {
        "Hedge Fund",
        "Ice Wall",
        "Shipment from Kaguya",
        "Beanstalk Royalties",
        "Hostile Takeover",
        "Melange Mining Corp.",
        "Heimdall 1.0",
        "PAD Campaign",
        "Priority Requisition",
        "Beanstalk Royalties",
        "Scorched Earth",
        "Data Raven",
        "Enigma",
        "Archer",
        "Hostile Takeover",
        "Shadow",
        "Hedge Fund",
        "Wall of Static",
        "Viktor 1.0",
        "Private Security Force",
        "Hadrian's Wall",
        "SEA Source",
        "Scorched Earth",
        "Enigma",
        "Aggressive Negotiation",
        "Ice Wall",
        "Posted Bounty",
        "Private Security Force",
        "Melange Mining Corp.",
        "Shadow",
        "Viktor 1.0",
        "Hadrian's Wall",
        "Priority Requisition",
        "Archer",
        "Wall of Static",
        "Hedge Fund",
        "Private Security Force",
        "PAD Campaign",
        "Shadow",
        "Ice Wall",
        "Hostile Takeover",
        "Scorched Earth",
        "Data Raven",
        "Wall of Static",
        "Enigma",
        "Beanstalk Royalties",
        "Priority Requisition",
        "Aggressive Negotiation",
        "Posted Bounty",
    };

    public List<string> GetInvalidExtraRunnerCards(CardDatabase db)
    {
        // Returns every line with no database match, in order and including duplicates.
        return Utilities.SplitTextIntoLines_NoBlanks(RunnerDeck).Where(n => db.GetCardInfoFromName(n) == null).ToList();
    }

    public List<string> GetInvalidExtraCorpCards(CardDatabase db)
    {
        return Utilities.SplitTextIntoLines_NoBlanks(CorpDeck).Where(n => db.GetCardInfoFromName(n) == null).ToList();
    }

    public List<CardInfo> GetRunnerDeckCards(CardDatabase db)
    {
        // The third argument is the default identity, used when the deck text names none.
        return AssembleDeck(db, RunnerDeck, "The Catalyst: Convention Breaker", mRunnerFillerCards);
    }

    public List<CardInfo> GetCorpDeckCards(CardDatabase db)
    {
        return AssembleDeck(db, CorpDeck, "The Syndicate: Profit over Principle", mFillerCorpCards);
    }

    static List<CardInfo> AssembleDeck(CardDatabase db, string deckText, string fallbackIdName, string[] fillerCards)
    {
        List<CardInfo> stack = new List<CardInfo>();
        // If the text names several identities the last one wins; unknown names are logged and
        // skipped instead of added.
        CardInfo identity = db.GetCardInfoFromName(fallbackIdName);
        foreach (var name in Utilities.SplitTextIntoLines_NoBlanks(deckText))
        {
            var info = db.GetCardInfoFromName(name);
            if (info == null)
            {
                UnityEngine.Debug.LogError("Ignoring invalid card " + name);
                continue;
            }
            if (info.Type == CardType.Identity)
            {
                identity = info;
                continue;
            }
            stack.Add(info);
        }
        // The identity is always kept at index 0, and the fill below does not count it as a deck
        // card.
        stack.Insert(0, identity);

        // If necessary, fill up the deck with other cards. These will be shuffled later, so don't worry about the order.
        int j = 0;
        // Count minus one leaves out the identity at index 0: with a minimum of 40 and 30 named
        // cards, the loop adds the first 10 fillers, giving 41 entries.
        while (stack.Count - 1 < identity.MinimumDeckSize)
        {
            stack.Add(db.GetCardInfoFromName(fillerCards[j]));
            j++;
        }
        return stack;
    }
}
