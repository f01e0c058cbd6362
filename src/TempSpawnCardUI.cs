/*
 * Pop-up search box for card names. Releasing S opens it and focuses the text field; typing
 * filters mCards case-insensitively; the arrow keys move a green highlight through the matches;
 * Escape hides it. OnGUI records key releases as flags, and Update acts on them and clears them,
 * so each release counts once.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Cards;
using UnityEngine;

public class TempSpawnCardUI : MonoBehaviour
{
    string mSearchText = "";
    /// <summary>
    /// Starts different from mSearchText so that the first visible GUI pass builds the filtered
    /// list.
    /// </summary>
    string mLastSearchText = "not empty";
    List<string> mCards = new List<string>();
    List<string> mFilteredList = new List<string>();
    int mIndex = 0;
    bool mDown = false;
    bool mUp = false;
    bool mEnter = false;
    bool mEscape = false;
    bool mFocus = false;
    bool mVisible = false;

    public void Update()
    {
        // S is checked only while hidden, so typing S into the open box does not reopen or refocus
        // it.
        if (!mVisible)
        {
            if (Input.GetKeyUp(KeyCode.S))
            {
                mVisible = true;
                mFocus = true;
            }
        }
        if (mEscape)
        {
            mVisible = false;
        }
        if (mDown)
        {
            // The index stops at the last match and at zero, so the highlight does not wrap.
            if (mIndex < mFilteredList.Count - 1)
            {
                mIndex++;
            }
        }
        if (mUp)
        {
            if (mIndex > 0)
            {
                mIndex--;
            }
        }
        // Flags are cleared every frame, so a key release is acted on in at most one Update.
        mDown = false;
        mUp = false;
        mEnter = false;
        mEscape = false;
    }

    public void OnGUI()
    {
        if (!mVisible) return;
        if (Event.current.keyCode == KeyCode.DownArrow && Event.current.type == EventType.KeyUp)
        {
            mDown = true;
            Event.current = null;
        }
        if (Event.current.keyCode == KeyCode.UpArrow && Event.current.type == EventType.KeyUp)
        {
            mUp = true;
            Event.current = null;
        }
        if (Event.current.keyCode == KeyCode.Return && Event.current.type == EventType.KeyUp)
        {
            mEnter = true;
            Event.current = null;
        }
        if (Event.current.keyCode == KeyCode.Escape && Event.current.type == EventType.KeyUp)
        {
            mEscape = true;
            Event.current = null;
        }
        if (mLastSearchText != mSearchText)
        {
            mFilteredList.Clear();
            foreach (var card in mCards)
            {
                // Both sides are lowercased for a case-insensitive substring match; an empty
                // search matches every card.
                if (card.ToLower().Contains(mSearchText.ToLower()))
                {
                    mFilteredList.Add(card);
                }
            }
            mLastSearchText = mSearchText;
        }
        // Resets to the first entry when a narrower search shrinks the list below the highlighted
        // index.
        if (mIndex >= mFilteredList.Count)
        {
            mIndex = 0;
        }
        GUILayout.BeginHorizontal();
        GUILayout.Space(300);
        GUILayout.BeginVertical();
        // The control name lets GUI.FocusControl find this text field below.
        GUI.SetNextControlName("CardName");
        mSearchText = GUILayout.TextField(mSearchText, GUILayout.MinWidth(200));
        for (var i = 0; i < mFilteredList.Count; i++)
        {
            if (i == mIndex)
            {
                GUI.color = Color.green;
            }
            GUILayout.Label(mFilteredList[i]);
            GUI.color = Color.white;
        }
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
        // Focus is requested only after the field exists in this pass, and only once per opening.
        if (mFocus)
        {
            GUI.FocusControl("CardName");
            mFocus = false;
        }
    }
}
