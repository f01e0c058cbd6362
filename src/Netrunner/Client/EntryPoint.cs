/*
 * Drives the whole game client inside one Unity scene. At startup it loads the card JSON and the
 * decks. It then starts a match in one of two ways: with an in-process host (optionally with AI
 * players, replay playback and replay recording), or by connecting to a server and walking the
 * matchmaking states. Each frame, Update pulls raw message strings from the connection, can hold
 * them back to fake latency, and handles one message. When the board is ready, it shows queued
 * game states and then the pending decision request. Each request is answered by the replay,
 * auto-pass, an AI or the player, and every answer passes through SubmitResponse.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Netrunner.Ai;
using Netrunner.Engine;
using Netrunner.Protocol;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;


namespace Netrunner.Client
{
    public class EntryPoint : MonoBehaviour
    {
        /// <summary>
        /// DefaultValueHandling.Ignore leaves out properties that hold their default value (null,
        /// 0, false). So an outgoing ClientToServerMessage carries only the branch that was set,
        /// such as RequestMatchMsg or Response.
        /// </summary>
        private static JsonSerializerSettings JSON_SETTINGS = new JsonSerializerSettings
        {
            DefaultValueHandling = DefaultValueHandling.Ignore
        };

        /// <summary>
        /// When EnableTestMode is on, these settings supply both decks for an in-process game and
        /// switch the session to emitting test code.
        /// </summary>
        public TestGeneratorSettings TestGeneratorSettings = new TestGeneratorSettings();
        /// <summary>
        /// When set, the in-process game takes its decks and seed from this replay.
        /// HandlePendingRequest then answers each request with its next recorded response string,
        /// consuming the list front to back, before auto-pass, AI or player are asked.
        /// </summary>
        public Replay ReplayToPlayBack;
        /// <summary>
        /// File name without ".json" inside ReplayFolder; empty means no replay is read from disk.
        /// </summary>
        public string ReplayToPlayBackName = "";
        /// <summary>
        /// SubmitResponse appends the exact JSON of every sent response here. SaveReplay writes it
        /// only once an in-process start has filled CorpDeck.
        /// </summary>
        public Replay ReplayBeingRecorded = new Replay();
        /// <summary>
        /// Messages held back while artificial latency is on, oldest first, each with its remaining
        /// delay in milliseconds counted down every frame.
        /// </summary>
        private List<MessageWithArtificialDelay> mArtificiallyDelayedMessages = new List<MessageWithArtificialDelay>();

        /// <summary>
        /// NonSerialized keeps these public debug fields out of Unity's saved data, so they start
        /// at their defaults each run. This one holds the raw JSON of the last message taken from
        /// the queue.
        /// </summary>
        [NonSerialized]
        public string DEBUG_LastMessageReceived;
        /// <summary>
        /// While gating, HandleNextNetworkMessage handles a message only in a frame where
        /// DEBUG_AllowNextMessage is set, and it clears that flag again, so messages are stepped
        /// through one at a time.
        /// </summary>
        [NonSerialized]
        public bool DEBUG_IsGating;
        [NonSerialized]
        public bool DEBUG_AllowNextMessage;
        /// <summary>
        /// When on, each newly received message waits DEBUG_ArtificialNetworkLatencyInMs before it
        /// enters mMessageQueue; turning it off flushes the waiting messages at once.
        /// </summary>
        [NonSerialized]
        public bool DEBUG_EnableArtificialNetworkLatency;
        [NonSerialized]
        public float DEBUG_ArtificialNetworkLatencyInMs;

        /// <summary>
        /// Started when a response is sent and stopped by the next message that gets past the
        /// connection, match-created, friend-waiting and error branches. Each elapsed time in ms is
        /// stored in mPingTimes, whose average the Ctrl+Shift+F4 overlay shows.
        /// </summary>
        private Stopwatch mPingTimer = new Stopwatch();
        private List<long> mPingTimes = new List<long>();

        /// <summary>
        /// The order of members matters: Update compares with "&lt;", so states before Connected
        /// skip message handling, and states before InMatch skip the in-match keys and button
        /// styling.
        /// </summary>
        enum MatchmakingState
        {
            None,
            Connecting,
            Connected,
            WaitingForMatch,
            InMatch
        }

        private MatchmakingState mMatchmakingState = MatchmakingState.None;

        /// <summary>
        /// Raw JSON strings waiting to be handled; HandleNextNetworkMessage takes only the oldest
        /// one per frame.
        /// </summary>
        private List<string> mMessageQueue = new List<string>();
        /// <summary>
        /// Guards mIsConnected and mConnectionFailed, which the connection callbacks set and Update
        /// reads and resets.
        /// </summary>
        private object mLock = new object();
        private bool mConnectionFailed;
        private bool mIsConnected;
        /// <summary>
        /// The connection value Update last acted on, so ShowConnected runs once per change to
        /// connected rather than every frame.
        /// </summary>
        private bool mLastIsConnected;

        [SerializeField] private GameObject mMatchDisplay;
        [SerializeField] private StatPanel mOpponentStatPanel;
        [SerializeField] private StatPanel mLocalStatPanel;
        [SerializeField] private RunLadder mRunLadder;
        [SerializeField] private EncounterPanel mEncounterPanel;
        [SerializeField] private PromptPanel mPromptPanel;
        [SerializeField] private MatchEndPanel mMatchEndPanel;
        [SerializeField] private SettingsPanel mSettingsPanel;

        [SerializeField] private Button mSettingsButton;
        [SerializeField] private Button mLeaveGameButton;

        [SerializeField] private FrontEndController mFrontEndUI;

        [SerializeField]
        private Button mPassAndPauseButton;

        [SerializeField]
        private Button mPauseOnceButton;

        [SerializeField]
        private Button mFullControllButton;

        [SerializeField] private Camera mLayoutCamera;
        private LayoutRoot mLayoutRoot;

        private NewTestUI mNewTestUI;
        private TempMainUI mTempMainUI;

        private ImageCache mImageCache;

        /// <summary>
        /// The side whose perspective the board and stat panels show, and whose prompt counts as
        /// actionable. It is set by AI setup or by the server's assigned side, and the backquote
        /// key swaps it.
        /// </summary>
        private PlayerSide mViewSide = PlayerSide.Corporation;

        /// <summary>
        /// Last raw model after merging. It is the baseline that fills in the cards a later,
        /// partial state leaves out.
        /// </summary>
        private GameStateModel mLastModelReceived;
        private ClientGameState mLastGameStateReceived;
        /// <summary>
        /// Game states waiting to be shown, one per frame once the layout is ready; the pending
        /// request waits until this queue is empty.
        /// </summary>
        private List<GameStateModel> mGameStateQueue = new List<GameStateModel>();

        private CardDatabase mCardDatabase;
        private DeckRepository mDeckRepository;

        private Deck mCorpDeck;
        private Deck mRunnerDeck;

        [SerializeField]
        private StartupMode StartupMode;

        /// <summary>
        /// Either the in-process FakeHost or a NetworkClient; Update reads incoming strings from it
        /// and SubmitResponse sends on it.
        /// </summary>
        private IClientConnection mNetworkConnection;

        /// <summary>
        /// Built before connecting and sent once, in reply to the server's ConnectionInfoMsg, then
        /// set to null; a failed connection, an error or a version mismatch also drops it.
        /// </summary>
        private ClientToServerMessage mMatchRequestMessage;

        [SerializeField]
        private string mRunnerDeckName = "";

        [SerializeField]
        private string mCorpDeckName = "";

        [SerializeField]
        private string mServerAddress = "127.0.0.1";

        [SerializeField]
        private int mServerPort = 7777;

        /// <summary>
        /// Public so it can be edited in the inspector; GetAutoResponse reads it, and the pause
        /// buttons, the Ctrl key and HandlePendingRequest flip its flags.
        /// </summary>
        public AutoPassSettings AutoPassSettings = new AutoPassSettings();

        /// <summary>
        /// mPendingRequest is the newest request parsed from the network and not yet shown; a later
        /// one overwrites it. It becomes mCurrentRequest only when the layout is ready and no game
        /// state is queued. SubmitResponse clears mCurrentRequest so no second answer is offered.
        /// </summary>
        private DecisionRequest mCurrentRequest;
        private DecisionRequest mPendingRequest;

        /// <summary>
        /// Null unless StartGameAgainstAi created them. An ObserveOnly AI still thinks about
        /// requests, but Update does not submit its answer.
        /// </summary>
        private AsyncAi mCorpAI;
        private AsyncAi mRunnerAI;

        /// <summary>
        /// Set when an AI starts on the current request; Update polls IsDone on that AI each frame
        /// until it finishes, then clears the flag.
        /// </summary>
        private bool mWaitingForCorpAi = false;
        private bool mWaitingForRunnerAi = false;

        /// <summary>
        /// Task id to percent, filled by OnAiProgress and shown on the stat panels while an AI
        /// thinks; each is replaced with an empty dictionary once that AI answers.
        /// </summary>
        private ConcurrentDictionary<int, float> mCorpAiProgress = new ConcurrentDictionary<int, float>();
        private ConcurrentDictionary<int, float> mRunnerAiProgress = new ConcurrentDictionary<int, float>();

        #region DEBUG

        /// <summary>
        /// Returns the live list, not a copy, so a debug tool that edits it changes what will be
        /// handled.
        /// </summary>
        public List<string> DEBUG_GetMessageQueue()
        {
            return mMessageQueue;
        }

        public List<MessageWithArtificialDelay> DEBUG_GetArtificiallyDelayedMessages()
        {
            return mArtificiallyDelayedMessages;
        }

        #endregion

        #region Startup

        /// <summary>
        /// Wires the front end events and buttons before Start runs. The match display stays hidden
        /// until a game begins.
        /// </summary>
        private void Awake()
        {
            // Sets a process-wide environment variable for the Mono runtime before the rest of
            // startup runs.
            Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

            mFrontEndUI.InProcessEngineClicked += OnInProcessEngineClicked;
            mFrontEndUI.ConnectToRemoteClicked += OnConnectToServerClicked;
            mFrontEndUI.HostFriendGameClicked += OnHostFriendMatchClicked;
            mFrontEndUI.JoinFriendGameClicked += OnJoinFriendMatchClicked;
            mFrontEndUI.PlayAgainstAiClicked += OnPlayAgainstAiClicked;
            mSettingsPanel.ConcedePressed += OnConcedeButtonClicked;

            mSettingsButton.onClick.AddListener(() => { ToggleSettingsPanel(); });

            // The replay is saved before reloading scene 0, because the reload destroys this
            // object together with its recording.
            mLeaveGameButton.onClick.AddListener(() => { SaveReplay(); SceneManager.LoadScene(0); });

            // Toggles full control until the next priority or action window; HandlePendingRequest
            // turns it off again when the player reaches a timing window or click.
            mPauseOnceButton.onClick.AddListener(() =>
            {
                AutoPassSettings.FullControlUntilNextPAWOrActionWindow =
                    !AutoPassSettings.FullControlUntilNextPAWOrActionWindow;
            });

            mFullControllButton.onClick.AddListener(
                () => { AutoPassSettings.FullControlAlways = !AutoPassSettings.FullControlAlways; });

            mMatchDisplay.gameObject.SetActive(false);
        }

        /// <summary>
        /// Startup runs as a coroutine because the card file may have to be downloaded across
        /// several frames.
        /// </summary>
        private void Start()
        {
            var startupCr = StartupSequence();
            StartCoroutine(startupCr);
        }

        private IEnumerator StartupSequence()
        {
            var cardFileText = "";
            var cardPath = Path.Combine(Application.streamingAssetsPath, "cards.json");
            // On Android and WebGL the streaming assets cannot be read with File, so the text is
            // fetched and the coroutine waits until the download is done.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer)
            {
                var dl = new WebTextFileDownloader(cardPath);
                yield return dl.Coroutine_Wait();
                cardFileText = dl.Text;
            }
            else
            {
                cardFileText = File.ReadAllText(cardPath);
            }
            
            // Card database, decks, images and the front end must all exist before a startup mode
            // can start a game.
            InitializeGame(cardFileText);
            // One frame later every object of the scene has run Start, which the board needs.
            yield return null;
            StartFromStartupMode();
        }

        /// <summary>
        /// Starts what StartupMode names without any clicks, with the decks named in the inspector
        /// (by name or file name), or the front end's choice where no deck has that name.
        /// </summary>
        private void StartFromStartupMode()
        {
            // The first deck whose Name or Filename equals the inspector string wins. An empty or
            // unmatched string falls back to the deck the front end has selected.
            mCorpDeck = mDeckRepository.CorpDecks.FirstOrDefault(d => d.Name == mCorpDeckName || d.Filename == mCorpDeckName) ?? mFrontEndUI.CorpDeck;
            mRunnerDeck = mDeckRepository.RunnerDecks.FirstOrDefault(d => d.Name == mRunnerDeckName || d.Filename == mRunnerDeckName) ?? mFrontEndUI.RunnerDeck;
            // Any StartupMode value not listed here starts nothing, leaving the player to choose
            // on the front end.
            switch (StartupMode)
            {
                case StartupMode.HostServerInProcess: StartGameWithInProcessEngine(); break;
                // StartGameAgainstAi takes the human's side, so a Corp AI means the human plays
                // Runner.
                case StartupMode.HostServerWithCorpAI: StartGameAgainstAi(PlayerSide.Runner); break;
                case StartupMode.HostServerWithRunnerAI: StartGameAgainstAi(PlayerSide.Corporation); break;
                case StartupMode.HeadToHeadAis: StartGameAgainstAi(PlayerSide.Both); break;
                case StartupMode.ObserverOnlyAis:
                    StartGameAgainstAi(PlayerSide.Both);
                    // Both AIs still think on each request, but their answers are not submitted,
                    // so answers must come from the player, auto-pass or a replay.
                    mCorpAI.ObserveOnly = mRunnerAI.ObserveOnly = true;
                    break;
                // Loopback address with the configured port, ignoring mServerAddress.
                case StartupMode.ConnectToLocalServer: ConnectAndFindMatch("127.0.0.1", mServerPort); break;
                case StartupMode.ConnectToConfiguredServer: ConnectAndFindMatch(mServerAddress, mServerPort); break;
            }
        }

        /// <summary>
        /// Builds the card database from the JSON text and the deck repository from the database.
        /// It then loads images for the supported cards, and only then hands all three to the front
        /// end.
        /// </summary>
        private void InitializeGame(string cardFileText)
        {
            mCardDatabase = new CardDatabase(cardFileText);
            mDeckRepository = new DeckRepository(mCardDatabase);

            // Android and WebGL get the built-in starter decks; other platforms scan the Runner
            // and Corp folders under the streaming assets.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer)
            {
                mDeckRepository.AddStarterDecks();
            }
            else
            {
                var runnerDecksDir = Path.Combine(Application.streamingAssetsPath, "Decks", "Runner");
                var corpDecksDir = Path.Combine(Application.streamingAssetsPath, "Decks", "Corp");
                mDeckRepository.ScanForDecksInPaths(new string[] { runnerDecksDir, corpDecksDir });
            }
            
            mImageCache = new ImageCache();
            mImageCache.LoadImagesForCards(mCardDatabase.GetSupportedCards());

            mFrontEndUI.Init(mDeckRepository, mCardDatabase, mImageCache);
            // The encounter panel reports chosen subroutine indices, which become a
            // SelectSubroutinesResponse for the current request.
            mEncounterPanel.SelectionMade += OnEncounterPanelSelectionMade;
        }

        #endregion

        #region MatchSetupLocal

        /// <summary>
        /// Takes both decks from the front end's current choice, then starts a local game with no
        /// AI.
        /// </summary>
        private void OnInProcessEngineClicked()
        {
            mCorpDeck = mFrontEndUI.CorpDeck;
            mRunnerDeck = mFrontEndUI.RunnerDeck;

            StartGameWithInProcessEngine();
        }

        /// <summary>
        /// Whichever AI reports, the same task id and percent are written into both maps.
        /// </summary>
        private void OnAiProgress(int taskId, float percent)
        {
            mCorpAiProgress[taskId] = percent;
            mRunnerAiProgress[taskId] = percent;
        }

        private void OnPlayAgainstAiClicked(PlayerSide side)
        {
            mCorpDeck = mFrontEndUI.CorpDeck;
            mRunnerDeck = mFrontEndUI.RunnerDeck;
            StartGameAgainstAi(side);
        }

        /// <summary>
        /// side is the human's side: Runner makes a Corp AI, Corporation makes a Runner AI, and
        /// Both makes two AIs with the board shown from the Corporation.
        /// </summary>
        private void StartGameAgainstAi(PlayerSide side)
        {
            // Set before starting, because StartMatchDisplay applies mViewSide to the board.
            mViewSide = side == PlayerSide.Both ? PlayerSide.Corporation : side;

            // A failed start (a named replay that is missing) creates no AI.
            if (!StartGameWithInProcessEngine())
                return;
            
            if (side == PlayerSide.Corporation || side == PlayerSide.Both)
            {
                // The global strategy instance is cleared first. The new strategy is built on the
                // game state of the session just started, so this must come after
                // StartGameWithInProcessEngine.
                RunnerStrategy.ClearGlobalInstance();
                var strategy = new RunnerStrategy(mCardDatabase, FakeHost.Instance.GetGameSession().GameState, OnAiProgress, true);
                
                mRunnerAI = new AsyncAi(strategy);
            }
            
            if (side == PlayerSide.Runner || side == PlayerSide.Both)
            {
                CorpStrategy.ClearGlobalInstance();
                var strategy = new Netrunner.Ai.CorpStrategy(mCardDatabase, FakeHost.Instance.GetGameSession().GameState, OnAiProgress, true);
                mCorpAI = new AsyncAi(strategy);
            }
        }

        /// <summary>
        /// Replays live under Unity's per-user persistent data folder, in a "Replays" subfolder.
        /// </summary>
        private static string ReplayFolder => Path.Combine(Application.persistentDataPath, "Replays");

        /// <summary>
        /// Writes the recording of an in-process game to the replay folder, named by the time it
        /// is saved; ReplayToPlayBackName takes that name to play it back.
        /// </summary>
        private void SaveReplay()
        {
            // Only an in-process start fills CorpDeck, so networked games and games never started
            // save nothing.
            if (ReplayBeingRecorded.CorpDeck == null)
                return;
            // The name is the local time down to the second, as year-month-day_hour-minute-second.
            // A second save within the same second overwrites the first.
            var name = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            Directory.CreateDirectory(ReplayFolder);
            File.WriteAllText(Path.Combine(ReplayFolder, name + ".json"), JsonConvert.SerializeObject(ReplayBeingRecorded, Formatting.Indented));
            Utilities.Log("Replay saved as " + name);
        }

        /// <summary>
        /// False, with the error on the front end, when the named replay is not in the folder; the
        /// name is then dropped, so the next start plays a new game.
        /// </summary>
        private bool StartGameWithInProcessEngine()
        {
            // Passed to FakeHost as false, so the in-process host is started without a Runner
            // mulligan.
            bool RunnerHasMulligan = false;
            var replayFile = Path.Combine(ReplayFolder, ReplayToPlayBackName + ".json");
            // With an empty name the path is just ".json", but the empty-name test skips the
            // existence check and the load.
            if (ReplayToPlayBackName != "" && !File.Exists(replayFile))
            {
                mFrontEndUI.ShowError("No replay named \"" + ReplayToPlayBackName + "\"");
                ReplayToPlayBackName = "";
                return false;
            }
            if (ReplayToPlayBackName != "")
                ReplayToPlayBack = JsonConvert.DeserializeObject<Replay>(File.ReadAllText(replayFile));
            // A replay is played with the decks it recorded; test mode takes both decks from the
            // test generator settings and writes the game as test code.
            var runnerDecklist = ReplayToPlayBack?.RunnerDeck ?? (TestGeneratorSettings.EnableTestMode
                ? TestGeneratorSettings.GetRunnerDeckCards(mCardDatabase).Select(c => c.Title).ToList()
                : mRunnerDeck.GetTitleList());
            // Same precedence as the Runner list: recorded replay decks first, then the test
            // generator decks, then the deck chosen for the Corp.
            var corpDecklist = ReplayToPlayBack?.CorpDeck ?? (TestGeneratorSettings.EnableTestMode
                ? TestGeneratorSettings.GetCorpDeckCards(mCardDatabase).Select(c => c.Title).ToList()
                : mCorpDeck.GetTitleList());
            var gameServer = new FakeHost(runnerDecklist, corpDecklist, mCardDatabase, RunnerHasMulligan);
            gameServer.GetGameSession().EmitTestCode = TestGeneratorSettings.EnableTestMode;
            // Both the session seed and the game state's RNG are reset from the recorded seed
            // before Start, so shuffles and draws repeat the recorded game.
            if (ReplayToPlayBack != null)
            {
                gameServer.GetGameSession().RandomSeed = ReplayToPlayBack.RandomSeed;
                gameServer.GetGameSession().GameState.RNG = new System.Random(ReplayToPlayBack.RandomSeed);
            }            

            // The recording takes the session's seed and both lists, so a saved game can later be
            // replayed through this same method.
            ReplayBeingRecorded.RandomSeed = gameServer.GetGameSession().RandomSeed;
            ReplayBeingRecorded.CorpDeck = corpDecklist;
            ReplayBeingRecorded.RunnerDeck = runnerDecklist;            

            // After Start the host serves as the connection. The state jumps straight to InMatch,
            // so Update reads its messages from the next frame on.
            gameServer.Start();
            mNetworkConnection = gameServer;

            StartMatchDisplay();


            mMatchmakingState = MatchmakingState.InMatch;
            return true;
        }

        #endregion

        #region MatchSetupNetworked

        /// <summary>
        /// Needs mCorpDeck and mRunnerDeck to be set. The request is only built here; it is sent
        /// after the server's connection info arrives.
        /// </summary>
        private void ConnectAndFindMatch(string ipAddress, int port)
        {
            mMatchRequestMessage = new ClientToServerMessage
            {
                RequestMatchMsg = new RequestMatchMessage
                {
                    CorpDeckList = mCorpDeck.GetTitleList().ToArray(),
                    RunnerDeckList = mRunnerDeck.GetTitleList().ToArray()
                }
            };

            ConnectToServer(ipAddress, port);
        }

        private void OnConnectToServerClicked(string ipAddress, int port)
        {
            mCorpDeck = mFrontEndUI.CorpDeck;
            mRunnerDeck = mFrontEndUI.RunnerDeck;
            ConnectAndFindMatch(ipAddress, port);
        }

        /// <summary>
        /// Same flow as a normal match request, but asks the server for a friend match, which
        /// answers with a code to share.
        /// </summary>
        private void OnHostFriendMatchClicked(string ipAddress, int port)
        {
            mCorpDeck = mFrontEndUI.CorpDeck;
            mRunnerDeck = mFrontEndUI.RunnerDeck;

            mMatchRequestMessage = new ClientToServerMessage
            {
                RequestFriendMatchMsg = new RequestFriendMatchMessage
                {
                    CorpDeckList = mCorpDeck.GetTitleList().ToArray(),
                    RunnerDeckList = mRunnerDeck.GetTitleList().ToArray(),
                }
            };

            ConnectToServer(ipAddress, port);
        }


        /// <summary>
        /// Sends the code of an existing friend match along with both deck lists.
        /// </summary>
        private void OnJoinFriendMatchClicked(string ipAddress, int port, string code)
        {
            mCorpDeck = mFrontEndUI.CorpDeck;
            mRunnerDeck = mFrontEndUI.RunnerDeck;

            mMatchRequestMessage = new ClientToServerMessage
            {
                JoinFriendMatchMsg = new JoinFriendMatchMessage
                {
                    CorpDeckList = mCorpDeck.GetTitleList().ToArray(),
                    RunnerDeckList = mRunnerDeck.GetTitleList().ToArray(),
                    FriendMatchCode = code
                }
            };

            ConnectToServer(ipAddress, port);
        }

        /// <summary>
        /// Only sets a flag under the lock; Update moves to Connected and updates the front end.
        /// </summary>
        private void OnConnectionSuccess()
        {
            lock (mLock)
            {
                mIsConnected = true;
            }
        }

        /// <summary>
        /// Only sets a flag under the lock; Update resets matchmaking and shows the error.
        /// </summary>
        private void OnConnectionFail()
        {
            lock (mLock)
            {
                mConnectionFailed = true;
            }
        }

        /// <summary>
        /// The handlers are attached before the non-blocking connect starts, so a quick result
        /// still reaches them. The typed address is trimmed of surrounding whitespace.
        /// </summary>
        private void ConnectToServer(string ipAddress, int port)
        {
            var connection = new NetworkClient();
            mNetworkConnection = connection;

            mMatchmakingState = MatchmakingState.Connecting;
            Debug.Log("Connecting");
            mFrontEndUI.ShowConnecting();

            connection.Connected += OnConnectionSuccess;
            connection.ConnectFailed += OnConnectionFail;
            connection.DirectConnectNonBlocking(ipAddress.Trim(), port);
        }

        #endregion

        /// <summary>
        /// Shows the board and builds the in-match UI. Each call adds new TempMainUI and NewTestUI
        /// objects.
        /// </summary>
        void StartMatchDisplay()
        {
            mFrontEndUI.Hide();
            mMatchDisplay.gameObject.SetActive(true);
            mLayoutCamera.gameObject.SetActive(true);
            
            //Find some things.
            mLayoutRoot = FindObjectOfType<LayoutRoot>();

            //Inject what needs injection
            mLayoutRoot.Inject(mLayoutCamera, GameObject.Find("CardPreview"), mImageCache);
            // The board starts on the Corporation view; the chosen mViewSide is applied at the
            // end, after both UI objects exist.
            mLayoutRoot.SetViewSide(PlayerSide.Corporation);
            mLayoutRoot.ResponseSelected += OnResponseSelected;

            mTempMainUI = new GameObject("TempMainUI").AddComponent<TempMainUI>();
            mTempMainUI.SetViewSide(PlayerSide.Corporation);

            mNewTestUI = new GameObject("NewTestUI").AddComponent<NewTestUI>();
            // Both the board and the test UI route the player's choices to OnResponseSelected.
            mNewTestUI.ResponseSelected += OnResponseSelected;
            mNewTestUI.Init(mCardDatabase);
            mLayoutRoot.SetViewSide(mViewSide);
            mTempMainUI.SetViewSide(mViewSide);
        }

        /// <summary>
        /// Runs in this order each frame: connection flags, debug key, then (once connected)
        /// message intake and one handled message. After that come state or request display, AI
        /// polling, and (only in a match) keys and button styling.
        /// </summary>
        private void Update()
        {
            lock (mLock)
            {
                if (mIsConnected != mLastIsConnected)
                {
                    mLastIsConnected = mIsConnected;
                    if (mIsConnected)
                    {
                        mMatchmakingState = MatchmakingState.Connected;
                        mFrontEndUI.ShowConnected();
                        mLastIsConnected = mIsConnected;
                    }
                }

                // A failure resets matchmaking to None and drops the request, so the next attempt
                // builds its own.
                if (mConnectionFailed)
                {
                    mConnectionFailed = false;
                    mMatchmakingState = MatchmakingState.None;

                    mFrontEndUI.ShowError("Failed to connect");

                    mMatchRequestMessage = null;
                }
            }

            // Ctrl+Shift+D toggles the debug tools in any state, even before a connection.
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.D))
            {
                UnityGlobals.EnableDebugTools = !UnityGlobals.EnableDebugTools;
            }

     
            // While connecting or idle there is no connection to read from. In-process games are
            // already InMatch here.
            if (mMatchmakingState < MatchmakingState.Connected)
            {
                return;
            }
            
            // A null result is treated as no messages this frame.
            var messages = mNetworkConnection.RetrieveMessages();
            if (messages == null)
            {
                messages = new List<string>();
            }

            List<string> messagesToHandle = messages;

            // First, messages whose delay has run out are released in order. Then the remaining
            // delays are aged by this frame's time. Last, this frame's arrivals are added with the
            // full delay. For example, with 100 ms at a steady 60 fps (about 16.7 ms per frame), a
            // message is released about six or seven frames after it arrived.
            if (DEBUG_EnableArtificialNetworkLatency)
            {

                messagesToHandle = new List<string>();
                while (true)
                {
                    var firstDelayedMessage = mArtificiallyDelayedMessages.FirstOrDefault();
                    // Release stops at the first message not yet due, so later messages never
                    // overtake it even if the latency setting changed between them.
                    if (firstDelayedMessage == null || firstDelayedMessage.DelayInMs > 0)
                    {
                        break;
                    }

                    mArtificiallyDelayedMessages.RemoveAt(0);
                    messagesToHandle.Add(firstDelayedMessage.MessageString);
                }

                foreach (var delayedMessage in mArtificiallyDelayedMessages)
                {
                    delayedMessage.DelayInMs -= Time.deltaTime * 1000.0f;
                }
                
                //and add messages to the queue
                mArtificiallyDelayedMessages.AddRange(messages.Select((m) => new MessageWithArtificialDelay { DelayInMs = DEBUG_ArtificialNetworkLatencyInMs, MessageString = m}));
            }
            else
            {
                // When latency is switched off, the held messages go into the queue ahead of this
                // frame's new ones, keeping their order.
                if (mArtificiallyDelayedMessages.Any())
                {
                    mMessageQueue.AddRange(mArtificiallyDelayedMessages.Select(m => m.MessageString));
                    mArtificiallyDelayedMessages.Clear();
                }
            }

            mMessageQueue.AddRange(messagesToHandle);

            // Only one message is handled per frame, however many are queued.
            HandleNextNetworkMessage();

            // Queued game states are shown first. The pending request is handled only once none
            // remain, so the request is shown on the newest state.
            if (mLayoutRoot?.IsReady() ?? false)
            {
                if (mGameStateQueue.Any())
                {
                    HandleNextGameStateMessage();
                }
                else if (mPendingRequest != null)
                {
                    HandlePendingRequest();
                }
            }

            // myStatPanel is the Runner's panel (local when viewing as Runner), and otherStatPanel
            // is the Corp's panel, so each AI's progress shows on its own side's panel.
            var myStatPanel = mViewSide == PlayerSide.Runner ? mLocalStatPanel : mOpponentStatPanel;
            var otherStatPanel = mViewSide == PlayerSide.Corporation ? mLocalStatPanel : mOpponentStatPanel;

            // When the Corp AI finishes, the think time and the average clone cost are logged. Its
            // answer is submitted unless it only observes, and the waiting flag and progress are
            // reset.
            if (mWaitingForCorpAi)
            {
                if (mCorpAI.IsDone())
                {
                    Debug.Log($"Think thread: {mCorpAI.LastThinkTimeMs}ms\n" +
                              $"     Cloning: {GameSession.s_cloneElapsedMs}ms / {GameSession.s_cloneCount} = {GameSession.s_cloneElapsedMs/GameSession.s_cloneCount}");

                    // The static clone counters are reset after each AI answer, so the next log
                    // covers only the next think.
                    GameSession.s_cloneCount = 0;
                    GameSession.s_cloneElapsedMs = 0;

                    if (!mCorpAI.ObserveOnly)
                    {
                        SubmitResponse(mCorpAI.CalculatedResponse);
                    }

                    
                    mWaitingForCorpAi = false;
                    mCorpAiProgress = new ConcurrentDictionary<int, float>();
                }

                otherStatPanel.SetAiProgress(mCorpAiProgress);
            }
            else
            {
                // An empty map clears the panel's progress display when no Corp AI is thinking.
                otherStatPanel.SetAiProgress(new ConcurrentDictionary<int, float>());
            }

            if (mWaitingForRunnerAi)
            {
                if (mRunnerAI.IsDone())
                {
                    Debug.Log($"Think thread: {mRunnerAI.LastThinkTimeMs}ms\n" +
                              $"     Cloning: {GameSession.s_cloneElapsedMs}ms / {GameSession.s_cloneCount} = {GameSession.s_cloneElapsedMs/GameSession.s_cloneCount}");

                    GameSession.s_cloneCount = 0;
                    GameSession.s_cloneElapsedMs = 0;

                    if (!mRunnerAI.ObserveOnly)
                    {
                        SubmitResponse(mRunnerAI.CalculatedResponse);
                    }
                    
                    mWaitingForRunnerAi = false;
                    mRunnerAiProgress = new ConcurrentDictionary<int, float>();
                }
                
                // Progress is shown on the Runner's panel while waiting, including the final
                // frame.
                myStatPanel.SetAiProgress(mRunnerAiProgress);
            }
            else
            {
                myStatPanel.SetAiProgress(new ConcurrentDictionary<int, float>());
            }

            // Everything below is in-match input and button styling.
            if (mMatchmakingState < MatchmakingState.InMatch)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ToggleSettingsPanel();
            }

            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                // Backquote swaps the viewed side and redraws with the current request, so the
                // prompt and choices follow the new side.
                mViewSide = mViewSide == PlayerSide.Corporation ? PlayerSide.Runner : PlayerSide.Corporation;
                mLayoutRoot.SetViewSide(mViewSide);
                mTempMainUI.SetViewSide(mViewSide);
                PopulateViews(mLastGameStateReceived, mCurrentRequest);
            }

            // While an acting AI decides on the current request, its answer is the one awaited.
            if (Input.GetKeyDown(KeyCode.Space) && !(mWaitingForCorpAi && !mCorpAI.ObserveOnly) && !(mWaitingForRunnerAi && !mRunnerAI.ObserveOnly))
            {
                // Space passes priority only when the current request offers actions at a timing
                // window and one of them is PassPriority.
                var availableActionsRequest = mCurrentRequest as AvailableActionsRequest;
                if (availableActionsRequest != null && mLastGameStateReceived.WaitReason == WaitReason.TimingWindow)
                {
                    var passAction = availableActionsRequest.Actions.FirstOrDefault(a => a.Type == PlayerActionType.PassPriority);
                    if (passAction != null)
                    {
                        OnResponseSelected(
                            new AvailableActionsResponse
                            {
                                ChosenAction = passAction
                            }
                        );
                    }
                }
            }


            //Color Coding
            var autoPassColors = mFullControllButton.colors;

            // The full control button is green while full control is always on, and neutral grey
            // and white otherwise.
            if (AutoPassSettings.FullControlAlways)
            {
                autoPassColors.pressedColor = new Color(0f, 0.5f, 0, 1);
                autoPassColors.normalColor = new Color(0f, 0.9f, 0, 1);
                autoPassColors.highlightedColor = new Color(0, 1, 0, 1);
            }
            else
            {
                autoPassColors.pressedColor = new Color(0.78f, 0.78f, 0.78f, 1);
                autoPassColors.normalColor = new Color(1,1,1, 1);
                autoPassColors.highlightedColor = new Color(0.96f,0.96f,0.96f, 1);
            }

            mFullControllButton.colors = autoPassColors;


            // The pause-once button uses the same green or neutral scheme for its own flag.
            var nextPAWBreakerColors = mPauseOnceButton.colors;
            if (AutoPassSettings.FullControlUntilNextPAWOrActionWindow)
            {
                nextPAWBreakerColors.pressedColor = new Color(0f, 0.5f, 0, 1);
                nextPAWBreakerColors.normalColor = new Color(0f, 0.9f, 0, 1);
                nextPAWBreakerColors.highlightedColor = new Color(0, 1, 0, 1);
            }
            else
            {
                nextPAWBreakerColors.pressedColor = new Color(0.78f, 0.78f, 0.78f, 1);
                nextPAWBreakerColors.normalColor = new Color(1,1,1, 1);
                nextPAWBreakerColors.highlightedColor = new Color(0.96f,0.96f,0.96f, 1);
            }

            mPauseOnceButton.colors = nextPAWBreakerColors;

            // With full control always on, both pass buttons are hidden. Otherwise pause-once is
            // shown, and pass-and-pause is left to HandlePendingRequest and SubmitResponse.
            if (AutoPassSettings.FullControlAlways)
            {
                mPassAndPauseButton.gameObject.SetActive(false);
                mPauseOnceButton.gameObject.SetActive(false);
            }
            else
            {
                mPauseOnceButton.gameObject.SetActive(true);
            }
        }


        /// <summary>
        /// Takes the oldest string and parses it as a ServerToClientMessage. Connection info, match
        /// created, friend waiting and error messages are each handled alone and return. Otherwise
        /// game states, a request, log events and a match end may all arrive in the same message.
        /// </summary>
        private void HandleNextNetworkMessage()
        {
            if (mMessageQueue.Count == 0)
            {
                return;
            }

            if (DEBUG_IsGating)
            {
                if (DEBUG_AllowNextMessage)
                {
                    DEBUG_AllowNextMessage = false;
                }
                else
                {
                    return;
                }
            }

            var msg = mMessageQueue.First();

            mMessageQueue.RemoveAt(0);

            DEBUG_LastMessageReceived = msg;
            var model = JsonConvert.DeserializeObject<ServerToClientMessage>(msg);

            if (model.ConnectionInfoMsg != null)
            {
                Debug.Log($"Connected as ID {model.ConnectionInfoMsg.ClientId}");

                // Any server version other than "0.4" disconnects and resets matchmaking, unless
                // the mismatch is set to be ignored.
                if (model.ConnectionInfoMsg.ServerVersion != "0.4" && !UnityGlobals.IgnoreVersionMismatch)
                {
                    var versionMismatch = $"Version mismatch (Client:0.4  Server:{model.ConnectionInfoMsg.ServerVersion})";
                    mFrontEndUI.ShowError(versionMismatch);
                    this.mNetworkConnection.Disconnect();
                    mIsConnected = false;
                    mMatchmakingState = MatchmakingState.None;
                    mMatchRequestMessage = null;
                    Debug.LogError(versionMismatch);
                    return;
                }

                // The match request answers the server's connection info; it is cleared after
                // sending so it is never sent twice.
                var clientMessageString = JsonConvert.SerializeObject(mMatchRequestMessage, Formatting.Indented, JSON_SETTINGS);
                mMatchRequestMessage = null;
                mNetworkConnection.Send(clientMessageString);
                mMatchmakingState = MatchmakingState.WaitingForMatch;
                mFrontEndUI.ShowWaitingForMatch();
                return;
            }

            if (model.MatchCreatedMsg != null)
            {
                Debug.Log($"Match started. We are {model.MatchCreatedMsg.AssignedSide}");
                // The assigned side becomes the view side before StartMatchDisplay applies it.
                mViewSide = model.MatchCreatedMsg.AssignedSide;
                StartMatchDisplay();
                mMatchmakingState = MatchmakingState.InMatch;
                return;
            }

            if (model.FriendMatchWaitingMessage != null)
            {
                // The host waits here, with the friend code shown so it can be shared.
                mFrontEndUI.ShowWaitingForRunner(model.FriendMatchWaitingMessage.FriendMatchCode);
                return;
            }

            if (model.ErrorMessage != null)
            {
                // A server error ends the connection and returns matchmaking to None, with the
                // text shown and logged.
                mNetworkConnection.Disconnect();
                mIsConnected = false;
                mMatchmakingState = MatchmakingState.None;
                mMatchRequestMessage = null;
                mFrontEndUI.ShowError(model.ErrorMessage.Text);
                Debug.LogError(model.ErrorMessage.Text);
                return;
            }

            // Any other message ends a running ping measurement started by the last sent response.
            if (mPingTimer.IsRunning)
            {
                mPingTimer.Stop();
                mPingTimes.Add(mPingTimer.ElapsedMilliseconds);
                mPingTimer.Reset();
            }

            if (model.GameStates != null)
            {
                mGameStateQueue.AddRange(model.GameStates);
            }

            if (model.Request != null)
            {
                // The request's type name must resolve to a DecisionRequest subtype. The payload
                // is serialized back to JSON and deserialized as that type, so it becomes the
                // concrete request class.
                var type = Type.GetType(model.Request.Type);
                if (type == null || !typeof(DecisionRequest).IsAssignableFrom(type))
                {
                    throw new InvalidCastException($"Unexpected request type {model.Request.Type}");
                }
                var json = JsonConvert.SerializeObject(model.Request.Request);
                mPendingRequest = (DecisionRequest)JsonConvert.DeserializeObject(json, type);
            }

            if (model.GameLogEvents != null)
            {
                mTempMainUI.AddLogMessages(model.GameLogEvents);
            }

            // At match end the leave button replaces the settings button. Either the error text or
            // the winner is shown.
            if (model.MatchEndedMessage != null)
            {
                mLeaveGameButton.gameObject.SetActive(true);
                mSettingsButton.gameObject.SetActive(false);
                if (model.MatchEndedMessage.Error != null)
                {
                    mMatchEndPanel.ShowError(model.MatchEndedMessage.Error);
                }
                else
                {
                    // A match that ends without an error must name the Corporation or the Runner
                    // as winner.
                    Asserts.True(model.MatchEndedMessage.Winner == PlayerSide.Corporation ||
                                 model.MatchEndedMessage.Winner == PlayerSide.Runner);
                    mMatchEndPanel.ShowWinner(model.MatchEndedMessage.Winner, MatchEndReason.None);
                }
            }
        }

        /// <summary>
        /// Merges a possibly partial state with the last one. Any card whose InstanceId the new
        /// state lacks is copied over from the previous model. For example, previous cards 1, 2, 3
        /// and new cards 2, 4 give 2 (new), 4, 1, 3.
        /// </summary>
        void HandleNextGameStateMessage()
        {
            var model = mGameStateQueue.First();
            mGameStateQueue.RemoveAt(0);

            //If we haven't been sending it in full, add any old cards to the new state.
            //This reduces network consumption.
            if (mLastModelReceived != null)
            {
                foreach (var previouslyExistingCard in mLastModelReceived.Cards)
                {
                    if (!model.Cards.Any(cardAlreadyInModel => cardAlreadyInModel.InstanceId == previouslyExistingCard.InstanceId))
                    {
                        model.Cards.Add(previouslyExistingCard);
                    }
                }
            }
            
            // The merged model becomes the new baseline, so cards carry across several partial
            // states in a row.
            mLastModelReceived = model;
            mLastGameStateReceived = ClientGameStateConversion.ModelToClientState(model, mCardDatabase);

            PopulateViews(mLastGameStateReceived);
        }

        /// <summary>
        /// Makes the pending request current and shows it, then decides who answers. The replay
        /// comes first, then auto-pass, then a non-observing AI. Otherwise the player answers, with
        /// an observing AI thinking alongside.
        /// </summary>
        void HandlePendingRequest()
        {
            mCurrentRequest = mPendingRequest;
            mPendingRequest = null;

            // Views get the request before any answer is chosen, so the prompt is drawn even when
            // the answer is immediate.
            PopulateViews(mLastGameStateReceived, mCurrentRequest);

            if (mCurrentRequest != null)
            {
                var autoResponse = GetAutoResponse(mCurrentRequest);

                // Each replay string is a whole ClientToServerMessage as recorded by
                // SubmitResponse. The auto-response computed above is ignored while replay
                // responses remain.
                if (ReplayToPlayBack != null && ReplayToPlayBack.ResponseStrings.Any())
                {
                    var replayMessage = ReplayToPlayBack.ResponseStrings.First();
                    ReplayToPlayBack.ResponseStrings.RemoveAt(0);


                    var clientMessage =
                        JsonConvert.DeserializeObject<ClientToServerMessage>(replayMessage);
                    if (clientMessage.Response != null)
                    {
                        var type = Type.GetType(clientMessage.Response.Type);
                        if (type == null || !typeof(DecisionResponse).IsAssignableFrom(type))
                        {
                            throw new InvalidCastException($"Unexpected response type {clientMessage.Response.Type}");
                        }
                        // The stored payload comes back as a JObject and is converted to the
                        // recorded response type.
                        var response = (DecisionResponse) ((clientMessage.Response.Response as
                            Newtonsoft.Json.Linq.JObject)
                            .ToObject(type));
                        SubmitResponse(response);
                    }
                    else
                    {
                        // Recorded strings always carry a Response, since SubmitResponse records
                        // only responses.
                        Asserts.Unreachable();
                    }

                    return;
                }
                else
                {
                    if (autoResponse != null)
                    {
                        SubmitResponse(autoResponse);
                        return;
                    }
                    else
                    {
                        // An acting AI returns early, so the request is never offered to the
                        // board, and the AI's answer arrives through Update.
                        if (mCurrentRequest.DecidingPlayer == PlayerSide.Corporation && mCorpAI != null && !mCorpAI.ObserveOnly)
                        {
                            mCorpAI.StartThinking(mCurrentRequest);
                            mWaitingForCorpAi = true;
                            return;
                        }
                        else if (mCurrentRequest.DecidingPlayer == PlayerSide.Runner && mRunnerAI != null && !mRunnerAI.ObserveOnly)
                        {
                            mRunnerAI.StartThinking(mCurrentRequest);
                            mWaitingForRunnerAi = true;
                            return;
                        }
                        else if (mCurrentRequest.DecidingPlayer == PlayerSide.Corporation && mCorpAI != null && mCorpAI.ObserveOnly)
                        {
                            mCorpAI.StartThinking(mCurrentRequest);
                            mWaitingForCorpAi = true;
                        }
                        else if (mCurrentRequest.DecidingPlayer == PlayerSide.Runner && mRunnerAI != null && mRunnerAI.ObserveOnly)
                        {
                            mRunnerAI.StartThinking(mCurrentRequest);
                            mWaitingForRunnerAi = true;
                        }
                    }
                    
                    // Reaching the player at a timing window or a click wait ends the "until next
                    // window" full control.
                    if (mLastGameStateReceived.WaitReason == WaitReason.TimingWindow || mLastGameStateReceived.WaitReason == WaitReason.Click)
                    {
                        AutoPassSettings.FullControlUntilNextPAWOrActionWindow = false;
                    }
                }

                mNewTestUI.SetCurrentRequest(mCurrentRequest, mLastGameStateReceived);
                mLayoutRoot.SetCurrentRequest(mCurrentRequest);

                var availableActionsRequest = mCurrentRequest as AvailableActionsRequest;
                if (availableActionsRequest != null && mLastGameStateReceived.WaitReason == WaitReason.TimingWindow)
                {
                    // The pass-and-pause button is offered only at a timing window with a pass
                    // action and without full control always on. SubmitResponse hides it and
                    // removes all its listeners, so each shown request adds a fresh listener.
                    if (!AutoPassSettings.FullControlAlways)
                    {
                        var passAction =
                            availableActionsRequest.Actions.FirstOrDefault(a =>
                                a.Type == PlayerActionType.PassPriority);
                        if (passAction != null)
                        {
                            mPassAndPauseButton.gameObject.SetActive(true);
                            mPassAndPauseButton.onClick.AddListener(() =>
                            {
                                OnResponseSelected(
                                    new AvailableActionsResponse
                                    {
                                        ChosenAction = passAction,
                                    }
                                );

                                // After passing, full control stays on until the next priority or
                                // action window.
                                AutoPassSettings.FullControlUntilNextPAWOrActionWindow = true;
                            });
                        }
                    }
                }

                // Single throws unless the request has exactly one card of options; the panel then
                // handles the subroutine choice.
                var subsRequest = mCurrentRequest as SelectSubroutinesRequest;
                if (subsRequest != null)
                {
                    mEncounterPanel.BeginSelection(
                        subsRequest.OptionsPerCard.Single(),
                        subsRequest.Minimum,
                        subsRequest.Maximum,
                        subsRequest.MaxBreakSet,
                        subsRequest.MaxBreaksFromSet,
                        EncounterPanel.SelectionIconType.Break);
                }
            }
        }

        /// <summary>
        /// Pushes one game state to the board, log UI and both stat panels. It then sets the run
        /// ladder, encounter panel and prompt from the same state.
        /// </summary>
        void PopulateViews(ClientGameState gameState, DecisionRequest request = null)
        {
            mLayoutRoot.Populate(gameState);
            mTempMainUI.Populate(gameState);
            mLocalStatPanel.Populate(gameState, mViewSide);
            mOpponentStatPanel.Populate(gameState, mViewSide.GetOpponent());

            // The run ladder is visible whenever a run or an encounter is in progress.
            var isInRun = gameState.EncounterState != EncounterState.None || gameState.RunState != RunState.None;
            mRunLadder.gameObject.SetActive(isInRun);

            // The encounter state is checked before the run state, so during an encounter its
            // highlight wins.
            if (gameState.EncounterState == EncounterState.EncounteredIcePaidAbility)
            {
                mRunLadder.SetHighlight(RunLadder.HighlightType.Encounter);
            }
            else if (gameState.EncounterState == EncounterState.EncounterIceTrigger)
            {
                mRunLadder.SetHighlight(RunLadder.HighlightType.Encounter);
            }
            else if (gameState.EncounterState == EncounterState.ResolveUnbrokenSubroutines)
            {
                mRunLadder.SetHighlight(RunLadder.HighlightType.Subroutines);
            }
            else if (gameState.RunState == RunState.ApproachIce_Window_RezIce)
            {
                mRunLadder.SetHighlight(RunLadder.HighlightType.Approach);
            }
            else if (gameState.RunState == RunState.Movement_PaidAbility1)
            {
                mRunLadder.SetHighlight(RunLadder.HighlightType.Window1);
            }
            else if (gameState.RunState == RunState.Movement_JackOut)
            {
                mRunLadder.SetHighlight(RunLadder.HighlightType.JackOut);
            }
            else if (gameState.RunState == RunState.Movement_MoveToNextPosition)
            {
                mRunLadder.SetHighlight(RunLadder.HighlightType.Move);
            }
            else if (gameState.RunState == RunState.Movement_PaidAbility2)
            {
                mRunLadder.SetHighlight(RunLadder.HighlightType.Window2);
            }
            else if (gameState.RunState == RunState.Success_Breach)
            {
                mRunLadder.SetHighlight(RunLadder.HighlightType.Breach);
            }
            else
            {
                mRunLadder.SetHighlight(RunLadder.HighlightType.None);
            }

            var encounteredCard = gameState.EncounteredCard;
            mEncounterPanel.gameObject.SetActive(encounteredCard != null);
            if (encounteredCard != null)
            {
                var subDisplayStates = new List<EncounterPanel.SubroutineDisplayState>();
                // Subroutines are matched to BrokenSubroutines and ResolvingSubroutineIndex by
                // position; a broken subroutine shows as broken even while it is resolving.
                for (int i = 0; i < encounteredCard.Subroutines.Count; i++)
                {
                    var isBroken = gameState.BrokenSubroutines[i];
                    var isResolving = gameState.ResolvingSubroutineIndex == i;
                    var text = encounteredCard.Subroutines[i];
                    subDisplayStates.Add(new EncounterPanel.SubroutineDisplayState
                    {
                        State = isBroken
                            ? EncounterPanel.SubroutineState.Broken
                            : (isResolving
                                ? EncounterPanel.SubroutineState.Resolving
                                : EncounterPanel.SubroutineState.Normal),
                        Text = text
                    });
                }

                mEncounterPanel.SetSubroutines(subDisplayStates);
                mEncounterPanel.SetTitleText($"Encountering {encounteredCard.Info.Title}");
            }

            // When the request is for the viewed side, its own prompt shows in green. Otherwise,
            // including when there is no request, the opponent prompt shows in grey.
            if (request != null && request.DecidingPlayer == mViewSide)
            {
                mPromptPanel.SetTitleText(gameState.Prompt);
                mPromptPanel.SetFrameColor(Color.green);
            }
            else
            {
                mPromptPanel.SetTitleText(gameState.OpponentPrompt);
                mPromptPanel.SetFrameColor(Color.grey);
            }
        }

        private void OnEncounterPanelSelectionMade(List<int> selectedIndices)
        {
            var req = mCurrentRequest as SelectSubroutinesRequest;
            var optionsForCard = req.Cards.Single();
            // The response is built from the current request and the chosen indices.
            OnResponseSelected(SelectSubroutinesResponse.FromRequestAndSubList(mCurrentRequest, selectedIndices));
        }

        /// <summary>
        /// Sent straight to the connection, not through SubmitResponse, so a concession is not
        /// recorded in the replay and starts no ping timer.
        /// </summary>
        private void OnConcedeButtonClicked()
        {
            var concedeMessage = new ClientToServerMessage
            {
                ConcedeMsg = new ConcedeMessage()
            };

            var clientMessageString = JsonConvert.SerializeObject(concedeMessage, Formatting.Indented, JSON_SETTINGS);
            mNetworkConnection.Send(clientMessageString);
        }

        void OnResponseSelected(DecisionResponse response)
        {
            // Holding either Ctrl key while choosing keeps full control until the next priority or
            // action window.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                AutoPassSettings.FullControlUntilNextPAWOrActionWindow = true;
            }
            
            SubmitResponse(response);
        }

        /// <summary>
        /// The request is cleared and the board, test UI and pass button are reset before sending,
        /// so no second answer can be given. The response is wrapped with its runtime type name so
        /// the receiver can rebuild it. The exact string sent is recorded for replay, and the ping
        /// timer starts.
        /// </summary>
        void SubmitResponse(DecisionResponse response)
        {
            mCurrentRequest = null;
            mNewTestUI.SetCurrentRequest(null, null);
            mLayoutRoot.SetCurrentRequest(null);
            mPassAndPauseButton.gameObject.SetActive(false);
            mPassAndPauseButton.onClick.RemoveAllListeners();

            var innerContainer = new ClientToServerResponse
            {
                Response = response,
                Type = response.GetType().ToString(),
            };
            
            var outerContainer = new ClientToServerMessage
            {
                Response = innerContainer,
            };

            var clientMessage = JsonConvert.SerializeObject(outerContainer, Formatting.Indented, JSON_SETTINGS);
            ReplayBeingRecorded.ResponseStrings.Add(clientMessage);
            
            mNetworkConnection.Send(clientMessage);

            mPingTimer.Start();
        }

        private DecisionResponse GetAutoResponse(DecisionRequest req)
        {
            // Uses the last received state and the current settings. A null result means no
            // automatic answer applies.
            var autoPassRequest = new AutoPassRequest(AutoPassSettings, mLastGameStateReceived, req);
            return AutoPass.GetAutoResponse(autoPassRequest);
        }

        /// <summary>
        /// While Ctrl+Shift+F4 are held, the average ping is drawn in the bottom-right corner, or 0
        /// if nothing has been measured yet.
        /// </summary>
        private void OnGUI()
        {
            if (Input.GetKey(KeyCode.F4) &&
                Input.GetKey(KeyCode.LeftControl) &&
                Input.GetKey(KeyCode.LeftShift))
            {
                var avgPing = mPingTimes.Any() ? mPingTimes.Average() : 0.0;
                var text = $"Average Ping: {avgPing:0.00}ms";
                GUI.Label(new Rect(Screen.width - 200, Screen.height - 20, 200, 20), text);
            }
        }

        /// <summary>
        /// An open panel is closed. Opening needs a received game state whose match has not ended.
        /// </summary>
        private void ToggleSettingsPanel()
        {
            if (mSettingsPanel.gameObject.activeInHierarchy)
            {
                mSettingsPanel.gameObject.SetActive(false);
            }
            else
            {
                if (mLastGameStateReceived != null && mLastGameStateReceived.MatchState != MatchState.Ended)
                {
                    mSettingsPanel.Show(true);
                }
            }
        }
    }
}
