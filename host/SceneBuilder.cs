/*
 * Builds the game's scene and prefabs in code by reflection over the scripts' serialized fields,
 * in place of a saved scene file. The constructor turns command-line flag and value pairs into
 * settings, and Build applies them to the EntryPoint after the scene is assembled. Build creates
 * the prefabs once, then the canvas, front end, match display, settings panel and layout root. The
 * helpers Set and Get reach fields through FieldOf, and Group nests objects under a parent field.
 * Fill creates an object through Make for every serialized field still empty, so whatever Set or
 * Group wires first is kept. Make labels buttons through LabelOf and fills new scripts in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Netrunner.Client;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the Unity editor's part: creates the game's scene and prefabs in code, wires the
/// serialized fields, and gives the inspector values their working numbers. The command-line
/// arguments set inspector fields of EntryPoint and the deck import.
/// </summary>
public class SceneBuilder
{
	/// <summary>
	/// DeclaredOnly makes each lookup see just one type's own fields; FieldOf and Fill climb the
	/// base types themselves, which also reaches private fields of base classes that a plain lookup
	/// would miss.
	/// </summary>
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	// Labels of the front end's buttons, where the field name alone reads poorly.
	static readonly Dictionary<string, string> Labels = new Dictionary<string, string>
	{
		["InProcessEngine"] = "Local game",
		["PlayAsCorp"] = "Play as Corp vs AI",
		["PlayAsRunner"] = "Play as Runner vs AI",
		["AiVsAi"] = "AI vs AI",
		["HostFriendGame"] = "Host friend game",
		["JoinFriendGame"] = "Join friend game",
		["SelectCorpDeck"] = "Choose Corp deck",
		["SelectRunnerDeck"] = "Choose Runner deck",
		["ManageDecks"] = "Manage decks",
		["FullControll"] = "Full control",
		["BackButton_Select"] = "Back",
		["BackButton_Manage"] = "Back",
		["FilterCorp"] = "Corp decks",
		["FilterRunner"] = "Runner decks",
		["FilterBoth"] = "All decks",
		["GenerateCorpDeck"] = "Generate Corp deck",
		["GenerateRunnerDeck"] = "Generate Runner deck",
	};

	// The deck manager's bars and the buttons on each; SetMode shows the bars of its mode.
	static readonly (string bar, string[] buttons)[] DeckManagerBars =
	{
		("mTopBar_Select", new[] { "mBackButton_Select" }),
		("mTopBar_Manage", new[] { "mBackButton_Manage", "mFilterCorpButton", "mFilterRunnerButton", "mFilterBothButton" }),
		("mBottomBar_Manage", new[] { "mEditButton", "mDeleteButton", "mCreateButton", "mGenerateCorpDeckButton", "mGenerateRunnerDeckButton", "mImportButton" }),
	};

	readonly StartupMode mMode = StartupMode.None;
	readonly string mCorpDeckName = "";
	readonly string mRunnerDeckName = "";
	/// <summary>
	/// Null means no --server was given; Build then leaves EntryPoint's own address and the front
	/// end shows 127.0.0.1.
	/// </summary>
	readonly string mServerAddress;
	/// <summary>
	/// Zero means no --port was given, as a parsed port of 0 is treated the same way; the front end
	/// then shows 7777.
	/// </summary>
	readonly int mServerPort;
	readonly string mReplayName = "";
	readonly string mDecklistApi;
	readonly TestGeneratorSettings mTestSettings = new TestGeneratorSettings();
	bool mAssetsBuilt;
	HandCardObject mHandCardPrefab;

	public EntryPoint EntryPoint { get; private set; }

	/// <summary>Reads --mode StartupMode, --corp deck name, --runner deck name, --server address, --port number,
	/// --replay name of a saved replay to play back, --decklist-api address of the decklist web API, --test-mode true|false, --test-corp and --test-runner deck
	/// text (one card name per line) for the test generator settings.</summary>
	public SceneBuilder(params string[] args)
	{
		// Arguments are read as flag and value pairs; with an odd count the last one is ignored,
		// e.g. three arguments process only the pair at 0 and 1.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			string value = args[i + 1];
			switch (args[i])
			{
				// The mode is matched ignoring case; an unknown name makes Enum.Parse throw, just
				// as bad numbers and booleans make int.Parse and bool.Parse throw below.
				case "--mode": mMode = Enum.Parse<StartupMode>(value, true); break;
				case "--corp": mCorpDeckName = value; break;
				case "--runner": mRunnerDeckName = value; break;
				case "--server": mServerAddress = value; break;
				case "--port": mServerPort = int.Parse(value); break;
				case "--replay": mReplayName = value; break;
				case "--decklist-api": mDecklistApi = value; break;
				case "--test-mode": mTestSettings.EnableTestMode = bool.Parse(value); break;
				case "--test-corp": mTestSettings.CorpDeck = value; break;
				case "--test-runner": mTestSettings.RunnerDeck = value; break;
				default: throw new ArgumentException("Unknown argument " + args[i] + " (--mode, --corp, --runner, --server, --port, --replay, --decklist-api, --test-mode, --test-corp, --test-runner)");
			}
		}
	}

	/// <summary>Builds the game's only scene (index 0); Player.LoadScene calls it again on SceneManager.LoadScene.</summary>
	public void Build(int sceneIndex)
	{
		// Prefabs live outside the scene and are registered with Resources, so a later scene load
		// reuses them instead of building and registering them again.
		if (!mAssetsBuilt)
		{
			BuildPrefabs();
			mAssetsBuilt = true;
		}

		new GameObject("EventSystem").AddComponent<EventSystem>();

		var canvas = new GameObject("Canvas");
		canvas.AddComponent<Canvas>();

		var frontEnd = Add<FrontEndController>(Child("FrontEnd", canvas.transform));
		BuildFrontEnd(frontEnd);

		var matchDisplay = Child("MatchDisplay", canvas.transform);
		var settingsPanel = Add<SettingsPanel>(Child("SettingsPanel", canvas.transform));
		// Grouping before Fill puts these controls inside GameControlsContainer; Fill then sees
		// them set and creates only the panel's other fields.
		Group(settingsPanel, "GameControlsContainer", "StopToRezIceWhenApproachingDropDown", "StopToRezServerCardWhenApproaching",
			"StopToRezAtStartOfTurn", "StopToRezBeforeAccess", "AutoselectCreditSpending", "DontPromptForInstallTrashWhenNotRequired", "ConcedeButton");
		Fill(settingsPanel);
		settingsPanel.gameObject.SetActive(false);

		var layoutCamera = Add<Camera>(new GameObject("LayoutCamera"));
		layoutCamera.gameObject.SetActive(false);

		var entryObject = new GameObject("EntryPoint");
		EntryPoint = Add<EntryPoint>(entryObject);
		Set(EntryPoint, "mMatchDisplay", matchDisplay);
		Set(EntryPoint, "mFrontEndUI", frontEnd);
		Set(EntryPoint, "mSettingsPanel", settingsPanel);
		Set(EntryPoint, "mLayoutCamera", layoutCamera);
		foreach (var statPanelField in new[] { "mOpponentStatPanel", "mLocalStatPanel" })
		{
			// NameOf names each panel after its field, e.g. mOpponentStatPanel becomes
			// OpponentStatPanel.
			var statPanel = Add<StatPanel>(Child(NameOf(statPanelField), matchDisplay.transform));
			Group(statPanel, "TagCountPanel", "TagCountText");
			Group(statPanel, "CoreDamageCountPanel", "CoreDamageCountText");
			Group(statPanel, "BadPublicityCountPanel", "BadPublicityCountText");
			Fill(statPanel);
			// Fill has already turned each icon list into three Image objects, so every one of
			// them gets a caption.
			foreach (var (icons, caption) in new[] { ("TagIcons", "Tag"), ("CoreDamageIcons", "Core damage"), ("BadPublicityIcons", "Bad publicity") })
				foreach (var icon in Get<List<Image>>(statPanel, icons)) Caption(icon.gameObject, caption);
			Set(EntryPoint, statPanelField, statPanel);
		}
		// Fields set above are kept; every other empty field of EntryPoint becomes a child of
		// MatchDisplay rather than of the EntryPoint object.
		Fill(EntryPoint, matchDisplay.transform);
		Get<Button>(EntryPoint, "mLeaveGameButton").gameObject.SetActive(false);
		// Shown only while a pass is offered (EntryPoint.HandlePendingRequest).
		Get<Button>(EntryPoint, "mPassAndPauseButton").gameObject.SetActive(false);
		// The subroutine row was made as an asset, because its field name contains Prefab, so its
		// captions are copied into every row created from it.
		var subroutineRow = Get<SubroutineRow>(Get<EncounterPanel>(EntryPoint, "mEncounterPanel"), "mSubroutineRowPrefab");
		Caption(Get<Image>(subroutineRow, "mBrokenSubroutineIcon").gameObject, "Broken");
		Caption(Get<Image>(subroutineRow, "mCurrentSubroutineIcon").gameObject, "Resolving");
		Get<MatchEndPanel>(EntryPoint, "mMatchEndPanel").gameObject.SetActive(false);
		var actionPanel = Add<ActionPanel>(Child("ActionPanel", matchDisplay.transform));
		Group(actionPanel, "mBasicActionPanel", "mCreditButton", "mDrawButton", "mThirdBasicActionButton");
		Group(actionPanel, "mJackOutContinuePanel", "mContinueRunButton", "mJackOutButton");
		Group(actionPanel, "mPassPanel", "mPassButton", "mDangerIcon", "mWarningIcon", "mDoneIcon", "mPassInfoText");
		Group(actionPanel, "mActionListPanel", "mScrollRect");
		// This must follow the previous Group: the scroll rect it made becomes the parent here
		// instead of being created again.
		Group(actionPanel, "mScrollRect", "mListContentRoot");
		Fill(actionPanel);
		Caption(Get<GameObject>(actionPanel, "mDangerIcon"), "Danger");
		Caption(Get<GameObject>(actionPanel, "mWarningIcon"), "Warning");
		Caption(Get<GameObject>(actionPanel, "mDoneIcon"), "Only choice");
		// Nothing is offered until the first request arrives.
		foreach (var panel in new[] { "mBasicActionPanel", "mJackOutContinuePanel", "mPassPanel", "mActionListPanel" })
			Get<RectTransform>(actionPanel, panel).gameObject.SetActive(false);
		foreach (var icon in new[] { "mDangerIcon", "mWarningIcon", "mDoneIcon" })
			Get<GameObject>(actionPanel, icon).SetActive(false);

		// Setting these after Fill leaves them in place; address and port are set only when given,
		// so EntryPoint keeps its own defaults otherwise.
		Set(EntryPoint, "StartupMode", mMode);
		Set(EntryPoint, "mCorpDeckName", mCorpDeckName);
		Set(EntryPoint, "mRunnerDeckName", mRunnerDeckName);
		if (mServerAddress != null) Set(EntryPoint, "mServerAddress", mServerAddress);
		if (mServerPort != 0) Set(EntryPoint, "mServerPort", mServerPort);
		EntryPoint.TestGeneratorSettings = mTestSettings;
		EntryPoint.ReplayToPlayBackName = mReplayName;

		// Needs mHandCardPrefab, which BuildPrefabs has set by now.
		BuildLayoutRoot(layoutCamera);

		var preview = new GameObject("CardPreview");
		preview.AddComponent<MeshRenderer>().enabled = false;
		new GameObject("CardPreviewCamera").AddComponent<Camera>();
	}

	void BuildFrontEnd(FrontEndController frontEnd)
	{
		var mainMenu = Child("MainMenu", frontEnd.transform);
		Set(frontEnd, "mMainMenu", mainMenu);

		var deckManager = Add<DeckManager>(Child("DeckManager", frontEnd.transform));
		Set(frontEnd, "mDeckManager", deckManager);
		var deckList = Add<DeckListWidget>(Child("DeckList", deckManager.transform));
		Set(deckManager, "mDeckListWidget", deckList);
		// The widget prefab is set before Fill, so Fill does not replace it with a bare
		// DeckWidget.
		Set(deckList, "mDeckWidgetPrefab", DeckWidgetPrefab());
		Fill(deckList);
		foreach (var (bar, buttons) in DeckManagerBars)
		{
			// The bars and their buttons are made before Fill(deckManager), which therefore leaves
			// them alone; e.g. mBackButton_Select keeps the whole name in LabelOf because it does
			// not end in Button, and so reads Back from Labels.
			var barObject = Child(NameOf(bar), deckManager.transform);
			Set(deckManager, bar, barObject.transform);
			foreach (var button in buttons)
				Set(deckManager, button, Make(typeof(Button), NameOf(button), barObject.transform, false));
		}
		Fill(deckManager);
		Get<BasicConfirmationDialog>(deckManager, "mDeleteDeckConfirmation").gameObject.SetActive(false);
		// Make already filled the dialog's fields when Fill created it, so the next calls replace
		// those references with objects under IdFrame and under the scroll view.
		var import = Get<ImportDeckDialog>(deckManager, "mImportDialog");
		var idFrame = Child("IdFrame", import.transform);
		Set(import, "mIdRenderer", Add<MeshRenderer>(Child("IdRenderer", idFrame.transform)));
		Group(import, "mDeckListScrollView", "mDeckList");
		Fill(import);
		Caption(Get<GameObject>(import, "mUrlErrorMessage"), "Not a decklist URL");
		if (mDecklistApi != null) Set(import, "mDecklistApiBase", mDecklistApi);
		import.gameObject.SetActive(false);

		// Fields not yet set become children of MainMenu.
		Fill(frontEnd, mainMenu.transform);
		Get<TMP_InputField>(frontEnd, "mIpAddress").text = mServerAddress ?? "127.0.0.1";
		Get<TMP_InputField>(frontEnd, "mPort").text = (mServerPort != 0 ? mServerPort : 7777).ToString();
	}

	void BuildLayoutRoot(Camera layoutCamera)
	{
		var layoutRoot = Add<LayoutRoot>(new GameObject("LayoutRoot"));
		Set(layoutRoot, "mAnimSpeed", 1f);
		Set(layoutRoot, "mPerspectAngle", 30f);
		var worldCanvas = Add<Canvas>(Child("WorldCanvas", layoutRoot.transform));
		Set(layoutRoot, "mCanvas", worldCanvas);
		var tracePanel = Add<TracePanel>(Child("TracePanel", worldCanvas.transform));
		Set(layoutRoot, "mTracePanel", tracePanel);
		var cardBrowser = Add<CardBrowser>(Child("CardBrowser", worldCanvas.transform));
		Set(layoutRoot, "mCardBrowser", cardBrowser);
		var abilityTip = Child("AbilityTip", worldCanvas.transform);
		Add<TextMeshProUGUI>(Child("Text", abilityTip.transform));
		Set(layoutRoot, "mAbilityTip", abilityTip);
		Set(layoutRoot, "mBreachFrame", Child("BreachFrame", worldCanvas.transform));
		var candidate = Player.NewAsset("PlacementCandidatePreview");
		candidate.AddComponent<MeshRenderer>();
		// The candidate preview is an asset outside the scene, like the other prefabs.
		Set(layoutRoot, "mPlacementCandidatePreviewPrefab", candidate);
		foreach (var fanField in new[] { "mLocalCardFan", "mOpponentCardFan" })
		{
			// Substring(1) drops the leading m, giving LocalCardFan and OpponentCardFan; only the
			// local fan gets mIsLocalPlayer true.
			var fan = Add<CardFan>(Child(fanField.Substring(1), layoutRoot.transform));
			Set(fan, "mHandCardPrefab", mHandCardPrefab);
			Set(fan, "mCamera", layoutCamera);
			Set(fan, "mIsLocalPlayer", fanField == "mLocalCardFan");
			Set(layoutRoot, fanField, fan);
		}
		Fill(layoutRoot);
		// The trace panel was added directly, not through Make, so its fields are still empty and
		// these Groups take effect before Fill.
		Group(tracePanel, "mTraceButton", "mTraceButtonText");
		Group(tracePanel, "mAutoButton", "mAutoButtonText");
		Group(tracePanel, "mHeaderFrame", "mHeaderText");
		Fill(tracePanel);
		Fill(cardBrowser);
		tracePanel.gameObject.SetActive(false);
		cardBrowser.gameObject.SetActive(false);
	}

	/// <summary>The prefabs LayoutRoot loads from Resources: the card and the piles.</summary>
	void BuildPrefabs()
	{
		var card = Add<CardObject>(Player.NewAsset("CardObject"));
		var collider = Child("Collider", card.transform);
		// Same face as the hand card's collider; the ice collider below has width and height
		// swapped.
		collider.AddComponent<BoxCollider>().size = new Vector3(1f, 1.2f, 0.01f);
		Set(card, "mCollider", collider);
		var iceCollider = Child("Collider_Ice", card.transform);
		iceCollider.AddComponent<BoxCollider>().size = new Vector3(1.2f, 1f, 0.01f);
		Set(card, "mCollider_Ice", iceCollider);
		// Each name label holds its text, so a hidden label hides the title.
		Group(card, "mTopName", "mTopNameText");
		Group(card, "mLeftName", "mLeftNameText");
		Group(card, "mRightName", "mRightNameText");
		Group(card, "mName_Ice", "mNameText_Ice");
		foreach (var image in new[] { "mFrontImage", "mBackImage", "mFrontImage_Ice", "mBackImage_Ice" })
			Set(card, image, Add<MeshRenderer>(Child(image.Substring(1), card.transform)).transform);
		var encounterFrame = Add<EncounterFrame>(Player.NewAsset("EncounterFrame"));
		Set(encounterFrame, "Flaps", Add<MeshRenderer>(Child("Flaps", encounterFrame.transform)).gameObject);
		Fill(encounterFrame);
		// Set before Fill(card), so Fill keeps this frame; NameOf would strip the leading
		// underscore of such a field.
		Set(card, "_encounterFramePrefab", encounterFrame);
		foreach (var counterField in new[] { "mCounter", "mCounter_Ice" })
		{
			var counter = Add<HostedCounter>(Child(counterField.Substring(1), card.transform));
			Set(counter, "mGenericCounterObject", Add<MeshRenderer>(Child("GenericCounter", counter.transform)).gameObject);
			Fill(counter);
			Set(card, counterField, counter);
		}
		// Fill creates the card's remaining fields, and any field whose name contains Prefab
		// becomes an asset.
		Fill(card);
		Resources.Register("CardObject", card.gameObject);

		mHandCardPrefab = Add<HandCardObject>(Player.NewAsset("HandCardObject"));
		Add<MeshRenderer>(mHandCardPrefab.gameObject);
		// The card's quad, which the pointer reaches; CardFan picks by the same 1 by 1.2 face.
		Add<BoxCollider>(mHandCardPrefab.gameObject).size = new Vector3(1f, 1.2f, 0.01f);
		Fill(mHandCardPrefab);
		mHandCardPrefab.HomeRotation = Quaternion.identity;
		mHandCardPrefab.ReturnStartRot = Quaternion.identity;
		// HomeScale and ZoomedScale match CardFan's default mCardScale and mZoomedScale; CardFan
		// sets both again when it spawns and places cards.
		mHandCardPrefab.HomeScale = 1.2f;
		mHandCardPrefab.ZoomedScale = 2f;
		mHandCardPrefab.ReturnStartScale = 1f;
		mHandCardPrefab.BorrowStartScale = 1f;
		mHandCardPrefab.TileToCardInterpolationTime = 0.15f;
		mHandCardPrefab.CardToTileInterpolationTime = 0.15f;
		mHandCardPrefab.ReturnInterpolationTime = 0.25f;

		// Each pile is registered under its own name.
		foreach (var pile in new[] { "Heap", "Stack", "Rnd", "Archives", "RunLocation" })
		{
			var prefab = Player.NewAsset(pile);
			prefab.AddComponent<MeshRenderer>();
			Resources.Register(pile, prefab);
		}
	}

	/// <summary>A deck tile: the whole tile is the button, so its label is the deck name.</summary>
	DeckWidget DeckWidgetPrefab()
	{
		var widget = Add<DeckWidget>(Player.NewAsset("DeckWidget"));
		// The Image sits on the same object as the Button, as Make gives every Selectable one.
		Add<Image>(widget.gameObject);
		Set(widget, "mButton", Add<Button>(widget.gameObject));
		Set(widget, "mNameText", Add<TextMeshProUGUI>(Child("NameText", widget.transform)));
		Set(widget, "mIdRenderer", Add<MeshRenderer>(Child("IdRenderer", widget.transform)));
		Fill(widget);
		Caption(Get<GameObject>(widget, "mUnsupportedMark"), "Unsupported");
		Caption(Get<GameObject>(widget, "mSelectedFrame"), "Selected");
		return widget;
	}

	static GameObject Child(string name, Transform parent)
	{
		var go = new GameObject(name);
		// Passing false keeps the new object's local position, rotation and scale as they are
		// under the parent.
		go.transform.SetParent(parent, false);
		return go;
	}

	static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

	/// <summary>What an icon shows, as text the console can print.</summary>
	static void Caption(GameObject icon, string text) => Add<TextMeshProUGUI>(Child("Caption", icon.transform)).text = text;

	static FieldInfo FieldOf(object target, string field)
	{
		// Searches from the script's own type upward, so fields of base classes are found too; a
		// missing name throws MissingFieldException naming the script's type, so a misspelt field
		// stops the build.
		for (var t = target.GetType(); t != null; t = t.BaseType)
		{
			var f = t.GetField(field, Fields);
			if (f != null) return f;
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	static void Set(object target, string field, object value) => FieldOf(target, field).SetValue(target, value);

	/// <summary>
	/// The field's value is cast to T, so a wrong type throws InvalidCastException.
	/// </summary>
	static T Get<T>(object target, string field) => (T)FieldOf(target, field).GetValue(target);

	/// <summary>Puts what the child fields refer to inside what the parent field refers to (both created when
	/// still empty), as the scene nests them. A button's text field becomes the button's own label.</summary>
	static void Group(MonoBehaviour script, string parentField, params string[] childFields)
	{
		var parent = FieldOf(script, parentField);
		// A field that holds a GameObject rather than a component fails this test and is made
		// anew; the new GameObject's transform then serves as the parent.
		if (!(parent.GetValue(script) is Component parentObject) || parentObject == null)
		{
			var made = Make(parent.FieldType, NameOf(parentField), script.transform, false);
			parent.SetValue(script, made);
			parentObject = made as Component ?? ((GameObject)made).transform;
		}
		foreach (var childField in childFields)
		{
			var child = FieldOf(script, childField);
			// A text field under a button takes the Text child that Make gave the button, rather
			// than a new object; the button therefore needs a child named Text.
			if (parentObject is Button && typeof(TMP_Text).IsAssignableFrom(child.FieldType))
				child.SetValue(script, parentObject.transform.Find("Text").GetComponent<TMP_Text>());
			else
				child.SetValue(script, Make(child.FieldType, NameOf(childField), parentObject.transform, false));
		}
	}

	/// <summary>Creates what every still-empty serialized field of a script refers to, as a child named after
	/// the field (prefab fields get an asset outside the scene), the way the scene file would hold it.</summary>
	static void Fill(MonoBehaviour script, Transform parent = null)
	{
		// The walk stops at MonoBehaviour, so Unity's own base fields are never touched.
		for (var t = script.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (var f in t.GetFields(Fields))
			{
				// Like Unity serialization, only public fields and [SerializeField] fields count.
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
				if (f.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
				// Unity's equality makes a destroyed object count as empty. Lists are not
				// UnityEngine.Object, so a list of components is always replaced by a fresh list
				// of three.
				if (f.GetValue(script) is UnityEngine.Object existing && existing != null) continue;
				var value = Make(f.FieldType, NameOf(f.Name), parent ?? script.transform, f.Name.Contains("Prefab"));
				// Make returns null for plain values, textures and materials, so those fields keep
				// their defaults.
				if (value != null) f.SetValue(script, value);
			}
		}
	}

	/// <summary>
	/// Strips a leading m_, an m before a capital, or an underscore: mTopBar_Select becomes
	/// TopBar_Select, while mode stays mode.
	/// </summary>
	static string NameOf(string field) => Regex.Replace(field, "^(m_|m(?=[A-Z])|_)", "");

	static object Make(Type type, string name, Transform parent, bool prefab)
	{
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && typeof(Component).IsAssignableFrom(type.GetGenericArguments()[0]))
		{
			var list = (IList)Activator.CreateInstance(type);
			// A list of components gets three elements named name1 to name3, each made like a
			// single field.
			for (int i = 1; i <= 3; i++) list.Add(Make(type.GetGenericArguments()[0], name + i, parent, prefab));
			return list;
		}
		if (!typeof(UnityEngine.Object).IsAssignableFrom(type) || typeof(Texture).IsAssignableFrom(type) || type == typeof(Material)) return null;

		var go = prefab ? Player.NewAsset(name) : Child(name, parent);
		if (type == typeof(GameObject)) return go;
		if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
		if (typeof(Selectable).IsAssignableFrom(type)) go.AddComponent<Image>();
		var component = go.AddComponent(type);
		// Buttons and toggles get a Text child holding their label, which Group and the console
		// rely on.
		if (component is Button || component is Toggle)
			Add<TextMeshProUGUI>(Child("Text", go.transform)).text = LabelOf(name);
		// A new script is filled in turn, so nested scripts arrive complete.
		if (component is MonoBehaviour script) Fill(script);
		return component;
	}

	/// <summary>"SettingsButton" reads "Settings"; "DontPromptForInstallTrash" reads "Dont prompt for install trash".</summary>
	static string LabelOf(string name)
	{
		// Only a trailing Button or Toggle is removed; e.g. FullControllToggle gives FullControll,
		// which Labels maps to Full control.
		var key = Regex.Replace(name, "(Button|Toggle)$", "");
		if (Labels.TryGetValue(key, out var label)) return label;
		var words = Regex.Replace(key.Replace("_", " "), "(?<=[a-z0-9])(?=[A-Z])", " ").Trim();
		// Words are split before capitals and at underscores, then all but the first letter are
		// lowered: AutoselectCreditSpending reads Autoselect credit spending. A bare Button leaves
		// nothing, so the name itself is returned.
		return words.Length == 0 ? name : words.Substring(0, 1) + words.Substring(1).ToLowerInvariant();
	}
}
