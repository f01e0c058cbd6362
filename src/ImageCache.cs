/*
 * Holds card textures loaded from Unity Resources, keyed by card id string, in separate large and
 * small dictionaries, along with the card backs and a dev-card texture. LoadImagesForCards must
 * run before any getter; until then the back properties are null, and the getters without OrNull
 * index the dictionaries directly, throwing KeyNotFoundException for ids that were never loaded.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class ImageCache
{
    Dictionary<string, Texture2D> mLargeImages = new Dictionary<string, Texture2D>();
    Dictionary<string, Texture2D> mSmallImages = new Dictionary<string, Texture2D>();
    public Texture2D CorpBack { get; private set; }
    public Texture2D CorpBackSmall { get; private set; }
    public Texture2D RunnerBack { get; private set; }

    Texture2D mDevCardImage;

    /// <summary>
    /// Loads all card textures for the given cards.
    /// Small textures are loaded separately, so the same card could have both a large and a small texture.
    /// </summary>
    public void LoadImagesForCards(IReadOnlyList<CardInfo> cards)
    {
        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();

        foreach (var card in cards)
        {
            // Dictionary.Add throws on a repeated key, so each id may appear only once in the
            // input and only once across calls; a missing asset makes Resources.Load return null,
            // and that null is stored.
            mLargeImages.Add(card.IdString, Resources.Load<Texture2D>("Images/" + card.IdString));
            mSmallImages.Add(card.IdString, Resources.Load<Texture2D>("SmallImages/" + card.IdString));

            // Dual-faced cards also load their second face under the id plus "_flip", which the
            // Flip getters read.
            if (card.IsDualFaced)
            {
                mLargeImages.Add(card.IdString + "_flip", Resources.Load<Texture2D>("Images/" + card.IdString + "_flip"));
                mSmallImages.Add(card.IdString + "_flip", Resources.Load<Texture2D>("SmallImages/" + card.IdString + "_flip"));
            }
        }
        CorpBack = Resources.Load<Texture2D>("CorpBack");
        CorpBackSmall = Resources.Load<Texture2D>("CorpBackSmall");
        RunnerBack = Resources.Load<Texture2D>("RunnerBack");

        mDevCardImage = Resources.Load<Texture2D>("DevCard");

        stopwatch.Stop();
        UnityEngine.Debug.Log(string.Format("Loaded images for {0} supported cards in {1}ms", cards.Count, stopwatch.ElapsedMilliseconds));
    }

    public Texture2D GetCardBackForSide(PlayerSide side)
    {
        return side == PlayerSide.Runner ? RunnerBack : CorpBack;
    }
    public Texture2D GetSmallCardBackForSide(PlayerSide side)
    {
        // There is no small runner back, so the runner side gets the full-size RunnerBack.
        return side == PlayerSide.Runner ? RunnerBack : CorpBackSmall;
    }

    public Texture2D GetCardImageOrNull(CardInfo info)
    {
        // Returns null instead of throwing when the id has no entry.
        return mLargeImages.GetValueOrDefault(info.IdString);
    }
    public Texture2D GetCardImage(CardInfo info)
    {
        return mLargeImages[info.IdString];
    }
    public Texture2D GetSmallCardImage(CardInfo info)
    {
        // This check runs before the dictionary lookup, so ids at or above this value return the
        // single dev image even if they were never loaded.
        if (info.ID >= 420000) // Dev cards
        {
            return mDevCardImage;
        }
        return mSmallImages[info.IdString];
    }
    public Texture2D GetCardImageFlip(CardInfo info)
    {
        return mLargeImages[info.IdString + "_flip"];
    }
    public Texture2D GetSmallCardImageFlip(CardInfo info)
    {
        return mSmallImages[info.IdString + "_flip"];
    }
}
