// Stand-in for the Unity engine (no rendering): MonoBehaviour, coroutines, time, input, screen,
// application, resources, cameras and the other engine services the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeAt;
		internal int yieldedFrame;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; protected set; }
	}

	public class Camera : Behaviour
	{
		[SerializeField] float m_Aspect = 16f / 9f;
		[SerializeField] float m_FieldOfView = 60f;
		[SerializeField] bool m_Orthographic;
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] Rect m_Rect = new Rect(0, 0, 1, 1);

		/// <summary>The first enabled camera of the scene.</summary>
		public static Camera main
		{
			// Unity returns the first enabled camera tagged MainCamera. The tag is not checked
			// here, so any enabled camera on an active object can be returned, in the order
			// Scene.AllObjects gives them.
			get
			{
				foreach (var go in Scene.AllObjects())
				{
					var cam = go.activeInHierarchy ? go.GetComponent<Camera>() : null;
					if (cam != null && cam.enabled) return cam;
				}
				return null;
			}
		}

		public float aspect { get => m_Aspect; set => m_Aspect = value; }
		public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
		public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
		public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
		public Rect rect { get => m_Rect; set => m_Rect = value; }

		internal Rect PixelRect => new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height);

		// Half extents of the view at distance 1 (perspective) or at any distance (orthographic).
		Vector2 HalfExtents(float distance)
		{
			float halfH = m_Orthographic ? m_OrthographicSize : distance * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfH * m_Aspect, halfH);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var px = PixelRect;
			float nx = (position.x - px.center.x) / (px.width / 2f);
			float ny = (position.y - px.center.y) / (px.height / 2f);
			var half = HalfExtents(position.z);
			var t = transform;
			return t.position + t.right * (nx * half.x) + t.up * (ny * half.y) + t.forward * position.z;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var t = transform;
			var rel = position - t.position;
			float depth = Vector3.Dot(rel, t.forward);
			var half = HalfExtents(m_Orthographic ? 1 : depth);
			float nx = half.x == 0 ? 0 : Vector3.Dot(rel, t.right) / half.x;
			float ny = half.y == 0 ? 0 : Vector3.Dot(rel, t.up) / half.y;
			var px = PixelRect;
			return new Vector3(px.center.x + nx * px.width / 2f, px.center.y + ny * px.height / 2f, depth);
		}

		public Ray ScreenPointToRay(Vector3 pos)
		{
			if (m_Orthographic)
				return new Ray(ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0)), transform.forward);
			var origin = transform.position;
			return new Ray(origin, ScreenToWorldPoint(new Vector3(pos.x, pos.y, 1)) - origin);
		}
	}

	public class Canvas : Behaviour
	{
		/// <summary>Layout is computed on demand here, so there is nothing to flush.</summary>
		public static void ForceUpdateCanvases() { }
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
		internal static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
	}

	public static class Time
	{
		internal static float mTime;
		internal static float mDeltaTime;
		internal static int mFrameCount;

		public static float time => mTime;
		public static float deltaTime => mDeltaTime;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
	}

	/// <summary>Keys pressed by the console hold for the frame they are pressed in. The mouse stays off the
	/// screen until the console clicks an object: it moves there, then the left button goes down and up.</summary>
	public static class Input
	{
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		internal static Vector3 mouse = new Vector3(-1, -1, 0);
		internal static bool mouseDown, mouseUp;

		public static Vector3 mousePosition => mouse;
		public static bool GetKey(KeyCode key) => keysDown.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		/// <summary>
		/// GetKeyDown and GetKeyUp here are true as long as the key is in the held set, the same as
		/// GetKey. In Unity they are true only in the frame the key is pressed or released.
		/// </summary>
		public static bool GetKeyUp(KeyCode key) => keysDown.Contains(key);
		/// <summary>
		/// Only the left button (0) ever reports a press or release here. Unity also reports
		/// buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
		public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 1920 by 1080, so PixelRect and the camera conversions use these
		/// numbers. Unity reports the real window or screen size.
		/// </summary>
		public static int width => 1920;
		public static int height => 1080;
		public static bool fullScreen { get; set; }
	}

	public enum RuntimePlatform
	{
		OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17,
	}

	public static class Application
	{
		public static RuntimePlatform platform =>
			OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer :
			OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		/// <summary>The StreamingAssets folder copied next to the program.</summary>
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

		/// <summary>A folder for saved data under the user's home (or the temp folder when there is no home).</summary>
		public static string persistentDataPath
		{
			get
			{
				var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				var dir = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, ".local", "share", "cardgame");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static bool isPlaying => true;

		/// <summary>
		/// This only sets a flag on Player. Unity ends the running player outright.
		/// </summary>
		public static void Quit() => Player.quitRequested = true;
	}

	/// <summary>Assets by path: what the host registers. A missing texture is a blank placeholder.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> mAssets = new Dictionary<string, Object>();

		public static void Register(string path, Object asset) => mAssets[path] = asset;

		public static T Load<T>(string path) where T : Object
		{
			if (mAssets.TryGetValue(path, out var asset) && asset is T t) return t;
			if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Texture))
			{
				var blank = new Texture2D { name = path };
				mAssets[path] = blank;
				return (T)(Object)blank;
			}
			return null;
		}
	}

	public static class Physics
	{
		/// <summary>Ray against every active BoxCollider, in the collider's own space.</summary>
		public static RaycastHit[] RaycastAll(Ray ray)
		{
			var boxes = new List<BoxCollider>();
			foreach (var go in Scene.AllObjects())
				if (go.activeInHierarchy) boxes.AddRange(go.GetComponents<BoxCollider>());
			return RaycastAll(ray, boxes);
		}

		/// <summary>Ray against the given colliders (the enabled ones).</summary>
		internal static RaycastHit[] RaycastAll(Ray ray, IEnumerable<BoxCollider> boxes)
		{
			var hits = new List<RaycastHit>();
			foreach (var box in boxes)
			{
				if (!box.enabled) continue;
				var t = box.transform;
				var o = t.InverseTransformPoint(ray.origin) - box.center;
				var d = t.InverseTransformPoint(ray.origin + ray.direction) - box.center - o;
				if (HitBox(o, d, box.size * 0.5f, out float dist))
				{
					var local = o + d * dist;
					var point = t.TransformPoint(local + box.center);
					hits.Add(new RaycastHit { mCollider = box, distance = (point - ray.origin).magnitude });
				}
			}
			return hits.ToArray();
		}

		static bool HitBox(Vector3 o, Vector3 d, Vector3 half, out float dist)
		{
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { half.x, half.y, half.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-8f)
				{
					if (os[i] < -hs[i] || os[i] > hs[i]) { dist = 0; return false; }
					continue;
				}
				float a = (-hs[i] - os[i]) / ds[i], b = (hs[i] - os[i]) / ds[i];
				tMin = Math.Max(tMin, Math.Min(a, b));
				tMax = Math.Min(tMax, Math.Max(a, b));
			}
			dist = tMin >= 0 ? tMin : tMax;
			return tMax >= Math.Max(tMin, 0);
		}
	}

	/// <summary>Editor drawing aids; nothing is drawn here.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	/// <summary>Present because sources alias it (using Random = UnityEngine.Random); no member is called.</summary>
	public static class Random { }
}
