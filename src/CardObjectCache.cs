/*
 * Keeps one CardObject per card instance id. Each object is created from the prefab the first time
 * its card is requested, with the card's small image on the front. The back is the flip image for
 * dual-faced cards and the side's card back otherwise. The current view side is remembered so new
 * objects start in it, and SetViewSide pushes a change to every cached object. UpdateIds re-keys
 * entries when instance ids change.
 */
using System.Collections.Generic;
using Netrunner.Client;
using UnityEngine;

// This class owns a collection of CardObjects.
public class CardObjectCache
{
    private GameObject mCardPrefab;

    private Dictionary<int, CardObject> mCardObjects = new Dictionary<int, CardObject>();

    private ImageCache mImageCache;

    private Camera mLayoutCamera;

    private PlayerSide mViewSide;

    public CardObjectCache(GameObject cardPrefab, ImageCache imageCache, Camera layoutCamera)
    {
        mCardPrefab = cardPrefab;
        mImageCache = imageCache;
        mLayoutCamera = layoutCamera;
    }

    public CardObject GetOrCreateCardObject(ClientCardInstance ci)
    {
        if (!mCardObjects.ContainsKey(ci.InstanceId))
        {
            // Dual-faced cards show their other face where other cards show the generic back of
            // their side.
            var cardback = ci.Info.IsDualFaced ? mImageCache.GetSmallCardImageFlip(ci.Info) : mImageCache.GetSmallCardBackForSide(ci.Info.Side);
            var co = Object.Instantiate(mCardPrefab).GetComponent<CardObject>();
            co.Initialize(ci, mImageCache.GetSmallCardImage(ci.Info), cardback);
            co.SetViewSide(mViewSide);
            mCardObjects[ci.InstanceId] = co;
            return co;
        }

        return mCardObjects[ci.InstanceId];
    }

    public bool TryGetCardObject(int instanceId, out CardObject cardObject)
    {
        return mCardObjects.TryGetValue(instanceId, out cardObject);
    }

    public CardObject GetCardObjectOrNull(int instanceId)
    {
        mCardObjects.TryGetValue(instanceId, out var co);
        return co;
    }

    public CardObject GetCardObject(ClientCardInstance cci)
    {
        // Indexer lookup: throws KeyNotFoundException if no object was created for this instance.
        return mCardObjects[cci.InstanceId];
    }

    public void SetViewSide(PlayerSide newViewSide)
    {
        mViewSide = newViewSide;
        foreach (var co in mCardObjects.Values)
        {
            co.SetViewSide(newViewSide);
        }
    }

    /// <summary>
    /// A live view of the dictionary, so it reflects later additions and removals.
    /// </summary>
    public Dictionary<int, CardObject>.ValueCollection GetAllCards()
    {
        return mCardObjects.Values;
    }

    public CardObject CreateCardObjectFromSide(PlayerSide side)
    {
        var co = Object.Instantiate(mCardPrefab).GetComponent<CardObject>();
        // The object is not stored in the dictionary, so later SetViewSide and UpdateIds calls
        // never reach it.
        co.Initialize(null, mImageCache.GetSmallCardBackForSide(side), mImageCache.GetSmallCardBackForSide(side));
        co.SetViewSide(mViewSide);
        return co;
    }

    public void UpdateIds(Dictionary<int, int> idChanges)
    {
        foreach (var oldNew in idChanges)
        {
            // Old ids with no cached object are skipped.
            if (mCardObjects.TryGetValue(oldNew.Key, out var cardObject))
            {
                mCardObjects.Remove(oldNew.Key);
                // Add throws if the new id is still a key, so a change whose target is another
                // entry's old id needs that entry moved first.
                mCardObjects.Add(oldNew.Value, cardObject);
            }
        }
    }
}
