/*
 * Animates one hand card through a small state machine: resting with a hover zoom in hand,
 * shrinking into a tile, growing back from a tile, and easing back to its home pose. The owner
 * sets the home and zoom values and the durations, calls the Start methods to change state, and
 * advances motion by calling ManualUpdate with a frame delta. Update separately shows a cost badge
 * whenever the instance's cost differs from its printed cost. The remaining methods toggle
 * highlight and frame objects.
 */
using UnityEngine;

public class HandCardObject : MonoBehaviour
{
    [SerializeField]
    GameObject mActionHighlight;
    [SerializeField]
    GameObject mTargetHighlight;
    [SerializeField]
    GameObject mSelectedFrame;
    [SerializeField]
    GameObject mVisibleToOtherPlayerIcon;
    [SerializeField]
    GameObject mOverrideCostFrame;
    [SerializeField]
    TMPro.TextMeshPro mOverrideCostText;

    /// <summary>
    /// Home pose the card rests in and returns to; HomeScale is applied uniformly to all three
    /// axes.
    /// </summary>
    public Quaternion HomeRotation;
    public Vector3 HomePosition;
    public float HomeScale;
    public float ZoomedY;
    public float ZoomedScale;
    public Netrunner.Client.ClientCardInstance CardInstance;
    public bool Draggable = false;
    /// <summary>
    /// Seconds of hover, clamped to the range 0 to 0.25; it rises while Hovered is set and falls
    /// otherwise.
    /// </summary>
    public float HoverTime;
    public float CrossFadeTime;
    public Vector3 ReturnStartPos;
    public Quaternion ReturnStartRot;
    public float ReturnStartScale;
    public float ReturnTime;
    public float BorrowStartScale;

    public float StartingCircleAngle = 0f;
    public float CircleAngle = 0f;

    public float TileToCardInterpolationTime;
    public float CardToTileInterpolationTime;
    public float ReturnInterpolationTime;
    public HandCardState State { get; private set; } = HandCardState.InHand;

    public bool Hovered;

    public void StartTileCrossfadeAndReturn()
    {
        gameObject.SetActive(true);
        // Starts the grow-from-tile animation; when it finishes, ManualUpdate switches to
        // Returning by itself.
        State = HandCardState.TileToCard;
        CrossFadeTime = 0;
    }

    public void StartReturn()
    {
        State = HandCardState.Returning;
        // The current transform is captured so the return blend starts from wherever the card is
        // now.
        ReturnStartPos = transform.position;
        ReturnStartRot = transform.rotation;
        ReturnStartScale = transform.localScale.x;
        ReturnTime = 0f;
    }

    public void StartBorrow()
    {
        // ManualUpdate has no branch for Borrowed, so the card keeps its pose; the scale recorded
        // here is where the CardToTile shrink starts.
        State = HandCardState.Borrowed;
        CrossFadeTime = 0;
        BorrowStartScale = HomeScale;
    }

    /// <summary>
    /// Runs every frame separately from ManualUpdate, so the cost badge follows CreditCost changes
    /// in any state.
    /// </summary>
    public void Update()
    {
        // First priority: has our cost been overridden?
        if (CardInstance != null && CardInstance.Info.Cost != CardInstance.CreditCost)
        {
            mOverrideCostFrame.SetActive(true);
            mOverrideCostText.text = CardInstance.CreditCost.ToString();
        }
        else
        {
            mOverrideCostFrame.SetActive(false);
        }
    }

    public void ManualUpdate(float deltaTime)
    {
        if (State == HandCardState.InHand)
        {
            // HoverTime changes by one second per second, so a full zoom in or out takes 0.25
            // seconds; at HoverTime 0.125 the blend is EaseOutCubic(0.5).
            HoverTime += deltaTime * (Hovered ? 1f : -1f);
            HoverTime = Mathf.Clamp(HoverTime, 0f, 0.25f);
            float zoomLerp = HoverTime / 0.25f;
            zoomLerp = Mathf.Clamp01(zoomLerp);
            zoomLerp = Interpolation.EaseOutCubic(zoomLerp);
            Vector3 pos = HomePosition;
            // The zoomed pose keeps the home x, moves to ZoomedY and z -1, and straightens the
            // rotation to identity.
            pos.y = ZoomedY;
            pos.z = -1f;
            transform.position = Vector3.Lerp(HomePosition, pos, zoomLerp);
            transform.rotation = Quaternion.Lerp(HomeRotation, Quaternion.identity, zoomLerp);
            transform.localScale = Vector3.one * HomeScale * Mathf.Lerp(1f, ZoomedScale, zoomLerp);
        }
        else if (State == HandCardState.CardToTile)
        {
            CrossFadeTime += deltaTime;
            float ratio = CrossFadeTime / CardToTileInterpolationTime;
            ratio = Mathf.Clamp01(ratio);
            ratio = Interpolation.EaseOutCubic(ratio);
            transform.localScale = Vector3.one * Mathf.Lerp(BorrowStartScale, 0.5f, ratio);
            // Once past the duration the card deactivates itself and the method returns, leaving
            // State as CardToTile.
            if (CrossFadeTime > CardToTileInterpolationTime)
            {
                gameObject.SetActive(false);
                return;
            }
        }
        else if (State == HandCardState.TileToCard)
        {
            CrossFadeTime += deltaTime;
            // When the duration is reached the state switches to Returning and the current
            // transform is captured as the start of the return.
            if (CrossFadeTime >= TileToCardInterpolationTime)
            {
                StartReturn();
            }
            float ratio = CrossFadeTime / TileToCardInterpolationTime;
            ratio = Mathf.Clamp01(ratio);
            ratio = Interpolation.EaseOutCubic(ratio);
            transform.localScale = Vector3.one * Mathf.Lerp(0.5f, HomeScale, ratio);
        }
        else if (State == HandCardState.Returning)
        {
            ReturnTime += deltaTime;
            float ratio = ReturnTime / ReturnInterpolationTime;
            float smooth = Interpolation.EaseOutCubic(Mathf.Clamp01(ratio));
            transform.position = Vector3.Lerp(ReturnStartPos, HomePosition, smooth);
            transform.rotation = Quaternion.Lerp(ReturnStartRot, HomeRotation, smooth);
            transform.localScale = Vector3.one * Mathf.Lerp(ReturnStartScale, HomeScale, smooth);
            // The unclamped ratio is tested, so the card goes back to InHand on the first frame at
            // or past ReturnInterpolationTime, with HoverTime reset so it starts unzoomed.
            if (ratio >= 1f)
            {
                State = HandCardState.InHand;
                HoverTime = 0f;
            }
        }
    }

    public void SetIsSelected(bool selected)
    {
        mSelectedFrame.SetActive(selected);
    }

    public void EnableActionHighlight(bool enable)
    {
        mActionHighlight.SetActive(enable);
    }

    public void EnableTargetHighlight(bool enable)
    {
        mTargetHighlight.SetActive(enable);
    }

    public void EnableVisibleToOtherPlayerIcon(bool enable)
    {
        mVisibleToOtherPlayerIcon.SetActive(enable);
    }
}
