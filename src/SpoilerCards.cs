/*
 * Builds CardInfo entries by hand for three cards. GetCards passes each card's stats and text to
 * Create, which splits the keyword line into subtype strings, parses each into a Subtype and fills
 * in the fields all entries share. Each call returns a new list of new objects.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Cards whose rules are written but that are not in the card database file yet. Their rules
/// classes are the ones in Netrunner.Cards named after the title.
/// </summary>
public static class SpoilerCards
{
    public static List<CardInfo> GetCards()
    {
        return new List<CardInfo>
        {
            Create("Bloop", CardType.ICE, Faction.NeutralCorp, 2, 3, 0, "Sentry - Harmonic - AP",
                "As an additional cost to rez this ice, derez another rezzed harmonic ice.\n[subroutine] Do 1 core damage.\n[subroutine] Trash 1 program.\n[subroutine] Trash 1 program."),
            Create("Pulse", CardType.ICE, Faction.NeutralCorp, 3, 2, 0, "Code Gate - Harmonic",
                "When you rez this ice during a run against this server, the Runner loses [click].\n[subroutine] The Runner loses 1[credit] for each rezzed harmonic ice.\n[subroutine] End the run unless the Runner spends [click]."),
            Create("Tunnel Vision", CardType.Program, Faction.NeutralRunner, 3, 2, 1, "Icebreaker - AI",
                "When your turn begins, identify your mark.\nInterface → 2[credit]: Break up to 2 subroutines on a piece of ice protecting your mark.\n2[credit]: +2 strength."),
        };
    }

    private static CardInfo Create(string title, CardType type, Faction faction, int cost, int strength, int memoryCost, string keywords, string text)
    {
        // Splits on the whole separator " - ", so "Sentry - Harmonic - AP" gives Sentry, Harmonic
        // and AP, while a hyphen without spaces stays inside its keyword.
        var subTypeStrings = keywords.Split(" - ").ToList();
        // Every keyword must match a Subtype name, ignoring case, once GetRulesClassNameFromTitle
        // has turned it into a class name; otherwise Enum.Parse throws and GetCards fails as a
        // whole. LimitPerDeck and Set are the same for all entries, and the text fills both Text
        // and RulesText.
        return new CardInfo
        {
            Title = title,
            StrippedTitle = CardTitleUtils.GetStrippedTitle(title),
            Type = type,
            Faction = faction,
            LimitPerDeck = 3,
            Cost = cost,
            Strength = strength,
            MemoryCost = memoryCost,
            SubTypeStrings = subTypeStrings,
            SubTypes = subTypeStrings.Select(s => (Subtype)System.Enum.Parse(typeof(Subtype), CardTitleUtils.GetRulesClassNameFromTitle(s), true)).ToList(),
            Text = text,
            RulesText = text,
            Set = "spoiler",
        };
    }
}
