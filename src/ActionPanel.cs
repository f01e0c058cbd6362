/*
 * Drives one action panel made of four sub-panels: basic actions, a pass button, a
 * continue-or-jack-out pair, and a scrolling list of options. Awake wires each fixed button once
 * to a lambda that invokes whatever callback field is current at click time, so each Show method
 * only swaps callback fields and button states. Every Show method activates its own sub-panel and
 * deactivates the other three, and Hide deactivates all four. List buttons are created only when
 * needed, kept in a pool, and reused on later calls.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActionPanel : MonoBehaviour
{
    [SerializeField]
    RectTransform mBasicActionPanel;
    [SerializeField]
    RectTransform mActionListPanel;
    [SerializeField]
    RectTransform mJackOutContinuePanel;
    [SerializeField]
    RectTransform mPassPanel;
    [SerializeField]
    ScrollRect mScrollRect;

    [SerializeField]
    Button mCreditButton;
    [SerializeField]
    Button mDrawButton;
    [SerializeField]
    Button mContinueRunButton;
    [SerializeField]
    Button mJackOutButton;
    [SerializeField]
    Button mThirdBasicActionButton;
    [SerializeField]
    Button mPassButton;

    [SerializeField]
    GameObject mDangerIcon;
    [SerializeField]
    GameObject mWarningIcon;
    [SerializeField]
    GameObject mDoneIcon;

    [SerializeField]
    TextMeshProUGUI mPassInfoText;

    [SerializeField]
    RectTransform mListContentRoot;
    [SerializeField]
    Button mListButtonPrefab;

    /// <summary>
    /// Callback fields are read at click time by the listeners added in Awake; a null field makes
    /// the click do nothing because of the null-conditional invoke.
    /// </summary>
    System.Action OnCreditClicked = null;
    System.Action OnDrawClicked = null;
    System.Action OnContinueRunClicked = null;
    System.Action OnJackOutClicked = null;
    System.Action OnThirdBasicActionClicked = null;
    System.Action OnPassButtonClicked = null;
    /// <summary>
    /// Indexed by list button position and replaced as a whole by each ShowActionList call, so
    /// pooled buttons always call into the latest list.
    /// </summary>
    List<System.Action> OnListButtonClicked = null;

    /// <summary>
    /// Pool of instantiated list buttons; it only grows, and buttons beyond the current option
    /// count are hidden rather than destroyed.
    /// </summary>
    List<Button> mButtonList = new List<Button>();

    public enum PassButtonStyle
    {
        Normal,
        OnlyChoice,
        Warning,
        Danger
    }

    /// <summary>
    /// The lambdas capture the panel instead of the current delegates, so assigning a callback
    /// field later changes what a button does without touching onClick.
    /// </summary>
    public void Awake()
    {
        mCreditButton.onClick.AddListener(() => OnCreditClicked?.Invoke());
        mDrawButton.onClick.AddListener(() => OnDrawClicked?.Invoke());
        mThirdBasicActionButton.onClick.AddListener(() => OnThirdBasicActionClicked?.Invoke());

        mContinueRunButton.onClick.AddListener(() => OnContinueRunClicked?.Invoke());
        mJackOutButton.onClick.AddListener(() => OnJackOutClicked?.Invoke());

        mPassButton.onClick.AddListener(() => OnPassButtonClicked?.Invoke());
    }

    public void ShowBasicActions(bool creditEnabled, bool drawEnabled, bool thirdActionEnabled, string thirdActionText, System.Action onCreditClicked, System.Action onDrawClicked, System.Action onThirdBasicActionClicked)
    {
        mActionListPanel.gameObject.SetActive(false);
        mBasicActionPanel.gameObject.SetActive(true);
        mJackOutContinuePanel.gameObject.SetActive(false);
        mPassPanel.gameObject.SetActive(false);

        OnCreditClicked = onCreditClicked;
        OnDrawClicked = onDrawClicked;
        OnThirdBasicActionClicked = onThirdBasicActionClicked;

        mCreditButton.interactable = creditEnabled;
        mDrawButton.interactable = drawEnabled;
        mThirdBasicActionButton.interactable = thirdActionEnabled;
        // The third button must have a direct child named Text with a TextMeshProUGUI component,
        // because the label is written through it.
        mThirdBasicActionButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = thirdActionText;
    }

    public void ShowPassButton(PassButtonStyle style, System.Action onPassClicked, string infoText)
    {
        mActionListPanel.gameObject.SetActive(false);
        mBasicActionPanel.gameObject.SetActive(false);
        mJackOutContinuePanel.gameObject.SetActive(false);
        mPassPanel.gameObject.SetActive(true);
        OnPassButtonClicked = onPassClicked;
        // The pass button is made interactable on every call, whatever its state was before.
        mPassButton.interactable = true;

        mPassInfoText.text = infoText;
        // Danger, Warning and OnlyChoice each turn on their own icon, and Normal turns on none, so
        // at most one icon is visible.
        mDangerIcon.SetActive(style == PassButtonStyle.Danger);
        mWarningIcon.SetActive(style == PassButtonStyle.Warning);
        mDoneIcon.SetActive(style == PassButtonStyle.OnlyChoice);

        // ColorBlock is a struct, so the copy is edited and then assigned back; editing the fields
        // of mPassButton.colors directly would not change the button.
        var buttonColors = mPassButton.colors;
        // OnlyChoice tints the button green, and every other style restores the white-to-grey
        // scheme, which undoes an earlier OnlyChoice tint.
        if (style == PassButtonStyle.OnlyChoice)
        {
            buttonColors.pressedColor = new Color(0f, 0.5f, 0f, 1f);
            buttonColors.normalColor = new Color(0f, 0.9f, 0f, 1f);
            buttonColors.highlightedColor = new Color(0f, 1f, 0f, 1f);
        }
        else
        {
            buttonColors.pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f);
            buttonColors.normalColor = new Color(1f, 1f, 1f, 1f);
            buttonColors.highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
        }
        mPassButton.colors = buttonColors;
    }

    public void ShowJackOutContinue(bool continueEnabled, bool jackOutEnabled, System.Action onContinueRunClicked, System.Action onJackOutClicked)
    {
        mActionListPanel.gameObject.SetActive(false);
        mBasicActionPanel.gameObject.SetActive(false);
        mJackOutContinuePanel.gameObject.SetActive(true);
        mPassPanel.gameObject.SetActive(false);

        OnContinueRunClicked = onContinueRunClicked;
        OnJackOutClicked = onJackOutClicked;

        mContinueRunButton.interactable = continueEnabled;
        mJackOutButton.interactable = jackOutEnabled;
    }

    public void ShowActionList(List<string> options, List<System.Action> onListButtonClicked, List<bool> enabled = null)
    {
        mActionListPanel.gameObject.SetActive(true);
        mBasicActionPanel.gameObject.SetActive(false);
        mJackOutContinuePanel.gameObject.SetActive(false);
        mPassPanel.gameObject.SetActive(false);

        // Options, callbacks and the optional enabled flags are matched by index, so the callback
        // list needs an entry for every option.
        OnListButtonClicked = onListButtonClicked;

        // Make sure we have enough buttons
        while (mButtonList.Count < options.Count)
        {
            Button newButton = Object.Instantiate<Button>(mListButtonPrefab);
            mButtonList.Add(newButton);
            newButton.transform.SetParent(mListContentRoot);
            // The index is copied into a local so each lambda keeps its own position: with three
            // options and an empty pool, the new buttons capture 0, 1 and 2.
            int capturedButtonIndex = mButtonList.Count - 1;
            newButton.onClick.AddListener(() => OnListButtonClicked[capturedButtonIndex]?.Invoke());
        }
        // Hide any extra buttons
        for (int i = options.Count; i < mButtonList.Count; ++i)
        {
            mButtonList[i].gameObject.SetActive(false);
        }
        // Set option text and enabled for buttons up to options.count
        for (int i = 0; i < options.Count; ++i)
        {
            var button = mButtonList[i];
            button.gameObject.SetActive(true);
            button.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = options[i];
            // A null enabled list enables every button; otherwise enabled must have an entry for
            // each option.
            button.interactable = enabled == null || enabled[i];
        }

        // The canvases are updated first so the scroll rect sees the new content size before its
        // position is reset; Vector2.up puts the view at the top of the list.
        Canvas.ForceUpdateCanvases();
        mScrollRect.normalizedPosition = Vector2.up;
    }

    public void Hide()
    {
        mActionListPanel.gameObject.SetActive(false);
        mBasicActionPanel.gameObject.SetActive(false);
        mJackOutContinuePanel.gameObject.SetActive(false);
        mPassPanel.gameObject.SetActive(false);
    }
}
