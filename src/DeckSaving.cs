using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class DeckSaving
{
    /// <summary>
    /// Puts the deck in the repository in place of any deck of the same side and file name, and
    /// where the platform allows, writes it to Decks/Corp or Decks/Runner in the custom format
    /// Deck.Parse reads back.
    /// </summary>
    public static void AddAndSaveDeck(Deck deck, DeckRepository repository)
    {
        if (string.IsNullOrEmpty(deck.Filename))
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            var fromName = new string((deck.Name ?? "").Where(c => !invalidChars.Contains(c)).ToArray()).Trim();
            deck.Filename = fromName.Length > 0 ? fromName : Guid.NewGuid().ToString();
        }
        deck.Name = deck.Name ?? deck.Filename;

        var sideDecks = deck.Identity.Side == PlayerSide.Runner ? repository.RunnerDecks : repository.CorpDecks;
        foreach (var old in sideDecks.Where(d => d.Filename == deck.Filename).ToList())
            repository.RemoveDeck(old);
        repository.AddDeck(deck);
        repository.RefreshSupportedDecks();

        if (!UnityUtilities.PlatformSupportsSaving())
            return;

        string folder = Path.Combine(Application.streamingAssetsPath, "Decks", deck.Identity.Side == PlayerSide.Runner ? "Runner" : "Corp");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, deck.Filename + ".txt"), GetDeckText(deck));
    }

    static string GetDeckText(Deck deck)
    {
        var builder = new StringBuilder();
        builder.AppendLine("$" + deck.Name);
        builder.AppendLine(deck.Identity.Title);
        foreach (var g in deck.NonIdCards.GroupBy(c => c.Title))
            builder.AppendLine(g.Count() + " " + g.Key);
        return builder.ToString();
    }
}
