using System.Collections.Generic;
using System.Linq;
using Netrunner.Client;
using UnityEngine;

/// <summary>
/// A player's hand, laid out as an arc along the bottom (own hand) or top (opponent's hand) edge of
/// the layout camera's view. The own hand zooms the hovered card and lets a draggable card be pulled
/// out; the board then borrows it and returns it when the drop does nothing.
/// </summary>
public class CardFan : MonoBehaviour
{
    [SerializeField] private HandCardObject mHandCardPrefab;
    [SerializeField] private Camera mCamera;
    [SerializeField] private bool mIsLocalPlayer;
    [SerializeField] private float mCardScale = 1.2f;
    [SerializeField] private float mZoomedScale = 2f;
    [SerializeField] private float mEdgeOffset = 0.4f;
    [SerializeField] private float mZoomRise = 1.4f;
    [SerializeField] private float mRadius = 12f;
    [SerializeField] private float mDegreesPerCard = 4f;
    [SerializeField] private float mMaxSpreadDegrees = 40f;

    /// <summary>
    /// Pointer travel in pixels, from the press on a draggable card, that starts a drag.
    /// </summary>
    const float kDragDistance = 15f;

    /// <summary>
    /// The owner of the cards shown. The own hand shows what its owner may see; the opponent's hand
    /// shows only what the viewer, the other side, may see.
    /// </summary>
    public PlayerSide Side { get; set; }
    public HandCardObject HoveredCard { get; private set; }
    public HandCardObject DraggedCard { get; private set; }

    /// <summary>
    /// In fan order; a null entry is a slot kept free for a card still in its draw animation.
    /// </summary>
    private List<HandCardObject> mSlots = new List<HandCardObject>();
    private HashSet<int> mInteractableIds = new HashSet<int>();
    private ImageCache mImageCache;

    private HandCardObject mPressedCard;
    private Vector3 mPressPosition;

    PlayerSide GetViewer()
    {
        return mIsLocalPlayer ? Side : Side.GetOpponent();
    }

    void SetFace(HandCardObject handCard)
    {
        var card = handCard.CardInstance;
        bool faceUp = card.ShouldShowCardToPlayer(GetViewer());
        handCard.GetComponent<MeshRenderer>().material.mainTexture = faceUp
            ? mImageCache.GetCardImageOrNull(card.Info)
            : mImageCache.GetCardBackForSide(Side);
        handCard.name = faceUp ? $"Hand: {card.Info.Title}({card.InstanceId})" : "Hand: CardBack";
    }

    /// <summary>
    /// Cards that are no longer listed are destroyed, new ones are spawned, and kept ones take the
    /// new card instance. Free slots for cards in their draw animation stay at the end.
    /// </summary>
    public void SetCards(List<ClientCardInstance> cards, ImageCache imageCache)
    {
        mImageCache = imageCache;
        var ids = new HashSet<int>(cards.Select(c => c.InstanceId));
        // Free slots are counted by reference: a destroyed card also compares equal to null.
        int reservedSlots = mSlots.Count(h => h is null);
        foreach (var handCard in mSlots.Where(h => h != null && !ids.Contains(h.CardInstance.InstanceId)))
        {
            Destroy(handCard.gameObject);
        }

        var kept = mSlots.Where(h => h != null && ids.Contains(h.CardInstance.InstanceId))
            .ToDictionary(h => h.CardInstance.InstanceId);

        mSlots = new List<HandCardObject>();
        foreach (var card in cards)
        {
            if (kept.TryGetValue(card.InstanceId, out var handCard))
            {
                handCard.CardInstance = card;
                SetFace(handCard);
            }
            else
            {
                handCard = SpawnCard(card, imageCache);
            }
            mSlots.Add(handCard);
        }
        mSlots.AddRange(Enumerable.Repeat<HandCardObject>(null, reservedSlots));

        if (HoveredCard != null && !mSlots.Contains(HoveredCard))
            HoveredCard = null;
        if (DraggedCard != null && !mSlots.Contains(DraggedCard))
            DraggedCard = null;
        if (mPressedCard != null && !mSlots.Contains(mPressedCard))
            mPressedCard = null;
    }

    /// <summary>
    /// The new card belongs to no slot until FillReservedSlot puts it in one.
    /// </summary>
    public HandCardObject SpawnCard(ClientCardInstance card, ImageCache imageCache)
    {
        mImageCache = imageCache;
        var handCard = Instantiate(mHandCardPrefab);
        handCard.transform.SetParent(transform, false);
        handCard.CardInstance = card;
        handCard.HomeScale = mCardScale;
        handCard.transform.localScale = Vector3.one * mCardScale;
        SetFace(handCard);
        return handCard;
    }

    public void ReserveSlot()
    {
        mSlots.Add(null);
    }

