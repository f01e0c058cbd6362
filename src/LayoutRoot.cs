/*
 * Drives the on-screen game board. It turns each ClientGameState into positioned card objects,
 * hand fans, deck placeholders and a browser, and turns mouse input into DecisionResponse objects
 * that are raised through ResponseSelected. The flow starts with Inject, which builds the card
 * object cache. Populate rebuilds the layout and queues animations, SetCurrentRequest records the
 * pending decision and fills the action and trace panels, and Update reads hover, click, drag and
 * drop each frame before DrawUI draws overlays and pooled buttons. The request, browser mode,
 * multiselection list and pending placement live in fields that all of these read and reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Client;
using Netrunner.Protocol;
using Newtonsoft.Json;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity component holding all board state for one viewer side. Every user choice leaves through
/// PublishResponse, which clears the current request before raising ResponseSelected.
/// </summary>
public class LayoutRoot : MonoBehaviour {
    /// <summary>
    /// Raised once per chosen response, after PublishResponse has cleared mDecisionRequest, closed
    /// any browser and dropped hover and drag references.
    /// </summary>
    public event Action<DecisionResponse> ResponseSelected;

    /// <summary>
    /// When false, Populate fits an orthographic camera to the layout; when true, it places a
    /// tilted perspective camera using mPerspectAngle in degrees.
    /// </summary>
    [SerializeField] private bool mUsePerspectiveCamera;
    [SerializeField] private float mPerspectAngle;

    [SerializeField] private GameObject mBreachFrame;

    /// <summary>
    /// True only on iOS and Android players. On those platforms a second tap within the
    /// double-click window also counts when it lands on the same card or object, even if the
    /// pointer moved 10 or more pixels.
    /// </summary>
    private bool Touch =>
        Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;

    [SerializeField] private GameObject mPlacementCandidatePreviewPrefab;
    [SerializeField] private Button mDynamicButtonPrefab;
    [SerializeField] private Canvas mCanvas;
    [SerializeField] private float mAnimSpeed;
    [SerializeField] private TracePanel mTracePanel;
    [SerializeField] private CardBrowser mCardBrowser;
    [SerializeField] private GameObject mAbilityTip;
    [SerializeField] private CardFan mLocalCardFan;
    [SerializeField] private CardFan mOpponentCardFan;
    /// <summary>
    /// Receives the scene camera, preview object and image cache and builds mCardObjectCache from
    /// them, passing the card prefab field. Populate, Update and DrawUI all go through this cache,
    /// so it has to exist before any game state is shown.
    /// </summary>
    public void Inject(Camera layoutCamera, GameObject cardPreview, ImageCache imageCache) {
        mLayoutCamera = layoutCamera;
        mCardPreview = cardPreview;
        mImageCache = imageCache;

        mCardObjectCache = new CardObjectCache(mCardPrefab, mImageCache, mLayoutCamera);

        mAnimationController.Inject(mLayoutCamera);
    }

    /// <summary>
    /// Hand cards now flying from the deck placeholder into the local fan. Populate leaves them out
    /// of the fan's SetCards call so they are not shown twice; the completion callback removes each
    /// one and drops it into its reserved slot.
    /// </summary>
    private List<HandCardObject> mCardsInDrawAnimation = new List<HandCardObject>();
    /// <summary>
    /// Zone each instance id was in during the previously displayed state. Populate fills it before
    /// swapping states and rewrites keys through IdChanges, so entry animations and draw animations
    /// can tell where a card came from.
    /// </summary>
    private Dictionary<int, CardInstanceZoneType> mPreviousZonePerCard = new Dictionary<int, CardInstanceZoneType>();

    /// <summary>
    /// Card that follows the cursor while the player drags it. It is set only once a drag starts
    /// for a card with an install or play action, and cleared on mouse up or by PublishResponse.
    /// </summary>
    private CardObject mDraggedCard;
    /// <summary>
    /// Fan card that was being dragged last frame. Comparing it with the fan's current DraggedCard
    /// finds the frames where a fan drag starts or ends.
    /// </summary>
    private HandCardObject mLastDraggedHandFanCard;
    /// <summary>
    /// Card that was just dropped and produced a response. When the next Populate sees its id
    /// appear in the layout, the entry animation is skipped so the card is not pulled back to its
    /// old zone, and the field is cleared.
    /// </summary>
    private CardObject mDroppedCardTileAwaitingResponse;

    /// <summary>
    /// Face-down corp backs stacked on the R&amp;D placeholder, at most 10. Populate only adds to
    /// this list, and the last entry is the topmost back, which carries the R&amp;D access icon
    /// during a breach.
    /// </summary>
    private List<CardObject> mRnDCardBacks = new List<CardObject>();
    private List<CardObject> mStackCardBacks = new List<CardObject>();

    /// <summary>
    /// Pool of dynamic canvas buttons. DrawUI resets mNextUnusedButton to 0 each frame, hands
    /// buttons out in order through GetOrCreateButton or PositionButtonFromPool, and deactivates
    /// every button from that index on.
    /// </summary>
    private List<Button> mButtons = new List<Button>();
    private int mNextUnusedButton;

    /// <summary>
    /// Drop targets created when a corp install drag begins, one per InstallCorp action for the
    /// dragged card, each pairing a preview object with its action. They are destroyed and cleared
    /// on mouse up.
    /// </summary>
    private List<InstallActionCandidateLocation> mInstallActionCandidateLocations =
        new List<InstallActionCandidateLocation>();

    /// <summary>
    /// Instance ids toggled on during a multi-card ChooseCardsRequest. Populate clears it, clicks
    /// add or remove ids, and DrawUI submits a copy of it and checks its count and constraint sums.
    /// </summary>
    private List<int> mCurrentMultiselectionChoices = new List<int>();

    /// <summary>
    /// Shapes outline and fill drawn around the server being run, together with its ice. DrawUI
    /// rebuilds both point lists every frame.
    /// </summary>
    [SerializeField] private Polyline mServerBorder;
    [SerializeField] private Polygon mServerArea;
    /// <summary>
    /// Reset at the top of every Update. mHoveredServer comes from the layout position under the
    /// cursor; mRemoteTargetHovered is only shown in the debug overlay.
    /// </summary>
    private ClientCorpServer mHoveredServer = null;
    private ClientCorpServer mRemoteTargetHovered = null;

    private CardObject mHoveredCard = null;
    private NonCardObject mHoveredObject = NonCardObject.None;

    /// <summary>
    /// Card under the pointer when the mouse button went down. Moving the pointer more than 15
    /// pixels from the press point while it is held starts a drag.
    /// </summary>
    private CardObject mPressHeldCard = null;
    private NonCardObject mClickedObject = NonCardObject.None;

    /// <summary>
    /// Screen position and time of the last press. Update uses them both for the drag threshold and
    /// for double-click detection (0.3 seconds, 10 pixels).
    /// </summary>
    private CardObject mLastClickedCard = null;
    private Vector3 mLastClickPosition;
    private float mLastClickTime = 0f;

    /// <summary>
    /// Which player's perspective is drawn. It picks the hand fans, the placeholder used for draw
    /// animations, the button placement above or below servers, and the run marker side.
    /// </summary>
    private PlayerSide mViewSide = PlayerSide.Runner;
    private ClientGameState mDisplayedGameState = null;
    private Camera mLayoutCamera;
    private GameObject mCardPreview;
    private GameObject mCardPrefab;
    private ImageCache mImageCache;
    private DecisionRequest mDecisionRequest;
    private CardObjectCache mCardObjectCache;
    /// <summary>
    /// Layout built from the current game state by Populate. It provides card positions,
    /// placeholder rects, server rects and hit testing for the cursor.
    /// </summary>
    private DisplayState mDisplayState = null;
    private AnimationController mAnimationController = new AnimationController();

    /// <summary>
    /// Loads the card prefab and instantiates the Heap, Stack, R&amp;D and Archives placeholders
    /// under this transform at unit scale. Populate later moves each one to its layout rect. The
    /// run location marker is created at root level and starts hidden.
    /// </summary>
    private void Start() {
        mCardPrefab = Resources.Load<GameObject>("CardObject");

        // Closing the browser resets the mode and repopulates, so the browsed cards go back to
        // their board positions.
        mCardBrowser.CloseButtonClicked += () => {
            mBrowserState = BrowserState.None;
            Populate(mDisplayedGameState);
        };

        var heapPrefab = Resources.Load<GameObject>("Heap");
        mHeapObj = Instantiate(heapPrefab);
        mHeapObj.transform.parent = transform;
        mHeapObj.transform.localScale = Vector3.one;

        var stackPrefab = Resources.Load<GameObject>("Stack");
        mStackObj = Instantiate(stackPrefab);
        mStackObj.transform.parent = transform;
        mStackObj.transform.localScale = Vector3.one;

        var rndPrefab = Resources.Load<GameObject>("Rnd");
        mRnDObj = Instantiate(rndPrefab);
        mRnDObj.transform.parent = transform;
        mRnDObj.transform.localScale = Vector3.one;

        var archivesPrefab = Resources.Load<GameObject>("Archives");
        mArchivesObj = Instantiate(archivesPrefab);
        mArchivesObj.transform.parent = transform;
        mArchivesObj.transform.localScale = Vector3.one;

        // The run marker is not parented to the layout, so DrawUI sets its world position and
        // scale directly.
        var runLocationPrefab = Resources.Load<GameObject>("RunLocation");
        mRunLocationObj = Instantiate(runLocationPrefab);
        mRunLocationObj.name = "RunLocation";
        mRunLocationObj.SetActive(value: false);
    }

    private GameObject mHeapObj;
    private GameObject mStackObj;
    private GameObject mRnDObj;
    private GameObject mArchivesObj;

    private GameObject mRunLocationObj;

    /// <summary>
    /// Rebuilds the whole board from gameState. It refreshes card objects and plays flip
    /// animations, builds a new DisplayState, places new cards at the zone they came from, animates
    /// draws into the local fan, fills both fans, moves cards and placeholders, stacks up to 10
    /// deck backs, fills the browser for the current mode and fits the camera. It runs again
    /// whenever the browser opens or closes, and PublishResponse calls it too.
    /// </summary>
    public void Populate(ClientGameState gameState) {
        mCanvas.gameObject.SetActive(value: true);

        // Records each card's old zone before the state is replaced; the entry and draw animations
        // further down rely on this.
        if (mDisplayedGameState != null) {
            foreach (var card in mDisplayedGameState.ClientCardMap.Values) {
                mPreviousZonePerCard[card.InstanceId] = card.Zone;
            }
        }

        var previousGameState = mDisplayedGameState;
        mDisplayedGameState = gameState;

        // Cached card objects are re-keyed to the new ids before any lookup by id in this pass.
        mCardObjectCache.UpdateIds(mDisplayedGameState.IdChanges);

        mCurrentMultiselectionChoices.Clear();

        // While an install is pending, the layout receives a placement preview for that card. A
        // pending action with no server gives ServerId -1.
        if (mDisplayedGameState.PendingActionType == PlayerActionType.InstallCorp ||
            mDisplayedGameState.PendingActionType == PlayerActionType.InstallRunner) {
            mPendingCardPlacement = new ClientSideCardPreview {
                CardId = mDisplayedGameState.PendingActionCard.InstanceId,
                ServerId = mDisplayedGameState.PendingActionServer?.ServerId ?? -1
            };
        } else {
            mPendingCardPlacement = null;
        }

        // Cards in ColdStorage get no card object. Every other card is refreshed from its new
        // instance and then deactivated; the highlight loop in Update skips cards that stay
        // inactive.
        foreach (var card in gameState.ClientCardMap.Values.Where(cci =>
                     cci.Zone != CardInstanceZoneType.ColdStorage)) {
            var cardObject = mCardObjectCache.GetOrCreateCardObject(card);
            cardObject.transform.parent = transform;
            cardObject.Refresh(card);
            if (cardObject.gameObject.activeInHierarchy) {
                cardObject.gameObject.SetActive(value: false);
            }

            // Stays true unless a flip animation starts below. In that case the animation owns the
            // rotation, otherwise UpdateFlipRotation snaps it to the card's current state.
            bool skipUpdateRotation = true;
            if (previousGameState != null) {
                if (card.Zone == CardInstanceZoneType.CorpInstalled) {
                    var previousCardInstance = previousGameState.GetCardInstanceById(card.InstanceId);

                    var isRezzed = card.CardState == CardState.Rezzed;
                    var wasRezzed = previousCardInstance.CardState == CardState.Rezzed;

                    // Only a change of rez state between the two states animates an installed corp
                    // card. A card that stays rezzed or stays unrezzed just snaps.
                    if (isRezzed && !wasRezzed) {
                        mAnimationController.PlayCardFlip(cardObject, CardState.Unrezzed, CardState.Rezzed);
                        skipUpdateRotation = false;
                    } else if (!isRezzed && wasRezzed) {
                        mAnimationController.PlayCardFlip(cardObject, CardState.Rezzed, CardState.Unrezzed);
                        skipUpdateRotation = false;
                    }
                } else if (card.Info.Type == CardType.Identity) {
                    var previousCardInstance = previousGameState.GetCardInstanceById(card.InstanceId);

                    var isFlippedNow = card.Flipped;
                    var wasFlippedBefore = previousCardInstance.Flipped;

                    if (isFlippedNow && !wasFlippedBefore) {
                        mAnimationController.PlayCardFlip(cardObject, CardState.FaceUp, CardState.FaceDown);
                        skipUpdateRotation = false;
                    } else if (!isFlippedNow && wasFlippedBefore) {
                        mAnimationController.PlayCardFlip(cardObject, CardState.FaceDown, CardState.FaceUp);
                        skipUpdateRotation = false;
                    }
                }
            }

            if (skipUpdateRotation) {
                cardObject.UpdateFlipRotation();
            }
        }

        // The previous DisplayState is kept so the code below can find ids that were not laid out
        // before.
        var previousDisplayState = mDisplayState;
        mDisplayState = new DisplayState(mDisplayedGameState, mViewSide, mPendingCardPlacement, mCardObjectCache);

        // Entries recorded under an old id move to its replacement id, so a card renamed this
        // update still finds its previous zone.
        foreach (var change in mDisplayedGameState.IdChanges) {
            if (mPreviousZonePerCard.TryGetValue(change.Key, out var zoneType)) {
                mPreviousZonePerCard.Remove(change.Key);
                mPreviousZonePerCard[change.Value] = zoneType;
            }
        }

        // Only ids that are new to the layout are considered. On the very first Populate there is
        // no previous layout, so nothing gets an entry position.
        foreach (var id in mDisplayState.CardPositions.Keys) {
            if (previousDisplayState != null && !previousDisplayState.CardPositions.ContainsKey(id)) {
                bool skipAnimation = false;
                // A new id that is just the final id of a card already laid out is treated as the
                // same card and does not jump.
                foreach (int oldCid in previousDisplayState.CardPositions.Keys) {
                    if (mDisplayedGameState.GetFinalCardInstanceId(oldCid) == id) {
                        skipAnimation = true;
                        break;
                    }
                }

                // The card the player just dropped is already where it was released, so its entry
                // jump is skipped and the pending marker is consumed.
                if (mDroppedCardTileAwaitingResponse?.CardInstance?.InstanceId == id) {
                    mDroppedCardTileAwaitingResponse = null;
                    skipAnimation = true;
                }

                if (!skipAnimation) {
                    var cardObject = mCardObjectCache.GetCardObjectOrNull(id);
                    var cardInstance = cardObject.CardInstance;
                    // A card whose previous zone was R&D, HQ, Stack or Grip is moved to that
                    // zone's point before MoveCardsToDisplayState runs further down. HQ uses the
                    // corp identity card's position. Any other previous zone gives Vector3.zero.
                    if (mPreviousZonePerCard.TryGetValue(cardInstance.InstanceId, out var zoneType)) {
                        var animationStart = Vector3.zero;

                        if (zoneType == CardInstanceZoneType.RnD) {
                            var placeholderRect = mDisplayState.GetPlaceholderRnDRect();
                            animationStart = placeholderRect.center;
                        } else if (zoneType == CardInstanceZoneType.HQ) {
                            animationStart = mDisplayState.CardPositions[mDisplayedGameState.CorpId.InstanceId];
                        } else if (zoneType == CardInstanceZoneType.Stack) {
                            var placeholderRect = mDisplayState.GetPlaceholderStackRect();
                            animationStart = placeholderRect.center;
                        } else if (zoneType == CardInstanceZoneType.Grip) {
                            var placeholderRect = mDisplayState.GetPlaceholderStackRect();
                            animationStart = placeholderRect.center;
                        }

                        cardObject.transform.localPosition = animationStart;
                    }
                }
            }
        }

        // When viewing as Corporation this list is HQ hand plus set-aside cards from CorpSearched;
        // otherwise it is Grip plus set-aside cards from RunnerSearched. It feeds the local fan.
        var opponentCardsToShow = mViewSide == PlayerSide.Corporation
            ? mDisplayedGameState.HQHand.Concat(gameState.CorpSearched.Where(ci => ci.Zone == CardInstanceZoneType.SetAside)).ToList()
            : mDisplayedGameState.Grip.Concat(gameState.RunnerSearched.Where(ci => ci.Zone == CardInstanceZoneType.SetAside)).ToList();

        mLocalCardFan.Side = mViewSide;
        mOpponentCardFan.Side = mViewSide.GetOpponent();

        // A card whose previous zone was the viewer's own deck (Stack for Runner, R&D for Corp) is
        // spawned at that deck's placeholder at z -1, in front of the board, and animated into a
        // reserved slot in the local fan.
        foreach (var card in opponentCardsToShow) {
            if (mPreviousZonePerCard.TryGetValue(card.InstanceId, out var zone) &&
                zone == (mViewSide == PlayerSide.Runner ? CardInstanceZoneType.Stack : CardInstanceZoneType.RnD)) {
                var cardHan = mLocalCardFan.SpawnCard(card, mImageCache);

                var animationSource = mViewSide == PlayerSide.Runner
                    ? mDisplayState.GetPlaceholderStackRect().center
                    : mDisplayState.GetPlaceholderRnDRect().center;
                Vector3 animationStart = animationSource;
                animationStart.z = -1;

                cardHan.transform.position = animationStart;
                mCardsInDrawAnimation.Add(cardHan);
                // On completion the card leaves the in-flight list and fills the slot reserved
                // just below. The reservation happens synchronously in this pass, so the callback
                // always finds a slot waiting.
                mAnimationController.PlayPresentCard(cardHan, hc => {
                    mCardsInDrawAnimation.Remove(hc);
                    mLocalCardFan.FillReservedSlot(hc);
                });
                mLocalCardFan.ReserveSlot();
            }
        }

        // Lazily evaluated, so it reads mCardsInDrawAnimation when the Where below runs and
        // includes the cards added in the loop above.
        var skipIds = mCardsInDrawAnimation.Select(hc => hc.CardInstance.InstanceId);
        mLocalCardFan.SetCards(
            opponentCardsToShow.Where(cci => !skipIds.Contains(cci.InstanceId)).ToList(),
            mImageCache
        );

        mOpponentCardFan.SetCards(
            mViewSide == PlayerSide.Corporation ? mDisplayedGameState.Grip : mDisplayedGameState.HQHand,
            mImageCache
        );

        mAnimationController.MoveCardsToDisplayState(mDisplayState, mCardObjectCache, mDisplayedGameState);

        mHeapObj.transform.position = mDisplayState.GetPlaceholderHeapRect().center;
        mStackObj.transform.position = mDisplayState.GetPlaceholderStackRect().center;
        mRnDObj.transform.position = mDisplayState.GetPlaceholderRnDRect().center;
        mArchivesObj.transform.position = mDisplayState.GetPlaceholderArchivesRect().center;

        // Adds backs until there are as many as RnDSize, capped at 10. Backs are never removed
        // here, so the pile stays at its largest count.
        while (mRnDCardBacks.Count < mDisplayedGameState.RnDSize && mRnDCardBacks.Count < 10) {
            var cardBack = mCardObjectCache.CreateCardObjectFromSide(PlayerSide.Corporation);
            mRnDCardBacks.Add(cardBack);
        }

        // Each back is placed from the placeholder's bottom-left corner, shifted 0.01 left, 0.01
        // up and 0.01 nearer the camera per card. The k-th back (from 0) sits at (-0.5-0.01k,
        // -0.5+0.01k) with z -0.01(k+1), so later backs draw on top.
        var cardBackPlaceholderBottomLeft = mRnDObj.transform.position + new Vector3(x: -0.5f, y: -0.5f, z: 0);

        foreach (var cardBack in mRnDCardBacks) {
            cardBackPlaceholderBottomLeft.z -= 0.01f;
            cardBack.SetBottomLeftPosition(cardBackPlaceholderBottomLeft);
            cardBackPlaceholderBottomLeft.x -= 0.01f;
            cardBackPlaceholderBottomLeft.y += 0.01f;
        }

        // The Stack always shows 10 backs whatever its size; Update also hit tests these backs to
        // open the Stack browser.
        while (mStackCardBacks.Count < 10) {
            var cardBack = mCardObjectCache.CreateCardObjectFromSide(PlayerSide.Runner);
            mStackCardBacks.Add(cardBack);
        }

        var stackCardBackPlaceholderBottomLeft = mStackObj.transform.position + new Vector3(x: -0.5f, y: -0.5f, z: 0);

        foreach (var cardBack in mStackCardBacks) {
            stackCardBackPlaceholderBottomLeft.z -= 0.01f;
            cardBack.SetBottomLeftPosition(stackCardBackPlaceholderBottomLeft);
            stackCardBackPlaceholderBottomLeft.x -= 0.01f;
            stackCardBackPlaceholderBottomLeft.y += 0.01f;
        }

        var width = mDisplayState.GetWidth();
        var height = mDisplayState.GetHeight();

        // Fills the browser for the current mode. Archives leaves out the card being accessed;
        // Heap, R&D and Stack show their whole zone.
        if (mBrowserState == BrowserState.Archives) {
            var cards = mDisplayedGameState.ArchivesContents.Where(c => c != mDisplayedGameState.AccessedCard)
                .Select(cci => mCardObjectCache.GetCardObjectOrNull(cci.InstanceId)).ToList();

            mCardBrowser.SetCards(cards);
            mCardBrowser.Show(transform, width, height);
        } else if (mBrowserState == BrowserState.Heap) {
            var cards = mDisplayedGameState.Heap.Select(cci => mCardObjectCache.GetCardObject(cci)).ToList();

            mCardBrowser.SetCards(cards);
            mCardBrowser.Show(transform, width, height);
        } else if (mBrowserState == BrowserState.RnD) {
            var cards = mDisplayedGameState.RnDDeck.Select(cci => mCardObjectCache.GetCardObject(cci)).ToList();

            // OrderBy on a bool puts false first, so choosable cards come first, and the reverse
            // that follows puts them last. For deck [a,b,c] with option b: ordered [b,a,c], shown
            // [c,a,b].
            if (mDecisionRequest is ChooseCardsRequest ccr) {
                cards = cards.OrderBy(cci => !ccr.OptionIds.Contains(cci.CardInstance.InstanceId)).ToList();
            }

            mCardBrowser.SetCards(cards.AsEnumerable().Reverse().ToList());
            mCardBrowser.Show(transform, width, height);
        } else if (mBrowserState == BrowserState.Stack) {
            var cards = mDisplayedGameState.Stack.Select(cci => mCardObjectCache.GetCardObject(cci)).ToList();

            if (mDecisionRequest is ChooseCardsRequest ccr) {
                cards = cards.OrderBy(cci => !ccr.OptionIds.Contains(cci.CardInstance.InstanceId)).ToList();
            }

            mCardBrowser.SetCards(cards.AsEnumerable().Reverse().ToList());
            mCardBrowser.Show(transform, width, height);
        } else {
            mCardBrowser.Hide();
        }

        var panelWidth = 0.2f;

        // Orthographic fit. The viewport starts 20% in from the left and keeps 65% of the screen
        // width. The layout height is padded so it fills 78% of the view, and the view is widened
        // if the layout is too wide for the aspect.
        if (!mUsePerspectiveCamera) {
            mLayoutCamera.orthographic = true;

            mLayoutCamera.rect = new Rect(panelWidth, 0f, 1f - panelWidth - 0.15f, 1f);

            // Example: height 10 gives actualHeight 12.82, runnerRemovedHeight 1.92 and
            // sizeAdjustment 0.90, so the camera y is (10 - 1.92 + 0.90) / 2 ≈ 4.49.
            var extraPadding = 0.22f;
            var actualHeight = height / (1f - extraPadding);
            var runnerRemovedHeight = 0.15f * actualHeight;
            var sizeAdjustment = 0.07f * actualHeight;

            // Uses whichever constraint binds. With width 20 and actualHeight 12.82 the layout
            // ratio is 1.56, so at aspect 1.5 the display height becomes 20 / 1.5 = 13.33 and the
            // orthographic size is 6.67.
            var finalDisplayHeight = mLayoutCamera.aspect > width / actualHeight
                ? actualHeight
                : width / mLayoutCamera.aspect;

            mLayoutCamera.orthographicSize = finalDisplayHeight / 2;

            mLayoutCamera.transform.position = new Vector3(width / 2, (height - runnerRemovedHeight + sizeAdjustment) / 2, z: -10);
            mLayoutCamera.transform.rotation = Quaternion.identity;
        } else {
            mLayoutCamera.orthographic = false;

            // Perspective placement. The camera is pitched by mPerspectAngle, and its distance
            // comes from the law of sines in the triangle formed by the layout height, the lower
            // frustum ray and the view direction.
            var pivotAngle = mPerspectAngle * Mathf.Deg2Rad;
            var cameraTotalAngle = mLayoutCamera.fieldOfView * Mathf.Deg2Rad;

            var remainingHeight = mDisplayState.GetHeight();
            var angleToRea = cameraTotalAngle / 2f - pivotAngle;
            var angleToVertical = Mathf.PI / 2f - angleToRea;
            var angleToRay = Mathf.PI - cameraTotalAngle - angleToVertical;

            // Law of sines: side = height × sin(opposite angle) / sin(field-of-view angle). It
            // gives the distance from the layout edge to the camera along offsetToEdgeDirection.
            var camDistance = remainingHeight * (Mathf.Sin(angleToRay) / Mathf.Sin(cameraTotalAngle));
            var offsetToEdgeDirection = Quaternion.Euler(angleToRea * Mathf.Rad2Deg, y: 0, z: 0) * Vector3.back;
            var cameraPosition = offsetToEdgeDirection * camDistance;

            // Fixed sideways shift of 3 units in world x.
            cameraPosition += Vector3.right * 3f;

            mLayoutCamera.transform.position = cameraPosition;
            mLayoutCamera.transform.rotation = Quaternion.Euler(-mPerspectAngle, y: 0, z: 0);
        }

        // A zero-time update makes both fans lay out their new cards right away instead of waiting
        // for the next frame.
        mLocalCardFan.ManualUpdate(deltaTime: 0f);
        mOpponentCardFan.ManualUpdate(deltaTime: 0f);
    }

    /// <summary>
    /// Which zone the card browser shows. None hides it. Each change is followed by a Populate so
    /// the browser contents and card placement match.
    /// </summary>
    private enum BrowserState {
        None,
        Archives,
        Heap,
        RnD,
        Stack,
    }

    private BrowserState mBrowserState = BrowserState.None;

    /// <summary>
    /// Stores the decision the player must answer. A card choice or a batch of install actions
    /// drawn from a single hidden zone opens the browser for that zone. The method then sets up the
    /// action panel (basic click actions, pass button, jack-out choice or option list) and the
    /// trace panel, and hides whichever panel does not apply.
    /// </summary>
    public void SetCurrentRequest(DecisionRequest decisionRequest) {
        mDecisionRequest = decisionRequest;

        // The panel is found by GameObject name on every call, so the scene needs an object named
        // ActionPanel that has that component.
        var actionPanel = GameObject.Find("ActionPanel").GetComponent<ActionPanel>();

        if (mDecisionRequest is ChooseCardsRequest ccr) {
            var cards = ccr.OptionIds.Select(id => mDisplayedGameState.ClientCardMap[id]).ToList();
            // With no option ids the browser follows what was looked at: every RunnerLookedAt card
            // still in the Stack opens the Stack, otherwise every CorpLookedAt card in R&D opens
            // R&D. Empty lists open nothing.
            if (cards.Count == 0) {
                if (mDisplayedGameState.RunnerLookedAt.Any() &&
                    mDisplayedGameState.RunnerLookedAt.All(c => c.Zone == CardInstanceZoneType.Stack)) {
                    mBrowserState = BrowserState.Stack;
                    Populate(mDisplayedGameState);
                } else if (mDisplayedGameState.CorpLookedAt.Any() &&
                           mDisplayedGameState.CorpLookedAt.All(c => c.Zone == CardInstanceZoneType.RnD)) {
                    mBrowserState = BrowserState.RnD;
                    Populate(mDisplayedGameState);
                }
            } else if (cards.All(c => c.Zone == CardInstanceZoneType.Heap)) {
                mBrowserState = BrowserState.Heap;
                Populate(mDisplayedGameState);
            } else if (cards.All(c => c.Zone == CardInstanceZoneType.Stack)) {
                mBrowserState = BrowserState.Stack;
                Populate(mDisplayedGameState);
            } else if (cards.All(c => c.Zone == CardInstanceZoneType.RnD)) {
                mBrowserState = BrowserState.RnD;
                Populate(mDisplayedGameState);
            } else if (cards.All(c => c.Zone == CardInstanceZoneType.Archives)) {
                mBrowserState = BrowserState.Archives;
                Populate(mDisplayedGameState);
            }
        }

        // The browser opens only when there are at least two actions and every one is an install
        // or a pass. The install sources then decide the zone; mixed zones open nothing.
        if (mDecisionRequest is AvailableActionsRequest aar) {
            if (aar is {
                    Actions: { Count: > 1 } aaractions
                } && aaractions.All(aa => aa.Type is
                        PlayerActionType.InstallCorp or PlayerActionType.InstallRunner or PlayerActionType.PassPriority)) {
                var cardsToMaybeBrowse = aar.Actions
                    .Where(aa => aa.Type != PlayerActionType.PassPriority)
                    .Select(aa => mDisplayedGameState.ClientCardMap[aa.Card1Id])
                    .ToList();

                if (cardsToMaybeBrowse.All(c => c.Zone == CardInstanceZoneType.Heap)) {
                    mBrowserState = BrowserState.Heap;
                    Populate(mDisplayedGameState);
                } else if (cardsToMaybeBrowse.All(c => c.Zone == CardInstanceZoneType.Stack)) {
                    mBrowserState = BrowserState.Stack;
                    Populate(mDisplayedGameState);
                } else if (cardsToMaybeBrowse.All(c => c.Zone == CardInstanceZoneType.RnD)) {
                    mBrowserState = BrowserState.RnD;
                    Populate(mDisplayedGameState);
                } else if (cardsToMaybeBrowse.All(c => c.Zone == CardInstanceZoneType.Archives)) {
                    mBrowserState = BrowserState.Archives;
                    Populate(mDisplayedGameState);
                }
            }

            // Clicks
            if (mDisplayedGameState.WaitReason == WaitReason.Click) {
                // During a click wait, ShowBasicActions gets three availability flags and three
                // callbacks. The third button is labelled Purge for the Corporation and Shake Tag
                // for the Runner. Each callback looks its action up with Single, which throws
                // unless exactly one action matches.
                actionPanel.ShowBasicActions(
                    aar.Actions.Any(aa => aa.Type == PlayerActionType.ClickForCredit),
                    aar.Actions.Any(aa => aa.Type == PlayerActionType.ClickToDraw),
                    aar.Actions.Any(aa => aa.Type is PlayerActionType.Purge or PlayerActionType.ShakeTag),
                    (mDisplayedGameState.WaitPlayer == PlayerSide.Corporation) ? "Purge Virus Counters" : "Shake Tag",
                    () => {
                        PublishResponse(new AvailableActionsResponse {
                            ChosenAction = aar.Actions.Single(aa => aa.Type == PlayerActionType.ClickForCredit)
                        });
                    },
                    () => {
                        PublishResponse(new AvailableActionsResponse {
                            ChosenAction = aar.Actions.Single(aa => aa.Type == PlayerActionType.ClickToDraw)
                        });
                    },
                    () => {
                        PublishResponse(new AvailableActionsResponse {
                            ChosenAction = aar.Actions.Single(aa => aa.Type is PlayerActionType.Purge or PlayerActionType.ShakeTag)
                        });
                    }
                );
            } else {
                // SingleOrDefault gives null when there is no pass action and throws if more than
                // one matches, so at most one pass or pass-prevention action is expected.
                var passAction =
                    aar.Actions.SingleOrDefault(aa =>
                        aa.Type is PlayerActionType.PassPrevention or PlayerActionType.PassPriority);

                if (passAction != null) {
                    var passStyle = ActionPanel.PassButtonStyle.Normal;
                    var passText = mDisplayedGameState.PassInformation;
                    // Style precedence: Normal, then OnlyChoice when pass is the sole action,
                    // overridden by Warning when there is pass text, overridden by Danger when
                    // there is pass text during an ice encounter in the paid-ability state.
                    if (aar.Actions.Count == 1) {
                        passStyle = ActionPanel.PassButtonStyle.OnlyChoice;
                    }

                    if (!string.IsNullOrEmpty(passText)) {
                        passStyle = ActionPanel.PassButtonStyle.Warning;

                        if (mDisplayedGameState.EncounteredCard != null && mDisplayedGameState.EncounterState == EncounterState.EncounteredIcePaidAbility) {
                            passStyle = ActionPanel.PassButtonStyle.Danger;
                        }
                    }

                    actionPanel.ShowPassButton(
                        passStyle,
                        () => {
                            PublishResponse(new AvailableActionsResponse {
                                ChosenAction = passAction
                            });
                        },
                        passText
                    );
                }
            }
        } else if (mDecisionRequest is JackOutOrContinueDecisionRequest jojoDecisionReq) {
            actionPanel.ShowJackOutContinue(
                continueEnabled: true,
                jojoDecisionReq.CanJackOut,
                () => {
                    PublishResponse(new JackOutOrContinueDecisionResponse {
                        Choice = JackOutDecision.Continue
                    });
                },
                () => {
                    PublishResponse(new JackOutOrContinueDecisionResponse {
                        Choice = JackOutDecision.JackOut
                    });
                }
            );
        } else if (mDecisionRequest is SelectSimpleOptionRequest ssor) {
            // Only a choose-exactly-one request becomes a clickable list. Each callback captures
            // its own index copy, so clicking the second option sends ChosenIndices [1].
            if (ssor.Maximum == 1 && ssor.Minimum == 1) {
                var callbacks = new List<Action>();
                for (int i = 0; i < ssor.Options.Count; i++) {
                    int capturedIndex = i;
                    callbacks.Add(() => {
                        PublishResponse(new SelectSimpleOptionResponse {
                            ChosenIndices = new List<int>() {
                                capturedIndex
                            }
                        });
                    });
                }

                actionPanel.ShowActionList(
                    ssor.Options,
                    callbacks,
                    ssor.EnabledOptions
                );
            } else {
                actionPanel.Hide();
            }
        } else {
            actionPanel.Hide();
        }

        // The trace panel appears only for numeric requests during a trace. The corp sees base
        // strength and the runner's maximum link. The runner sees its base link and the corp
        // total, base strength plus corp boost. Both panels send the chosen boost as the numeric
        // value.
        if (mDecisionRequest is NumericDecisionRequest ndr) {
            if (mDisplayedGameState.WaitReason == WaitReason.Trace) {
                if (mDisplayedGameState.WaitPlayer == PlayerSide.Corporation) {
                    mTracePanel.ShowCorp(
                        mDisplayedGameState.TraceBaseStrength,
                        ndr.Maximum,
                        ndr.MaxRunnerLinkIfTracing,
                        (boostAmount) => {
                            PublishResponse(new NumericDecisionResponse {
                                Value = boostAmount
                            });
                        }
                    );
                } else {
                    mTracePanel.ShowRunner(
                        mDisplayedGameState.RunnerBaseLink,
                        ndr.Maximum,
                        mDisplayedGameState.TraceBaseStrength + mDisplayedGameState.TraceCorpBoost,
                        (boostAmount) => {
                            PublishResponse(new NumericDecisionResponse {
                                Value = boostAmount
                            });
                        }
                    );
                }
            } else {
                mTracePanel.Hide();
            }
        } else {
            mTracePanel.Hide();
        }
    }

    /// <summary>
    /// Takes the next pooled button, places it at pos with the given size and label, and advances
    /// mNextUnusedButton. Old listeners are removed first, because pooled buttons keep listeners
    /// from earlier frames.
    /// </summary>
    private Button PositionButtonFromPool(string text, Action action, Vector3 pos, float width, float height) {
        var button = GetOrCreateButton(mNextUnusedButton);
        button.gameObject.SetActive(value: true);
        button.transform.position = pos;
        (button.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        (button.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => {
            action();
        });
        button.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = text;
        button.interactable = true;

        mNextUnusedButton += 1;

        return button;
    }

    /// <summary>
    /// Instantiates buttons until the pool holds index, parented to the canvas without keeping
    /// world position. SetAsFirstSibling puts new buttons first among the canvas children, so they
    /// render behind existing UI.
    /// </summary>
    private UnityEngine.UI.Button GetOrCreateButton(int index) {
        while (mButtons.Count <= index) {
            var newButton = Instantiate(mDynamicButtonPrefab);
            mButtons.Add(newButton);
            newButton.transform.SetParent(mCanvas.transform, worldPositionStays: false);
            newButton.transform.SetAsFirstSibling();
        }

        return mButtons[index];
    }

    /// <summary>
    /// True when the animation controller is not playing.
    /// </summary>
    public bool IsReady() {
        return !mAnimationController.IsPlaying();
    }

    /// <summary>
    /// Shows the large preview only for cards this view side may see, using the flipped image when
    /// the instance is flipped; a null card or a hidden one hides the preview.
    /// </summary>
    private void SetCardPreview(CardObject card) {
        if (card != null && card.CardInstance != null && card.CardInstance.ShouldShowCardToPlayer(mViewSide)) {
            mCardPreview.GetComponent<Renderer>().enabled = true;
            if (card.CardInstance.Flipped) {
                mCardPreview.GetComponent<Renderer>().material.mainTexture = mImageCache.GetCardImageFlip(card.CardInfo);
            } else {
                mCardPreview.GetComponent<Renderer>().material.mainTexture = mImageCache.GetCardImage(card.CardInfo);
            }
        } else {
            mCardPreview.GetComponent<Renderer>().enabled = false;
        }
    }

    /// <summary>
    /// Also updates the card cache, which is keyed to the view side; the new side shows up on the
    /// next Populate.
    /// </summary>
    public void SetViewSide(PlayerSide newViewSide) {
        mViewSide = newViewSide;
        mCardObjectCache.SetViewSide(newViewSide);
    }

    /// <summary>
    /// Per-frame input and display loop. In order it advances animations, finds the hovered server
    /// and card, works out highlight sets, tracks hand-fan drags, starts board drags, handles
    /// presses, moves the dragged card, resolves drops, then draws UI and tooltips. Nothing runs
    /// until a state has been populated.
    /// </summary>
    private void Update() {
        if (mDisplayedGameState == null) {
            return;
        }

        // Animations run at Time.deltaTime scaled by mAnimSpeed; the fans use unscaled frame time.
        mAnimationController.ManualUpdate(Time.deltaTime * mAnimSpeed);

        mLocalCardFan.ManualUpdate(Time.deltaTime);
        mOpponentCardFan.ManualUpdate(Time.deltaTime);

        bool publishNonDecisionAction = false;

        Vector3 worldCursorPosition = mLayoutCamera.ScreenToWorldPoint(Input.mousePosition);

        // Just in case, we correct for the fact that this should be an orthographic camera
        Ray ray = mLayoutCamera.ScreenPointToRay(Input.mousePosition);
        Vector3 origin = ray.origin;
        Vector3 direction = ray.direction;
        // Intersects the cursor ray with the plane z = 0, so perspective mode also gives a board
        // point. Example: origin z -10 and direction z 1 give a distance of 10, landing on z 0.
        float distanceToZ = origin.z / -direction.z;

        Vector3 worldPos = origin + direction * distanceToZ;
        worldCursorPosition = worldPos;

        // Hover state is rebuilt from scratch every frame.
        mHoveredServer = null;
        mRemoteTargetHovered = null;
        mHoveredCard = null;
        mHoveredObject = NonCardObject.None;

        // A card hovered in the hand fan takes priority, and board hovering is not computed at
        // all.
        if (mLocalCardFan.HoveredCard == null) {
            int serverId = mDisplayState.GetServerIdAtPosition(worldCursorPosition);
            mHoveredServer = mDisplayedGameState.GetServerById(serverId);

            // Picks the nearest hit whose collider, or the collider's parent, carries a
            // CardObject. The dragged card is ignored, and while a browser is open only cards
            // shown in it count.
            var raycastResults = Physics.RaycastAll(ray);

            var shortestDistance = float.MaxValue;
            foreach (var raycastResult in raycastResults) {
                if (raycastResult.distance < shortestDistance) {
                    var cardObject = raycastResult.collider.GetComponent<CardObject>()
                                     ?? raycastResult.transform?.parent?.GetComponent<CardObject>();
                    if (cardObject != null && cardObject != mDraggedCard && cardObject.CardInstance !=
                        null) {
                        if (mBrowserState == BrowserState.None ||
                            mCardBrowser.GetCardsShown().Contains(cardObject)) {
                            if (mDraggedCard == null) {
                                shortestDistance = raycastResult.distance;
                                mHoveredCard = cardObject;
                            } else {
                                // During a drag, a card counts as hovered only if some action has
                                // the dragged card as Card1 and this card as Card2, making it a
                                // valid drop target.
                                if (mDecisionRequest is AvailableActionsRequest aar) {
                                    foreach (var action in aar.Actions) {
                                        if (action.Card1Id == mDraggedCard.CardInstance.InstanceId) {
                                            if (cardObject.CardInstance.InstanceId == action.Card2Id) {
                                                shortestDistance = raycastResult.distance;
                                                mHoveredCard = cardObject;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Highlight sets for this frame: cards with actions, cards whose actions are all
        // unsuggested, cards that can be chosen, and cards that can be targeted.
        HashSet<CardObject> actionableCards = new HashSet<CardObject>();
        HashSet<CardObject> actionableUnsuggestedCards = new HashSet<CardObject>();
        HashSet<CardObject> interactableCards = new HashSet<CardObject>();
        HashSet<CardObject> targetableCards = new HashSet<CardObject>();

        if (mDecisionRequest is AvailableActionsRequest aarReq) {
            if (mViewSide == aarReq.DecidingPlayer) {
                foreach (var action in aarReq.Actions) {
                    if (action.Card1Id != -1 && mCardObjectCache.TryGetCardObject(action.Card1Id, out var card1)) {
                        actionableCards.Add(card1);
                    }

                    if (mDraggedCard != null && action.Card1Id == mDraggedCard.CardInstance.InstanceId && action.Card2Id != -1 &&
                        mCardObjectCache.TryGetCardObject(action.Card2Id, out var card2)) {
                        targetableCards.Add(card2);
                    }
                }

                // Don't highlight cards from unsuggested line on hover
                foreach (var card in actionableCards) {
                    // A card goes to the unsuggested set only when every action it starts is
                    // unsuggested; it then gets the NonSuggestedAction highlight instead of
                    // Action.
                    if (aarReq.Actions.ToList().Where(aa => aa.Card1Id == card.CardInstance.InstanceId).All(aa => !aa.Suggested)) {
                        actionableUnsuggestedCards.Add(card);
                    }
                }

                foreach (var card in actionableUnsuggestedCards) {
                    actionableCards.Remove(card);
                }
            }
        }

        if (mDecisionRequest is ChooseCardsRequest chooseCardsReq) {
            if (mViewSide == chooseCardsReq.DecidingPlayer) {
                foreach (var cardId in chooseCardsReq.OptionIds) {
                    if (mCardObjectCache.TryGetCardObject(cardId, out var card)) {
                        interactableCards.Add(card);
                    }
                }
            }
        } else if (mDecisionRequest is ChooseNextAccessRequest cnar) {
            // During the next-access choice, known cards and, when NextHQ is offered, the corp
            // identity card get the target highlight.
            foreach (var cid in cnar.KnownCardIds) {
                if (mCardObjectCache.TryGetCardObject(cid, out var card)) {
                    targetableCards.Add(card);
                }
            }

            if (cnar.AvailableTypes.Contains(NextAccessChoiceType.NextHQ)) {
                var cardObject = mCardObjectCache.GetCardObjectOrNull(mDisplayedGameState.CorpId.InstanceId);
                targetableCards.Add(cardObject);
            }

            if (cnar.AvailableTypes.Contains(NextAccessChoiceType.NextRnD)) {
                var cardObject = mRnDCardBacks.Last();
            }
        }

        foreach (var card in mCardObjectCache.GetAllCards()) {
            if (!card.gameObject.activeInHierarchy) {
                continue;
            }

            // Action highlights are hidden for other cards while something is dragged, and the
            // dragged card itself stays highlighted.
            bool isAction = (actionableCards.Contains(card) && mDraggedCard == null) || card == mDraggedCard;
            bool isTarget = targetableCards.Contains(card) || interactableCards.Contains(card);

            card.SetHightlightEnabled(CardObject.HighlightType.Hover, card == mHoveredCard);
            card.SetHightlightEnabled(CardObject.HighlightType.Action, isAction);
            card.SetHightlightEnabled(CardObject.HighlightType.NonSuggestedAction, actionableUnsuggestedCards.Contains(card));
            card.SetHightlightEnabled(CardObject.HighlightType.Target, isTarget);
        }

        // Fan cards are interactable when they start an install or play action. For a card choice,
        // only option ids from either hand count, and the fan updates at once.
        if (mDecisionRequest is AvailableActionsRequest availableActionsReq) {
            var cardsToSkip = (mViewSide == PlayerSide.Corporation ? mDisplayedGameState.HQHand.Concat(mDisplayedGameState.CorpSearched.Where(ci => ci.Zone == CardInstanceZoneType.SetAside)) : mDisplayedGameState.Grip.Concat(mDisplayedGameState.RunnerSearched.Where(ci => ci.Zone == CardInstanceZoneType.SetAside))).ToList();

            var interactableCardsToCard = cardsToSkip.Where(cci => availableActionsReq.Actions.Any(a => a.Card1Id == cci.InstanceId && (a.Type == PlayerActionType.InstallCorp || a.Type == PlayerActionType.PlayEventOrOp || a.Type == PlayerActionType.InstallRunner))).ToList();

            mLocalCardFan.SetInteractableCards(interactableCardsToCard, updateNow: false);
        } else if (mDecisionRequest is ChooseCardsRequest chooseCardsReq2) {
            if (mViewSide == chooseCardsReq2.DecidingPlayer) {
                var interactableCardsToCard = mDisplayedGameState.HQHand.Concat(mDisplayedGameState.Grip)
                    .Where(cci => chooseCardsReq2.OptionIds.Contains(cci.InstanceId)).ToList();
                mLocalCardFan.SetInteractableCards(interactableCardsToCard, updateNow: true);
            }
        } else {
            mLocalCardFan.SetInteractableCards(null, updateNow: false);
        }

        mOpponentCardFan.SetInteractableCards(null, updateNow: false);

        mLocalCardFan.SetSelectedIds(mCurrentMultiselectionChoices);

        // Pixel distance between the pointer and the last press. More than 15 while a card is held
        // starts a drag; less than 10 counts as the same spot for double-click.
        float timeToPickup = (mLastClickPosition - Input.mousePosition).magnitude;
        bool isDragging = mDraggedCard == null && mPressHeldCard != null && mPressHeldCard.CardInstance != null && timeToPickup > 15;

        HandCardObject lastReturningHandCard = null;

        // A drag that just began in the fan: the matching board card object is activated and
        // becomes the held card, and the fan lends out its card. A drag that just ended remembers
        // the fan card so a failed drop can return it.
        if (mLastDraggedHandFanCard == null && mLocalCardFan.DraggedCard != null) {
            mPressHeldCard = mCardObjectCache.GetCardObjectOrNull(mLocalCardFan.DraggedCard.CardInstance.InstanceId);
            mPressHeldCard.gameObject.SetActive(value: true);
            isDragging = true;
            mLocalCardFan.Borrow(mLocalCardFan.DraggedCard);
        } else if (mLastDraggedHandFanCard != null && mLocalCardFan.DraggedCard == null) {
            mPressHeldCard = null;
            lastReturningHandCard = mLastDraggedHandFanCard;
        }

        mLastDraggedHandFanCard = mLocalCardFan.DraggedCard;

        // A drag becomes real only if the held card can be installed or played. Any open browser
        // closes first.
        if (isDragging) {
            if (mDecisionRequest is AvailableActionsRequest aar) {
                bool couldInstallCorp = aar.Actions.Any(a =>
                    a.Type == PlayerActionType.InstallCorp && a.Card1Id == mPressHeldCard.CardInstance.InstanceId);
                bool couldInstallRunner =  aar.Actions.Any(a =>
                    a.Type == PlayerActionType.InstallRunner && a.Card1Id == mPressHeldCard.CardInstance.InstanceId);
                bool couldPlay =  aar.Actions.Any(a =>
                    a.Type == PlayerActionType.PlayEventOrOp && a.Card1Id == mPressHeldCard.CardInstance.InstanceId);

                if (couldInstallCorp || couldInstallRunner || couldPlay) {
                    mDraggedCard = mPressHeldCard;
                    if (mBrowserState != BrowserState.None) {
                        mBrowserState = BrowserState.None;
                        Populate(mDisplayedGameState);
                    }

                    // For corp installs, one candidate marker is made per install action of this
                    // card. A server id of -1 targets the new-remote rect. ICE markers sit 0.5
                    // above the server rect's top, other cards 0.5 above its bottom, at z -0.1.
                    if (couldInstallCorp) {
                        foreach (var action in aar.Actions) {
                            if (action.Card1Id == mDraggedCard.CardInstance.InstanceId) {
                                Rect serverRect;
                                if (action.ServerId == -1) {
                                    serverRect = mDisplayState.GetNewRemoteRect();
                                } else {
                                    serverRect = mDisplayState.GetServerRect(action.ServerId);
                                }

                                Vector3 newCandidatePosition;
                                if (mDraggedCard.CardInstance.Info.Type == CardType.ICE) {
                                    newCandidatePosition = new Vector3(serverRect.center.x, serverRect.yMax + 0.5f, z: -0.1f);
                                } else {
                                    newCandidatePosition = new Vector3(serverRect.center.x, serverRect.yMin + 0.5f, z: -0.1f);
                                }

                                GameObject newCandidate = Instantiate(mPlacementCandidatePreviewPrefab);
                                newCandidate.transform.position = newCandidatePosition;
                                mInstallActionCandidateLocations.Add(new InstallActionCandidateLocation {
                                    CandidatePreview = newCandidate,
                                    Action = action
                                });
                            }
                        }
                    }
                }
            }
        }

        if (mCardBrowser.gameObject.activeInHierarchy) {
            mCardBrowser.ManualUpdate();
        }

        // Cards outside the browser are reset to identity rotation and unit scale every frame,
        // undoing any browser transform.
        foreach (var card in mCardObjectCache.GetAllCards()) {
            if (!mCardBrowser.GetCardsShown().Contains(card)) {
                card.transform.localRotation = Quaternion.identity;
                card.transform.localScale = Vector3.one;
            }
        }

        // Uses the EventSystem to find UI under the pointer. Only objects with a Button count, and
        // the last such hit wins. Hovering a button suppresses board presses and the card preview.
        GameObject butonObjectIsHovering = null;
        var eventDataCurrentPosition = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { pointerId = -1, position = Input.mousePosition };
        List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult>();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

        foreach (var result in results) {
            if (result.gameObject.GetComponent<UnityEngine.UI.Button>() != null) {
                butonObjectIsHovering = result.gameObject;
            }
        }

        bool hoveringUi = butonObjectIsHovering != null;

        // The board preview only shows when no button, drag or fan card is under the pointer.
        if (!hoveringUi && mDraggedCard == null && mLocalCardFan.HoveredCard == null) {
            SetCardPreview(mHoveredCard);
        } else {
            SetCardPreview(null);
        }

        // Clicking
        if (Input.GetMouseButtonDown(0) && !hoveringUi) {
            // A press on the board opens a browser first: on Archives or Heap cards, on any Stack
            // back, or on the R&D server when no card is hovered. Later checks override earlier
            // ones, and the Populate is deferred to the end of the frame.
            BrowserState newBrowserState = BrowserState.None;
            if (mBrowserState == BrowserState.None) {
                if (mHoveredCard != null) {
                    if (mHoveredCard.CardInstance.Zone == CardInstanceZoneType.Archives) {
                        newBrowserState = BrowserState.Archives;
                    }

                    if (mHoveredCard.CardInstance.Zone == CardInstanceZoneType.Heap) {
                        newBrowserState = BrowserState.Heap;
                    }
                }

                if (mStackCardBacks.Any(c => c.GetRect().Contains(worldCursorPosition))) {
                    newBrowserState = BrowserState.Stack;
                }

                if (mHoveredServer != null && mHoveredCard == null && mLocalCardFan.HoveredCard == null) {
                    if (mHoveredServer.ServerType == ServerType.RnD) {
                        newBrowserState = BrowserState.RnD;
                    }
                }
            }

            if (newBrowserState != BrowserState.None) {
                mBrowserState = newBrowserState;
                publishNonDecisionAction = true;
            } else if (mLocalCardFan.HoveredCard != null) {
                // Clicking an option in the fan follows the rules for board clicks below.
                int clickedId = mLocalCardFan.HoveredCard.CardInstance.InstanceId;

                if (mDecisionRequest is ChooseCardsRequest ccrReq) {
                    if (ccrReq.OptionIds.Any(id => id == clickedId)) {
                        bool allowMultiple = ccrReq.Reason == ChooseCardsRequestReason.InstallTrash || ccrReq.MaxToChoose > 1 || (ccrReq.MaxToChoose == 0 && ccrReq.OptionIds.Count > 1);
                        bool singleClickSelect = ccrReq.MaxToChoose == 1 || (ccrReq.MaxToChoose == 0 && ccrReq.OptionIds.Count == 1);
                        if (allowMultiple) {
                            if (mCurrentMultiselectionChoices.Contains(clickedId)) {
                                mCurrentMultiselectionChoices.Remove(clickedId);
                            } else {
                                mCurrentMultiselectionChoices.Add(clickedId);
                            }
                        } else if (singleClickSelect) {
                            PublishResponse(new ChooseCardsResponse {
                                ChosenCards = new List<int> {
                                    clickedId
                                }
                            });
                        } else if (ccrReq.MaxToChoose != 0 || ccrReq.OptionIds.Count != 0) {
                            Asserts.Unreachable();
                        }
                    }
                }
            } else if (mHoveredCard != null) {
                // For a choose-cards request, allowMultiple (InstallTrash, more than one allowed,
                // or a max of 0 with several options) toggles the id in the multiselection.
                // Otherwise exactly one allowed, or a max of 0 with a single option, publishes
                // that card at once. Any other combination asserts.
                int clickedId = mHoveredCard.CardInstance.InstanceId;

                if (mDecisionRequest is ChooseCardsRequest ccrReq) {
                    if (ccrReq.OptionIds.Any(id => id == clickedId)) {
                        bool allowMultiple = ccrReq.Reason == ChooseCardsRequestReason.InstallTrash || ccrReq.MaxToChoose > 1 || (ccrReq.MaxToChoose == 0 && ccrReq.OptionIds.Count > 1);
                        bool singleClickSelect = ccrReq.MaxToChoose == 1 || (ccrReq.MaxToChoose == 0 && ccrReq.OptionIds.Count == 1);
                        if (allowMultiple) {
                            if (mCurrentMultiselectionChoices.Contains(clickedId)) {
                                mCurrentMultiselectionChoices.Remove(clickedId);
                            } else {
                                mCurrentMultiselectionChoices.Add(clickedId);
                            }
                        } else if (singleClickSelect) {
                            PublishResponse(new ChooseCardsResponse {
                                ChosenCards = new List<int> {
                                    clickedId
                                }
                            });
                        } else if (ccrReq.MaxToChoose != 0 || ccrReq.OptionIds.Count != 0) {
                            Asserts.Unreachable();
                        }
                    }
                }

                // A card whose only action is advance, tag-trash, activate, rez, score or
                // select-trigger is chosen with one click; cards with several actions rely on the
                // buttons drawn by DrawUI.
                if (mDecisionRequest is AvailableActionsRequest aar) {
                    var actionForCard = aar.Actions.Where(aa => aa.Card1Id == clickedId).ToList();
                    if (actionForCard.Count == 1) {
                        switch (actionForCard[0].Type) {
                            case PlayerActionType.Advance:
                            case PlayerActionType.TagTrash:
                            case PlayerActionType.Activate:
                            case PlayerActionType.Rez:
                            case PlayerActionType.Score:
                            case PlayerActionType.SelectTrigger:
                                PublishResponse(new AvailableActionsResponse {
                                    ChosenAction = actionForCard[0]
                                });
                                break;

                            default:
                                break;
                        }
                    }
                }

                // During next access, clicking a known card picks it, and clicking the corp
                // identity picks the next HQ access.
                if (mDecisionRequest is ChooseNextAccessRequest cnar) {
                    if (cnar.KnownCardIds.Contains(clickedId)) {
                        PublishResponse(new ChooseNextAccessResponse {
                            ChoiceType = NextAccessChoiceType.KnownCard,
                            KnownCardId = clickedId
                        });
                    }

                    var corpCard = mCardObjectCache.GetCardObjectOrNull(mDisplayedGameState.CorpId.InstanceId);
                    if (mHoveredCard == corpCard) {
                        PublishResponse(new ChooseNextAccessResponse {
                            ChoiceType = NextAccessChoiceType.NextHQ
                        });
                    }
                }
            }

            // A second press within 0.3 seconds counts as a double-click when the pointer stayed
            // within 10 pixels, or on touch devices when it hits the same card or object.
            bool isDoubleClick = (Time.time - mLastClickTime) < 0.3f;
            bool sameLocation = timeToPickup < 10;
            bool doubleClickOnSameCard = isDoubleClick && (
                sameLocation
                || (Touch && mLastClickedCard == mHoveredCard)
                || (Touch && mClickedObject == mHoveredObject)
            );

            // The hovered card becomes the held card; holding it and moving past 15 pixels starts
            // a drag on a later frame.
            mPressHeldCard = mHoveredCard;
            mLastClickedCard = mHoveredCard;

            mLastClickPosition = Input.mousePosition;
            mLastClickTime = Time.time;

            if (doubleClickOnSameCard) {
                if (mHoveredCard != null) {
                    Debug.LogWarning("Double click doesn't do anything right now");
                } else if (mHoveredObject != NonCardObject.None) {
                    Debug.LogWarning("Double click doesn't do anything right now");
                }
            } else {
                if (mHoveredCard != null) {
                    mLastClickedCard = mHoveredCard;
                } else if (mHoveredObject != NonCardObject.None) {
                    mClickedObject = mHoveredObject;
                }
            }
        }

        if (mDraggedCard != null) {
            mDraggedCard.gameObject.SetActive(value: true);

            // The dragged card follows the board point at z -0.3 so it draws above the board.
            worldCursorPosition.z = -0.3f;
            mDraggedCard.transform.position = worldCursorPosition;

            // A candidate within 0.5 units of the dragged card turns red and grows to 1.4×,
            // showing the install a drop there would choose.
            foreach (var installCandidate in mInstallActionCandidateLocations) {
                float distToCandidate =
                    (installCandidate.CandidatePreview.transform.position - mDraggedCard.transform.position).magnitude;

                if (distToCandidate < 0.5f) {
                    installCandidate.CandidatePreview.GetComponent<Renderer>().material.color = Color.red;
                    installCandidate.CandidatePreview.transform.localScale = Vector3.one * 1.4f;
                } else {
                    installCandidate.CandidatePreview.GetComponent<Renderer>().material.color = Color.green;
                    installCandidate.CandidatePreview.transform.localScale = Vector3.one * 1f;
                }
            }
        }

        if (Input.GetMouseButtonUp(0)) {
            // Clear the pressheld card
            mPressHeldCard = null;
            if (mDraggedCard != null) {
                // A drop that resolves to an action publishes it and marks the card so its entry
                // is not animated. Otherwise every card is moved back to the layout, and a card
                // borrowed from the fan is hidden on the board and returned to the fan.
                var response = GetActionResponseForDroppedCard();

                if (response != null) {
                    mDroppedCardTileAwaitingResponse = mDraggedCard;
                    PublishResponse(response);
                } else {
                    mAnimationController.MoveCardsToDisplayState(mDisplayState, mCardObjectCache, mDisplayedGameState);

                    if (lastReturningHandCard != null) {
                        mCardObjectCache.GetCardObjectOrNull(lastReturningHandCard.CardInstance.InstanceId).gameObject.SetActive(value: false);
                        mLocalCardFan.Return(lastReturningHandCard);
                    }
                }

                // Candidate markers exist only for one drag and are destroyed on every drop,
                // whether or not it succeeds.
                foreach (var installCandidate in mInstallActionCandidateLocations) {
                    Destroy(installCandidate.CandidatePreview);
                }

                mInstallActionCandidateLocations.Clear();

                mDraggedCard = null;
            }
        }

        DrawUI();

        if (hoveringUi && mDraggedCard == null) {
            ShowButtonTooltip(butonObjectIsHovering);
        } else {
            mAbilityTip.SetActive(value: false);
        }

        // A browser opened this frame is laid out now, after input handling and drawing.
        if (publishNonDecisionAction) {
            Populate(mDisplayedGameState);
        }
    }

    /// <summary>
    /// Redraws per-frame overlays: card icons and flags, the preview position, run and breach
    /// markers, the run server outline, the pooled buttons for the current request and hovered
    /// card, and the next-access buttons. It then hides unused pool buttons.
    /// </summary>
    private void DrawUI() {
        foreach (var card in mCardObjectCache.GetAllCards()) {
            bool visibleToRunner = card.CardInstance.IsVisibleToPlayer(mViewSide.GetOpponent());
            bool knownToRunner = card.CardInstance.IsKnownToPlayer(mViewSide.GetOpponent());

            // The eye icon marks cards the opponent knows about without seeing them face up.
            card.EnableVisibleToOtherPlayerIcon(knownToRunner && !visibleToRunner);

            // Accessed cards show an Accessed icon, except in HQ or R&D where no icon is shown;
            // installed corp cards that can still be accessed show Unaccessed.
            if (mDisplayedGameState.AllAccessedCards.Contains(card.CardInstance)) {
                if (card.CardInstance.Zone == CardInstanceZoneType.HQ ||
                    card.CardInstance.Zone == CardInstanceZoneType.RnD) {
                    card.SetAccessIcon(CardObject.AccessIconType.None, 0);
                } else {
                    card.SetAccessIcon(CardObject.AccessIconType.Accessed, 0);
                }
            } else if (card.CardInstance.Zone == CardInstanceZoneType.CorpInstalled &&
                       mDisplayedGameState.AllAccessableCards.Contains(card.CardInstance)) {
                card.SetAccessIcon(CardObject.AccessIconType.Unaccessed, 0);
            } else {
                card.SetAccessIcon(CardObject.AccessIconType.None, 0);
            }

            card.Browsed = (card.CardInstance.Zone == CardInstanceZoneType.Archives &&
                            mBrowserState == BrowserState.Archives) ||
                           (card.CardInstance.Zone == CardInstanceZoneType.Heap &&
                            mBrowserState == BrowserState.Heap);

            card.Selected = mCurrentMultiselectionChoices.Contains(card.CardInstance.InstanceId);
            card.Refresh(card.CardInstance);
        }

        if (mHoveredCard != null) {
            var previewCamera = GameObject.Find("CardPreviewCamera").GetComponent<Camera>();

            var cameraWidth = previewCamera.orthographicSize * 2 * previewCamera.aspect;
            var cameraHeight = previewCamera.orthographicSize * 2;

            var position = mLayoutCamera.WorldToScreenPoint(mHoveredCard.transform.position);

            // Maps the hovered card's screen position into the preview camera's view, 1 unit to
            // the right. Example: view width 10 at 90% across gives x = -5 + 9 + 1 = 5; since 5.5
            // exceeds 3.5, it flips to 3 on the left. y stays 0.7 inside the top and bottom.
            var relative = position.x / Screen.width;
            var relativeHeight = position.y / Screen.height;

            var x = -cameraWidth / 2f + relative * cameraWidth + 1f;
            var y = -cameraHeight / 2f + relativeHeight * cameraHeight;

            if (x + 0.5f > cameraWidth / 2 - 0.15f * cameraWidth) {
                x = -cameraWidth / 2f + relative * cameraWidth - 1f;
            }

            y = Mathf.Clamp(y, -cameraHeight / 2 + 0.7f, cameraHeight / 2 - 0.7f);

            mCardPreview.transform.localPosition = new Vector3(x, y, z: 1);
        }

        // Without a run, the run marker, breach frame, encounter frame and access frame are all
        // cleared.
        if (mDisplayedGameState.RunState == RunState.None || mDisplayedGameState.RunServer == null) {
            mRunLocationObj.SetActive(value: false);
            mBreachFrame.SetActive(value: false);
            SetCardWithEncounterFrame(null, isSafe: false);
            SetCardWithAccessFrame(null);
        } else {
            // Chooses the ice the marker refers to. While encountering it is the encountered card.
            // While approaching, or after an encounter with ice left, it is Ice[iceRemaining-1].
            // Between ice with more than one left it is Ice[iceRemaining-2]. Example with 3
            // remaining: approaching picks Ice[2], between picks Ice[1].
            int iceRemaining = mDisplayedGameState.IceRemainingInRun;

            bool encountering = mDisplayedGameState.EncounteredCard != null;
            bool approachingIce = mDisplayedGameState.RunState == RunState.ApproachIce_Window_RezIce ||
                                  mDisplayedGameState.RunState == RunState.ApproachIce_Trigger_ApproachIce;
            bool approachingServer = mDisplayedGameState.RunState == RunState.Movement_Trigger_ApproachServer;
            bool betweenIce = mDisplayedGameState.RunState == RunState.Movement_Trigger_PassIce ||
                              mDisplayedGameState.RunState == RunState.Movement_PaidAbility1 ||
                              mDisplayedGameState.RunState == RunState.Movement_JackOut ||
                              (mDisplayedGameState.RunState == RunState.RunnerEncountersIce &&
                               mDisplayedGameState.EncounteredCard == null);
            bool postEncounter = mDisplayedGameState.RunState == RunState.Movement_PaidAbility2;
            bool isBreaching = mDisplayedGameState.RunState == RunState.Success_Breach &&
                               mDisplayedGameState.BreachServer != null;

            ClientCardInstance runningIceCard = null;
            CardObject runningIce = null;

            if (encountering) {
                runningIceCard = mDisplayedGameState.EncounteredCard;
            } else if (approachingIce || (postEncounter && iceRemaining > 0)) {
                runningIceCard = mDisplayedGameState.RunServer.Ice[iceRemaining - 1];
            } else if (betweenIce && iceRemaining > 1) {
                runningIceCard = mDisplayedGameState.RunServer.Ice[iceRemaining - 2];
            }

            if (runningIceCard != null) {
                runningIce = mCardObjectCache.GetCardObjectOrNull(runningIceCard.InstanceId);
            }

            // The encounter frame is marked safe when every subroutine is broken.
            if (encountering) {
                SetCardWithEncounterFrame(runningIce, mDisplayedGameState.BrokenSubroutines.AllTrue());
            } else {
                SetCardWithEncounterFrame(null, isSafe: false);
            }

            // The marker is a thin bar just past the server contents or the chosen ice, on the
            // Runner's side of it (below for the runner view, above for the corp view), 0.1 wider
            // than its target.
            if (runningIce == null && (approachingServer || betweenIce || postEncounter)) {
                mRunLocationObj.SetActive(value: true);

                var contentRect = mDisplayState.GetServerContentRect(mDisplayedGameState.RunServer);

                var locationYPosition = mViewSide == PlayerSide.Corporation
                    ? contentRect.yMax + 0.05f
                    : contentRect.yMin - 0.05f;
                mRunLocationObj.transform.position = new Vector3(contentRect.center.x, locationYPosition, z: 0.01f);
                mRunLocationObj.transform.localScale = new Vector3(contentRect.width + 0.1f, y: 0.1f, z: 1f);
            } else if (runningIce != null && (approachingIce || betweenIce || postEncounter)) {
                mRunLocationObj.SetActive(value: true);
                var iceRect = runningIce.GetRect();

                var locationYPosition = mViewSide == PlayerSide.Corporation
                    ? iceRect.yMax + 0.05f
                    : iceRect.yMin - 0.05f;
                mRunLocationObj.transform.position = new Vector3(iceRect.center.x, locationYPosition, z: 0.01f);
                mRunLocationObj.transform.localScale = new Vector3(iceRect.width + 0.1f, y: 0.1f, z: 1f);
            } else {
                mRunLocationObj.SetActive(value: false);
            }

            if (mDisplayedGameState.AccessedCard != null) {
                var accessCard = mCardObjectCache.GetCardObjectOrNull(mDisplayedGameState.AccessedCard.InstanceId);
                SetCardWithAccessFrame(accessCard);
            } else {
                SetCardWithAccessFrame(null);
            }

            // During a breach of HQ or R&D, the corp identity card and the top R&D back show how
            // many random accesses are left, or Accessed once none remain.
            if (isBreaching) {
                var corpCard = mCardObjectCache.GetCardObjectOrNull(mDisplayedGameState.CorpId.InstanceId);

                if (isBreaching && mDisplayedGameState.BreachServer.ServerType == ServerType.HQ) {
                    if (mDisplayedGameState.NumberOfRandomAccessesRemaining > 0) {
                        corpCard.SetAccessIcon(CardObject.AccessIconType.Unaccessed,
                            mDisplayedGameState.NumberOfRandomAccessesRemaining);
                    } else {
                        corpCard.SetAccessIcon(CardObject.AccessIconType.Accessed, 0);
                    }
                } else {
                    corpCard.SetAccessIcon(CardObject.AccessIconType.None, 0);
                }

                var rndCard = mRnDCardBacks.Last();

                if (isBreaching && mDisplayedGameState.BreachServer.ServerType == ServerType.RnD) {
                    if (mDisplayedGameState.NumberOfRandomAccessesRemaining > 0) {
                        rndCard.SetAccessIcon(CardObject.AccessIconType.Unaccessed,
                            mDisplayedGameState.NumberOfRandomAccessesRemaining);
                    } else {
                        rndCard.SetAccessIcon(CardObject.AccessIconType.Accessed, 0);
                    }
                } else {
                    rndCard.SetAccessIcon(CardObject.AccessIconType.None, 0);
                }

                // The breach frame is the server's breach area grown by 0.055 on each side.
                var breachAreaRect = mDisplayState.GetBreachArea(mDisplayedGameState.BreachServer);
                breachAreaRect = breachAreaRect.OffsetRectSides(0.055f);

                mBreachFrame.SetActive(value: true);
                mBreachFrame.transform.position = breachAreaRect.center;
                (mBreachFrame.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, breachAreaRect.height);
                (mBreachFrame.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, breachAreaRect.width);
            } else {
                mBreachFrame.SetActive(value: false);
            }
        }

        // Builds the outline of the run server's breach area and its ice column as a polygon, with
        // corners cut by offset 0.1. Point order depends on the view side, because the ice sits
        // above the area in the corp view and below it in the runner view.
        if (mDisplayedGameState.RunServer != null) {
            mServerArea.gameObject.SetActive(value: true);
            mServerBorder.gameObject.SetActive(value: true);
            var breachArea = mDisplayState.GetBreachArea(mDisplayedGameState.RunServer);

            var tlX = breachArea.xMin;
            var trX = breachArea.xMax;
            var topY = breachArea.yMax;
            var lowY = breachArea.yMin;
            var offset = 0.1f;

            List<Vector2> drawPoints = new List<Vector2>();

            if (mViewSide == PlayerSide.Corporation) {
                drawPoints.Add(new Vector2(tlX - offset, lowY));
                drawPoints.Add(new Vector2(tlX, lowY - offset));
                drawPoints.Add(new Vector2(trX, lowY - offset));
                drawPoints.Add(new Vector2(trX + offset, lowY));
            } else {
                drawPoints.Add(new Vector2(trX + offset, topY));
                drawPoints.Add(new Vector2(trX, topY + offset));
                drawPoints.Add(new Vector2(tlX, topY + offset));
                drawPoints.Add(new Vector2(tlX - offset, topY));
            }

            // With ice, the outline steps out around the combined ice rect; without ice, it closes
            // straight across the far side of the area.
            if (mDisplayedGameState.RunServer.Ice.Any()) {
                var iceRects = new List<Rect>();
                foreach (var clientCardInstance in mDisplayedGameState.RunServer.Ice) {
                    var iceRect = mCardObjectCache.GetCardObjectOrNull(clientCardInstance.InstanceId).GetRect();
                    iceRects.Add(iceRect);
                }

                var rect = UnityUtilities.GetCombinedRect(iceRects);
                var bx = rect.xMin;
                var cx = rect.xMax;
                var cy = rect.yMax;
                var ay = rect.yMin;

                if (mViewSide == PlayerSide.Corporation) {
                    drawPoints.Add(new Vector2(trX + offset, ay - offset));
                    drawPoints.Add(new Vector2(cx + offset, ay));
                    drawPoints.Add(new Vector2(cx + offset, cy + offset));
                    drawPoints.Add(new Vector2(bx - offset, cy + offset));
                    drawPoints.Add(new Vector2(bx - offset, ay));
                    drawPoints.Add(new Vector2(tlX - offset, ay - offset));
                } else {
                    drawPoints.Add(new Vector2(tlX - offset, cy + offset));
                    drawPoints.Add(new Vector2(bx - offset, cy));
                    drawPoints.Add(new Vector2(bx - offset, ay - offset));
                    drawPoints.Add(new Vector2(cx + offset, ay - offset));
                    drawPoints.Add(new Vector2(cx + offset, cy));
                    drawPoints.Add(new Vector2(trX + offset, cy + offset));
                }
            } else {
                if (mViewSide == PlayerSide.Corporation) {
                    drawPoints.Add(new Vector2(trX + offset, topY + offset));
                    drawPoints.Add(new Vector2(tlX - offset, topY + offset));
                } else {
                    drawPoints.Add(new Vector2(tlX - offset, lowY - offset));
                    drawPoints.Add(new Vector2(trX + offset, lowY - offset));
                }
            }

            mServerArea.SetPoints(drawPoints);
            mServerBorder.SetPoints(drawPoints);
        } else {
            mServerArea.gameObject.SetActive(value: false);
            mServerBorder.gameObject.SetActive(value: false);
        }

        // Resets the pool cursor, so buttons are assigned again from the first one each frame.
        mNextUnusedButton = 0;
        // Each Run action gets a button 0.2 beyond its server rect on the viewer's side, labelled
        // Run.
        if (mDecisionRequest is AvailableActionsRequest aarReq) {
            foreach (var action in aarReq.Actions) {
                if (action.Type == PlayerActionType.Run) {
                    var serverRect = mDisplayState.GetServerRect(action.ServerId);
                    var buttonPositionHeight = (mViewSide == PlayerSide.Runner)
                        ? serverRect.yMin - 0.2f
                        : serverRect.yMax + 0.2f;

                    var button = GetOrCreateButton(mNextUnusedButton);
                    button.gameObject.SetActive(value: true);
                    var pos = new Vector3(serverRect.xMin + serverRect.width * 0.5f, buttonPositionHeight, z: -0.25f);
                    button.transform.position = pos;
                    (button.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0.2f);
                    button.onClick.RemoveAllListeners();
                    button.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "Run";
                    button.interactable = true;
                    button.onClick.AddListener(() => {
                        PublishResponse(new AvailableActionsResponse {
                            ChosenAction = action
                        });
                    });

                    mNextUnusedButton += 1;
                }
            }
        } else if (mDecisionRequest is SelectServerRequest ssReq) {
            // One Select button per offered server. Its enabled state comes from EnabledOptions at
            // the same index.
            for (int index = 0; index < ssReq.OptionIds.Count; index++) {
                int serverId = ssReq.OptionIds[index];

                var serverRect = mDisplayState.GetServerRect(serverId);
                var buttonPositionHeight = (mViewSide == PlayerSide.Runner)
                    ? serverRect.yMin - 0.2f
                    : serverRect.yMax + 0.2f;
                var pos = new Vector3(serverRect.xMin + serverRect.width * 0.5f, buttonPositionHeight, z: -0.25f);
                PositionButtonFromPool(
                    "Select",
                    () => {
                        PublishResponse(new SelectServerResponse {
                            Choice = serverId
                        });
                    },
                    pos,
                    width: 1f,
                    height: 0.2f).interactable = ssReq.EnabledOptions[index];
            }
        } else if (mDecisionRequest is ChooseCardsRequest ccrReq) {
            // For InstallTrash, a Confirm Install button appears above the card being installed,
            // read from mPendingCardPlacement. It is enabled only when the selection count and
            // every constraint sum are within their limits.
            if (ccrReq.Reason == ChooseCardsRequestReason.InstallTrash) {
                var button = GetOrCreateButton(mNextUnusedButton);
                button.gameObject.SetActive(value: true);

                var cardObject = mCardObjectCache.GetCardObjectOrNull(mPendingCardPlacement.CardId);

                var cardRect = cardObject.GetRect();
                var pos = new Vector3(cardRect.xMin + cardRect.width * 0.5f, cardRect.yMax + 0.2f, cardObject.transform.position.z - 0.25f);
                button.transform.position = pos;
                (button.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0.2f);
                button.onClick.RemoveAllListeners();
                button.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "Confirm Install";

                bool totalEnough = mCurrentMultiselectionChoices.Count >= ccrReq.MinToChoose &&
                                   mCurrentMultiselectionChoices.Count <= ccrReq.MaxToChoose;
                bool meetsConstraints = true;

                // Each constraint weights the options by index, and the sum covers the selected
                // ones. Example: options [7,9,12] with weights [2,1,3] and 7 and 12 selected give
                // 5, which must lie between MinimumSum and MaximumSum.
                if (ccrReq.Constraints?.Count > 0) {
                    int[] sums = new int[ccrReq.Constraints.Count];
                    for (int i = 0; i < ccrReq.OptionIds.Count; i++) {
                        int id = ccrReq.OptionIds[i];
                        if (mCurrentMultiselectionChoices.Contains(id)) {
                            for (int j = 0; j < ccrReq.Constraints.Count; j++) {
                                sums[j] += ccrReq.Constraints[j].Weights[i];
                            }
                        }
                    }

                    for (int j = 0; j < ccrReq.Constraints.Count; j++) {
                        meetsConstraints &= sums[j] >= ccrReq.Constraints[j].MinimumSum &&
                                            sums[j] <= ccrReq.Constraints[j].MaximumSum;
                    }
                }

                button.interactable = totalEnough && meetsConstraints;
                button.onClick.AddListener(() => {
                    PublishResponse(new ChooseCardsResponse {
                        ChosenCards = new List<int>(mCurrentMultiselectionChoices)
                    });
                });

                mNextUnusedButton += 1;
            } else if (ccrReq.MaxToChoose > 1 || (ccrReq.MaxToChoose == 0 && ccrReq.OptionIds.Count > 1 || ccrReq.MinToChoose == 0)) {
                // Shows a Submit entry when more than one card may be chosen, when the max is 0
                // with several options, or whenever the minimum is 0. The same count bounds apply,
                // with no constraint check.
                bool totalEnough = mCurrentMultiselectionChoices.Count >= ccrReq.MinToChoose &&
                                   mCurrentMultiselectionChoices.Count <= ccrReq.MaxToChoose;
                bool meetsConstraints = true;

                bool submitEnabled = totalEnough && meetsConstraints;

                GameObject.Find("ActionPanel").GetComponent<ActionPanel>().ShowActionList(new List<string> {
                    "Submit"
                }, new List<Action> {
                    () => {
                        PublishResponse(new ChooseCardsResponse {
                            ChosenCards = new List<int>(mCurrentMultiselectionChoices)
                        });
                    },
                }, new List<bool> {
                    submitEnabled
                });
            }
        }

        // Card action buttons are drawn only for the hovered card.
        List<CardObject> cardsToGetButtons = new List<CardObject>();

        if (mHoveredCard != null) {
            cardsToGetButtons.Add(mHoveredCard);
        }

        foreach (var cardToGetButtons in cardsToGetButtons) {
            if (mDecisionRequest is AvailableActionsRequest selectActionRequest) {
                var actionsForCard = selectActionRequest.Actions
                    .Where(aa => aa.Card1Id == cardToGetButtons.CardInstance.InstanceId).ToList();

                // Each button-worthy action is stacked downward from just below the card's top by
                // 0.2 per index in the card's action list. Activate shows the ability text from
                // AbilityTextMap, or an unknown-ability label; other types show the enum name.
                for (var i = 0; i < actionsForCard.Count; i++) {
                    var aa = actionsForCard[i];
                    switch (actionsForCard[i].Type) {
                        case PlayerActionType.Advance:
                        case PlayerActionType.TagTrash:
                        case PlayerActionType.Activate:
                        case PlayerActionType.Rez:
                        case PlayerActionType.Score:
                        case PlayerActionType.AutoPump:
                        case PlayerActionType.AutoBreak:
                        case PlayerActionType.AutoPumpAndBreak:

                            var rect = cardToGetButtons.GetRect();
                            var pos = new Vector3(rect.xMin + rect.width * 0.5f, rect.yMax + -0.1f - (0.2f) * i,
                                cardToGetButtons.transform.position.z - 0.25f);

                            var capturedAction = actionsForCard[i];
                            var text = (actionsForCard[i].Type == PlayerActionType.Activate)
                                ? cardToGetButtons.CardInstance.AbilityTextMap.ContainsKey(aa.AbilityId)
                                    ? cardToGetButtons.CardInstance.AbilityTextMap[aa.AbilityId]
                                    : $"Unknown Ability: {aa.AbilityId}"
                                : actionsForCard[i].Type.ToString();
                            PositionButtonFromPool(text, () => {
                                PublishResponse(new AvailableActionsResponse {
                                    ChosenAction = capturedAction
                                });
                            }, pos, rect.width, height: 0.2f);
                            break;

                        default:
                            break;
                    }
                }

                // For the card being accessed, Steal, Trash and Return buttons are stacked
                // downward in action order.
                if (mDisplayedGameState.AccessedCard == cardToGetButtons.CardInstance) {
                    var rect = cardToGetButtons.GetRect();
                    var pos = new Vector3(rect.xMin + rect.width * 0.5f, rect.yMax + -0.1f,
                        cardToGetButtons.transform.position.z - 0.25f);
                    foreach (var aa in selectActionRequest.Actions) {
                        var capturedAction = aa;
                        if (aa.Type == PlayerActionType.StealAccessedCard) {
                            PositionButtonFromPool("Steal", () => {
                                PublishResponse(new AvailableActionsResponse {
                                    ChosenAction = capturedAction
                                });
                            }, pos, rect.width, height: 0.2f);
                            pos.y -= 0.2f;
                        }

                        if (aa.Type == PlayerActionType.BasicAccessTrash) {
                            PositionButtonFromPool("Trash", () => {
                                PublishResponse(new AvailableActionsResponse {
                                    ChosenAction = capturedAction
                                });
                            }, pos, rect.width, height: 0.2f);
                            pos.y -= 0.2f;
                        }

                        if (aa.Type == PlayerActionType.ReturnAccessedCard) {
                            PositionButtonFromPool("Return", () => {
                                PublishResponse(new AvailableActionsResponse {
                                    ChosenAction = capturedAction
                                });
                            }, pos, rect.width, height: 0.2f);
                            pos.y -= 0.2f;
                        }
                    }
                }
            }
        }

        // A Next HQ or Next R&D button goes just below the accessed server's contents; only one of
        // the two appears, HQ first.
        if (mDecisionRequest is ChooseNextAccessRequest cnar2) {
            if (cnar2.AvailableTypes.Contains(NextAccessChoiceType.NextHQ)) {
                var accessedServer = mDisplayedGameState.GetServerById(cnar2.AccessedServerId);
                var rect = mDisplayState.GetServerContentRect(accessedServer);
                var pos = new Vector3(rect.xMin + rect.width * 0.5f, rect.yMin - 0.15f, -0.25f);

                var width = rect.width;
                PositionButtonFromPool("Next HQ", () => {
                    PublishResponse(new ChooseNextAccessResponse {
                        ChoiceType = NextAccessChoiceType.NextHQ
                    });
                }, pos, width, height: 0.2f);
            } else if (cnar2.AvailableTypes.Contains(NextAccessChoiceType.NextRnD)) {
                var accessedServer = mDisplayedGameState.GetServerById(cnar2.AccessedServerId);
                var rect = mDisplayState.GetServerContentRect(accessedServer);
                var pos = new Vector3(rect.xMin + rect.width * 0.5f, rect.yMin - 0.15f, -0.25f);

                var width = rect.width;
                PositionButtonFromPool("Next R&D", () => {
                    PublishResponse(new ChooseNextAccessResponse {
                        ChoiceType = NextAccessChoiceType.NextRnD
                    });
                }, pos, width, height: 0.2f);
            }
        }

        // Pool buttons not handed out this frame are deactivated.
        for (int i = mNextUnusedButton; i < mButtons.Count; i++) {
            mButtons[i].gameObject.SetActive(value: false);
        }
    }

    /// <summary>
    /// Last orthographic size and text used to lay out the tooltip, so resizing happens only when
    /// either changes.
    /// </summary>
    private float mLastOrthoSizeForAblityTip;
    private string mLastAbilityTipText;

    /// <summary>
    /// Shows the tip only for hovered buttons with more than 20 characters of text. Its width is
    /// 0.45 × the orthographic size, it sits to the right of the button and flips left if it would
    /// pass ortho × 2 × aspect. Example: size 5 gives width 2.25 and offset ±1.725.
    /// </summary>
    private void ShowButtonTooltip(GameObject hoveredButtonObject) {
        mAbilityTip.SetActive(value: true);
        var text = hoveredButtonObject.GetComponentInChildren<TextMeshProUGUI>();
        if (text && text.text.Length > 20) {
            var rt = hoveredButtonObject.GetComponent<RectTransform>();

            var width = mLayoutCamera.orthographicSize * 0.45f;
            var adjustment = 0.5f + width * 0.5f + 0.1f;
            if (hoveredButtonObject.transform.position.x + adjustment + width * 0.5f >
                mLayoutCamera.orthographicSize * 2 * mLayoutCamera.aspect) {
                adjustment = -adjustment;
            }

            var x = hoveredButtonObject.transform.position.x + adjustment;
            var pos = new Vector3(x, hoveredButtonObject.transform.position.y, z: -0.5f);
            mAbilityTip.transform.position = pos;

            if (mLastOrthoSizeForAblityTip != mLayoutCamera.orthographicSize || mLastAbilityTipText != text.text) {
                mLastOrthoSizeForAblityTip = mLayoutCamera.orthographicSize;
                mLastAbilityTipText = text.text;
                var abilityTipText = mAbilityTip.transform.GetComponentInChildren<TextMeshProUGUI>();

                abilityTipText.text = text.text;

                // Font size and height scale with the orthographic size, so the tip keeps the same
                // screen size when the camera zooms.
                abilityTipText.fontSize = mLayoutCamera.orthographicSize * 0.035f;

                var rectTransform = ((RectTransform)mAbilityTip.transform);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, abilityTipText.preferredHeight +
                                                                                     mLayoutCamera.orthographicSize *
                                                                                     0.005f);
            }
        } else {
            mAbilityTip.SetActive(value: false);
        }
    }

    private CardObject mCardObjectWithEncounterFrame = null;

    /// <summary>
    /// Keeps one card with an encounter frame: changing the card hides the old frame, and the
    /// current card's frame is shown again on every call so isSafe stays current.
    /// </summary>
    private void SetCardWithEncounterFrame(CardObject card, bool isSafe) {
        if (mCardObjectWithEncounterFrame != card) {
            if (mCardObjectWithEncounterFrame != null) {
                mCardObjectWithEncounterFrame.HideEncounterFrame();
            }

            mCardObjectWithEncounterFrame = card;
        }

        if (mCardObjectWithEncounterFrame != null) {
            card.ShowEncounterFrame(isSafe);
        }
    }

    private CardObject mCardObjectWithAccessFrame = null;

    /// <summary>
    /// Same single-owner pattern for the access frame.
    /// </summary>
    private void SetCardWithAccessFrame(CardObject card) {
        if (mCardObjectWithAccessFrame != card) {
            if (mCardObjectWithAccessFrame != null) {
                mCardObjectWithAccessFrame.HideAccessFrame();
            }

            mCardObjectWithAccessFrame = card;
        }

        if (mCardObjectWithAccessFrame != null) {
            card.ShowAccessFrame();
        }
    }

    /// <summary>
    /// Clears the request first so nothing in this frame acts on it again, then closes any browser
    /// and clears hover and drag before raising ResponseSelected.
    /// </summary>
    private void PublishResponse(DecisionResponse response) {
        mDecisionRequest = null;

        if (mBrowserState != BrowserState.None) {
            mBrowserState = BrowserState.None;
            Populate(mDisplayedGameState);
        }

        mHoveredCard = null;
        mDraggedCard = null;
        ResponseSelected?.Invoke(response);
    }

    /// <summary>
    /// Install preview passed to DisplayState. Populate sets it from the pending install, and drops
    /// set it before responding so the layout leaves room. ServerId -1 means no server.
    /// </summary>
    private ClientSideCardPreview mPendingCardPlacement = null;

    /// <summary>
    /// Turns the dropped card into a response. A corp candidate within 0.5 units picks that
    /// install. If the card is above the board's bottom (yMin &gt; 0) or over a card, a play or
    /// runner install whose Card2 matches the hovered host (or -1) is used. A later match replaces
    /// an earlier one, so a runner install wins over a play.
    /// </summary>
    private AvailableActionsResponse GetActionResponseForDroppedCard() {
        if (!(mDecisionRequest is AvailableActionsRequest aar)) {
            return null;
        }

        AvailableActionsResponse returnedResponse = null;
        foreach (var installCandidate in mInstallActionCandidateLocations) {
            float distToCandidate =
                (installCandidate.CandidatePreview.transform.position - mDraggedCard.transform.position).magnitude;

            if (distToCandidate < 0.5f) {
                returnedResponse = new AvailableActionsResponse {
                    ChosenAction = installCandidate.Action
                };

                // ICE dropped on a server that already has ice, and agendas, assets or upgrades
                // dropped where cards are installed and an upgrade is involved, get a pending
                // placement for that server.
                var chosenServer = mDisplayedGameState.GetServerById(installCandidate.Action.ServerId);
                if (chosenServer != null && chosenServer.Ice.Count > 0 && mDraggedCard.CardInstance.Info.Type == CardType.ICE) {
                    mPendingCardPlacement = new ClientSideCardPreview {
                        CardId = mDraggedCard.CardInstance.InstanceId,
                        ServerId = chosenServer.ServerId
                    };
                }

                bool isUpgradeTypeCard = mDraggedCard.CardInstance.Info.Type == CardType.Agenda ||
                                         mDraggedCard.CardInstance.Info.Type == CardType.Asset ||
                                         mDraggedCard.CardInstance.Info.Type == CardType.Upgrade;

                var isTrashTrigger = chosenServer?.Installed.Count > 0 && isUpgradeTypeCard;
                if (isTrashTrigger) {
                    bool installingUpgrade = mDraggedCard.CardInstance.Info.Type == CardType.Upgrade;
                    bool hasUpgrade = chosenServer.Installed.Any(c => c.Info.Type == CardType.Upgrade);
                    if (installingUpgrade || hasUpgrade) {
                        mPendingCardPlacement = new ClientSideCardPreview {
                            CardId = mDraggedCard.CardInstance.InstanceId,
                            ServerId = chosenServer.ServerId
                        };
                    }
                }
            }
        }

        if (mDraggedCard.GetRect().yMin > 0 || mHoveredCard != null) {
            ClientCardInstance host = null;

            if (mHoveredCard != null) {
                host = mHoveredCard.CardInstance;
            }

            var playAction = aar.Actions
                .FirstOrDefault(a => a.Type == PlayerActionType.PlayEventOrOp && a.Card1Id == mDraggedCard.CardInstance.InstanceId && a.Card2Id == (host?.InstanceId ?? -1));
            var installAction = aar.Actions
                .FirstOrDefault(a => a.Type == PlayerActionType.InstallRunner && a.Card1Id == mDraggedCard.CardInstance.InstanceId && a.Card2Id == (host?.InstanceId ?? -1));

            if (playAction != null) {
                returnedResponse = new AvailableActionsResponse {
                    ChosenAction = playAction
                };
            }

            if (installAction != null) {
                returnedResponse = new AvailableActionsResponse {
                    ChosenAction = installAction
                };

                // A runner install while the rig already holds a program gets a preview with no
                // server.
                if (mDisplayedGameState.Rig.Any(c => c.Info.Type == CardType.Program)) {
                    mPendingCardPlacement = new ClientSideCardPreview {
                        CardId = mDraggedCard.CardInstance.InstanceId,
                        ServerId = -1
                    };
                }
            }
        }

        return returnedResponse;
    }

    /// <summary>
    /// In play mode the display state draws its own editor gizmos.
    /// </summary>
    private void OnDrawGizmos() {
        if (Application.isPlaying) {
            mDisplayState?.ManualOnDrawGizmos();
        }
    }

    /// <summary>
    /// Debug overlay shown while Left Alt is held, when debug tools are on: ability texts of the
    /// hovered card, hover and object state, and the turn, run and encounter states.
    /// </summary>
    private void OnGUI() {
        if (UnityGlobals.EnableDebugTools && Input.GetKey(KeyCode.LeftAlt) && mDisplayedGameState != null) {
            const float LeftOffset = 300f;

            GUILayout.BeginArea(new Rect(x: 0, y: 0, Screen.width, Screen.height));
            GUILayout.BeginHorizontal();
            GUILayout.Space(LeftOffset);
            GUILayout.BeginVertical();

            GUILayout.FlexibleSpace();

            if (mHoveredCard != null) {
                foreach (var ability in mHoveredCard.CardInstance.AbilityTextMap) {
                    GUILayout.Label($"{ability.Key}: {ability.Value}");
                }
                GUILayout.Label("");
            }

            GUILayout.Label("Hovered Server = " + (mHoveredServer != null ? mHoveredServer.ToString() : "null"));
            GUILayout.Label("Hovered Card = " + (mHoveredCard != null ? mHoveredCard.CardInfo.Title : "null"));
            GUILayout.Label("Remote Target Hovered = " + (mRemoteTargetHovered != null ? mRemoteTargetHovered.ToString() : "null"));
            GUILayout.Label("Hovered Object = " + mHoveredObject);
            GUILayout.Label($"{mDisplayedGameState.TurnState}|{mDisplayedGameState.RunState}|{mDisplayedGameState.EncounterState}");

            GUILayout.EndArea();

            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }
    }
}
