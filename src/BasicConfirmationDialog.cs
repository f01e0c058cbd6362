/*
 * Runs a two-button confirmation popup: either button hides the dialog's own GameObject and then
 * raises its callback, and SetText fills the message label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class BasicConfirmationDialog : MonoBehaviour
{
    [SerializeField] Button mCancelButton;
    [SerializeField] Button mConfirmButton;
    [SerializeField] TextMeshProUGUI mText;

    public Action CancelClicked;
    public Action ConfirmClicked;

    private void Awake()
    {
        mCancelButton.onClick.AddListener(() =>
        {
            // The dialog is hidden first, so a handler can reopen it and it stays open.
            gameObject.SetActive(false);
            CancelClicked?.Invoke();
        });
        
        mConfirmButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            ConfirmClicked?.Invoke();
        });
    }

    public void SetText(string text)
    {
        mText.text = text;
    }
}
