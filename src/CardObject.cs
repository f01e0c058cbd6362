/*
 * Draws one card instance on the table and keeps its face images, labels, icons, counters and
 * highlights in step with the card's client-side state. Initialize stores the instance and
 * textures. Refresh then recomputes everything from the instance, the viewing side, the Browsed
 * and Selected flags and FlipRotation, switching between a standard layout and a sideways layout
 * used only for ICE installed by the Corp. FlipRotation is set by UpdateFlipRotation or
 * AnimateCardStateFlip but only reaches the face transforms on the next Refresh. GetRect turns the
 * active collider into a world rectangle that the positioning helpers and the encounter and access
 * frames build on, while highlights, access icons and frames are toggled directly by callers,
 * outside Refresh.
 */
using System.Text;
using UnityEngine;
using TMPro;
using Netrunner.Client;
using System.Linq;
using Shapes;
using System;


public class CardObject : MonoBehaviour
{
    [SerializeField] EncounterFrame _encounterFramePrefab;
    [SerializeField] GameObject _accessFramePrefab;
    /// <summary>
    /// Exactly one of the two colliders is active after each Refresh: the ICE one for installed
    /// ICE, this one otherwise; GetRect measures whichever matches that same test.
    /// </summary>
    [SerializeField] GameObject mCollider;
    [SerializeField] GameObject mCollider_Ice;
    [SerializeField] Transform mTopName;
    [SerializeField] Transform mLeftName;
    [SerializeField] Transform mRightName;
    [SerializeField] Transform mCost;
    [SerializeField] Transform mStrength;
    [SerializeField] Transform mAgendaPoints;
    [SerializeField] Transform mAdvancementCost;
    [SerializeField] Transform mTrashCost;
    [SerializeField] Transform mFrontImage;
    [SerializeField] Transform mBackImage;
    [SerializeField] Transform mAccessedFolder;
    [SerializeField] Transform mUnaccessedFolder;
    [SerializeField] Transform mTrashOverlay;
    [SerializeField] Transform mSelectedFrame;
    [SerializeField] Transform mSentry;
    [SerializeField] Transform mBarrier;
    [SerializeField] Transform mCodeGate;
    [SerializeField] Transform mNone;
    [SerializeField] GameObject mHighlight_Action;
    [SerializeField] GameObject mHighlight_Target;
    [SerializeField] GameObject mHighlight_Nonsuggested;
    [SerializeField] GameObject mHighlight_Hover;
    [SerializeField] Transform mVisibleToOtherPlayerIcon;

    [SerializeField] TextMeshPro mAdvancementCostText;
    [SerializeField] TextMeshPro mTrashCostText;
    [SerializeField] TextMeshPro mAgendaPointsText;
    [SerializeField] TextMeshPro mCostText;
    [SerializeField] TextMeshPro mStrengthText;
    [SerializeField] TextMeshPro mTopNameText;
    [SerializeField] TextMeshPro mLeftNameText;
    [SerializeField] TextMeshPro mRightNameText;
    [SerializeField] TextMeshPro mUnaccessedFolderText;

    /// <summary>
    /// The _Ice fields mirror the standard elements for the sideways installed-ICE layout; each
    /// visibility step turns on the set for the current layout and forces the other set off.
    /// </summary>
    [SerializeField] Transform mName_Ice;
    [SerializeField] Transform mCost_Ice;
    [SerializeField] Transform mStrength_Ice;
    [SerializeField] Transform mSelectedFrame_Ice;
    [SerializeField] Transform mSentry_Ice;
    [SerializeField] Transform mBarrier_Ice;
    [SerializeField] Transform mCodeGate_Ice;
    [SerializeField] Transform mNone_Ice;
    [SerializeField] Transform mFrontImage_Ice;
    [SerializeField] Transform mBackImage_Ice;
    [SerializeField] GameObject mHighlight_Action_Ice;
    [SerializeField] GameObject mHighlight_Target_Ice;
    [SerializeField] GameObject mHighlight_Nonsuggested_Ice;
    [SerializeField] GameObject mHighlight_Hover_Ice;
    [SerializeField] GameObject mHighlight_Action_Ice_Back;
    [SerializeField] GameObject mHighlight_Target_Ice_Back;
    [SerializeField] GameObject mHighlight_Nonsuggested_Ice_Back;
    [SerializeField] GameObject mHighlight_Hover_Ice_Back;
    [SerializeField] Transform mVisibleToOtherPlayerIcon_Ice;
    [SerializeField] TextMeshPro mCostText_Ice;
    [SerializeField] TextMeshPro mStrengthText_Ice;
    [SerializeField] TextMeshPro mNameText_Ice;

