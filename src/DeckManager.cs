/*
 * Drives the deck list screen in one of two modes. In Select mode a click reports the deck through
 * DeckSelected at once; in Manage mode a click highlights the deck and enables edit and delete.
 * Init must supply the repository, image cache and card database before decks are shown, deleted,
 * generated or imported. Deletion goes through a confirmation dialog, and mDeckPendingDelete holds
 * the target between BeginDelete and the dialog's callback. Each redraw of the list clears the
 * selection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;

public class DeckManager : MonoBehaviour
{
    public enum DeckManagerMode 
    {
        Select,
        Manage
    }
    
    
    [SerializeField] DeckListWidget mDeckListWidget;
    [SerializeField] Button mBackButton_Select;
    [SerializeField] Button mBackButton_Manage;
    [SerializeField] Transform mTopBar_Manage;
    [SerializeField] Transform mTopBar_Select;
    [SerializeField] Transform mBottomBar_Manage;
    [SerializeField] Button mFilterCorpButton;
    [SerializeField] Button mFilterRunnerButton;
    [SerializeField] Button mFilterBothButton;
    [SerializeField] Button mDeleteButton;
    [SerializeField] Button mEditButton;
    [SerializeField] Button mCreateButton;
    [SerializeField] Button mGenerateCorpDeckButton;
    [SerializeField] Button mGenerateRunnerDeckButton;
    [SerializeField] Button mImportButton;
    [SerializeField] BasicConfirmationDialog mDeleteDeckConfirmation;
    [SerializeField] ImportDeckDialog mImportDialog;

    public Action BackButtonClicked;
    public Action<Deck> DeckSelected;
    public Action<Deck> DeckEdited;

    DeckRepository mDeckRepository;
    ImageCache mImageCache;
    CardDatabase mCardDatabase;

    /// <summary>
    /// Starts at Both, so the first display lists corporation decks and then runner decks.
    /// </summary>
    PlayerSide mSideFilter = PlayerSide.Both;

    DeckManagerMode mMode = DeckManagerMode.Manage;

    Deck mSelectedDeck;
    DeckWidget mSelectedDeckWidget;

    /// <summary>
    /// Set by BeginDelete and cleared by either dialog callback; the delete acts on this deck
    /// rather than on the current selection.
    /// </summary>
    Deck mDeckPendingDelete;

    private void Awake()
    {
        mBackButton_Select.onClick.AddListener(() =>
        {
            BackButtonClicked?.Invoke();
        });
        
        mBackButton_Manage.onClick.AddListener(() =>
        {
            BackButtonClicked?.Invoke();
        });


        mDeckListWidget.DeckWidgetClicked += OnDeckWidgetClicked;
        // Nothing is selected yet, so edit and delete start disabled.
        mEditButton.interactable = false;
        mDeleteButton.interactable = false;
        mEditButton.onClick.AddListener(() =>
        {
            DeckEdited?.Invoke(mSelectedDeck);
        });
        
        mDeleteButton.onClick.AddListener(BeginDelete);

        mDeleteDeckConfirmation.CancelClicked += CancelDelete;
        mDeleteDeckConfirmation.ConfirmClicked += ConfirmDelete;

        mFilterCorpButton.onClick.AddListener(() =>
        {
            SetSideFilter(PlayerSide.Corporation);
            UpdateDeckDisplay();
        });

        mFilterRunnerButton.onClick.AddListener(() =>
        {
            SetSideFilter(PlayerSide.Runner);
            UpdateDeckDisplay();
        });

        mFilterBothButton.onClick.AddListener(() =>
        {
            SetSideFilter(PlayerSide.Both);
            UpdateDeckDisplay();
        });

        mCreateButton.onClick.AddListener(() =>
        {
            // Create passes a new empty Deck to the same editor callback that Edit uses.
            DeckEdited?.Invoke(new Deck());
        });

        mGenerateCorpDeckButton.onClick.AddListener(GenerateCorpDeck);
        mGenerateRunnerDeckButton.onClick.AddListener(GenerateRunnerDeck);
        mImportButton.onClick.AddListener(() =>
        {
            mImportDialog.gameObject.SetActive(true);
            mImportDialog.Clear();
        });

        mImportDialog.SaveDeckClicked += (Deck deck) =>
        {
            // Imported decks are saved through DeckSaving and the list is redrawn, which also
            // drops the current selection.
            DeckSaving.AddAndSaveDeck(deck, mDeckRepository);
            UpdateDeckDisplay();
        };
    }

    void GenerateRunnerDeck()
    {
        DeckGenerator gen = new DeckGenerator(mCardDatabase);
        Deck d = gen.GenerateRandomRunnerDeck();
        // The generated deck sits in the repository only across RefreshSupportedDecks; it is then
        // removed and passed straight to DeckSelected, so it is not listed.
        mDeckRepository.AddDeck(d);
        mDeckRepository.RefreshSupportedDecks();
        mDeckRepository.RemoveDeck(d);
        DeckSelected?.Invoke(d);
    }

    void GenerateCorpDeck()
    {
        DeckGenerator gen = new DeckGenerator(mCardDatabase);
        Deck d = gen.GenerateRandomCorpDeck();
        mDeckRepository.AddDeck(d);
        mDeckRepository.RefreshSupportedDecks();
        mDeckRepository.RemoveDeck(d);
        DeckSelected?.Invoke(d);
    }

    void BeginDelete()
    {
        // Captures the highlighted deck; the delete button is enabled only once one exists.
        mDeckPendingDelete = mSelectedDeck;
        mDeleteDeckConfirmation.SetText("Are you sure you want to delete the deck \"" + mDeckPendingDelete.Name + "\"");
        mDeleteDeckConfirmation.gameObject.SetActive(true);
    }

    void CancelDelete()
    {
        mDeckPendingDelete = null;
    }

    void ConfirmDelete()
    {
        // Removes the deck from the repository, then deletes its file when the platform supports
        // saving. A runner deck with Filename x maps to Decks/Runner/x.txt under
        // streamingAssetsPath, and a deck of any other side goes to the Corp folder.
        mDeckRepository.RemoveDeck(mDeckPendingDelete);

        if (UnityUtilities.PlatformSupportsSaving())
        {
            string folder = mDeckPendingDelete.Identity.Side == PlayerSide.Runner ? "Runner" : "Corp";
            File.Delete(Path.Combine(Application.streamingAssetsPath, "Decks", folder, mDeckPendingDelete.Filename + ".txt"));
        }

        if (mSelectedDeck == mDeckPendingDelete)
        {
            mSelectedDeckWidget = null;
            mSelectedDeck = null;
        }

        mDeckPendingDelete = null;
        UpdateDeckDisplay();
    }

    void OnDeckWidgetClicked(DeckWidget deckWidget)
    {

        // In Select mode the click returns the deck without touching the highlight or the buttons.
        if (mMode == DeckManagerMode.Select)
        {
            DeckSelected?.Invoke(deckWidget.GetDeck());
            return;
        }
        
        mSelectedDeck = deckWidget.GetDeck();
        // The previous widget, if any, is unhighlighted before the new one takes over.
        mSelectedDeckWidget?.SetIsSelected(false);
        mSelectedDeckWidget = deckWidget;
        mSelectedDeckWidget.SetIsSelected(true);
        mEditButton.interactable = true;
        mDeleteButton.interactable = true;
    }

    public void Init(DeckRepository deckRepository, ImageCache imageCache, CardDatabase cardDatabase)
    {
        mDeckRepository = deckRepository;
        mImageCache = imageCache;
        mCardDatabase = cardDatabase;
        mImportDialog.Init(mCardDatabase, mImageCache);
    }

    public void SetMode(DeckManagerMode mode)
    {
        mMode = mode;
        // Manage mode shows its top and bottom bars; Select mode shows only its own top bar.
        mTopBar_Manage.gameObject.SetActive(mode == DeckManagerMode.Manage);
        mTopBar_Select.gameObject.SetActive(mode == DeckManagerMode.Select);
        mBottomBar_Manage.gameObject.SetActive(mode == DeckManagerMode.Manage);
    }

    public void SetSideFilter(PlayerSide side)
    {
        // Only stores the side; callers redraw with UpdateDeckDisplay, as the filter buttons do.
        mSideFilter = side;
    }

    public void UpdateDeckDisplay()
    {
        // The list is respawned, so the old widget reference and the selection are dropped, and
        // edit and delete are disabled below.
        mSelectedDeck = null;
        mSelectedDeckWidget = null;
        
        List<Deck> decks = null;

        if (mSideFilter == PlayerSide.Corporation)
        {
            decks = mDeckRepository.CorpDecks;
        }
        else if(mSideFilter == PlayerSide.Runner)
        {
            decks = mDeckRepository.RunnerDecks;
        }
        else
        {
            // Both: corporation decks followed by runner decks, in a new list.
            decks = mDeckRepository.CorpDecks.Concat(mDeckRepository.RunnerDecks).ToList();
        }
        
        mDeckListWidget.GetComponent<DeckListWidget>().SpawnDecks(decks, mImageCache);
        mEditButton.interactable = false;
        mDeleteButton.interactable = false;
    }

    public bool HandleEscape()
    {
        // Closes the delete dialog if it is open, otherwise the import dialog, and returns true so
        // the caller treats Escape as handled; false means neither was open. Closing the delete
        // dialog here skips CancelClicked, so mDeckPendingDelete stays set until the next
        // BeginDelete.
        if (mDeleteDeckConfirmation.gameObject.activeInHierarchy)
        {
            mDeleteDeckConfirmation.gameObject.SetActive(false);
            return true;
        }

        if (mImportDialog.gameObject.activeInHierarchy)
        {
            mImportDialog.Clear();
            mImportDialog.gameObject.SetActive(false);
            return true;
        }
        
        return false;
    }


}
