using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One deck tile in the deck list: the identity image, the deck name, a mark when the deck holds
/// unsupported cards, and a frame while it is selected. The whole tile is a button.
/// </summary>
public class DeckWidget : MonoBehaviour
{
    [SerializeField]
    private Button mButton;
    [SerializeField]
    private TextMeshProUGUI mNameText;
    [SerializeField]
    private MeshRenderer mIdRenderer;
    [SerializeField]
    private GameObject mUnsupportedMark;
    [SerializeField]
    private GameObject mSelectedFrame;

    private Deck mDeck;

    public event Action<DeckWidget> Clicked;

    void Awake()
    {
        mButton.onClick.AddListener(() => Clicked?.Invoke(this));
    }

    public void SetDeck(Deck deck, ImageCache imageCache)
    {
        mDeck = deck;
        mNameText.text = deck.Name;
        // Unsupported identities have no image loaded, so the lookup that tolerates a miss is used.
        mIdRenderer.material.mainTexture = imageCache.GetCardImageOrNull(deck.Identity);
        mUnsupportedMark.SetActive(!deck.IsSupported);
        SetIsSelected(false);
    }

    public Deck GetDeck()
    {
        return mDeck;
    }

    public void SetIsSelected(bool selected)
    {
        mSelectedFrame.SetActive(selected);
    }
}
