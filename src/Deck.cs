/*
 * Models a deck as one identity card plus a list of other cards. It is built from text or from an
 * Nrdb deck model, with a CardDatabase used to look up titles and ids. Parse tries the Nrdb text
 * layout first, then a line-based custom format, and returns null if both fail. IsVaguelySane is a
 * minimal structural check that the model path applies before returning a deck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


public class Deck
{
    public string Filename;
    public string Name;
    public Guid NrdbUuid;
    public int NrdbId;
    public bool IsSupported;
    public CardInfo Identity;
    public List<CardInfo> NonIdCards = new List<CardInfo>();

    /// <summary>
    /// The copy gets its own card list, so adding or removing cards leaves this deck alone, but
    /// both decks share the same CardInfo objects; IsSupported is not carried over and is false on
    /// the copy.
    /// </summary>
    public Deck GetCopy()
    {
        return new Deck
        {
            Filename = this.Filename,
            Name = this.Name,
            NrdbUuid = this.NrdbUuid,
            NrdbId = this.NrdbId,
            Identity = this.Identity,
            NonIdCards = new List<CardInfo>(NonIdCards)
        };
    }

    public List<string> GetTitleList()
    {
        // The identity title comes first, then the other titles in list order with duplicates
        // kept; Identity must be set.
        var titleList = new List<string> { Identity.Title };
        titleList.AddRange(NonIdCards.Select(c => c.Title));
        return titleList;
    }

    /// <summary>
    /// Rejects a null list, fewer than 7 other cards, no identity, an identity among the other
    /// cards, or any card belonging to the other side. Identity is null-checked before the side
    /// comparison dereferences it.
    /// </summary>
    public bool IsVaguelySane()
    {
        if (NonIdCards == null)
            return false;
        if (NonIdCards.Count < 7)
            return false;
        if (Identity == null)
            return false;
        if (NonIdCards.Any(ci => ci.Type == CardType.Identity))
            return false;
        if (NonIdCards.Any(c => c.Side != Identity.Side))
            return false;

        return true;
    }

    public static Deck Parse(string text, CardDatabase db)
    {
        Deck deck;
        if (TryParseNrdbDeckText(text, db, out deck))
            return deck;

        deck = ParseCustomFormat(text, db);
        if (deck != null)
            return deck;

        Utilities.Log("Failed to parse deck");
        return null;
    }

    public static Deck FromNrdbDeckModel(NrdbDeckModel model, CardDatabase db)
    {
        var deck = new Deck();
        // Keys are card ids as strings, parsed with int.Parse, and values are copy counts. A
        // second identity returns null at once.
        foreach (KeyValuePair<string, int> cardinfo in model.cards) {
            int quantity = cardinfo.Value;
            int id = int.Parse(cardinfo.Key);
            CardInfo cardInfo = db.GetCardInfoFromId(id);
            if (cardInfo.Type == CardType.Identity) {
                if (deck.Identity != null)
                    return null;

                deck.Identity = cardInfo;
            } else {
                deck.NonIdCards.AddRange(Enumerable.Repeat(cardInfo, quantity));
            }
        }

        if (!deck.IsVaguelySane())
            return null;

        deck.Filename = model.uuid;
        deck.Name = model.name;
        return deck;
    }

    static bool TryParseNrdbDeckText(string text, CardDatabase db, out Deck deck)
    {
        // Blank lines are removed, so the name, identity and card positions below count only
        // non-empty lines.
        string[] lines = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        
        deck = null;

        if (lines.Length < 3)
            return false;

        string deckName   = lines[0];
        string identityidLine = lines[1];
        string jintekildLine  = lines[2];

        // The identity is looked for on the second line, or on the third if the second doesn't
        // match; card lines start right after whichever line matched.
        int startCard = 2;
        // Group 1 is greedy and takes everything before the last space followed by one of the
        // bracketed characters. For example, "Haas-Bioroid: Engineering the Future (Core Set)"
        // gives "Haas-Bioroid: Engineering the Future".
        var match = Regex.Match(identityidLine, "(.+) [\\((.*)\\)]");
        if (!match.Success) {
            startCard = 3;
            match = Regex.Match(jintekildLine, "(.+) [\\((.*)\\)]");
            if (!match.Success)
                return false;
        }

        string idTitle  = match.Groups[1].Value;
        string idFactionPackCode = match.Groups[2].Value;

        CardInfo idCardInfo = db.GetCardInfoFromName(idTitle);

        if (idCardInfo == null)
            return false;

        var cards = new List<CardInfo>();
        cards.Add(idCardInfo);

        // Lines that don't match the count pattern, such as section headers, are skipped. Unknown
        // titles are logged and skipped rather than failing the parse.
        for (int i = startCard; i < lines.Length; i++) {
            string line = lines[i];
            // For example, "3x Hedge Fund (core) •" gives quantity 3 and title "Hedge Fund".
            match = Regex.Match(line, "(\\d+)x (.+) [\\((.*)\\)][ •]*");
            if (match.Success) {
                string quantityStr = match.Groups[1].Value;
                string title       = match.Groups[2].Value;
                string packCode    = match.Groups[3].Value;

                int quantity = int.Parse(quantityStr);

                CardInfo cardInfo = db.GetCardInfoFromName(title);
                if (cardInfo == null) {
                    Utilities.Log("Could not find entry for card " + title);
                    continue;
                }

                for (int j = 0; j < quantity; j++)
                    cards.Add(cardInfo);
            }
        }

        // The card from the identity line sits in the list like any other, so the identity is
        // whichever single Identity-typed card appears; zero or several of them fail the parse.
        var identities = cards.Where(ci => ci.Type == CardType.Identity).ToList();

        if (identities.Count == 0) {
            Utilities.Log("Deck has no Identity");
            return false;
        }

        if (identities.Count > 1) {
            Utilities.Log("Deck has multiple Identites");
            return false;
        }

        // Remove takes out the first equal entry, leaving NonIdCards with only the non-identity
        // cards.
        cards.Remove(identities.Single());


        deck = new Deck {Name = deckName,
            Identity = identities.Single(),
            NonIdCards = cards,
        };
        return true;
    }

    /// <summary>
    /// Anything after // or # is dropped from each line, and the line is trimmed. A line starting
    /// with $ names the deck, a line that is exactly a known title adds one copy, and a line like
    /// "2 Hedge Fund" adds that many copies. Lines fitting none of these are ignored, but a counted
    /// line with an unknown title fails the whole parse.
    /// </summary>
    static Deck ParseCustomFormat(string text, CardDatabase db)
    {
        string deckName = null;

        var cards = new List<CardInfo>();
        foreach (string untrimmedLine in text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()) {
            string line = untrimmedLine.Split(new[] { "//", "#" }, StringSplitOptions.None).First().Trim();
            if (line.StartsWith("$")) {
                deckName = line.Substring(1);
                continue;
            }

            // The whole line is tried as a title before a count is looked for, so a title
            // beginning with digits is not split into count and name.
            CardInfo ci = db.GetCardInfoFromName(line);
            if (ci != null) {
                cards.Add(ci);
                continue;
            }

            int quantity;
            string title;
            if (!TryParseQuantityAndTitle(line, out quantity, out title))
                continue;

            ci = db.GetCardInfoFromName(title);
            if (ci == null) {
                Utilities.Log("Failed to get card info from " + title);
                return null;
            }

            cards.AddRange(Enumerable.Repeat(ci, quantity));
        }

        var identities = cards.Where(ci => ci.Type == CardType.Identity).ToList();

        if (identities.Count == 0) {
            Utilities.Log("Deck has no Identity");
            return null;
        }

        if (identities.Count > 1) {
            Utilities.Log("Deck has multiple Identites");
            return null;
        }

        cards.Remove(identities.Single());

        return new Deck
        {
            Identity = identities.Single(),
            NonIdCards = cards,
            Name = deckName
        };
    }

    static bool TryParseQuantityAndTitle(string text, out int quantity, out string title)
    {
        // The pattern is not anchored, so the first run of digits followed by whitespace counts.
        // "2 Sure Gamble" gives 2 and "Sure Gamble".
        var match = Regex.Match(text, "([0-9]+)\\s+(.*)");
        if (match.Success) {
            quantity = int.Parse(match.Groups[1].Value);
            title = match.Groups[2].Value;
            return true;
        }

        // The out parameters must be assigned even on failure; callers skip the line when this
        // returns false.
        quantity = 0;
        title = "";
        return match.Success;
    }
}
