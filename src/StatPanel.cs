/*
 * Draws one player's stat bar from a ClientGameState: hexagonal click markers, credits, deck size
 * and side-specific counters. Populate works out used and remaining clicks and passes them to
 * SetClicks. SetClicks places pooled images in a zigzag row and shrinks them uniformly when they
 * would not fit the panel width. Runner-only items (memory, link, tags, core damage) and the
 * corp-only bad publicity icons are shown or hidden by side, and any of those counts above three
 * also shows an "xN" panel. SetAiProgress fills a bar with the average of a set of percentages.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Client;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatPanel : MonoBehaviour
{
    public enum ClickVisualState
    {
        Normal,
        Used,
        Lost,
        Added
    }
    
    /// <summary>
    /// Pool of click images created on demand by SetClicks. Surplus images are disabled and reused,
    /// not destroyed.
    /// </summary>
    List<Image> mClickInstances = new List<Image>();

    [SerializeField]
    Image ClickPrefab;
    [SerializeField]
    List<Image> TagIcons;
    [SerializeField]
    Image TagCountPanel;
    [SerializeField]
    Text TagCountText;
    [SerializeField]
    List<Image> CoreDamageIcons;
    [SerializeField]
    Image CoreDamageCountPanel;
    [SerializeField]
    Text CoreDamageCountText;
    [SerializeField]
    List<Image> BadPublicityIcons;
    [SerializeField]
    Image BadPublicityCountPanel;
    [SerializeField]
    Text BadPublicityCountText;
    [SerializeField]
    TextMeshProUGUI CreditText;
    [SerializeField]
    Image MuIcon;
    [SerializeField]
    Text MuText;
    [SerializeField]
    Text DeckText;
    [SerializeField]
    Image LinkIcon;
    [SerializeField]
    Text LinkText;
    [SerializeField]
    Image AiProgressFill;

    public void Populate(ClientGameState gameState, PlayerSide playerSide)
    {
        var isCorp = playerSide == PlayerSide.Corporation;
        var maxClicks = isCorp ? gameState.CorpMaxClicks : gameState.RunnerMaxClicks;
        var remainingClicks = isCorp ? gameState.CorpRemainingClicks : gameState.RunnerRemainingClicks;
        // Example: with 4 max and 1 remaining, 3 are used, so SetClicks receives Used, Used, Used,
        // Normal and spent clicks come first.
        var usedClicks = maxClicks - remainingClicks;
        var usedMu = gameState.UsedRunnerMemory;
        var totalMu = gameState.MaxRunnerMemory;
        var linkStrength = gameState.RunnerBaseLink;
        var deckSize = isCorp ? gameState.RnDSize : gameState.StackSize;
        SetClicks(Enumerable.Repeat(ClickVisualState.Used, usedClicks).Concat(Enumerable.Repeat(ClickVisualState.Normal, remainingClicks)).ToList());
        if (isCorp)
        {
            CreditText.text = gameState.CorpCredits.ToString();
        }
        else
        {
            // Bad publicity credits are shown beside the runner's own, for example "5 + 2", only
            // when there are any.
            if (gameState.RunnerBadPublicityCredits > 0)
            {
                CreditText.text = $"{gameState.RunnerCredits} + {gameState.RunnerBadPublicityCredits}";
            }
            else
            {
                CreditText.text = gameState.RunnerCredits.ToString();
            }
        }
        MuIcon.gameObject.SetActive(!isCorp);
        MuText.gameObject.SetActive(!isCorp);
        LinkIcon.gameObject.SetActive(!isCorp);
        LinkText.gameObject.SetActive(!isCorp);
        // These texts are updated for both sides; for the corp they are simply hidden.
        MuText.text = $"{usedMu}/{totalMu}";
        LinkText.text = linkStrength.ToString();
        DeckText.text = deckSize.ToString();
        var creditTransform = CreditText.GetComponent<RectTransform>();
        var creditMax = creditTransform.rect.xMax;
        var creditPos = creditTransform.rect.center;
        for (var i = 0; i < TagIcons.Count; i++)
        {
            // Icon i shows while i is below the count, so 2 tags light icons 0 and 1. The xN panel
            // below appears once the count exceeds 3.
            TagIcons[i].gameObject.SetActive(i < gameState.Tags && !isCorp);
        }
        TagCountPanel.gameObject.SetActive(gameState.Tags > 3 && !isCorp);
        TagCountText.text = "x" + gameState.Tags;

        for (var i = 0; i < CoreDamageIcons.Count; i++)
        {
            CoreDamageIcons[i].gameObject.SetActive(i < gameState.CoreDamage && !isCorp);
        }
        CoreDamageCountPanel.gameObject.SetActive(gameState.CoreDamage > 3 && !isCorp);
        CoreDamageCountText.text = "x" + gameState.CoreDamage;

        for (var i = 0; i < BadPublicityIcons.Count; i++)
        {
            BadPublicityIcons[i].gameObject.SetActive(i < gameState.BadPublicity && isCorp);
        }
        BadPublicityCountPanel.gameObject.SetActive(gameState.BadPublicity > 3 && isCorp);
        BadPublicityCountText.text = "x" + gameState.BadPublicity;
    }
    
    public void SetClicks(List<ClickVisualState> clickStates)
    {
        // The origin is the panel's top-left corner in local space, so markers run rightward and
        // downward from it.
        var rect = GetComponent<RectTransform>().rect;
        var originX = rect.xMin;
        var originY = rect.yMax;
        var cardWidth = ClickPrefab.rectTransform.rect.width;
        // Height is width divided by 1.1547; for example, a width of 60 gives a height of about
        // 52.
        var cardHeight = cardWidth / 1.1547f;
        var padding = cardWidth * 0.2f;
        static float WidthOfHexCount(float hexWidth, int count)
        {
            // Each extra hex adds three quarters of a width because neighbours overlap. Four hexes
            // of width 60 span 60 * (1 + 3 * 0.75) = 195.
            return hexWidth * (1 + (count - 1) * 0.75f);
        }
        var desiredWidth = WidthOfHexCount(cardWidth, clickStates.Count);
        var availableWidth = rect.width - padding * 2;
        // Example: 8 clicks at width 60 want 60 * 6.25 = 375. A 300-wide panel with 12 padding per
        // side (padding is taken from the unscaled width) has 276 available, so scale is about
        // 0.736 and the width becomes about 44.2.
        if (desiredWidth > availableWidth)
        {
            var scale = availableWidth / desiredWidth;
            cardWidth *= scale;
            cardHeight *= scale;
        }
        var halfWidth = cardWidth * 0.5f;
        // Odd-indexed markers drop by halfHeight, which produces the zigzag. It is derived from
        // the possibly scaled width.
        var halfHeight = 0.866025f * halfWidth;
        var xOffset = 0.75f * cardWidth;
        for (var i = 0; i < clickStates.Count; i++)
        {
            Image instance;
            if (i >= mClickInstances.Count)
            {
                instance = Instantiate(ClickPrefab);
                mClickInstances.Add(instance);
            }
            else
            {
                instance = mClickInstances[i];
            }
            // Example: with width 60, padding 12 and xOffset 45, marker 2 sits at originX + 12 +
            // 30 + 90.
            var x = originX + padding + halfWidth + i * xOffset;
            var y = originY - padding - halfHeight - (i % 2) * halfHeight;
            instance.enabled = true;
            instance.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cardHeight);
            instance.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cardWidth);
            instance.rectTransform.localPosition = new Vector3(x, y, 0);
            // With worldPositionStays set to false, the localPosition assigned above is kept
            // relative to this panel after reparenting.
            instance.transform.SetParent(transform, false);
            // Used and Lost share the faded look at 25% alpha, while Normal and Added are fully
            // opaque.
            switch (clickStates[i])
            {
                case ClickVisualState.Used:
                case ClickVisualState.Lost:
                    instance.color = new Color(1, 1, 1, 0.25f);
                    break;
                case ClickVisualState.Normal:
                case ClickVisualState.Added:
                    instance.color = new Color(1, 1, 1, 1);
                    break;
            }
        }
        // Pooled images beyond the requested count are disabled so later calls can enable and
        // reuse them.
        for (var i = clickStates.Count; i < mClickInstances.Count; i++)
        {
            mClickInstances[i].enabled = false;
        }
    }
    public void SetAiProgress(ConcurrentDictionary<int, float> percents)
    {
        var percent = 0f;
        // With no entries the bar stays empty; LINQ Average would throw on an empty sequence.
        if (percents.Count > 0)
        {
            percent = percents.Values.Average();
        }
        // anchorMax.x is the fill fraction of the parent, so an average of 0.5 stretches the fill
        // across half of the parent's width.
        AiProgressFill.GetComponent<RectTransform>().anchorMax = new Vector2(percent, 1f);
    }
}
