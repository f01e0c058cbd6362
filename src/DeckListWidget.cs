using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scrollable list of deck tiles; SpawnDecks replaces every tile, and a click on any tile is passed
/// on through DeckWidgetClicked.
/// </summary>
public class DeckListWidget : MonoBehaviour
{
    [SerializeField]
    private DeckWidget mDeckWidgetPrefab;
    [SerializeField]
    private Transform mContentRoot;

    private List<DeckWidget> mWidgets = new List<DeckWidget>();

    public event Action<DeckWidget> DeckWidgetClicked;

    public void SpawnDecks(List<Deck> decks, ImageCache imageCache)
    {
        foreach (var widget in mWidgets)
        {
            Destroy(widget.gameObject);
        }
        mWidgets.Clear();

        foreach (var deck in decks)
        {
            var widget = Instantiate(mDeckWidgetPrefab);
            widget.transform.SetParent(mContentRoot, false);
            widget.SetDeck(deck, imageCache);
            widget.Clicked += w => DeckWidgetClicked?.Invoke(w);
            mWidgets.Add(widget);
        }
    }
}
