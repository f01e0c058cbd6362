/*
 * Holds the fixed data of one card: costs, strength, subtypes, faction, influence, text, side, the
 * identity-only deck limits, and the Type of the class that holds its rules. It is marked
 * serializable and shows its Title in the debugger.
 */
using System;
using System.Collections.Generic;

[Serializable]
[System.Diagnostics.DebuggerDisplay("{Title}")]
public class CardInfo
{
    public int ID;

    public int Cost;
    public bool HasXCost;

    /// <summary>
    /// Agendas and identities report no play cost; every other type reports one, whatever Cost
    /// holds.
    /// </summary>
    public bool HasCost {
        get { 
            switch (Type) {
                case CardType.Agenda:
                case CardType.Identity:
                    return false;
                default:
                    return true;
            }
        }
    }
    public int AdvancementCost;
    /// <summary>
    /// Nullable, so a card without a trash cost is told apart from one whose trash cost is 0.
    /// </summary>
    public int? TrashCost;
    public int MemoryCost;
    public int Strength;

    public List<Subtype> SubTypes = new List<Subtype>();
    public List<string> SubTypeStrings = new List<string>();

    public string Title;
    public string StrippedTitle;
    public CardType Type;
    public Faction Faction;
    public int InfluenceCost;
    
    public int AgendaPoints;

    public string Text;
    public string RulesText;
    public string Flavor;

    public PlayerSide Side;

    /// <summary>
    /// Read from a deck's identity card; the deck generator uses InfluenceLimit as the influence
    /// budget and MinimumDeckSize as the target length.
    /// </summary>
    public int BaseLink;
    public int InfluenceLimit;
    public int MinimumDeckSize;

    public bool IsUnique = false;
    
    public string Set;

    public string IdString;
    
    /// <summary>
    /// The deck generator treats this as the most copies of one title it will add.
    /// </summary>
    public int LimitPerDeck;

    public Type RulesClass;

    public bool IsDualFaced;
}
