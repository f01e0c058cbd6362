using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Holds the known decks split by side, as read from deck folders or added at run time.
/// </summary>
public class DeckRepository
{
    /// <summary>
    /// Built-in decks for platforms without file access, in the custom deck format; the same lists
    /// as the deck files shipped in StreamingAssets/Decks.
    /// </summary>
    static readonly string[] sStarterDeckTexts =
    {
        @"$Dev Corp: Ice Wall
Dev Corp: Baseline Systems
7 Dev Agenda
3 Maskirovka
2 Stavka
2 Mestnichestvo
2 Klevetnik
2 Echo
2 Hafrun
2 Anvil
2 Unsmiling Tsarevna
1 Bathynomus
1 Ivik
1 Envelopment
1 Hákarl 1.0
1 Pulse
1 Bloop",
        @"$Dev Runner: Toolbox
Dev Runner: Baseline
2 Pennyshaver
2 T400 Memory Diamond
2 Unity
1 Abaasy
2 Propeller
1 Curupira
2 Revolver
1 Orca
1 Boi-tatá
1 Hyperbaric
1 Endurance
1 Tunnel Vision
2 Boomerang
1 Docklands Pass
1 Lucky Charm
1 Flip Switch
1 Prognostic Q-Loop
1 Buffer Drive
1 Poison Vial
1 Simulchip
1 Devil Charm
1 DZMZ Optimizer
1 Hippo
1 Gachapon",
    };

    CardDatabase mCardDatabase;

    public List<Deck> CorpDecks = new List<Deck>();
    public List<Deck> RunnerDecks = new List<Deck>();

    public DeckRepository(CardDatabase cardDatabase)
    {
        mCardDatabase = cardDatabase;
    }

    /// <summary>
    /// Reads every .txt file of the given folders as a deck; a missing folder or a file that does
    /// not parse is skipped. The file name without extension becomes the deck's Filename, and its
    /// Name when the file gives none.
    /// </summary>
    public void ScanForDecksInPaths(string[] paths)
    {
        foreach (var path in paths)
        {
            foreach (var file in FileUtils.GetFilesInDirectoryOrEmpty(path).Where(f => Path.GetExtension(f) == ".txt").OrderBy(f => f))
            {
                var deck = Deck.Parse(File.ReadAllText(file), mCardDatabase);
                if (deck == null)
                {
                    Utilities.Log("Skipped deck file " + file);
                    continue;
                }

                deck.Filename = Path.GetFileNameWithoutExtension(file);
                deck.Name = deck.Name ?? deck.Filename;
                AddDeck(deck);
            }
        }
        RefreshSupportedDecks();
    }

    public void AddStarterDecks()
    {
        foreach (var text in sStarterDeckTexts)
        {
            var deck = Deck.Parse(text, mCardDatabase);
            if (deck == null)
                continue;
            deck.Filename = deck.Name;
            AddDeck(deck);
        }
        RefreshSupportedDecks();
    }

    public void AddDeck(Deck deck)
    {
        if (deck.Identity.Side == PlayerSide.Runner)
            RunnerDecks.Add(deck);
        else
            CorpDecks.Add(deck);
    }

    public void RemoveDeck(Deck deck)
    {
        CorpDecks.Remove(deck);
        RunnerDecks.Remove(deck);
    }

    /// <summary>
    /// A deck is supported when its identity and every other card have a rules class.
    /// </summary>
    public void RefreshSupportedDecks()
    {
        foreach (var deck in CorpDecks.Concat(RunnerDecks))
        {
            deck.IsSupported = mCardDatabase.IsIdSupported(deck.Identity.ID) && deck.NonIdCards.All(c => mCardDatabase.IsIdSupported(c.ID));
        }
    }
}