    /// <summary>
    /// Only one of the two counters is shown at a time; SetCounters hides the one belonging to the
    /// inactive layout.
    /// </summary>
    [SerializeField] HostedCounter mCounter;
    [SerializeField] HostedCounter mCounter_Ice;

    /// <summary>
    /// CardInfo is assigned only in Initialize; Refresh swaps CardInstance but keeps this value,
    /// and the isIce tests read the card type from here.
    /// </summary>
    public CardInfo CardInfo;
    public ClientCardInstance CardInstance;
    private Texture2D mFrontImageTexture;
    private Texture2D mBackImageTexture;
    /// <summary>
    /// Loaded in Awake from Resources and used for the back of the ICE face pair instead of the
    /// back texture passed to Initialize.
    /// </summary>
    private Texture2D mIceBackImageTexture;

    /// <summary>
    /// Matters only while the card sits in the Heap or Archives: there an unbrowsed card is drawn
    /// desaturated and without its name, strength, cost or agenda labels.
    /// </summary>
    public bool Browsed;
    /// <summary>
    /// Read by Refresh to show the selected frame of the current layout; changing it has no visible
    /// effect until the next Refresh.
    /// </summary>
    public bool Selected;

    /// <summary>
    /// Holds the enum's default until SetViewSide is called; Refresh passes it to
    /// ShouldShowCardToPlayer to decide what this viewer may see.
    /// </summary>
    private PlayerSide mViewSide;

    /// <summary>
    /// Rotation in degrees about the faces' local Y axis; 0 and 180 are the resting values, and
    /// anything strictly between them counts as mid-flip in Refresh, which then hides the hover
    /// highlights and strength.
    /// </summary>
    public float FlipRotation;

    /// <summary>
    /// Created lazily by the Show methods as children of this card; Unity's overloaded null check
    /// treats them as null once destroyed, so a Show after the object is gone builds a new one.
    /// </summary>
    private EncounterFrame _encounterFrame;
    private GameObject _accessFrame;

    /// <summary>
    /// Each value selects one trio of highlight objects (standard, ICE front, ICE back) in
    /// SetHightlightEnabled.
    /// </summary>
    public enum HighlightType
    {
        Hover, Action, Target, NonSuggestedAction
    }

    /// <summary>
    /// Chooses which folder icon SetAccessIcon shows; None hides both.
    /// </summary>
    public enum AccessIconType
    {
        None, Accessed, Unaccessed
    }

    public enum InteractionState
    {
        None, TrashCandidate, TrashPending, TargetCandidate, TargetPending
    }


    /// <summary>
    /// Resets the access icon to its hidden, small layout and loads the ICE back texture that
    /// Initialize later assigns, so this has to run before Initialize.
    /// </summary>
    private void Awake()
    {
        mVisibleToOtherPlayerIcon.gameObject.SetActive(false);

        SetAccessIcon(AccessIconType.None, 0);
        
        mIceBackImageTexture = Resources.Load<Texture2D>("IceBack2");
    }

    /// <summary>
    /// A null card yields an object named CardBack. Reading Renderer.material gives each renderer
    /// its own material instance, so the textures set here and later saturation changes affect only
    /// this card.
    /// </summary>
    public void Initialize(ClientCardInstance card, Texture2D frontImage, Texture2D backImage)
    {
        CardInstance = card;
        CardInfo = (card != null) ? card.Info : null;

        mFrontImageTexture = frontImage;
        mBackImageTexture = backImage;

        if (CardInstance != null)
        {
            this.name = $"Card: {CardInstance.Info.Title}({CardInstance.InstanceId})";
        }
        else
        {
            this.name = "CardBack";
        }

        mFrontImage.GetComponent<MeshRenderer>().material.mainTexture = mFrontImageTexture;
        mBackImage.GetComponent<MeshRenderer>().material.mainTexture = mBackImageTexture;

        mFrontImage_Ice.GetComponent<MeshRenderer>().material.mainTexture = mFrontImageTexture;
        mBackImage_Ice.GetComponent<MeshRenderer>().material.mainTexture = mIceBackImageTexture;

        Refresh(CardInstance);
    }

