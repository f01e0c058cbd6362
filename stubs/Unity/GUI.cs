// Stand-in for the Unity engine's immediate-mode GUI (no rendering): each control OnGUI draws is
// recorded for the text console, and a control the console clicked, toggled or typed into
// reports that on the next OnGUI pass.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType { KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12 }

	public class Event
	{
		static Event mCurrent = new Event();

		/// <summary>Setting null marks the event used, as Unity does when a handler swallows it.</summary>
		public static Event current
		{
			get => mCurrent;
			set => mCurrent = value ?? new Event { type = EventType.Used };
		}

		public EventType type { get; set; } = EventType.Repaint;
		public KeyCode keyCode { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { wordWrap = other.wordWrap; }
		public bool wordWrap { get; set; }
		public static implicit operator GUIStyle(string str) => new GUIStyle();
	}

	public sealed class GUILayoutOption { }

	/// <summary>What OnGUI drew this frame, and what the console asked of it.</summary>
	internal static class Imgui
	{
		internal enum Kind { Label, Button, Toggle, Field }

		internal class Control
		{
			public Kind kind;
			public string text;
			public string name;
			public bool on;
			public bool enabled;
		}

		internal static readonly List<Control> drawn = new List<Control>();
		internal static string pendingClick;
		internal static string pendingToggle;
		internal static string pendingField;
		internal static string pendingText;
		internal static string nextControlName;
		static int mFieldCount;

		internal static void BeginFrame()
		{
			drawn.Clear();
			mFieldCount = 0;
			nextControlName = null;
		}

		internal static void EndFrame()
		{
			pendingClick = pendingToggle = pendingField = pendingText = null;
		}

		static bool Matches(string pending, string text) => pending != null && pending == text;

		internal static bool Button(string text)
		{
			drawn.Add(new Control { kind = Kind.Button, text = text, enabled = GUI.enabled });
			if (!GUI.enabled || !Matches(pendingClick, text)) return false;
			pendingClick = null;
			return true;
		}

		internal static bool Toggle(bool value, string text)
		{
			if (GUI.enabled && Matches(pendingToggle, text))
			{
				pendingToggle = null;
				value = !value;
			}
			drawn.Add(new Control { kind = Kind.Toggle, text = text, on = value, enabled = GUI.enabled });
			return value;
		}

		internal static string TextField(string text)
		{
			// Named by GUI.SetNextControlName, else by a one-word label just before it ("Name:"), else by its place.
			mFieldCount++;
			var before = drawn.Count > 0 && drawn[drawn.Count - 1].kind == Kind.Label ? drawn[drawn.Count - 1].text.Trim().TrimEnd(':') : "";
			var name = nextControlName ?? (before.Length > 0 && !before.Contains(' ') ? before : "field" + mFieldCount);
			nextControlName = null;
			if (GUI.enabled && Matches(pendingField, name))
			{
				pendingField = null;
				text = pendingText;
			}
			drawn.Add(new Control { kind = Kind.Field, text = text, name = name, enabled = GUI.enabled });
			return text;
		}

		internal static void Label(string text) => drawn.Add(new Control { kind = Kind.Label, text = text });
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		public static Color color { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;

		public static void Label(Rect position, string text) => Imgui.Label(text);

		/// <summary>The window's title, then its contents.</summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			Imgui.Label("== " + text + " ==");
			func(id);
			return clientRect;
		}

		public static void SetNextControlName(string name) => Imgui.nextControlName = name;

		/// <summary>Keyboard focus: the console types into fields by name, so focus changes nothing.</summary>
		public static void FocusControl(string name) { }
	}

	/// <summary>Layout groups, areas and spaces only place controls on a screen, which the console does not have.</summary>
	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
		public static void EndScrollView() { }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }

		public static bool Button(string text, params GUILayoutOption[] options) => Imgui.Button(text);
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Imgui.Button(text);
		public static void Label(string text, params GUILayoutOption[] options) => Imgui.Label(text);
		public static string TextField(string text, params GUILayoutOption[] options) => Imgui.TextField(text);
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Imgui.Toggle(value, text);
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Imgui.Toggle(value, text);

		/// <summary>One button per text; returns the index of the one clicked, else the current one.</summary>
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
		{
			int result = selected;
			for (int i = 0; i < texts.Length; i++)
			{
				if (Imgui.Button(texts[i])) result = i;
				Imgui.drawn[Imgui.drawn.Count - 1].on = i == selected;
			}
			return result;
		}

		public static GUILayoutOption Height(float height) => new GUILayoutOption();
		public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption();
	}
}
