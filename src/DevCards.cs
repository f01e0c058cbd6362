using System.Collections.Generic;

using Netrunner.Engine;

/// <summary>
/// Our own little cards: a plain identity for each side and a plain agenda, so a game can be
/// played from supported cards alone. CardDatabase numbers them and finds each rules class nested
/// here by the title's class name ("DevCards+" + name).
/// </summary>
public static class DevCards
{
    public static List<CardInfo> GetCards()
    {
        return new List<CardInfo>
        {
            Create("Dev Corp: Baseline Systems", CardType.Identity, PlayerSide.Corporation, Faction.NeutralCorp, card =>
            {
                card.MinimumDeckSize = 30;
                card.InfluenceLimit = 15;
            }),
            Create("Dev Runner: Baseline", CardType.Identity, PlayerSide.Runner, Faction.NeutralRunner, card =>
            {
                card.BaseLink = 0;
                card.MinimumDeckSize = 30;
                card.InfluenceLimit = 15;
            }),
            Create("Dev Agenda", CardType.Agenda, PlayerSide.Corporation, Faction.NeutralCorp, card =>
            {
                card.AdvancementCost = 3;
                card.AgendaPoints = 2;
            }),
        };
    }

    private static CardInfo Create(string title, CardType type, PlayerSide side, Faction faction, System.Action<CardInfo> setStats)
    {
        var card = new CardInfo
        {
            Title = title,
            StrippedTitle = CardTitleUtils.GetStrippedTitle(title),
            Type = type,
            Side = side,
            Faction = faction,
            LimitPerDeck = type == CardType.Identity ? 1 : 3,
            Text = "",
            RulesText = "",
            Set = "dev",
        };
        setStats(card);
        return card;
    }

    public class DevCorpBaselineSystems : CardRules
    {
    }

    public class DevRunnerBaseline : CardRules
    {
    }

    public class DevAgenda : CardRules
    {
    }
}
