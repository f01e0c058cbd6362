/*
 * One subroutine line in the encounter view. It shows the subroutine's text and a state icon, and
 * offers either a button or a checkbox for selection. Button clicks and checkbox changes are
 * relayed as the SelectionButtonClicked and SelectedChanged events for the owning panel to handle.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SubroutineRow : MonoBehaviour
{
    /// <summary>
    /// Chooses which selection control is visible; None hides both.
    /// </summary>
    public enum SelectionMode
    {
        None,
        Button,
        Checkbox
    }

    [SerializeField]
    private Button mSelectButton;
    [SerializeField]
    private Toggle mSelectionToggle;
    [SerializeField]
    private Image mSubroutineIcon;
    [SerializeField]
    private Image mBrokenSubroutineIcon;
    [SerializeField]
    private Image mCurrentSubroutineIcon;
    [SerializeField]
    private TextMeshProUGUI mSubroutineText;

    public event Action SelectionButtonClicked;
    public event Action SelectedChanged;
    
    public void Awake()
    {
        mSelectButton.onClick.AddListener(OnSelectionButtonClicked);
        mSelectionToggle.onValueChanged.AddListener(OnSelectionToggleValueChanged);
    }

    void OnSelectionToggleValueChanged(bool arg0)
    {
        SelectedChanged?.Invoke();
    }

    void OnSelectionButtonClicked()
    {
        SelectionButtonClicked?.Invoke();
    }

    public bool IsSelected()
    {
        return mSelectionToggle.isOn;
    }

    /// <summary>
    /// Setting isOn raises the toggle's onValueChanged when the value actually changes, so this
    /// also fires SelectedChanged.
    /// </summary>
    public void SetIsSelected(bool selected)
    {
        mSelectionToggle.isOn = selected;
    }

    public void SetText(string text)
    {
        mSubroutineText.text = text;
    }
    
    public void SetSelectionMode(SelectionMode mode)
    {
        mSelectButton.gameObject.SetActive(mode == SelectionMode.Button);
        mSelectionToggle.gameObject.SetActive(mode == SelectionMode.Checkbox);
    }

    public void SetState(EncounterPanel.SubroutineState state)
    {
        // One icon shows for Normal, Broken or Current, and any other state hides all three. Only
        // Broken greys the text.
        mSubroutineText.color = state == EncounterPanel.SubroutineState.Broken ? Color.gray : Color.white;
        mSubroutineIcon.gameObject.SetActive(state == EncounterPanel.SubroutineState.Normal);
        mBrokenSubroutineIcon.gameObject.SetActive(state == EncounterPanel.SubroutineState.Broken);
        mCurrentSubroutineIcon.gameObject.SetActive(state == EncounterPanel.SubroutineState.Current);
    }

    public void SetSelectionButtonType(EncounterPanel.SelectionIconType iconType)
    {
    }
}
