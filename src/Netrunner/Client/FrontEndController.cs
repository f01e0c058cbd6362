/*
 * Handles the main menu for choosing decks and starting matches. Awake hooks every button to an
 * event, and the listeners start the match; the menu only checks the port and that both decks are
 * chosen and supported. Init must run before the deck manager opens, since that path reads the
 * repository. Choosing a deck in the manager sets that side's deck. Editing opens a separate
 * editor on a copy, which returns to the manager when closed. The Show* status methods lock the
 * start buttons until ShowError clears the busy state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Netrunner.Client
{
    /// <summary>
    /// Main menu: the Corp and Runner decks for the next match, the address, port and friend code
    /// fields, one button per way to start a match, and the deck manager. A match can only be
    /// started once a deck of each side has been picked.
    /// </summary>
    public class FrontEndController : MonoBehaviour
    {
        /// <summary>
        /// Only one of this and the deck manager is active at a time.
        /// </summary>
        [SerializeField] private GameObject mMainMenu;
        [SerializeField] private DeckManager mDeckManager;

        [SerializeField] private Button mSelectCorpDeckButton;
        [SerializeField] private Button mSelectRunnerDeckButton;
        [SerializeField] private Button mManageDecksButton;
        [SerializeField] private TextMeshProUGUI mCorpDeckText;
        [SerializeField] private TextMeshProUGUI mRunnerDeckText;

        [SerializeField] private Button mInProcessEngineButton;
        [SerializeField] private Button mPlayAsCorpButton;
        [SerializeField] private Button mPlayAsRunnerButton;
        [SerializeField] private Button mAiVsAiButton;
        [SerializeField] private Button mConnectButton;
        [SerializeField] private Button mHostFriendGameButton;
        [SerializeField] private Button mJoinFriendGameButton;

        [SerializeField] private TMP_InputField mIpAddress;
        [SerializeField] private TMP_InputField mPort;
        [SerializeField] private TMP_InputField mFriendCode;

        [SerializeField] private TextMeshProUGUI mStatusText;

        /// <summary>
        /// Raised only after the port is checked; the listener starts the match and reports back
        /// through the Show* methods.
        /// </summary>
        public event Action InProcessEngineClicked;
        public event Action<PlayerSide> PlayAgainstAiClicked;
        public event Action<string, int> ConnectToRemoteClicked;
        public event Action<string, int> HostFriendGameClicked;
        public event Action<string, int, string> JoinFriendGameClicked;

        /// <summary>
        /// Null until chosen, and set back to null by ShowMainMenu when the chosen deck was deleted
        /// in the deck manager.
        /// </summary>
        public Deck CorpDeck { get; private set; }
        public Deck RunnerDeck { get; private set; }

        private DeckRepository mDeckRepository;

        private TempDeckEditor mDeckEditor;
        private Deck mDeckBeingEdited;

        /// <summary>
        /// The decks the repository held when the deck manager opened: a chosen one that is gone on
        /// return was deleted there. A generated deck is chosen without ever being held.
        /// </summary>
        private List<Deck> mDecksHeld = new List<Deck>();

        /// <summary>
        /// Set while a connection is being made or a match is awaited; the start buttons stay
        /// disabled until an error hands control back.
        /// </summary>
        private bool mBusy;

        /// <summary>
        /// Runs before Init, so RefreshDeckChoice here leaves every start button disabled because
        /// no deck is chosen yet.
        /// </summary>
        private void Awake()
        {
            mSelectCorpDeckButton.onClick.AddListener(() => ShowDeckManager(DeckManager.DeckManagerMode.Select, PlayerSide.Corporation));
            mSelectRunnerDeckButton.onClick.AddListener(() => ShowDeckManager(DeckManager.DeckManagerMode.Select, PlayerSide.Runner));
            mManageDecksButton.onClick.AddListener(() => ShowDeckManager(DeckManager.DeckManagerMode.Manage, PlayerSide.Both));

            mInProcessEngineButton.onClick.AddListener(() => InProcessEngineClicked?.Invoke());
            mPlayAsCorpButton.onClick.AddListener(() => PlayAgainstAiClicked?.Invoke(PlayerSide.Corporation));
            mPlayAsRunnerButton.onClick.AddListener(() => PlayAgainstAiClicked?.Invoke(PlayerSide.Runner));
            // Both asks for a match in which the AI plays both sides.
            mAiVsAiButton.onClick.AddListener(() => PlayAgainstAiClicked?.Invoke(PlayerSide.Both));
            mConnectButton.onClick.AddListener(() =>
            {
                // On a bad port the event is not raised; TryReadPort has already shown the error.
                if (TryReadPort(out int port))
                    ConnectToRemoteClicked?.Invoke(mIpAddress.text, port);
            });
            mHostFriendGameButton.onClick.AddListener(() =>
            {
                if (TryReadPort(out int port))
                    HostFriendGameClicked?.Invoke(mIpAddress.text, port);
            });
            mJoinFriendGameButton.onClick.AddListener(() =>
            {
                if (TryReadPort(out int port))
                    JoinFriendGameClicked?.Invoke(mIpAddress.text, port, mFriendCode.text.Trim());
            });

            mDeckManager.BackButtonClicked += ShowMainMenu;
            mDeckManager.DeckSelected += OnDeckSelected;
            mDeckManager.DeckEdited += OnDeckEdited;

            mDeckManager.gameObject.SetActive(false);
            mStatusText.text = "";
            RefreshDeckChoice();
        }

        /// <summary>
        /// Until this runs, mDeckEditor is null, and Update ignores Escape.
        /// </summary>
        public void Init(DeckRepository deckRepository, CardDatabase cardDatabase, ImageCache imageCache)
        {
            mDeckRepository = deckRepository;
            mDeckManager.Init(deckRepository, imageCache, cardDatabase);
            mDeckEditor = new TempDeckEditor(cardDatabase);
            mDeckEditor.DeckSaved += OnEditedDeckSaved;
            mDeckEditor.Closed += OnDeckEditorClosed;
            ShowMainMenu();
        }

        /// <summary>
        /// Escape is ignored while a deck is being edited, since the editor has control then.
        /// </summary>
        private void Update()
        {
            // Escape closes the deck manager's open dialog first, then the deck manager itself.
            if (Input.GetKeyDown(KeyCode.Escape) && mDeckEditor != null && mDeckBeingEdited == null &&
                mDeckManager.gameObject.activeInHierarchy && !mDeckManager.HandleEscape())
            {
                ShowMainMenu();
            }
        }

        /// <summary>
        /// The editor is drawn through immediate-mode GUI, and only while a deck is being edited.
        /// </summary>
        private void OnGUI()
        {
            if (mDeckBeingEdited != null)
            {
                mDeckEditor.OnGUI();
            }
        }

        bool TryReadPort(out int port)
        {
            // " 8080 " is accepted as 8080; "0", "70000" or "abc" fail and show an error.
            if (int.TryParse(mPort.text.Trim(), out port) && port > 0 && port <= 65535)
                return true;

            ShowError("Invalid port: \"" + mPort.text + "\"");
            return false;
        }

        void ShowMainMenu()
        {
            // If a chosen Corp deck was held when the manager opened and is no longer in the
            // repository, it was deleted and the choice is cleared. A generated deck was never
            // held, so it stays.
            if (mDecksHeld.Contains(CorpDeck) && !mDeckRepository.CorpDecks.Contains(CorpDeck))
                CorpDeck = null;
            if (mDecksHeld.Contains(RunnerDeck) && !mDeckRepository.RunnerDecks.Contains(RunnerDeck))
                RunnerDeck = null;
            mDeckManager.gameObject.SetActive(false);
            mMainMenu.SetActive(true);
            RefreshDeckChoice();
        }

        void ShowDeckManager(DeckManager.DeckManagerMode mode, PlayerSide side)
        {
            // Taken each time the manager opens, including after the editor closes.
            mDecksHeld = mDeckRepository.CorpDecks.Concat(mDeckRepository.RunnerDecks).ToList();
            mMainMenu.SetActive(false);
            mDeckManager.gameObject.SetActive(true);
            mDeckManager.SetMode(mode);
            mDeckManager.SetSideFilter(side);
            mDeckManager.UpdateDeckDisplay();
        }

        void OnDeckSelected(Deck deck)
        {
            mStatusText.text = "";
            // Any identity not on the Corporation side counts as a Runner deck.
            if (deck.Identity.Side == PlayerSide.Corporation)
                CorpDeck = deck;
            else
                RunnerDeck = deck;

            ShowMainMenu();
        }

        /// <summary>
        /// The editor works on a copy, so closing it without saving leaves the deck untouched.
        /// </summary>
        void OnDeckEdited(Deck deck)
        {
            // The original is kept so OnEditedDeckSaved can find which choice pointed at it; while
            // it is set, OnGUI draws the editor.
            mDeckBeingEdited = deck;
            mDeckManager.gameObject.SetActive(false);
            mDeckEditor.Show(deck.GetCopy());
        }

        void OnEditedDeckSaved(Deck editedCopy)
        {
            // The copy keeps the file name, so saving replaces the deck it was made from, and the
            // choice of that deck.
            DeckSaving.AddAndSaveDeck(editedCopy, mDeckRepository);
            // After saving, a choice that pointed at the original follows the saved copy.
            if (CorpDeck == mDeckBeingEdited)
                CorpDeck = editedCopy;
            if (RunnerDeck == mDeckBeingEdited)
                RunnerDeck = editedCopy;
        }

        void OnDeckEditorClosed()
        {
            // Returns to the manager in Manage mode for both sides, whatever mode it was in
            // before.
            mDeckBeingEdited = null;
            ShowDeckManager(DeckManager.DeckManagerMode.Manage, PlayerSide.Both);
        }

        void RefreshDeckChoice()
        {
            mCorpDeckText.text = "Corp: " + DeckLabel(CorpDeck);
            mRunnerDeckText.text = "Runner: " + DeckLabel(RunnerDeck);

            // Cards without rules have no images either, so a deck holding any cannot be played.
            bool canStart = CorpDeck != null && CorpDeck.IsSupported && RunnerDeck != null && RunnerDeck.IsSupported && !mBusy;
            mInProcessEngineButton.interactable = canStart;
            mPlayAsCorpButton.interactable = canStart;
            mPlayAsRunnerButton.interactable = canStart;
            mAiVsAiButton.interactable = canStart;
            mConnectButton.interactable = canStart;
            mHostFriendGameButton.interactable = canStart;
            mJoinFriendGameButton.interactable = canStart;
        }

        static string DeckLabel(Deck deck)
        {
            // A supported deck shows only its name; an unsupported one gets " [Unsupported]" after
            // it.
            return deck == null ? "(pick a deck)" : deck.Name + (deck.IsSupported ? "" : " [Unsupported]");
        }

        /// <summary>
        /// Refreshes the buttons right away so they follow the new busy state.
        /// </summary>
        void SetBusy(bool busy, string status)
        {
            mBusy = busy;
            mStatusText.text = status;
            RefreshDeckChoice();
        }

        public void ShowConnecting()
        {
            SetBusy(true, "Connecting...");
        }

        public void ShowConnected()
        {
            SetBusy(true, "Connected");
        }

        public void ShowWaitingForMatch()
        {
            SetBusy(true, "Waiting for a match...");
        }

        public void ShowWaitingForRunner(string friendMatchCode)
        {
            SetBusy(true, "Waiting for the Runner to join. Friend code: " + friendMatchCode);
        }

        public void ShowError(string message)
        {
            // The main menu is shown first, so the error appears there even if the deck manager
            // was open; clearing mBusy enables the start buttons again when both decks are valid.
            ShowMainMenu();
            SetBusy(false, "Error: " + message);
        }

        public void Hide()
        {
            // Deactivating the object also stops Update and OnGUI.
            gameObject.SetActive(false);
        }
    }
}
