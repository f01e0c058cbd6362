/*
 * Shows a set of card objects fanned across a 13-slot arc, with seven cards spread out and a
 * scrollbar to move through the rest. Show places and sizes the panel relative to a card root and
 * the play area, and SetCards supplies the list. ManualUpdate, which the owner calls, maps the
 * scrollbar value to slot indices and blends each card between neighbouring slots. Hide
 * deactivates the panel and drops the card list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class CardBrowser : MonoBehaviour
{
    [SerializeField]
    Scrollbar mScrollbar;
    [SerializeField]
    Button mCloseButton;

    /// <summary>
    /// ManualUpdate walks this list from last to first, so the last card gets the lowest slot
    /// index.
    /// </summary>
    List<CardObject> mCards = new List<CardObject>();

    // Card positions for 7-card-sized window (13)
    List<Vector3> mPositions = new List<Vector3>
    {
        new Vector3(0.36f, 0f, -0.5f),
        new Vector3(0.35f, 0f, -0.6f),
        new Vector3(0.34f, 0f, -0.7f),
        new Vector3(0.33f, 0f, -1.4f),
        new Vector3(0.22f, 0.04f, -1.3f),
        new Vector3(0.11f, 0.053f, -1.2f),
        new Vector3(0f, 0.06f, -1.1f),
        new Vector3(-0.11f, 0.053f, -1f),
        new Vector3(-0.22f, 0.04f, -0.9f),
        new Vector3(-0.33f, 0f, -0.8f),
        new Vector3(-0.34f, 0f, -0.7f),
        new Vector3(-0.35f, 0f, -0.6f),
        new Vector3(-0.36f, 0f, -0.5f),
    };
    // Card rotations for 7-card-sized window (13)
    List<float> mRotations = new List<float>
    {
        -30f,
        -30f,
        -30f,
        -21f,
        -14f,
        -7f,
        0f,
        7f,
        14f,
        21f,
        30f,
        30f,
        30f,
    };

    /// <summary>
    /// Play area size set by Show; the width is also the scale factor for slot offsets and card
    /// size.
    /// </summary>
    float mPlayAreaWidth;
    float mPlayAreaHeight;

    RectTransform mRectTransform;
    Transform mCardRootTransform;

    public IReadOnlyList<CardObject> GetCardsShown()
    {
        return mCards;
    }

    void Awake()
    {
        mRectTransform = transform as RectTransform;
    }

    void Start()
    {
        mCloseButton.onClick.AddListener(() => CloseButtonClicked?.Invoke());
    }

    void OnDestroy()
    {
        mCloseButton.onClick.RemoveAllListeners();
    }

    public void ManualUpdate()
    {
        const int kCardsShown = 7;

        // Whole-card scroll steps beyond the visible seven; this is negative when there are fewer
        // than seven cards, a case handled separately below.
        int numWindowSizesOfCards = mCards.Count - kCardsShown;
        // A scrollbar value of 1 is the start, which is where Show puts it; with 10 cards and a
        // value of 0.5, scrollValueInCards is 1.5, scrollFloor is 1 and interpolation is 0.5.
        float scrollValueInCards = (1f - mScrollbar.value) * numWindowSizesOfCards;
        // The 0.01 nudge keeps a value such as 2.999 from flooring to 2 because of float error.
        int scrollFloor = (int)(scrollValueInCards + 0.01f);
        float interpolation = scrollValueInCards - scrollFloor;

        float scale = mPlayAreaWidth;
        for (int i = 0; i < mCards.Count; ++i)
        {
            // With no scroll, i from 0 to 6 fills slots 3 to 9, the spread positions; slots 0 to 2
            // and 10 to 12 are stacked edge positions for cards scrolled off either end.
            int cardPosIndex = i - scrollFloor + (kCardsShown / 2);
            if (mCards.Count < kCardsShown)
            {
                // With fewer than seven cards the fan is centred instead: for 4 cards the first
                // slot is 6 - 2 = 4, giving slots 4 to 7, and interpolation is zeroed so nothing
                // slides.
                cardPosIndex = kCardsShown - 1 - mCards.Count / 2;
                cardPosIndex += i;
                interpolation = 0f;
            }
            mScrollbar.gameObject.SetActive(mCards.Count > kCardsShown);
            int cardIndex = mCards.Count - 1 - i;
            CardObject card = mCards[cardIndex];
            // 13 is the length of both slot tables; a card whose slot falls outside them is
            // deactivated.
            if (cardPosIndex >= 0 && cardPosIndex < 13)
            {
                Vector3 pos = mPositions[cardPosIndex];
                float rot = mRotations[cardPosIndex];
                if (cardPosIndex > 0)
                {
                    // Position and rotation blend toward the previous slot by the fractional
                    // scroll, while z switches to the nearer slot's depth once interpolation
                    // passes one half.
                    pos += (mPositions[cardPosIndex - 1] - pos) * interpolation;
                    pos.z = mPositions[cardPosIndex - (interpolation > 0.5f ? 1 : 0)].z;
                    rot += (mRotations[cardPosIndex - 1] - rot) * interpolation;
                }

                // x and y are scaled by the width and offset to the centre of the play area, while
                // z is left unscaled.
                card.transform.localPosition = new Vector3(pos.x * scale, pos.y * scale, pos.z) + new Vector3(mPlayAreaWidth * 0.5f, mPlayAreaHeight * 0.5f, 0f);
                card.transform.localRotation = Quaternion.Euler(Vector3.forward * rot);
                card.transform.localScale = Vector3.one * scale * 0.15f;
                card.gameObject.SetActive(true);
            }
            else
            {
                card.gameObject.SetActive(false);
            }
        }
    }

    public void Show(Transform cardRootTransform, float playAreaWidth, float playAreaHeight)
    {
        gameObject.SetActive(true);
        mCardRootTransform = cardRootTransform;
        mPlayAreaWidth = playAreaWidth;
        mPlayAreaHeight = playAreaHeight;
        foreach (var card in mCards)
        {
            card.gameObject.SetActive(true);
            card.Refresh(card.CardInstance);
        }

        gameObject.SetActive(true);
        // The panel sits at the play area's centre, 0.2 lower and 0.1 lower in z; both its width
        // and its height are derived from the play area width.
        mRectTransform.position = mCardRootTransform.position + new Vector3(playAreaWidth * 0.5f, playAreaHeight * 0.5f - 0.2f, -0.1f);
        mRectTransform.SetWidth(playAreaWidth * 0.98f);
        mRectTransform.SetHeight(playAreaWidth * 0.45f);
        mScrollbar.value = 1f;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        // A new list is assigned instead of clearing the old one, so a list the caller passed to
        // SetCards is left unchanged.
        mCards = new List<CardObject>();
    }

    public void SetCards(List<CardObject> cards)
    {
        mCards = cards;
    }

    public event Action CloseButtonClicked = null; 
}
