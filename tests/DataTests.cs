/*
 * Checks the data the program starts from and the code that reads it. A small catalogue string
 * goes through the QuickJSON tokenizer and through CardDatabase, and malformed catalogue text must
 * be refused. The shipped catalogue must cover every rules class, and the shipped decks must be
 * playable. DeckRepository scans a temporary folder of deck files, and DeckGenerator builds random
 * decks. All tests share the static Shipped.Db catalogue.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using QuickJSON;
using Xunit;

// The Unity stand-in's player and its scene are static, so two test classes driving scenes at once
// would share them; test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The card catalogue and deck files the program loads at start, read through CardDatabase,
/// Deck.Parse and DeckRepository as EntryPoint and DeckManager use them.
/// </summary>
public class DataTests
{
    static readonly CardDatabase Db = Shipped.Db;

    static string SourceFolder([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

    [Fact]
    public void CatalogueText_ParsesIntoTheValuesCardDatabaseReads()
    {
        // Two cards. The first has an escaped quote in its title, a null cost, a negative
        // strength, two keywords and uniqueness. The second leaves out keywords, strength and
        // uniqueness, so their defaults apply.
        var json = "[{\"code\":\"00007\",\"title\":\"Zeta \\\"Z\\\" Wall\",\"stripped_title\":\"Zeta Wall\",\"side_code\":\"corp\","
            + "\"type_code\":\"ice\",\"faction_code\":\"haas-bioroid\",\"pack_code\":\"t\",\"cost\":null,\"strength\":-2,"
            + "\"keywords\":\"Barrier - Code Gate\",\"uniqueness\":true,\"faction_cost\":3},"
            + "{\"code\":\"00008\",\"title\":\"Plain\",\"stripped_title\":\"Plain\",\"side_code\":\"runner\",\"type_code\":\"event\","
            + "\"faction_code\":\"neutral-runner\",\"pack_code\":\"t\",\"cost\":0}]";

        // Parsed directly: a missing key gives null from the indexer, and the TryGet helpers
        // return the default passed to them.
        var parsed = JSONParser.ParseJSON(JSONParser.TokenizeJSON(json));
        Assert.Equal(2, parsed.Count);
        Assert.Equal("Zeta \"Z\" Wall", parsed[0]["title"].String);
        // A JSON null cost gives a null nullable int, not 0.
        Assert.Null(parsed[0].TryGetNullableIntProperty("cost"));
        Assert.Equal(-2, parsed[0].TryGetIntProperty("strength", 0));
        Assert.Null(parsed[1]["uniqueness"]);
        Assert.Equal("dflt", parsed[1].TryGetStringProperty("keywords", "dflt"));

        // Code "00007" becomes id 7. The null cost becomes HasXCost with a Cost of 0, and "Barrier
        // - Code Gate" splits into two subtypes.
        var db = new CardDatabase(json);
        var wall = db.GetCardInfoFromId(7);
        Assert.True(wall.HasXCost);
        Assert.Equal(0, wall.Cost);
        Assert.Equal(new[] { Subtype.Barrier, Subtype.CodeGate }, wall.SubTypes);
        Assert.Equal(Faction.HaasBioroid, wall.Faction);
        Assert.True(wall.IsUnique);
        // The entry has no trash cost, so TrashCost stays null.
        Assert.Null(wall.TrashCost);
        var plain = db.GetCardInfoFromName("Plain");
        // A cost of 0 is a real cost, not X, and a missing uniqueness reads as false.
        Assert.False(plain.HasXCost);
        Assert.False(plain.IsUnique);
        Assert.Equal(PlayerSide.Runner, plain.Side);
    }

    [Theory]
    [InlineData("[{\"title\":\"A\"}", typeof(InvalidOperationException))] // the tokens run out before ']'
    [InlineData("[{title:\"A\"}]", typeof(Exception))] // the tokenizer's bare refusal of a word
    public void MalformedCatalogue_IsRefused(string text, Type refusal)
    {
        // Assert.Throws requires the exact type, so the two cases tell the
        // InvalidOperationException for truncated input apart from the tokenizer's plain
        // Exception.
        Assert.Throws(refusal, () => new CardDatabase(text));
    }

    [Fact]
    public void ShippedCatalogue_SupportsEveryRulesClassAndTheDevCards()
    {
        // Found by reflection: every top-level class in Netrunner.Cards that derives from
        // CardRules. Requiring at least 65 of them catches a filter that matches almost nothing.
        var cardClasses = typeof(CardDatabase).Assembly.GetTypes()
            .Where(t => t.Namespace == "Netrunner.Cards" && !t.IsNested && typeof(Netrunner.Engine.CardRules).IsAssignableFrom(t))
            .ToList();
        Assert.True(cardClasses.Count >= 65);
        // Each such class must be the RulesClass of some supported card, and each DevCards title
        // must be a supported title.
        var supportedClasses = Db.GetSupportedCards().Select(c => c.RulesClass).ToList();
        Assert.All(cardClasses, t => Assert.Contains(t, supportedClasses));
        Assert.All(DevCards.GetCards(), dev => Assert.Contains(dev.Title, Db.GetSupportedCardTitles()));
    }

    [Fact]
    public void ShippedDecks_LoadSupportedAndPlayable()
    {
        var repository = Shipped.Decks();

        // Assert.Single checks that each side has exactly one deck and returns it.
        var corp = Assert.Single(repository.CorpDecks);
        var runner = Assert.Single(repository.RunnerDecks);
        Assert.Equal("Dev Corp: Ice Wall", corp.Name);
        Assert.Equal("Dev Runner: Toolbox", runner.Name);
        foreach (var deck in new[] { corp, runner })
        {
            Assert.True(deck.IsSupported);
            Assert.True(deck.IsVaguelySane());
            Assert.True(deck.NonIdCards.Count >= deck.Identity.MinimumDeckSize);
        }
        // The Corp deck must hold at least 7 agenda points and some ICE, and the Runner deck must
        // hold an icebreaker.
        Assert.True(corp.NonIdCards.Sum(c => c.AgendaPoints) >= 7);
        Assert.Contains(corp.NonIdCards, c => c.Type == CardType.ICE);
        Assert.Contains(runner.NonIdCards, c => c.SubTypes.Contains(Subtype.Icebreaker));
    }

    [Fact]
    public void ScanningAFolder_KeepsGoodAndUnsupportedDecks_SkipsOneNamingAnUnknownCard()
    {
        // A unique folder under the temp path. The finally deletes it and its files even when an
        // assert fails.
        var folder = Path.Combine(Path.GetTempPath(), "DataTests-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        try
        {
            // Nine known cards: three each of Unity, Propeller and Orca.
            var cards = string.Join("\n", Enumerable.Repeat("Unity", 3).Concat(Enumerable.Repeat("Propeller", 3)).Concat(Enumerable.Repeat("Orca", 3)));
            // There is no "$" line, so the deck takes its name from the file. The bare unknown
            // line is skipped, which leaves 9 cards.
            File.WriteAllText(Path.Combine(folder, "good.txt"), "Dev Runner: Baseline\n" + cards + "\nNo Such Card // a bare unknown line is ignored\n");
            // The "$" line names the deck Gamble. It is kept but marked unsupported, and Sure
            // Gamble is its only card beyond the good file's.
            File.WriteAllText(Path.Combine(folder, "unsupported.txt"), "$Gamble\nDev Runner: Baseline\n3 Sure Gamble\n" + cards);
            // A counted line naming an unknown card makes the scan skip the whole file.
            File.WriteAllText(Path.Combine(folder, "unknown.txt"), "$Broken\nDev Runner: Baseline\n2 No Such Card\n" + cards);
            // Valid deck text, yet only the .txt files are loaded; the .md file is not.
            File.WriteAllText(Path.Combine(folder, "notes.md"), "Dev Runner: Baseline\n" + cards);

            var repository = new DeckRepository(Db);
            // The second path does not exist, and the scan passes over it without throwing.
            repository.ScanForDecksInPaths(new[] { folder, Path.Combine(folder, "missing") });

            Assert.Empty(repository.CorpDecks);
            Assert.Equal(new[] { "good", "unsupported" }, repository.RunnerDecks.Select(d => d.Filename));
            var good = repository.RunnerDecks[0];
            Assert.Equal("good", good.Name);
            Assert.Equal(9, good.NonIdCards.Count);
            Assert.True(good.IsSupported);
            Assert.Equal("Gamble", repository.RunnerDecks[1].Name);
            Assert.False(repository.RunnerDecks[1].IsSupported);

            // RemoveDeck drops the deck from the list, leaving only the unsupported one.
            repository.RemoveDeck(good);
            Assert.Single(repository.RunnerDecks);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void DeckGenerator_BuildsBothSidesWithinSizeAndTheIdentitysInfluenceLimit()
    {
        var generator = new DeckGenerator(Db);

        // Ten rounds, because each deck is random.
        for (int i = 0; i < 10; i++)
        {
            var runner = generator.GenerateRandomRunnerDeck();
            var corp = generator.GenerateRandomCorpDeck();

            Assert.Equal(PlayerSide.Runner, runner.Identity.Side);
            Assert.Equal(PlayerSide.Corporation, corp.Identity.Side);
            // A Runner deck is filled to the identity's minimum, also when no card fits the
            // influence left; a Corp deck aims four cards above it.
            Assert.Equal(runner.Identity.MinimumDeckSize, runner.NonIdCards.Count);
            Assert.True(corp.NonIdCards.Count <= corp.Identity.MinimumDeckSize + 4);
            Assert.Contains(corp.NonIdCards, c => c.Type == CardType.Agenda);
            foreach (var deck in new[] { runner, corp })
            {
                Assert.True(deck.IsVaguelySane());
                // Cards outside the identity's faction add their InfluenceCost, and the sum must
                // lie between 0 and the identity's InfluenceLimit.
                Assert.InRange(deck.NonIdCards.Where(c => c.Faction != deck.Identity.Faction).Sum(c => c.InfluenceCost), 0, deck.Identity.InfluenceLimit);
            }
        }
    }
}