    /// <summary>
    /// The card glides from where its animation left it to its slot.
    /// </summary>
    public void FillReservedSlot(HandCardObject card)
    {
        int index = mSlots.FindIndex(h => h is null);
        if (index >= 0)
            mSlots[index] = card;
        else
            mSlots.Add(card);
        PlaceCards();
        card.StartReturn();
    }

    public void Borrow(HandCardObject card)
    {
        card.StartBorrow();
    }

    public void Return(HandCardObject card)
    {
        card.StartTileCrossfadeAndReturn();
    }

    /// <summary>
    /// With updateNow the highlights change at once; otherwise on the next ManualUpdate.
    /// </summary>
    public void SetInteractableCards(List<ClientCardInstance> cards, bool updateNow)
    {
        mInteractableIds = cards == null ? new HashSet<int>() : new HashSet<int>(cards.Select(c => c.InstanceId));
        if (updateNow)
            ApplyInteractableCards();
    }

    void ApplyInteractableCards()
    {
        foreach (var handCard in mSlots.Where(h => h != null))
        {
            handCard.Draggable = mInteractableIds.Contains(handCard.CardInstance.InstanceId);
            handCard.EnableActionHighlight(handCard.Draggable);
        }
    }

    public void SetSelectedIds(List<int> ids)
    {
        foreach (var handCard in mSlots.Where(h => h != null))
        {
            handCard.SetIsSelected(ids.Contains(handCard.CardInstance.InstanceId));
        }
    }

    /// <summary>
    /// Sets each slot's home on the arc. Cards are spaced evenly up to the maximum spread, later
    /// cards nearer the camera so they overlap the earlier ones.
    /// </summary>
    void PlaceCards()
    {
        Vector3 cameraPosition = mCamera.transform.position;
        float direction = mIsLocalPlayer ? 1f : -1f;
        float edgeY = cameraPosition.y - direction * (mCamera.orthographicSize - mEdgeOffset);

        int count = mSlots.Count;
        float step = count > 1 ? Mathf.Min(mDegreesPerCard, mMaxSpreadDegrees / (count - 1)) : 0f;
        for (int i = 0; i < count; i++)
        {
            var handCard = mSlots[i];
            if (handCard == null)
                continue;

            float angle = (i - (count - 1) / 2f) * step;
            float radians = angle * Mathf.Deg2Rad;
            handCard.CircleAngle = angle;
            handCard.HomePosition = new Vector3(
                cameraPosition.x + Mathf.Sin(radians) * mRadius,
                edgeY + direction * (Mathf.Cos(radians) - 1f) * mRadius,
                -0.5f - 0.01f * i);
            handCard.HomeRotation = Quaternion.Euler(0f, 0f, -direction * angle);
            handCard.HomeScale = mCardScale;
            handCard.ZoomedY = edgeY + direction * mZoomRise;
            handCard.ZoomedScale = mZoomedScale;
        }
    }

    bool ContainsPoint(HandCardObject handCard, Vector3 point)
    {
        // Card faces are 1 by 1.2 at scale 1, like the board cards.
        Vector3 position = handCard.transform.position;
        float scale = handCard.transform.localScale.x;
        return Mathf.Abs(point.x - position.x) <= 0.5f * scale && Mathf.Abs(point.y - position.y) <= 0.6f * scale;
    }

    /// <summary>
    /// Only the own hand reacts to the pointer. The hovered card keeps the hover while the pointer
    /// stays on it, even where it overlaps a neighbour; otherwise the nearest card under the pointer
    /// takes it.
    /// </summary>
    void UpdatePointer()
    {
        var resting = mSlots.Where(h => h != null && h.State == HandCardState.InHand).ToList();
        if (!mIsLocalPlayer)
        {
            HoveredCard = null;
            return;
        }

        Vector3 pointer = mCamera.ScreenToWorldPoint(Input.mousePosition);
        if (HoveredCard == null || !resting.Contains(HoveredCard) || !ContainsPoint(HoveredCard, pointer))
        {
            HoveredCard = resting.LastOrDefault(h => ContainsPoint(h, pointer));
        }

        if (Input.GetMouseButtonDown(0) && HoveredCard != null && HoveredCard.Draggable)
        {
            mPressedCard = HoveredCard;
            mPressPosition = Input.mousePosition;
        }

        if (mPressedCard != null && DraggedCard == null && (Input.mousePosition - mPressPosition).magnitude > kDragDistance)
        {
            DraggedCard = mPressedCard;
        }

        if (Input.GetMouseButtonUp(0))
        {
            mPressedCard = null;
            DraggedCard = null;
        }
    }

    public void ManualUpdate(float deltaTime)
    {
        PlaceCards();
        ApplyInteractableCards();
        UpdatePointer();

        foreach (var handCard in mSlots.Where(h => h != null))
        {
            handCard.Hovered = handCard == HoveredCard && DraggedCard == null;
            handCard.ManualUpdate(deltaTime);
        }
    }
}