    /// <summary>
    /// Triggers a full Refresh because what is shown depends on whether this viewer knows the card.
    /// </summary>
    public void SetViewSide(PlayerSide side)
    {
        mViewSide = side;
        Refresh(CardInstance);
    }

    /// <summary>
    /// Every element is set anew on each call, including face rotations and subtype icon positions,
    /// so repeated calls with the same state give the same result.
    /// </summary>
    public void Refresh(ClientCardInstance cardInstance)
    {
        CardInstance = cardInstance;

        // ICE uses the ICE layout only while installed by the Corp; ICE in any other zone uses the
        // standard layout and collider.
        bool isIce = (CardInstance != null) && (CardInfo.Type == CardType.ICE) && (CardInstance.Zone == CardInstanceZoneType.CorpInstalled);

        mCollider.SetActive(!isIce);
        mCollider_Ice.SetActive(isIce);

        // Empty Card
        if (CardInstance == null || CardInfo == null)
        {
            mSentry.gameObject.SetActive(false);
            mBarrier.gameObject.SetActive(false);
            mCodeGate.gameObject.SetActive(false);
            mNone.gameObject.SetActive(false);
            mCost.gameObject.SetActive(false);
            mStrength.gameObject.SetActive(false);
            mAgendaPoints.gameObject.SetActive(false);
            mAdvancementCost.gameObject.SetActive(false);
            mTrashCost.gameObject.SetActive(false);
            mVisibleToOtherPlayerIcon.gameObject.SetActive(false);

            mSentry_Ice.gameObject.SetActive(false);
            mBarrier_Ice.gameObject.SetActive(false);
            mCodeGate_Ice.gameObject.SetActive(false);
            mNone_Ice.gameObject.SetActive(false);
            mCost_Ice.gameObject.SetActive(false);
            mStrength_Ice.gameObject.SetActive(false);
            mVisibleToOtherPlayerIcon_Ice.gameObject.SetActive(false);

            mTopName.gameObject.SetActive(false);
            mLeftName.gameObject.SetActive(false);
            mRightName.gameObject.SetActive(false);
            mName_Ice.gameObject.SetActive(false);

            mCounter.gameObject.SetActive(false);
            mCounter_Ice.gameObject.SetActive(false);

            mFrontImage.gameObject.SetActive(true);
            mBackImage.gameObject.SetActive(true);

            mFrontImage_Ice.gameObject.SetActive(false);
            mBackImage_Ice.gameObject.SetActive(false);

            // With a null instance the reset above is final: both standard face images stay active
            // with no labels, icons or counters.
            if (cardInstance == null)
            {
                return;
            }
        }

        // Heap and Archives are treated as browsable piles; a card there keeps full color and its
        // labels only once marked Browsed, otherwise saturation drops to 0.
        bool showingInBrowser = (CardInstance.Zone == CardInstanceZoneType.Heap || CardInstance.Zone == CardInstanceZoneType.Archives);
        bool showInHeap = !showingInBrowser || Browsed;
        float showInHeapSaturation = (!showingInBrowser || Browsed) ? 1 : 0;

        SetSaturation(showInHeapSaturation);

        // Counters are updated regardless of showInHeap or knowledge, so counter values appear
        // even on greyed or unknown cards.
        SetCounters();

        bool knownToPlayer = CardInstance.ShouldShowCardToPlayer(mViewSide);
        // isNotRezzed is true only for Corp-installed cards not in the Rezzed state;
        // knownToPlayerAndRezzed further excludes face-down cards. Example: a known face-down card
        // in the Runner's rig gives knownToPlayer true and isNotRezzed false, but
        // knownToPlayerAndRezzed false.
        bool isNotRezzed = CardInstance.Zone == CardInstanceZoneType.CorpInstalled && !(CardInstance.CardState == CardState.Rezzed);
        bool knownToPlayerAndRezzed = knownToPlayer && !isNotRezzed && !(CardInstance.CardState == CardState.FaceDown);
        bool isInRig = CardInstance.Zone == CardInstanceZoneType.Rig;
        bool isRezzedCorpCard = CardInstance.Zone == CardInstanceZoneType.CorpInstalled && CardInstance.CardState == CardState.Rezzed;

        bool flipped = FlipRotation > 0 && FlipRotation < 180;

        // While mid-flip the hover highlights on every layout are hidden.
        if (flipped)
        {
            mHighlight_Hover.SetActive(false);
            mHighlight_Hover_Ice.SetActive(false);
            mHighlight_Hover_Ice_Back.SetActive(false);
        }

        // Rotations are written only while the object is active in the hierarchy; an inactive card
        // keeps its old face rotations until a later Refresh runs while it is active.
        if (gameObject.activeInHierarchy)
        {
            float backFaceRotation = 0f;
            float baseFlipAngle = FlipRotation;
            float frontFaceRotation = FlipRotation + 180f;
            float subtypeRotation = 0;

            // Installed ICE gets a 270-degree turn about Z to lie sideways before the flip is
            // applied.
            if (CardInfo.Type == CardType.ICE && CardInstance.Zone == CardInstanceZoneType.CorpInstalled)
            {
                subtypeRotation = 270;
            }

            Quaternion initialRotation = Quaternion.Euler(backFaceRotation, 0f, subtypeRotation);
            // The back face is always half a turn further than the front. Example: FlipRotation 0
            // gives front 0 and back 180; FlipRotation 90 gives 90 and 270, both faces edge-on at
            // mid-flip.
            Quaternion flipRotationFront = Quaternion.AngleAxis(baseFlipAngle, Vector3.up);
            Quaternion flipRotationBack = Quaternion.AngleAxis(frontFaceRotation, Vector3.up);
            mFrontImage.localRotation = initialRotation;
            mBackImage.localRotation = initialRotation;
            mFrontImage_Ice.localRotation = initialRotation;
            mBackImage_Ice.localRotation = initialRotation;

            // Multiplying after assigning initialRotation applies the flip about the face's Y axis
            // as already turned by the base rotation, so installed ICE flips around its sideways
            // axis.
            mFrontImage.localRotation *= flipRotationFront;
            mBackImage.localRotation *= flipRotationBack;
            mFrontImage_Ice.localRotation *= flipRotationFront;
            mBackImage_Ice.localRotation *= flipRotationBack;
        }

        // Display card name
        mTopNameText.text = CardInfo.Title;
        // All four name labels get the title; which one is active is decided below, and the top
        // name label is always hidden.
        mLeftNameText.text = CardInfo.Title;
        mRightNameText.text = CardInfo.Title;
        mNameText_Ice.text = CardInfo.Title;

        (isIce ? mSelectedFrame_Ice : mSelectedFrame).gameObject.SetActive(Selected);
        mTopName.gameObject.SetActive(false);

        bool isAgendaCard = CardInstance.Info.Type == CardType.Agenda;

        // The name label appears only when the viewer knows the card while it is unrezzed
        // Corp-installed or face-down. Example: a known unrezzed asset shows the right-hand label;
        // once rezzed, isNotRezzed turns false and the label hides.
        bool showCardName = knownToPlayer && (isNotRezzed || CardInstance.CardState == CardState.FaceDown);

        // Agendas use the left label, other cards the right label and installed ICE its own label;
        // all three also need the pile check above.
        bool displayLeftCardName = isAgendaCard && showCardName && showInHeap && !isIce;
        bool displayRightCardName = !isAgendaCard && showCardName && showInHeap && !isIce;
        bool displayIceCardName = isIce && showCardName && showInHeap;
        mLeftName.gameObject.SetActive(displayLeftCardName);
        mRightName.gameObject.SetActive(displayRightCardName);
        mName_Ice.gameObject.SetActive(displayIceCardName);

        // Only one face pair is active: the ICE pair for installed ICE, the standard pair
        // otherwise.
        mFrontImage.gameObject.SetActive(!isIce);
        mBackImage.gameObject.SetActive(!isIce);
        mFrontImage_Ice.gameObject.SetActive(isIce);
        mBackImage_Ice.gameObject.SetActive(isIce);

        mStrengthText.text = CardInstance.Strength.ToString();
        mStrengthText_Ice.text = CardInstance.Strength.ToString();

        // Strength shows only at rest, outside greyed piles, for cards known and neither unrezzed
        // nor face-down, and only for ICE or cards whose CardInfo subtypes include Icebreaker.
        bool showStrength = !flipped && showInHeap && knownToPlayerAndRezzed && (CardInfo.Type == CardType.ICE || CardInfo.SubTypes.Contains(Subtype.Icebreaker));
        (isIce ? mStrength_Ice : mStrength).gameObject.SetActive(showStrength);
        (isIce ? mStrength : mStrength_Ice).gameObject.SetActive(false);
        // All eight subtype icons are cleared first so icons from an earlier Refresh never linger
        // when strength is hidden or the subtypes have changed.
        mSentry.gameObject.SetActive(false);
        mBarrier.gameObject.SetActive(false);
        mCodeGate.gameObject.SetActive(false);
        mNone.gameObject.SetActive(false);

        mSentry_Ice.gameObject.SetActive(false);
        mBarrier_Ice.gameObject.SetActive(false);
        mCodeGate_Ice.gameObject.SetActive(false);
        mNone_Ice.gameObject.SetActive(false);

        if (showStrength)
        {
            // Killer shares the Sentry icon, Fracter the Barrier icon and Decoder the Code Gate
            // icon; these tests read the instance's current subtypes rather than CardInfo.
            bool isSentry = CardInstance.Subtypes.Contains(Subtype.Sentry) || CardInstance.Subtypes.Contains(Subtype.Killer);
            bool isBarrier = CardInstance.Subtypes.Contains(Subtype.Barrier) || CardInstance.Subtypes.Contains(Subtype.Fracter);
            bool isCodeGate = CardInstance.Subtypes.Contains(Subtype.CodeGate) || CardInstance.Subtypes.Contains(Subtype.Decoder);
            bool isNone = !isSentry && !isBarrier && !isCodeGate;

            Transform mSubtypeSentry = isIce ? mSentry_Ice : mSentry;
            Transform mSubtypeBarrier = isIce ? mBarrier_Ice : mBarrier;
            Transform mSubtypeCodeGate = isIce ? mCodeGate_Ice : mCodeGate;
            Transform mSubtypeNone = isIce ? mNone_Ice : mNone;

            // Active icons are laid out left to right, each shifted by the X scales of those
            // before it. Example: Sentry and Code Gate with X scale 0.3 each put Sentry at 0 and
            // Code Gate at 0.3; the None icon keeps its own position.
            float xOffset = 0f;

            if (isSentry)
            {
                mSubtypeSentry.gameObject.SetActive(true);
                mSubtypeSentry.localPosition = new Vector3(xOffset, 0, 0);
                xOffset += mSubtypeSentry.localScale.x;
            }
            
            if (isBarrier)
            {
                mSubtypeBarrier.gameObject.SetActive(true);
                mSubtypeBarrier.localPosition = new Vector3(xOffset, 0, 0);
                xOffset += mSubtypeBarrier.localScale.x;
            }

            if (isCodeGate)
            {
                mSubtypeCodeGate.gameObject.SetActive(true);
                mSubtypeCodeGate.localPosition = new Vector3(xOffset, 0, 0);
                xOffset += mSubtypeCodeGate.localScale.x;
            }

            if (isNone)
            {
                mSubtypeNone.gameObject.SetActive(true);
            }
        }

        (isIce ? mCostText_Ice : mCostText).text = cardInstance.CreditCost.ToString();

        // Show Agenda Points
        bool showAgendaPoints = showInHeap && CardInfo.Type == CardType.Agenda && (knownToPlayerAndRezzed || knownToPlayer);
        mAgendaPointsText.text = CardInstance.AgendaPoints.ToString();
        // Since knownToPlayerAndRezzed implies knownToPlayer, agenda points show whenever the
        // agenda is known to the viewer, face-down or not, outside greyed piles.
        mAgendaPoints.gameObject.SetActive(showAgendaPoints);

        // Trash Cost
        bool showTrashCost = showInHeap && (CardInfo.Type == CardType.Asset || CardInfo.Type == CardType.Upgrade) && knownToPlayerAndRezzed;
        // Trash cost shows only for assets and upgrades that are known and neither unrezzed nor
        // face-down.
        mTrashCost.gameObject.SetActive(showTrashCost);
        mTrashCostText.text = CardInstance.TrashCost.ToString();

        // Advancement Cost
        bool showAdvancementCost = showInHeap && CardInfo.Type == CardType.Agenda && knownToPlayer && (CardInstance.Zone != CardInstanceZoneType.CorpScorePile && CardInstance.Zone != CardInstanceZoneType.RunnerScorePile);
        // Advancement cost stays visible on known agendas in every zone except the two score
        // piles.
        mAdvancementCost.gameObject.SetActive(showAdvancementCost);
        mAdvancementCostText.text = CardInstance.AdvancementCost.ToString();

        (isIce ? mCost_Ice : mCost).gameObject.SetActive(showInHeap && knownToPlayer && CardInfo.HasCost && !isInRig && !isRezzedCorpCard);
        (isIce ? mCost : mCost_Ice).gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows at most one counter, picked by a fixed priority: credits, then virus, advancement,
    /// agenda and power counters; the first positive count wins. Example: 2 credits and 3 virus
    /// counters show "2" in green. With no positive count the text stays empty and the counter is
    /// hidden. Refresh calls this only after returning early for a null instance.
    /// </summary>
    private void SetCounters()
    {
        string counterText = "";
        Color counterColor = Color.white;
        bool isIce = (CardInstance != null) && (CardInfo.Type == CardType.ICE) && (CardInstance.Zone == CardInstanceZoneType.CorpInstalled);

        var counter = isIce ? mCounter_Ice : mCounter;
        (isIce ? mCounter : mCounter_Ice).gameObject.SetActive(false);

        if (CardInstance.Credits > 0)
        {
            counterText = CardInstance.Credits.ToString();
            counterColor = Color.green;
            counter.advancementFrame.SetActive(false);
            counter.genericCounterObject.SetActive(true);
        }
        else if (CardInstance.VirusCounters > 0)
        {
            counterText = CardInstance.VirusCounters.ToString();
            counterColor = Color.red;
            counter.advancementFrame.SetActive(false);
            counter.genericCounterObject.SetActive(true);
        }
        else if (CardInstance.AdvancementTokens > 0)
        {
            counterText = CardInstance.AdvancementTokens.ToString();
            // Advancement tokens use their own frame instead of the generic counter and keep the
            // default white color.
            counter.advancementFrame.SetActive(true);
            counter.genericCounterObject.SetActive(false);
        }
        else if (CardInstance.AgendaCounters > 0)
        {
            counterText = CardInstance.AgendaCounters.ToString();
            counterColor = Color.cyan;
            counter.advancementFrame.SetActive(false);
            counter.genericCounterObject.SetActive(true);
        }
        else if (CardInstance.PowerCounters > 0)
        {
            counterText = CardInstance.PowerCounters.ToString();
            counterColor = Color.yellow;
            counter.advancementFrame.SetActive(false);
            counter.genericCounterObject.SetActive(true);
        }
        counter.SetText(counterText);
        counter.SetColor(counterColor);
        counter.gameObject.SetActive(!string.IsNullOrEmpty(counterText));
    }

    /// <summary>
    /// Only the trio for the given type changes; other highlight types keep their state. Installed
    /// ICE uses the front variant when rezzed and the back variant otherwise, with the rest of the
    /// trio switched off. Example: enabling Target on unrezzed installed ICE activates only
    /// mHighlight_Target_Ice_Back. CardInfo and CardInstance must be set.
    /// </summary>
    public void SetHightlightEnabled(HighlightType type, bool enabled)
    {
        bool actionHighlight = type == HighlightType.Action;
        bool targetHighlight = type == HighlightType.Target;
        bool nonSuggestActionHighlight = type == HighlightType.NonSuggestedAction;
        bool hoverHighlight = type == HighlightType.Hover;

        bool isIce = (CardInfo.Type == CardType.ICE) && (CardInstance.Zone == CardInstanceZoneType.CorpInstalled);
        bool isFaceUp = CardInstance.CardState == CardState.Rezzed;

        bool showCardHighlight = !isIce;
        bool showIceHighlight = isIce && isFaceUp;
        bool showIceBackHighlight = isIce && !isFaceUp;

        if (actionHighlight)
        {
            mHighlight_Action.SetActive(enabled && showCardHighlight);
            mHighlight_Action_Ice.SetActive(enabled && showIceHighlight);
            mHighlight_Action_Ice_Back.SetActive(enabled && showIceBackHighlight);
        }

        if (targetHighlight)
        {
            mHighlight_Target.SetActive(enabled && showCardHighlight);
            mHighlight_Target_Ice.SetActive(enabled && showIceHighlight);
            mHighlight_Target_Ice_Back.SetActive(enabled && showIceBackHighlight);
        }

        if (nonSuggestActionHighlight)
        {
            mHighlight_Nonsuggested.SetActive(enabled && showCardHighlight);
            mHighlight_Nonsuggested_Ice.SetActive(enabled && showIceHighlight);
            mHighlight_Nonsuggested_Ice_Back.SetActive(enabled && showIceBackHighlight);
        }

        if (hoverHighlight)
        {
            mHighlight_Hover.SetActive(enabled && showCardHighlight);
            mHighlight_Hover_Ice.SetActive(enabled && showIceHighlight);
            mHighlight_Hover_Ice_Back.SetActive(enabled && showIceBackHighlight);
        }
    }

    /// <summary>
    /// A positive count enlarges the unaccessed folder to scale 0.4 at (-0.25, -0.25) and shows the
    /// number; zero or negative shrinks it to 0.25 at (-0.4, -0.4) and hides the text. Only the
    /// unaccessed folder is moved, whatever the type.
    /// </summary>
    public void SetAccessIcon(AccessIconType type, int count)
    {
        mUnaccessedFolder.gameObject.SetActive(type == AccessIconType.Unaccessed);
        mAccessedFolder.gameObject.SetActive(type == AccessIconType.Accessed);

        mUnaccessedFolderText.gameObject.SetActive((count > 0));

        if (count > 0)
        {
            mUnaccessedFolder.transform.localPosition = new Vector3(-0.25f, -0.25f, -0.01f);
            mUnaccessedFolder.transform.localScale = new Vector3(0.4f, 0.4f, 1.0f);
            mUnaccessedFolderText.text = count.ToString();
        }
        else
        {
            mUnaccessedFolder.transform.localPosition = new Vector3(-0.4f, -0.4f, -0.01f);
            mUnaccessedFolder.transform.localScale = new Vector3(0.25f, 0.25f, 1.0f);
        }
    }

    /// <summary>
    /// Picks the icon by CardInfo type alone, so any ICE card uses the ICE icon whatever its zone;
    /// Refresh hides both only for an empty card and otherwise leaves them as set here.
    /// </summary>
    public void EnableVisibleToOtherPlayerIcon(bool enabled)
    {
        if (CardInstance.Info.Type == CardType.ICE)
        {
            mVisibleToOtherPlayerIcon_Ice.gameObject.SetActive(enabled);
            mVisibleToOtherPlayerIcon.gameObject.SetActive(false);
        }
        else
        {
            mVisibleToOtherPlayerIcon_Ice.gameObject.SetActive(false);
            mVisibleToOtherPlayerIcon.gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Writes the _Saturation shader property on all four face materials, including the inactive
    /// pair; Refresh passes 1 for normal color and 0 for greyed pile cards.
    /// </summary>
    public void SetSaturation(float saturation)
    {
        mFrontImage.GetComponent<MeshRenderer>().material.SetFloat("_Saturation", saturation);
        mBackImage.GetComponent<MeshRenderer>().material.SetFloat("_Saturation", saturation);
        mFrontImage_Ice.GetComponent<MeshRenderer>().material.SetFloat("_Saturation", saturation);
        mBackImage_Ice.GetComponent<MeshRenderer>().material.SetFloat("_Saturation", saturation);
    }

    /// <summary>
    /// Builds an X/Y rectangle by adding the active BoxCollider's center and size directly to the
    /// transform's world position, without applying rotation or scale. Example: position (2, 1),
    /// center (0, 0), size (1, 1.4) gives xMin 1.5, yMin 0.3, width 1, height 1.4.
    /// </summary>
    public Rect GetRect()
    {
        bool isIce = (CardInfo != null) && (CardInfo.Type == CardType.ICE) && (CardInstance.Zone == CardInstanceZoneType.CorpInstalled);
        BoxCollider collider = (isIce ? mCollider_Ice : mCollider).GetComponent<BoxCollider>();
        return new Rect(transform.position.x + collider.center.x - (collider.size.x / 2), transform.position.y + collider.center.y - (collider.size.y / 2), collider.size.x, collider.size.y);
    }

    private void OnDrawGizmos()
    {
        // Drawn at Z 0 whatever the card's depth.
        Rect r = GetRect();

        Vector3 position = new Vector3(r.center.x, r.center.y, 0);
        Vector3 size = new Vector3(r.width, r.height, 0);

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(position, size);
    }

    /// <summary>
    /// Moves the card so its rectangle's bottom-left lands on the given X/Y, with Z taken straight
    /// from the argument. Example: position (2, 1, 5) with rect minimum (1.5, 0.3) gives offset
    /// (0.5, 0.7, 0); a target of (0, 0, 3) moves the card to (0.5, 0.7, 3).
    /// </summary>
    public void SetBottomLeftPosition(Vector3 bottomLeft)
    {
        Rect r = GetRect();
        Vector3 rectBottomLeft = new Vector3(r.xMin, r.yMin, 0);
        Vector3 offset = transform.position - rectBottomLeft;
        offset.z = 0;
        transform.position = bottomLeft + offset;
    }

    /// <summary>
    /// Inverse of SetBottomLeftPosition for X and Y, keeping the card's current Z.
    /// </summary>
    public Vector3 GetBottomLeftPosition()
    {
        float left = GetRect().xMin;
        float bottom = GetRect().yMin;
        float z = transform.position.z;
        return new Vector3(left, bottom, z);
    }

    /// <summary>
    /// Converts the rectangle's center, taken at world Z 0, into local space and drops Z; both
    /// frames are placed at this point.
    /// </summary>
    public Vector3 GetLocalCardCenter()
    {
        Rect r = GetRect();
        Vector3 v = transform.InverseTransformPoint(r.center);
        v.z = 0;
        return v;
    }
    /// <summary>
    /// The frame is created and positioned only once; later calls just update IsSafe, so it stays
    /// at the center measured on creation.
    /// </summary>
    public void ShowEncounterFrame(bool isSafe)
    {
        if (_encounterFrame == null)
        {
            _encounterFrame = Instantiate(_encounterFramePrefab);
            _encounterFrame.transform.parent = transform;
            _encounterFrame.transform.localPosition = GetLocalCardCenter();
        }
        _encounterFrame.IsSafe = isSafe;
    }

    public void HideEncounterFrame()
    {
        if(_encounterFrame != null)
        {
            Destroy(_encounterFrame.gameObject);
        }
    }

    public void ShowAccessFrame()
    {
        if (_accessFrame == null)
        {
            _accessFrame = Instantiate(_accessFramePrefab);
            _accessFrame.transform.parent = transform;
            _accessFrame.transform.localPosition = GetLocalCardCenter();
        }
    }

    /// <summary>
    /// Destroys the whole access frame GameObject; a later ShowAccessFrame creates a fresh one.
    /// </summary>
    public void HideAccessFrame()
    {
        if (_accessFrame != null)
        {
            Destroy(_accessFrame);
        }
    }

    /// <summary>
    /// Sets only the resting angle: 0 when the viewer knows the card, it is neither unrezzed nor
    /// face-down and not Flipped, otherwise 180; the faces move on the next Refresh.
    /// </summary>
    public void UpdateFlipRotation()
    {
        bool knownToPlayer = CardInstance.ShouldShowCardToPlayer(mViewSide);
        bool isNotRezzed = CardInstance.Zone == CardInstanceZoneType.CorpInstalled && !(CardInstance.CardState == CardState.Rezzed);
        bool knownToPlayerAndRezzed = knownToPlayer && !isNotRezzed && CardInstance.CardState != CardState.FaceDown;
        bool flipping = CardInstance.Flipped;

        FlipRotation = (knownToPlayerAndRezzed && !flipping) ? 0 : 180;
    }

    /// <summary>
    /// Unrezzed and FaceDown map to 180 and every other state to 0, then t blends them, with
    /// Mathf.Lerp clamping t to 0..1. Example: Unrezzed to Rezzed at t 0.25 gives 135, which
    /// Refresh treats as mid-flip.
    /// </summary>
    public void AnimateCardStateFlip(CardState mStartState, CardState mEndState, float t)
    {
        float startRotation = 0;
        float endRotation = 0;

        if (mStartState == CardState.Unrezzed || mStartState == CardState.FaceDown)
        {
            startRotation = 180;
        }

        if (mEndState == CardState.Unrezzed || mEndState == CardState.FaceDown)
        {
            endRotation = 180;
        }

        FlipRotation = Mathf.Lerp(startRotation, endRotation, t);
    }
}
