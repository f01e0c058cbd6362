/*
 * Settings overlay for auto-pass stops, credit and trash prompts, full screen, closing, conceding
 * and quitting. Awake gives the four stop dropdowns the same four labels and wires each control so
 * that a change is written straight into mAutoPassSettings. Show must run before the user edits
 * anything, because it loads that settings value from the scene's EntryPoint and pushes its
 * current values into the controls. Concede hides the panel and raises ConcedePressed for
 * subscribers.
 */
using System;
using System.Collections.Generic;
using Netrunner.Client;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : MonoBehaviour
{
    public TMP_Dropdown StopToRezIceWhenApproachingDropDown;
    public TMP_Dropdown StopToRezServerCardWhenApproaching;
    public TMP_Dropdown StopToRezAtStartOfTurn;
    public TMP_Dropdown StopToRezBeforeAccess;
    public Toggle AutoselectCreditSpending;
    public Toggle DontPromptForInstallTrashWhenNotRequired;
    public Toggle FullScreenToggle;
    public Button CloseButton;
    public Button ConcedeButton;
    public Button ExitButton;
    public GameObject GameControlsContainer;

    /// <summary>
    /// Set in Show from the scene's EntryPoint. The listeners added in Awake write into it, so it
    /// must be assigned before any control is changed.
    /// </summary>
    AutoPassSettings mAutoPassSettings;
    bool mMatchIsEnded = false;

    public event Action ConcedePressed;

    void Awake()
    {
        // Options are filled before any listener or value is set. Each dropdown index (0 to 3) is
        // cast directly to StopType, so these four labels line up with StopType values by
        // position.
        PopulateDropDownWithStopTypes(StopToRezIceWhenApproachingDropDown);
        PopulateDropDownWithStopTypes(StopToRezServerCardWhenApproaching);
        PopulateDropDownWithStopTypes(StopToRezAtStartOfTurn);
        PopulateDropDownWithStopTypes(StopToRezBeforeAccess);
        StopToRezIceWhenApproachingDropDown.onValueChanged.AddListener(v =>
        {
            mAutoPassSettings.StopToRezIceWhenApproaching = (StopType)v;
        });
        StopToRezServerCardWhenApproaching.onValueChanged.AddListener(v =>
        {
            mAutoPassSettings.StopToRezServerCardWhenApproaching = (StopType)v;
        });
        StopToRezAtStartOfTurn.onValueChanged.AddListener(v =>
        {
            mAutoPassSettings.StopToRezAtStartOfTurn = (StopType)v;
        });
        StopToRezBeforeAccess.onValueChanged.AddListener(v =>
        {
            mAutoPassSettings.StopToRezBeforeAccess = (StopType)v;
        });
        AutoselectCreditSpending.onValueChanged.AddListener(b =>
        {
            mAutoPassSettings.AutoselectCreditSpending = b;
        });
        DontPromptForInstallTrashWhenNotRequired.onValueChanged.AddListener(b =>
        {
            // The toggle is phrased negatively, so its state is inverted: checking it sets
            // PromptForInstallTrashWhenNotRequired to false. Show applies the same inversion when
            // it loads the value.
            mAutoPassSettings.PromptForInstallTrashWhenNotRequired = !b;
        });
        FullScreenToggle.onValueChanged.AddListener(ToggleFullScreen);
        CloseButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
        ConcedeButton.onClick.AddListener(() =>
        {
            // The panel hides before ConcedePressed fires, so handlers see it already inactive.
            gameObject.SetActive(false);
            ConcedePressed?.Invoke();
        });
        ExitButton.onClick.AddListener(() =>
        {
            Application.Quit();
        });
    }

    void ToggleFullScreen(bool isFullScreen)
    {
        Screen.fullScreen = isFullScreen;
    }

    void PopulateDropDownWithStopTypes(TMP_Dropdown dropdown)
    {
        // Replaces any existing options. A label's position in this list is the integer that Awake
        // and Show convert to and from StopType.
        dropdown.options = new List<TMP_Dropdown.OptionData>
        {
            new TMP_Dropdown.OptionData { text = "Never" },
            new TMP_Dropdown.OptionData { text = "Always" },
            new TMP_Dropdown.OptionData { text = "Bluff" },
            new TMP_Dropdown.OptionData { text = "Smart" },
        };
    }

    public void Show(bool showGameControls)
    {
        // FindObjectOfType searches the scene on every Show. If there is no EntryPoint it returns
        // null, and reading AutoPassSettings then throws.
        mAutoPassSettings = FindObjectOfType<EntryPoint>().AutoPassSettings;
        gameObject.SetActive(true);
        // Game controls are hidden outside a match, and their values are refreshed only when they
        // are shown.
        GameControlsContainer.SetActive(showGameControls);
        if (showGameControls)
        {
            // SetValueWithoutNotify keeps the Awake listeners from firing. The toggles below set
            // isOn instead, which does raise onValueChanged when the value changes; that writes
            // the same value back into mAutoPassSettings.
            StopToRezIceWhenApproachingDropDown.SetValueWithoutNotify((int)mAutoPassSettings.StopToRezIceWhenApproaching);
            StopToRezServerCardWhenApproaching.SetValueWithoutNotify((int)mAutoPassSettings.StopToRezServerCardWhenApproaching);
            StopToRezAtStartOfTurn.SetValueWithoutNotify((int)mAutoPassSettings.StopToRezAtStartOfTurn);
            StopToRezBeforeAccess.SetValueWithoutNotify((int)mAutoPassSettings.StopToRezBeforeAccess);
            AutoselectCreditSpending.isOn = mAutoPassSettings.AutoselectCreditSpending;
            DontPromptForInstallTrashWhenNotRequired.isOn = !mAutoPassSettings.PromptForInstallTrashWhenNotRequired;
        }
    }

    public void SetMatchIsEnded(bool matchIsEnded)
    {
        mMatchIsEnded = matchIsEnded;
    }
}
