using System;
using System.IO;

/// <summary>
/// The catalogue and deck folders the build copies to StreamingAssets, loaded as EntryPoint loads them.
/// </summary>
static class Shipped
{
    public static readonly string Assets = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    public static readonly CardDatabase Db = new CardDatabase(File.ReadAllText(Path.Combine(Assets, "cards.json")));

    public static DeckRepository Decks()
    {
        var decks = new DeckRepository(Db);
        decks.ScanForDecksInPaths(new[] { Path.Combine(Assets, "Decks", "Runner"), Path.Combine(Assets, "Decks", "Corp") });
        return decks;
    }
}
