/*
 * Builds an in-memory card catalogue from a JSON array of card records, then appends the DevCards
 * and SpoilerCards entries and indexes every entry by title and numeric ID. The constructor works
 * in a fixed order. Subtype names are mapped first so keyword strings can be resolved. JSON
 * records then become CardInfo objects, and the extra cards get generated IDs and sides. Last,
 * each card is matched by reflection to a rules class, and finding one marks it as supported.
 * After construction, the lookup and list methods only read the collections filled here.
 */
using UnityEngine;
using UnityEngine.Assertions;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using QuickJSON;

public class CardDatabase
{
    public CardDatabase(string text)
    {
        // Gives dev and spoiler cards a side from their type, since they do not carry side_code
        // like JSON records. Identity has no entry, so identities are skipped below to avoid a
        // KeyNotFoundException.
        var cardTypeSideMap = new Dictionary<CardType, PlayerSide>{
            {CardType.Operation, PlayerSide.Corporation},
            {CardType.Agenda, PlayerSide.Corporation},
            {CardType.ICE, PlayerSide.Corporation},
            {CardType.Upgrade, PlayerSide.Corporation},
            {CardType.Asset, PlayerSide.Corporation},
            {CardType.Hardware, PlayerSide.Runner},
            {CardType.Resource, PlayerSide.Runner},
            {CardType.Program, PlayerSide.Runner},
            {CardType.Event, PlayerSide.Runner},
        };

        // Keys are upper-cased enum names, so keyword lookups below are case-insensitive as long
        // as the keyword converts to the enum name.
        foreach (var value in Enum.GetValues(typeof(Subtype)))
        {
            var enumValue = (Subtype)(int)value;
            var subTypeName = enumValue + "";
            var upperSubTypeName = subTypeName.ToUpper();
            mSubtypeStringMap.Add(upperSubTypeName, enumValue);
        }

        var timer = new Stopwatch();
        timer.Start();
        // The parsed document is kept in m_cardsJSON and indexed as an array, one element per
        // card.
        m_cardsJSON = JSONParser.ParseJSON(JSONParser.TokenizeJSON(text));
        timer.Stop();
        Utilities.Log("Parsed card JSON in " + timer.ElapsedMilliseconds);

        timer.Restart();
        for (var i = 0; i < m_cardsJSON.Count; i++)
        {
            var cardJSON = m_cardsJSON[i];
            var cardInfo = new CardInfo();

            // A side_code other than these two leaves Side at its default.
            if (cardJSON["side_code"].String == "runner")
            {
                cardInfo.Side = PlayerSide.Runner;
            }
            if (cardJSON["side_code"].String == "corp")
            {
                cardInfo.Side = PlayerSide.Corporation;
            }
            var title = cardJSON["title"].String;
            // The displayed title gets punctuation normalised, while StrippedTitle is computed
            // from the raw title.
            cardInfo.Title = CardTitleUtils.ReplaceNonstandardPunctuation(title);
            var strippedTitle = CardTitleUtils.GetStrippedTitle(title);
            var strippedTitleFromFile = cardJSON["stripped_title"].String;
            cardInfo.StrippedTitle = strippedTitle;
            cardInfo.Text = PostProcessText(cardJSON.TryGetStringProperty("text", ""));
            // Parsed case-insensitively; a type_code with no matching CardType makes Enum.Parse
            // throw and aborts construction.
            cardInfo.Type = (CardType)Enum.Parse(typeof(CardType), cardJSON["type_code"].String, true);
            cardInfo.IdString = cardJSON["code"].String;
            // A missing or null cost is read as an X cost: Cost becomes 0 and HasXCost becomes
            // true.
            var costFromFile = cardJSON.TryGetNullableIntProperty("cost");
            cardInfo.Cost = costFromFile ?? 0;
            cardInfo.HasXCost = costFromFile == null;
            cardInfo.AdvancementCost = cardJSON.TryGetIntProperty("advancement_cost", 0);
            cardInfo.AgendaPoints = cardJSON.TryGetIntProperty("agenda_points", 0);
            cardInfo.TrashCost = cardJSON.TryGetNullableIntProperty("trash_cost");
            cardInfo.MemoryCost = cardJSON.TryGetIntProperty("memory_cost", 0);
            cardInfo.Strength = cardJSON.TryGetIntProperty("strength", 0);
            // Each keyword must map to a Subtype through the rules-class-name form. An unknown
            // keyword throws KeyNotFoundException at the dictionary lookup.
            cardInfo.SubTypeStrings = ParseSubTypes(cardJSON.TryGetStringProperty("keywords", ""));
            foreach (var subTypeString in cardInfo.SubTypeStrings)
            {
                var rulesClassName = CardTitleUtils.GetRulesClassNameFromTitle(subTypeString).ToUpper();
                var enumSubType = mSubtypeStringMap[rulesClassName];
                cardInfo.SubTypes.Add(enumSubType);
            }
            cardInfo.BaseLink = cardJSON.TryGetIntProperty("base_link", 0);
            cardInfo.InfluenceCost = cardJSON.TryGetIntProperty("faction_cost", 0);
            // Hyphens and the substring consortium are removed before the case-insensitive enum
            // parse, so a code such as "a-b" must match a Faction member named ab.
            var faction = cardJSON["faction_code"].String.Replace("-", "").Replace("consortium", "");
            cardInfo.Faction = (Faction)Enum.Parse(typeof(Faction), faction, true);
            cardInfo.MinimumDeckSize = cardJSON.TryGetIntProperty("minimum_deck_size", 0);
            cardInfo.InfluenceLimit = cardJSON.TryGetIntProperty("influence_limit", 0);
            cardInfo.IsUnique = cardJSON["uniqueness"]?.Bool ?? false; // If we've got a key, fetch it's bool value -or- return false
            // RulesText keeps the raw text, while Text above holds the PostProcessText version.
            cardInfo.RulesText = cardJSON.TryGetStringProperty("text", "");
            cardInfo.Set = cardJSON["pack_code"].String;
            // The JSON code must be a plain integer string, or int.Parse throws.
            cardInfo.ID = int.Parse(cardInfo.IdString);

            cardInfo.LimitPerDeck = cardJSON.TryGetIntProperty("quantity", 0);

            mCardInfoList.Add(cardInfo);
        }
        timer.Stop();
        Utilities.Log("Processed card JSON in " + timer.ElapsedMilliseconds);

        // Add our own little cards :D
        var devCards = DevCards.GetCards();
        // Generated IDs count up from 420001 by list position, so the third dev card gets 420003.
        for (int i = 0; i < devCards.Count; i++)
        {
            var cardInfo = devCards[i];
            cardInfo.ID = 420001 + i;
            cardInfo.IdString = cardInfo.ID.ToString();
            mCardInfoList.Add(cardInfo);
            if (cardInfo.Type != CardType.Identity)
                cardInfo.Side = cardTypeSideMap[cardInfo.Type];
        }

        // Add spoiler cards :D
        var spoilerCards = SpoilerCards.GetCards();
        for (int i = 0; i < spoilerCards.Count; i++)
        {
            var cardInfo = spoilerCards[i];
            // Spoiler IDs start at 770001 the same way, so the first spoiler card gets 770001.
            cardInfo.ID = 770001 + i;
            cardInfo.IdString = cardInfo.ID.ToString();
            mCardInfoList.Add(cardInfo);
            if (cardInfo.Type != CardType.Identity)
                cardInfo.Side = cardTypeSideMap[cardInfo.Type];
        }

        // Resolves a rules class for every card, JSON, dev and spoiler alike, and fills the title
        // and ID indexes.
        foreach (var cardInfo in mCardInfoList)
        {
            var rulesClassName = CardTitleUtils.GetRulesClassNameFromTitle(cardInfo.Title);
            // Class names cannot begin with a digit, so a title whose class name starts with 2 is
            // looked up as _2....
            if (rulesClassName[0] >= '0' && rulesClassName[0] <= '9')
            {
                rulesClassName = "_" + rulesClassName;
            }

            // Check the global namespace
            var rulesClass = Type.GetType(rulesClassName);
            // Check our namespace
            if (rulesClass == null)
            {
                rulesClass = Type.GetType("Netrunner.Cards." + rulesClassName);
            }
            // Check our dev cards
            if (rulesClass == null)
            {
                // The plus sign is the reflection separator for a nested type, so this finds
                // classes declared inside DevCards.
                rulesClass = Type.GetType("DevCards+" + rulesClassName);
            }

            if (rulesClass != null)
            {
                cardInfo.RulesClass = rulesClass;
                // Only set when a rules class was found; otherwise IsDualFaced keeps its default.
                cardInfo.IsDualFaced = rulesClass == typeof(Netrunner.Cards.HoshikoShiroUntoldProtagonist);
            }

            var supported = cardInfo.RulesClass != null;

            // Title and supported-title lists keep first-seen order, while the dictionary entry is
            // overwritten below by later cards with the same title.
            if (!mCardsByTitle.ContainsKey(cardInfo.Title))
            {
                // Add even the unimplemented cards, so we have ID's for them.
                mCardsByTitle.Add(cardInfo.Title, cardInfo);
                mCardTitles.Add(cardInfo.Title);
                if (supported)
                {
                    mSupportedCardTitles.Add(cardInfo.Title);
                }
            }

            // Keep the most updated version (arbitrarily assuming last occurrence is most recent)
            mCardsByTitle[cardInfo.Title] = cardInfo;

            // Dictionary.Add throws if two cards share an ID.
            mCardsById.Add(cardInfo.ID, cardInfo);
            if (supported)
            {
                mSupportedCardIds.Add(cardInfo.ID);
            }
        }

        // Built after the loop through the title lookup, so each entry is the CardInfo stored last
        // for that title.
        mSupportedCards = mSupportedCardTitles.Select(GetCardInfoFromName).ToList();

        // Fails through Asserts when any dev card did not resolve a rules class.
        foreach (var devCard in devCards)
        {
            Asserts.True(devCard.RulesClass != null, devCard.Title + " is missing rules");
        }
    }

