/*
 * An immediate-mode deck editor: Show loads a deck and resets the name, filter and scroll state,
 * and OnGUI, called during a GUI pass, draws three columns. The columns hold the name with Save
 * and Close, the deck contents or an identity picker, and a filtered list of cards to add. The
 * passed Deck is edited in place, and Save or Close are recorded in locals and raised as events
 * only after the layout is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

class TempDeckEditor
{
    private string mDeckEditorName = "";
    private Deck mEditedDeck;

    private string mDeckEditorFilterText = "";

    public event Action<Deck> DeckSaved;
    public event Action Closed;

    private Vector2 mDeckEditorDeckScrollPos;
    private Vector2 mDeckEditorListScrollPos;

    private CardDatabase mCardDatabase;

    public TempDeckEditor(CardDatabase cardDatabase)
    {
        mCardDatabase = cardDatabase;
    }

    public void Show(Deck deck)
    {
        // Only a reference is kept, so every click below changes the caller's Deck even if Save is
        // never pressed.
        mEditedDeck = deck;
        mDeckEditorName = deck.Filename ?? "";
        mDeckEditorFilterText = "";

        mDeckEditorDeckScrollPos = Vector2.zero;
        mDeckEditorListScrollPos = Vector2.zero;
    }

    public void OnGUI()
    {
        // Results are collected here and events fire after EndHorizontal, so handlers run with the
        // layout groups already balanced.
        Deck savedDeck = null;
        bool close = false;

        GUILayout.BeginHorizontal();
        {
            GUILayout.BeginVertical(); // Name / button(s)
            {
                GUILayout.Label("This deckbuilder is a garbage placeholder.\n I built it in 2 hours in 200 lines of code.\n You are much better off building\na deck in NRDB and importing it.");

                if (GUILayout.Button("Close"))
                {
                    close = true;
                }

                GUILayout.Label("Name:");
                // The name can only be edited for a deck without a filename. Resetting GUI.enabled
                // afterwards disables just this field.
                GUI.enabled = mEditedDeck.Filename == null || mEditedDeck.Filename == "";
                mDeckEditorName = GUILayout.TextField(mDeckEditorName, GUILayout.MinWidth(200));
                GUI.enabled = true;

                // An empty name passes this check, which is why Save also requires a length above
                // zero.
                bool nameIsValid = mDeckEditorName.All(c => !Path.GetInvalidFileNameChars().Contains(c));
                bool validSide = mEditedDeck.Identity != null && mEditedDeck.NonIdCards.All(c => c.Side == mEditedDeck.Identity.Side);
                // Only the first failing rule is shown, in this order.
                if (!nameIsValid)
                    GUILayout.Label("Name is invalid (use legal file characters)");
                else if (mEditedDeck.Identity == null)
                    GUILayout.Label("Need an Identity");
                else if (!validSide)
                    GUILayout.Label("Don't mix corp/runner cards");
                else if (mEditedDeck.NonIdCards.Count < 15)
                    GUILayout.Label("Add more cards");

                // Save needs at least 15 non-identity cards, a non-empty legal name, an identity,
                // and every card on the identity's side.
                GUI.enabled = mEditedDeck.NonIdCards.Count >= 15 && nameIsValid && mEditedDeck.Identity != null && validSide && mDeckEditorName.Length > 0;
                if (GUILayout.Button("Save"))
                {
                    // The filename is written to the deck only on Save, so the typed name is
                    // dropped on Close.
                    mEditedDeck.Filename = mDeckEditorName;
                    savedDeck = mEditedDeck;
                    close = true;
                }
                GUI.enabled = true;
            }
            GUILayout.EndVertical();

            GUILayout.Space(20);

            GUILayout.BeginVertical();
            {
                mDeckEditorDeckScrollPos = GUILayout.BeginScrollView(mDeckEditorDeckScrollPos);
                {
                    if (mEditedDeck.Identity == null)
                    {
                        GUILayout.Label("Select an Identity:");
                        GUILayout.Space(20);

                        foreach (CardInfo card in mCardDatabase.GetSupportedCards().Where(c => c.Type == CardType.Identity))
                        {
                            if (GUILayout.Button(card.Title))
                                mEditedDeck.Identity = card;
                        }
                    }
                    else
                    {
                        GUILayout.Label("Cards in Deck: (click to remove)");
                        GUILayout.Space(20);

                        // Unsupported cards are drawn red with a suffix. Clicking the identity
                        // clears it, which brings back the identity picker and hides the add
                        // column.
                        bool IdSupported = mCardDatabase.IsIdSupported(mEditedDeck.Identity.ID);
                        GUI.color = IdSupported ? Color.white : Color.red;
                        if (GUILayout.Button(mEditedDeck.Identity.Title + (IdSupported ? "" : " [Unsupported]")))
                            mEditedDeck.Identity = null;
                        GUI.color = Color.white;

                        GUILayout.Space(20);

                        foreach (var g in mEditedDeck.NonIdCards.GroupBy(c => c.Title).OrderBy(g => g.First().Type).ThenBy(g => g.First().Title))
                        {
                            bool isSupported = mCardDatabase.IsIdSupported(g.First().ID);
                            GUI.color = isSupported ? Color.white : Color.red;
                            if (GUILayout.Button(string.Format("{0} {1}", g.Count(), g.Key) + (isSupported ? "" : " [Unsupported]")))
                                mEditedDeck.NonIdCards.Remove(g.First());
                            GUI.color = Color.white;
                        }

                    }
                }
                GUILayout.EndScrollView();
            }
            GUILayout.EndVertical();

            GUILayout.Space(20);

            if (mEditedDeck.Identity != null)
            {
                // Add New Cards
                GUILayout.BeginVertical();
                {
                    GUILayout.Label("Available Cards: (click to add)");
                    GUILayout.Space(20);

                    GUILayout.BeginHorizontal();

                    GUILayout.Label("Filter:");
                    mDeckEditorFilterText = GUILayout.TextField(mDeckEditorFilterText, GUILayout.MinWidth(200));

                    GUILayout.EndHorizontal();

                    // The filter is lowercased, split on spaces and stripped of empty tokens, and
                    // a title is listed only if it contains every token. "sure gam" matches "Sure
                    // Gamble", and an empty filter lists everything.
                    var filter = mDeckEditorFilterText.ToLower().Split(new[] { ' ' }).Where(t => t.Length > 0).ToArray();

                    mDeckEditorListScrollPos = GUILayout.BeginScrollView(mDeckEditorListScrollPos);
                    {
                        // Lists distinct titles of supported, non-identity cards on the identity's
                        // side, and each click adds one card looked up by that title.
                        foreach (var name in mCardDatabase.GetSupportedCards().Where(ci => ci.Side == mEditedDeck.Identity.Side && ci.Type != CardType.Identity).Select(ci => ci.Title).Distinct().ToList())
                        {
                            if (filter.All(t => name.ToLower().Contains(t)))
                                if (GUILayout.Button(name))
                                    mEditedDeck.NonIdCards.Add(mCardDatabase.GetCardInfoFromName(name));
                        }
                    }
                    GUILayout.EndScrollView();



                }
                GUILayout.EndVertical();
            }
        }
        GUILayout.EndHorizontal();

        // When Save is clicked, DeckSaved fires before Closed.
        if (savedDeck != null)
            DeckSaved?.Invoke(savedDeck);

        if (close)
            Closed?.Invoke();
    }
}
