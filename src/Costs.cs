/*
 * Describes what an ability costs: a value type with counts for credits, clicks and hosted
 * counters, flags for trashing the source card, and a list of EffectCost entries for costs paid by
 * choosing cards and applying rules effects. Costs come from static presets, from a
 * comma-separated cost string, or from TrashCards, and can be merged with Combine and shown with
 * sprite markup by ToString. EffectCost delegates receive an EffectCostContext that exposes the
 * session's game state and timing engine along with the card, ability and invocation data being
 * paid for.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Netrunner.Engine;

/// <summary>
/// A struct, so assignment copies the counters, but the EffectCosts list is a reference shared by
/// every copy.
/// </summary>
public struct Costs
{
    public class EffectCostContext
    {
        public EffectCostContext(GameSession gameSession, CardInstance sourceCard, Ability sourceAbility, AbilityInvocationData abilityInvocationData)
        {
            mGameSession = gameSession;
            SourceCard = sourceCard;
            SourceAbility = sourceAbility;
            AbilityInvocationData = abilityInvocationData;
        }

        /// <summary>
        /// Read through the session on each access, so the context always reflects the session's
        /// current state.
        /// </summary>
        public CGameState GameState => mGameSession.GameState;
        public TimingEngine TimingEngine => mGameSession.TimingEngine;
        public CardInstance SourceCard { get; private set; }
        public Ability SourceAbility { get; private set; }
        public AbilityInvocationData AbilityInvocationData { get; private set; }
        GameSession mGameSession;
    }

    /// <summary>
    /// CanBePaidFunc checks whether the cost is payable, SelectionFunc lists candidate cards, Min
    /// and Max bound how many are chosen, and EffectsFunc turns the chosen cards into the effects
    /// that pay the cost.
    /// </summary>
    public class EffectCost
    {
        public Func<EffectCostContext, bool> CanBePaidFunc;
        public Func<EffectCostContext, List<CardInstance>> SelectionFunc;
        public Func<EffectCostContext, List<CardInstance>, List<RulesEffect>> EffectsFunc;

        public int Min = 0;
        public int Max = 0;

        public void BuildExampleEffectCosts()
        {
            new EffectCost()
            {
                CanBePaidFunc = data => data.GameState.Grip.Count >= 3,
                EffectsFunc = (data, cards) => new List<RulesEffect>()
                {
                    new DamageEffect(3, DamageType.Net),
                }
            };

            new EffectCost()
            {
                Min = 2,
                Max = 2,
                CanBePaidFunc = data => GetRezzedIce(data).Count() >= Min,
                SelectionFunc = data => GetRezzedIce(data).ToList(),
                EffectsFunc = (data, cards) => new List<RulesEffect>()
                {
                    new TrashEffect(cards, isPreventable: false, TrashReason.Cost, instigatorOverride: PlayerSide.None),
                }
            };
        }

        /// <summary>
        /// Gathers installed cards and ice from every server and keeps only the rezzed ones, so
        /// rezzed non-ice installed cards are included too.
        /// </summary>
        static IEnumerable<CardInstance> GetRezzedIce(EffectCostContext data)
        {
            return data.GameState.Servers
                .SelectMany(s => s.GetInstalledCards().Concat(s.Ice))
                .Where(card => card.CardState == CardState.Rezzed);
        }
    }

    public static Costs ONE_CLICK = new Costs()
    {
        Clicks = 1,
    };

    public static Costs NONE = new Costs();

    public static Costs SHAKE_TAG = new Costs()
    {
        Credits = 2,
        Clicks = 1,
    };

    public static Costs TRASH_RESOURCE = new Costs()
    {
        Credits = 2,
        Clicks = 1,
    };

    public static Costs ADVANCE = new Costs()
    {
        Credits = 1,
        Clicks = 1,
    };

    public static Costs PURGE = new Costs()
    {
        Clicks = 3,
    };

    public static Costs TRASH = new Costs()
    {
        TrashThis = true,
    };

    public static Costs ONE_POWER_COUNTER = new Costs()
    {
        PowerCounters = 1,
    };

    /// <summary>
    /// Has no CanBePaidFunc or SelectionFunc; its only effect removes the source card from the
    /// game.
    /// </summary>
    public static Costs REMOVE_THIS_FROM_GAME = new Costs()
    {
        EffectCosts = new List<EffectCost>
        {
            new EffectCost
            {
                EffectsFunc = (data, cards) => new List<RulesEffect>
                {
                    MoveCardsEffect.CreateRemoveFromGame(data.SourceCard),
                },
            },
        },
    };

    public static Costs FromCredits(int amount)
    {
        return new Costs { Credits = amount };
    }

    /// <summary>
    /// Requires at least count candidates from selectorFunc and exactly count chosen. For count 2
    /// and three candidates, the cost is payable and two of the three are trashed, with the trash
    /// not preventable.
    /// </summary>
    public static Costs TrashCards(int count, Func<EffectCostContext, List<CardInstance>> selectorFunc)
    {
        var effectCost = new EffectCost
        {
            CanBePaidFunc = data => selectorFunc(data).Count() >= count,
            Min = count,
            Max = count,
            SelectionFunc = selectorFunc,
            EffectsFunc = (data, cards) => new List<RulesEffect> { new TrashEffect(cards, isPreventable: false) }
        };

        return new Costs { EffectCosts = new List<EffectCost> { effectCost } };
    }

    /// <summary>
    /// An empty or null EffectCosts list both count as no cost.
    /// </summary>
    public bool IsNone()
    {
        return
            Credits == 0 &&
            Clicks == 0 &&
            VirusCounters == 0 &&
            PowerCounters == 0 &&
            AgendaCounters == 0 &&
            AdvancementTokens == 0 &&
            MaxX == 0 &&
            TrashThis == false &&
            XCredits == false &&
            (EffectCosts == null || EffectCosts.Count == 0);
    }

    /// <summary>
    /// Each comma-separated part is compared without trimming, so "Click" matches but " Click"
    /// falls through to the numeric branch. For example, "2 Credits,Click" gives Credits 2 and
    /// Clicks 1.
    /// </summary>
    public static Costs ParseCostString(string costString)
    {
        Costs result = new Costs();

        // An empty string yields the all-default Costs.
        if (costString == "")
        {
            return result;
        }

        // split on commas
        var costParts = costString.Split(',');
        foreach (var costPart in costParts)
        {
            if (costPart == "Click")
            {
                result.Clicks += 1;
            }
            else if (costPart == "Trash")
            {
                result.TrashThis = true;
            }
            else if (costPart.Contains("X")) // There is some variety in how this is represented in the JSON.
            {
                // X costs are not added to the parsed result.
            }
            else
            {
                // find the integer value
                int costValue;
                // Reads the leading number up to the first space. A part like "Hosted power
                // counter" has no numeric prefix, so it counts as 1.
                if (costPart.IndexOf(" ") < 0 || !Int32.TryParse(costPart.Substring(0, costPart.IndexOf(" ")), out costValue))
                {
                    // it's not any integer; it's something like "Trash <CardType>"
                    // just assume that the cost is 1
                    costValue = 1;
                }

                if (costPart.Contains("Credit"))
                {
                    result.Credits += costValue;
                }
                else if (costPart.Contains("Hosted virus counter"))
                {
                    result.VirusCounters += costValue;
                }
                else if (costPart.Contains("Hosted agenda counter"))
                {
                    result.AgendaCounters += costValue;
                }
                else if (costPart.Contains("Hosted power counter"))
                {
                    result.PowerCounters += costValue;
                }
                else if (costPart.Contains("Hosted advancement token"))
                {
                    result.AdvancementTokens += costValue;
                }
                else
                {
                    // Any part matching none of the known phrases aborts parsing.
                    throw new Exception("Didn't recognize this string: " + costPart);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// a and b arrive as copies, so summing into a never changes the caller's values, and the
    /// result keeps a's TrashThis, XCredits and MaxX.
    /// </summary>
    public static Costs Combine(Costs a, Costs b)
    {
        a.AdvancementTokens += b.AdvancementTokens;
        a.AgendaCounters += b.AgendaCounters;
        a.Clicks += b.Clicks;
        a.Credits += b.Credits;
        a.PowerCounters += b.PowerCounters;
        a.VirusCounters += b.VirusCounters;

        // Combining two costs that both carry TrashThis (or XCredits, or MaxX) is treated as a mistake.
        Asserts.True(!a.TrashThis || !b.TrashThis, "Weird that we are combining two costs with TrashThis");
        Asserts.True(!a.XCredits || !b.XCredits, "Weird that we are combining two costs with XCredits");

        Asserts.True(a.MaxX == 0 || b.MaxX == 0, "Weird that we are combining two costs with MaxX");

        if (b.EffectCosts != null)
        {
            if (a.EffectCosts == null)
            {
                a.EffectCosts = new List<EffectCost>();
            }
            else
            {
                // Copies a's list before appending, so a list shared with another Costs, such as a
                // static preset, is not extended.
                a.EffectCosts = new List<EffectCost>(a.EffectCosts);
            }
            a.EffectCosts.AddRange(b.EffectCosts);
        }

        return a;
    }

    /// <summary>
    /// Credits appear as a number before the credit sprite, and each click adds its own sprite. For
    /// Credits 2 and Clicks 1 the result is 2&lt;sprite name="credit"&gt;,&lt;sprite
    /// name="click"&gt;.
    /// </summary>
    public override string ToString()
    {
        List<string> parts = new List<string>();

        if (Credits != 0)
            parts.Add($"{Credits}<sprite name=\"credit\">");
        for (int i = 0; i < Clicks; i++)
            parts.Add("<sprite name=\"click\">");

        // If someone has 1 counter, "1 hosted power counters" would be a grammar error, so we use the special string.
        if (PowerCounters == 1)
            parts.Add("Hosted power counter");
        if (AdvancementTokens == 1)
            parts.Add("Hosted advancement token");
        if (AgendaCounters == 1)
            parts.Add("Hosted agenda counter");
        if (VirusCounters == 1)
            parts.Add("Hosted virus counter");

        // Counts above 1 use a lowercase plural phrase with the number in front.
        if (PowerCounters > 1)
            parts.Add($"{PowerCounters} hosted power counters");
        if (AdvancementTokens > 1)
            parts.Add($"{AdvancementTokens} hosted advancement tokens");
        if (AgendaCounters > 1)
            parts.Add($"{AgendaCounters} hosted agenda counters");
        if (VirusCounters > 1)
            parts.Add($"{VirusCounters} hosted virus counters");

        if (EffectCosts != null)
            parts.AddRange(EffectCosts.Select(ec => ec.ToString()));

        if (TrashThis)
            parts.Add($"TRASH");

        // Parts are joined with a bare comma, and a Costs where IsNone is true renders as an empty
        // string.
        return string.Join(",", parts);
    }

    public int Credits;
    public int Clicks;
    public int VirusCounters;
    public int PowerCounters;
    public int AgendaCounters;
    public int AdvancementTokens;
    public bool TrashThis;
    public bool XCredits;
    public int MaxX;
    public List<EffectCost> EffectCosts;
}
