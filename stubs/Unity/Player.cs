// Stand-in for the Unity engine (no rendering): the player that runs the scene's MonoBehaviours
// frame by frame, and the text console that stands in for the screen, keyboard and mouse.
// Each frame it prints the visible controls and the objects the pointer can reach when they changed,
// and takes one typed action (a name may be Parent/Child; clicking an object moves the mouse onto it):
//   click <name or label>   key <KeyCode>   type <field> <text>   select <dropdown> <index>
//   toggle <name>           wait <text>     quit
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class Player
	{
		/// <summary>Frames a "wait" runs at most before giving up.</summary>
		public const int WaitFrameLimit = 3000;

		/// <summary>Shortest frame, in seconds (the player sleeps the rest).</summary>
		public static float FrameSeconds = 0.01f;

		internal static bool quitRequested;
		internal static int pendingSceneLoad = -1;

		static Action<int> mSceneBuilder;
		static readonly Stopwatch mClock = new Stopwatch();
		static double mLastFrameAt;
		static TextWriter mOut = Console.Out;
		static string mLastPrinted;
		static string mWaitText;
		static int mWaitFrames;
		static int mClickFrames;

		/// <summary>What the screen shows after the last frame.</summary>
		public static string Screen { get; private set; } = "";

		/// <summary>Builds scene <paramref name="index"/> through the host's builder, then wakes its active objects.
		/// The builder is kept for SceneManager.LoadScene.</summary>
		public static void LoadScene(Action<int> sceneBuilder, int index = 0)
		{
			mSceneBuilder = sceneBuilder;
			Scene.loading++;
			try
			{
				sceneBuilder(index);
			}
			finally
			{
				Scene.loading--;
			}
			Lifecycle.AwakenScene();
		}

		/// <summary>A GameObject outside the scene, such as a prefab: it is never awake, only copied by Instantiate.</summary>
		public static GameObject NewAsset(string name)
		{
			Scene.creatingAssets = true;
			try
			{
				return new GameObject(name);
			}
			finally
			{
				Scene.creatingAssets = false;
			}
		}

		/// <summary>Clears the scene and the player's state, for a fresh start.</summary>
		public static void Reset()
		{
			foreach (var root in Scene.roots.ToArray()) root.DestroyTree();
			Scene.roots.Clear();
			Coroutines.Clear();
			quitRequested = false;
			pendingSceneLoad = -1;
			mLastPrinted = null;
			mWaitText = null;
			mClickFrames = 0;
			Input.mouse = new Vector3(-1, -1, 0);
			Input.mouseDown = Input.mouseUp = false;
			Screen = "";
			Time.mTime = 0;
			Time.mFrameCount = 0;
			mClock.Restart();
			mLastFrameAt = 0;
		}

		/// <summary>Runs frames until quit, reading one console line per frame from <paramref name="input"/> and printing to <paramref name="output"/>.</summary>
		public static void Run(TextReader input, TextWriter output)
		{
			mOut = output;
			// What the program itself writes to the console is not shown, as in Unity; its log (Debug) goes to
			// standard error.
			Console.SetOut(TextWriter.Null);
			var lines = new BlockingCollection<string>();
			var reader = new Thread(() =>
			{
				string line;
				while ((line = input.ReadLine()) != null) lines.Add(line);
				lines.Add(null);
			}) { IsBackground = true };
			reader.Start();

			while (!quitRequested)
			{
				Frame();
				var sleep = FrameSeconds - (mClock.Elapsed.TotalSeconds - mLastFrameAt);
				if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
				if (mWaitText == null && mClickFrames == 0 && lines.TryTake(out var line))
				{
					if (line == null) quitRequested = true;
					else Do(line);
				}
			}
		}

		/// <summary>Runs frames until the screen shows <paramref name="text"/>; false after <paramref name="maxFrames"/>.</summary>
		public static bool RunUntil(string text, int maxFrames = WaitFrameLimit)
		{
			for (int i = 0; i < maxFrames && !quitRequested; i++)
			{
				Frame();
				if (Screen.Contains(text)) return true;
				Thread.Sleep(TimeSpan.FromSeconds(FrameSeconds));
			}
			return false;
		}

		/// <summary>One frame: Start, Update, coroutines, OnGUI, then the screen.</summary>
		public static void Frame()
		{
			if (!mClock.IsRunning) mClock.Start();
			double now = mClock.Elapsed.TotalSeconds;
			Time.mDeltaTime = (float)Math.Min(0.1, Math.Max(now - mLastFrameAt, 1e-4));
			mLastFrameAt = now;
			Time.mTime += Time.mDeltaTime;
			Time.mFrameCount++;

			foreach (var mb in Scene.ActiveBehaviours())
			{
				if (mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
				mb.started = true;
				if (Lifecycle.Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
			}
			CallAll("Update");
			Coroutines.Resume();

			Imgui.BeginFrame();
			CallAll("OnGUI");
			Event.current = new Event();
			Imgui.EndFrame();

			Screen = Compose();
			if (Screen != mLastPrinted)
			{
				mOut.WriteLine(Screen);
				mOut.Flush();
				mLastPrinted = Screen;
			}
			if (mWaitText != null)
			{
				if (Screen.Contains(mWaitText)) mWaitText = null;
				else if (++mWaitFrames >= WaitFrameLimit)
				{
					mOut.WriteLine("! wait: \"" + mWaitText + "\" did not show in " + WaitFrameLimit + " frames");
					mWaitText = null;
				}
			}

			Input.keysDown.Clear();
			// A click on an object: the mouse moved there before this frame; it presses in the next and releases in the one after.
			if (mClickFrames > 0) mClickFrames--;
			Input.mouseDown = mClickFrames == 2;
			Input.mouseUp = mClickFrames == 1;
			if (pendingSceneLoad >= 0 && mSceneBuilder != null)
			{
				int index = pendingSceneLoad;
				pendingSceneLoad = -1;
				foreach (var root in Scene.roots.ToArray()) root.DestroyTree();
				Coroutines.Clear();
				LoadScene(mSceneBuilder, index);
			}
		}

		static void CallAll(string message)
		{
			foreach (var mb in Scene.ActiveBehaviours())
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Lifecycle.Call(mb, message);
		}

		/// <summary>Carries out one console line.</summary>
		public static void Do(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return;
			mOut.WriteLine("> " + line);
			int space = line.IndexOf(' ');
			string verb = space < 0 ? line : line.Substring(0, space);
			string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
			try
			{
				Act(verb.ToLowerInvariant(), arg);
			}
			catch (Exception e)
			{
				// As in Unity, a failing event handler is logged and the game goes on.
				Debug.LogException(e);
			}
		}

		static void Act(string verb, string arg)
		{
			switch (verb)
			{
				case "click": Click(arg); break;
				case "key":
					if (Enum.TryParse(arg, true, out KeyCode key))
					{
						Input.keysDown.Add(key);
						Event.current = new Event { type = EventType.KeyUp, keyCode = key };
					}
					else Fail("no key " + arg);
					break;
				case "type": TypeInto(arg); break;
				case "select": Select(arg); break;
				case "toggle": ToggleControl(arg); break;
				case "wait":
					mWaitText = arg;
					mWaitFrames = 0;
					break;
				case "quit": quitRequested = true; break;
				default: Fail("unknown command " + verb + " (click, key, type, select, toggle, wait, quit)"); break;
			}
		}

		static void Fail(string message) => mOut.WriteLine("! " + message);

		static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

		static IEnumerable<T> Visible<T>() where T : Component =>
			Scene.AllObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<T>())
				.Where(c => !(c is Behaviour b) || b.enabled);

		/// <summary>The control's own text, else the first text beside it (a row's caption), as a person would read it.</summary>
		static string LabelOf(Component c)
		{
			var own = FirstText(c.gameObject, true);
			if (own != null || c.transform.parent == null) return own;
			foreach (var sibling in c.transform.parent.children)
			{
				if (sibling == c.transform || sibling.GetComponent<Selectable>() != null) continue;
				var text = FirstText(sibling.gameObject, false);
				if (text != null) return text;
			}
			return null;
		}

		static IEnumerable<string> Texts(GameObject go)
		{
			if (!go.activeSelf) yield break;
			foreach (var c in go.components)
			{
				if (c is TMP_Text tmp && tmp.enabled && !(tmp is TextMeshPro) && tmp.text.Length > 0) yield return tmp.text;
				if (c is Text text && text.enabled && text.text.Length > 0) yield return text.text;
			}
			foreach (var child in go.transform.children)
				foreach (var t in Texts(child.gameObject))
					yield return t;
		}

		static string FirstText(GameObject go, bool intoControls)
		{
			if (!go.activeSelf) return null;
			foreach (var c in go.components)
			{
				if (c is TMP_Text tmp && tmp.enabled && !(tmp is TextMeshPro)) return tmp.text;
				if (c is Text text && text.enabled) return text.text;
			}
			foreach (var child in go.transform.children)
			{
				if (!intoControls && child.GetComponent<Selectable>() != null) continue;
				var text = FirstText(child.gameObject, intoControls);
				if (text != null) return text;
			}
			return null;
		}

		/// <summary>The control named or labelled <paramref name="arg"/> (else the one whose label contains it). uGUI draws
		/// later controls over earlier ones, so of several matches the last, topmost one is taken, e.g. an open dialog's.</summary>
		static T Pick<T>(IEnumerable<T> candidates, string arg, Func<T, string> label) where T : Component
		{
			var list = candidates.ToList();
			return list.LastOrDefault(c => Same(c.gameObject.name, arg) || Same(TextName(c.gameObject), arg) || Same(label(c), arg))
			       ?? list.LastOrDefault(c => (label(c) ?? "").IndexOf(arg, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		static void Click(string arg)
		{
			var button = Pick(Visible<Button>(), arg, LabelOf);
			if (button != null)
			{
				if (button.IsInteractable()) button.onClick.Invoke();
				else Fail("button " + button.gameObject.name + " is disabled");
				return;
			}
			var gui = Imgui.drawn.FirstOrDefault(c => c.kind == Imgui.Kind.Button && Same(c.text, arg))
			          ?? Imgui.drawn.FirstOrDefault(c => c.kind == Imgui.Kind.Button && c.text.IndexOf(arg, StringComparison.OrdinalIgnoreCase) >= 0);
			var target = gui == null ? PointerTargets().LastOrDefault(t => Same(t.name, arg)) : default;
			if (target.name != null)
			{
				Input.mouse = target.point;
				mClickFrames = 3;
			}
			else if (gui == null) Fail("no button " + arg);
			else if (!gui.enabled) Fail("button " + gui.text + " is disabled");
			else Imgui.pendingClick = gui.text;
		}

		static void TypeInto(string arg)
		{
			int space = arg.IndexOf(' ');
			string field = space < 0 ? arg : arg.Substring(0, space);
			string text = space < 0 ? "" : arg.Substring(space + 1);
			var input = Visible<TMP_InputField>().FirstOrDefault(f => Same(f.gameObject.name, field));
			if (input != null)
			{
				input.text = text;
				return;
			}
			var gui = Imgui.drawn.FirstOrDefault(c => c.kind == Imgui.Kind.Field && Same(c.name, field));
			if (gui == null) Fail("no field " + field);
			else
			{
				Imgui.pendingField = gui.name;
				Imgui.pendingText = text;
			}
		}

		static void Select(string arg)
		{
			int space = arg.LastIndexOf(' ');
			string name = space < 0 ? arg : arg.Substring(0, space);
			string choice = space < 0 ? "" : arg.Substring(space + 1);
			var dropdown = Visible<TMP_Dropdown>().FirstOrDefault(d => Same(d.gameObject.name, name));
			if (dropdown == null) { Fail("no dropdown " + name); return; }
			if (!int.TryParse(choice, out int index) || index < 0 || index >= dropdown.options.Count)
			{
				Fail("no option " + choice + " in " + name);
				return;
			}
			dropdown.value = index;
		}

		static void ToggleControl(string arg)
		{
			var toggle = Pick(Visible<Toggle>(), arg, LabelOf);
			if (toggle != null)
			{
				if (toggle.IsInteractable()) toggle.isOn = !toggle.isOn;
				else Fail("toggle " + toggle.gameObject.name + " is disabled");
				return;
			}
			var gui = Imgui.drawn.FirstOrDefault(c => c.kind == Imgui.Kind.Toggle && Same(c.text, arg));
			if (gui == null) Fail("no toggle " + arg);
			else Imgui.pendingToggle = gui.text;
		}

		/// <summary>What the pointer can reach in the main camera's view: each active box collider, named after its
		/// object (or the object's parent, when the collider is a part without a script), with a screen point where
		/// it is the nearest hit, tried from its middle outwards (its sides, then above and below).</summary>
		static IEnumerable<(string name, Vector3 point)> PointerTargets()
		{
			var camera = Camera.main;
			if (camera == null) yield break;
			var boxes = Visible<BoxCollider>().Where(b => b.enabled).ToList();
			foreach (var box in boxes)
			{
				var owner = box.GetComponent<MonoBehaviour>() != null || box.transform.parent == null ? box.gameObject : box.transform.parent.gameObject;
				var point = new[] { 0f, -0.2f, 0.2f }.SelectMany(y => new[] { 0f, -0.4f, 0.4f }.Select(x => camera.WorldToScreenPoint(box.transform.TransformPoint(box.center + new Vector3(x * box.size.x, y * box.size.y, 0)))))
					.Where(p => p.z > 0 && camera.PixelRect.Contains(p))
					.Select(p => (Vector3?)new Vector3(p.x, p.y, 0))
					.FirstOrDefault(p => Physics.RaycastAll(camera.ScreenPointToRay(p.Value), boxes).OrderBy(h => h.distance).FirstOrDefault().collider == box);
				if (point != null) yield return (Seen(owner, camera), point.Value);
			}
		}

		static IEnumerable<GameObject> ActiveTree(Transform t) =>
			t.gameObject.activeSelf ? t.children.SelectMany(ActiveTree).Prepend(t.gameObject) : Enumerable.Empty<GameObject>();

		/// <summary>A card named "Kind: Title(id)" as the camera shows it: by that name while the face turned to the camera
		/// is the card's own, or a label on it reads the title; where it sees only a card back, the title is left out
		/// ("Kind: CardBack(id)").</summary>
		static string Seen(GameObject owner, Camera camera)
		{
			var card = System.Text.RegularExpressions.Regex.Match(owner.name, @"^(\w+: )(.+)(\(\d+\))$");
			if (!card.Success) return owner.name;
			var parts = ActiveTree(owner.transform).ToList();
			var face = parts.Select(p => p.GetComponent<MeshRenderer>())
				.FirstOrDefault(r => r != null && r.material.mainTexture != null && Vector3.Dot(r.transform.forward, camera.transform.forward) > 0);
			bool back = face != null && face.material.mainTexture.name.Contains("Back");
			bool labelled = parts.Any(p => p.GetComponent<TextMeshPro>()?.text == card.Groups[2].Value);
			return back && !labelled ? card.Groups[1].Value + "CardBack" + card.Groups[3].Value : owner.name;
		}

		static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

		/// <summary>The visible uGUI controls in hierarchy order, then the IMGUI controls of this frame.</summary>
		static string Compose()
		{
			var sb = new StringBuilder("==== screen ====\n");
			foreach (var root in Scene.roots.ToArray()) ComposeUi(root, false, sb);
			var targets = PointerTargets().Select(t => t.name).ToList();
			if (targets.Count > 0) sb.Append("---- objects ----\n").Append(string.Join("\n", targets.Select(t => "[object] " + t))).Append('\n');
			if (Imgui.drawn.Count > 0)
			{
				sb.Append("---- gui ----\n");
				foreach (var c in Imgui.drawn)
				{
					switch (c.kind)
					{
						case Imgui.Kind.Label: sb.Append("[label] ").Append(Quote(c.text)); break;
						case Imgui.Kind.Button: sb.Append("[button] ").Append(c.on ? "*" : "").Append(Quote(c.text)).Append(c.enabled ? "" : " (disabled)"); break;
						case Imgui.Kind.Toggle: sb.Append("[toggle] ").Append(c.on ? "[x] " : "[ ] ").Append(Quote(c.text)); break;
						case Imgui.Kind.Field: sb.Append("[field] ").Append(c.name).Append(" = ").Append(Quote(c.text)); break;
					}
					sb.Append('\n');
				}
			}
			return sb.ToString().TrimEnd('\n');
		}

		/// <summary>A text is shown with its parent's name ("LocalStatPanel/CreditText"), since panels repeat names.</summary>
		static string TextName(GameObject go) => go.transform.parent == null ? go.name : go.transform.parent.gameObject.name + "/" + go.name;

		static void ComposeUi(GameObject go, bool insideControl, StringBuilder sb)
		{
			if (!go.activeSelf || go.destroyed) return;
			string name = go.name;
			bool control = false;
			foreach (var c in go.components)
			{
				if (c is Behaviour b && !b.enabled) continue;
				switch (c)
				{
					case Button button:
						sb.Append("[button] ").Append(name).Append(' ').Append(Quote(LabelOf(button)))
							.Append(button.interactable ? "" : " (disabled)");
						// Further texts on the button, such as a mark over a tile.
						foreach (var extra in Texts(go).Skip(1)) sb.Append(" [").Append(extra).Append(']');
						sb.Append('\n');
						control = true;
						break;
					case Toggle toggle:
						sb.Append("[toggle] ").Append(name).Append(toggle.isOn ? " [x] " : " [ ] ").Append(Quote(LabelOf(toggle))).Append('\n');
						control = true;
						break;
					case TMP_Dropdown dropdown:
						sb.Append("[dropdown] ").Append(name).Append(" = ").Append(dropdown.value).Append(" of [")
							.Append(string.Join(", ", dropdown.options.Select((o, i) => i + ":" + o.text))).Append("]\n");
						control = true;
						break;
					case TMP_InputField input:
						sb.Append("[input] ").Append(name).Append(" = ").Append(Quote(input.text)).Append('\n');
						control = true;
						break;
					case TMP_Text tmp when !(tmp is TextMeshPro) && !insideControl && !string.IsNullOrEmpty(tmp.text):
						sb.Append("[text] ").Append(TextName(go)).Append(": ").Append(Quote(tmp.text)).Append('\n');
						break;
					case Text text when !insideControl && !string.IsNullOrEmpty(text.text):
						sb.Append("[text] ").Append(TextName(go)).Append(": ").Append(Quote(text.text)).Append('\n');
						break;
				}
			}
			foreach (var child in go.transform.children.ToArray()) ComposeUi(child.gameObject, insideControl || control, sb);
		}
	}
}
