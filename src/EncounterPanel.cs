using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Subroutines of the encountered card, one SubroutineRow each. During a selection the offered rows
/// get a button (exactly one to pick) or a checkbox plus the Done button, and the chosen subroutine
/// indices are raised through SelectionMade.
/// </summary>
public class EncounterPanel : MonoBehaviour
{
    public enum SubroutineState
    {
        Normal,
        Broken,
        Resolving,
        // The row shows the subroutine that resolves now as the current one.
        Current = Resolving
    }

    public enum SelectionIconType
    {
        Break
    }

    public class SubroutineDisplayState
    {
        public SubroutineState State;
        public string Text;
    }

    [SerializeField]
    private TextMeshProUGUI mTitleText;
    [SerializeField]
    private SubroutineRow mSubroutineRowPrefab;
    [SerializeField]
    private Transform mRowRoot;
    [SerializeField]
    private Button mDoneButton;

    public event Action<List<int>> SelectionMade;

    private List<SubroutineRow> mRows = new List<SubroutineRow>();

    /// <summary>
    /// Null while no selection is running; otherwise the subroutine indices that may be chosen.
    /// </summary>
    private List<int> mOptions;
    private int mMinimum;
    private int mMaximum;
    private List<int> mMaxBreakSet;
    private int mMaxBreaksFromSet;
    private SelectionIconType mIconType;

    void Awake()
    {
        mDoneButton.onClick.AddListener(OnDoneClicked);
        mDoneButton.gameObject.SetActive(false);
    }

    public void SetTitleText(string text)
    {
        mTitleText.text = text;
    }

    /// <summary>
    /// Rows are reused and only added or removed to match the count, so a running selection keeps
    /// its checkboxes when the state is refreshed.
    /// </summary>
    public void SetSubroutines(List<SubroutineDisplayState> subroutines)
    {
        while (mRows.Count < subroutines.Count)
        {
            var row = Instantiate(mSubroutineRowPrefab);
            row.transform.SetParent(mRowRoot, false);
            int index = mRows.Count;
            // Numbered from 1, so each row's controls can be told apart by name.
            row.name = "Subroutine" + (index + 1);
            row.SelectionButtonClicked += () => OnRowButtonClicked(index);
            row.SelectedChanged += RefreshDoneButton;
            mRows.Add(row);
        }

        while (mRows.Count > subroutines.Count)
        {
            Destroy(mRows.Last().gameObject);
            mRows.RemoveAt(mRows.Count - 1);
        }

        for (int i = 0; i < subroutines.Count; i++)
        {
            mRows[i].SetText(subroutines[i].Text);
            mRows[i].SetState(subroutines[i].State);
        }

        ApplySelectionMode();
    }

    /// <summary>
    /// maximum 0 means no upper limit. At most maxBreaksFromSet of the chosen indices may come from
    /// maxBreakSet, when a set is given.
    /// </summary>
    public void BeginSelection(List<int> options, int minimum, int maximum, List<int> maxBreakSet, int maxBreaksFromSet, SelectionIconType iconType)
    {
        mOptions = options;
        mMinimum = minimum;
        mMaximum = maximum;
        mMaxBreakSet = maxBreakSet;
        mMaxBreaksFromSet = maxBreaksFromSet;
        mIconType = iconType;

        foreach (var row in mRows)
        {
            row.SetIsSelected(false);
        }

        ApplySelectionMode();
    }

    bool IsSingleChoice()
    {
        return mMinimum == 1 && mMaximum == 1;
    }

    void ApplySelectionMode()
    {
        for (int i = 0; i < mRows.Count; i++)
        {
            var mode = SubroutineRow.SelectionMode.None;
            if (mOptions != null && mOptions.Contains(i))
            {
                // A single pick that the break-set limit forbids is not offered at all.
                if (!IsSingleChoice())
                    mode = SubroutineRow.SelectionMode.Checkbox;
                else if (IsValidSelection(new List<int> { i }))
                    mode = SubroutineRow.SelectionMode.Button;
            }

            mRows[i].SetSelectionMode(mode);
            mRows[i].SetSelectionButtonType(mIconType);
        }

        mDoneButton.gameObject.SetActive(mOptions != null && !IsSingleChoice());
        RefreshDoneButton();
    }

    List<int> GetCheckedIndices()
    {
        return mOptions.Where(i => i < mRows.Count && mRows[i].IsSelected()).ToList();
    }

    /// <summary>
    /// The same limits the engine checks on a subroutine response.
    /// </summary>
    bool IsValidSelection(List<int> chosen)
    {
        if (chosen.Count < mMinimum)
            return false;
        if (mMaximum != 0 && chosen.Count > mMaximum)
            return false;
        if (mMaxBreakSet != null && chosen.Count(i => mMaxBreakSet.Contains(i)) > mMaxBreaksFromSet)
            return false;
        return true;
    }

    void RefreshDoneButton()
    {
        if (mOptions != null)
        {
            mDoneButton.interactable = IsValidSelection(GetCheckedIndices());
        }
    }

    void OnRowButtonClicked(int index)
    {
        if (mOptions != null && IsSingleChoice() && mOptions.Contains(index))
        {
            Submit(new List<int> { index });
        }
    }

    void OnDoneClicked()
    {
        if (mOptions == null)
            return;

        var chosen = GetCheckedIndices();
        if (IsValidSelection(chosen))
        {
            Submit(chosen);
        }
    }

    /// <summary>
    /// The selection ends before the event is raised, so the rows are back to plain display when
    /// the next request arrives.
    /// </summary>
    void Submit(List<int> chosen)
    {
        mOptions = null;
        foreach (var row in mRows)
        {
            row.SetIsSelected(false);
        }
        ApplySelectionMode();
        SelectionMade?.Invoke(chosen);
    }
}