    /// <summary>
    /// Splits a keyword string such as "A - B" into ["A", "B"]. Null or empty input yields an empty
    /// list.
    /// </summary>
    List<string> ParseSubTypes(string text)
    {
        if (text == null || text == "") return new List<string>();

        return new List<string>(text.Trim().Split(new string[] { " - " }, StringSplitOptions.None));
    }

    /// <summary>
    /// Removes bold and superscript tags, turns bracketed click and credit symbols into brace
    /// tokens, and drops the colon after gains.
    /// </summary>
    string PostProcessText(string rawText)
    {
        return rawText.Replace("<strong>", "").Replace("</strong>", "").Replace("<sup>", "").Replace("</sup>", "")
            .Replace("[Click]", "{click}").Replace("[Credits]", "{credit}").Replace("gains:", "gains");
    }

    /// <summary>
    /// Returns null rather than throwing for an unknown title.
    /// </summary>
    public CardInfo GetCardInfoFromName(string name)
    {
        CardInfo cardInfo;
        if (mCardsByTitle.TryGetValue(name, out cardInfo))
        {
            return cardInfo;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns null rather than throwing for an unknown ID.
    /// </summary>
    public CardInfo GetCardInfoFromId(int id)
    {
        CardInfo cardInfo;
        if (mCardsById.TryGetValue(id, out cardInfo))
        {
            return cardInfo;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the internal list itself, so changes made by callers alter the database.
    /// </summary>
    public List<string> GetAllCardTitles()
    {
        return mCardTitles;
    }

    /// <summary>
    /// Also the internal list; it includes JSON, dev and spoiler cards in load order, with
    /// duplicate titles kept.
    /// </summary>
    public List<CardInfo> GetAllCards()
    {
        return mCardInfoList;
    }

    public IReadOnlyList<CardInfo> GetSupportedCards()
    {
        return mSupportedCards;
    }

    public IReadOnlyList<string> GetSupportedCardTitles()
    {
        return mSupportedCardTitles;
    }

    /// <summary>
    /// True only for IDs whose card resolved a rules class.
    /// </summary>
    public bool IsIdSupported(int id)
    {
        return mSupportedCardIds.Contains(id);
    }

    JSONValue m_cardsJSON;

    /// <summary>
    /// Title to card, holding the card stored last for each title.
    /// </summary>
    Dictionary<string, CardInfo> mCardsByTitle = new Dictionary<string, CardInfo>();
    Dictionary<int, CardInfo> mCardsById = new Dictionary<int, CardInfo>();
    List<string> mCardTitles = new List<string>();
    List<CardInfo> mCardInfoList = new List<CardInfo>();
    List<CardInfo> mSupportedCards = new List<CardInfo>();
    List<string> mSupportedCardTitles = new List<string>();
    HashSet<int> mSupportedCardIds = new HashSet<int>();
    /// <summary>
    /// Upper-cased Subtype name to enum value, filled first in the constructor.
    /// </summary>
    Dictionary<string, Subtype> mSubtypeStringMap = new Dictionary<string, Subtype>();
}
