/*
 * Buffers lines passed to AddText and appends them to a scroll view's text on the next Update,
 * keeping the view pinned to the bottom. Each frame the panel is resized to 20% of screen width
 * minus 20 and half the screen height, and Start finds its children by the paths "ScrollArea" and
 * "ScrollArea/Text".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LogUI : MonoBehaviour
{
    Text mTextField;
    ScrollRect mScrollArea;

    List<string> mNewText = new List<string>();
    bool mScrollToBottom;

    void Start()
    {
        mScrollArea = transform.Find("ScrollArea").GetComponent<ScrollRect>();
        mTextField = transform.Find("ScrollArea/Text").GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        RectTransform rectTrans = (RectTransform)gameObject.transform;
        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0.2f * Screen.width - 20);
        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0.5f * Screen.height);

        if (mScrollToBottom)
        {
            mScrollArea.verticalNormalizedPosition = 0;
            mScrollToBottom = false;
        }

        // Scrolling happens before the new lines are appended, so the flag is set again and the
        // next frame scrolls once the content has grown.
        if (mNewText.Count > 0 && mScrollArea.verticalNormalizedPosition == 0)
        {
            mScrollToBottom = true;
        }

        foreach (string newText in mNewText)
        {
            mTextField.text += "\n" + newText;
        }
        mNewText.Clear();
    }

    public void AddText(string text)
    {
        mNewText.Add(text);
        mScrollToBottom = true;
    }
}
