// Stand-in for the Unity engine (no rendering): objects, components and the scene hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Object
	{
		internal bool destroyed;
		string mName;

		public virtual string name { get => mName; set => mName = value; }

		static bool IsNull(Object o) => o is null || o.destroyed;

		public static bool operator ==(Object x, Object y)
		{
			if (IsNull(x) || IsNull(y)) return IsNull(x) && IsNull(y);
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object exists) => !IsNull(exists);

		public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);

		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

		/// <summary>
		/// Gives only the bare name, whereas Unity's ToString adds the type in parentheses, such as
		/// "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() => name;

		/// <summary>Deep copy of a GameObject (or of a component's GameObject) with its components and serialized fields.</summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			if (original is GameObject go) return (T)(Object)Cloner.Clone(go, null);
			if (original is Component c)
			{
				var clone = Cloner.Clone(c.gameObject, null);
				int index = c.gameObject.components.IndexOf(c);
				return (T)(Object)clone.components[index];
			}
			// Any other Object, such as a Material, throws here, while Unity's Instantiate copies
			// any Object.
			throw new ArgumentException("Instantiate: " + original);
		}

		/// <summary>
		/// Takes effect at once, including the OnDisable and OnDestroy calls, whereas Unity defers
		/// the destruction to the end of the current frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is GameObject go) go.DestroyTree();
			else if (obj is Component c) c.gameObject.RemoveComponent(c);
			else obj.destroyed = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var go in Scene.AllObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (go is T t) return t;
				foreach (var c in go.components)
					if (c is T tc && (!(c is Behaviour b) || b.enabled)) return tc;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject => mGameObject;
		public Transform transform => mGameObject.transform;
		public T GetComponent<T>() => mGameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => mGameObject.GetComponentInChildren<T>();
		public override string name { get => mGameObject.name; set => mGameObject.name = value; }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && gameObject.activeInHierarchy && mb.awoken)
					Lifecycle.Call(mb, value ? "OnEnable" : "OnDisable");
			}
		}

		internal bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene;
		bool mActiveSelf = true;
		Transform mTransform;

		public GameObject(string name)
		{
			this.name = name;
			// Always a RectTransform, even outside UI, whereas Unity gives an object made this way
			// a plain Transform.
			mTransform = new RectTransform();
			mTransform.mGameObject = this;
			components.Add(mTransform);
			inScene = !Scene.creatingAssets;
			if (inScene) Scene.roots.Add(this);
		}

		public Transform transform => mTransform;
		public GameObject gameObject => this;
		public bool activeSelf => mActiveSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !mActiveSelf) return false;
				var parent = mTransform.parent;
				return parent == null ? inScene : parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			bool was = activeInHierarchy;
			mActiveSelf = value;
			bool now = activeInHierarchy;
			if (was != now) Lifecycle.ActiveChanged(this, now);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return mTransform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.mGameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb && activeInHierarchy && Scene.loading == 0) Lifecycle.Awaken(mb);
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			if (c is MonoBehaviour mb && mb.awoken && activeInHierarchy)
			{
				if (mb.enabled) Lifecycle.Call(mb, "OnDisable");
				Lifecycle.Call(mb, "OnDestroy");
			}
			Coroutines.StopAll(c as MonoBehaviour);
			components.Remove(c);
			c.destroyed = true;
		}

		internal void DestroyTree()
		{
			if (activeInHierarchy) Lifecycle.ActiveChanged(this, false);
			foreach (var go in Scene.Walk(this))
			{
				foreach (var c in go.components)
				{
					if (c is MonoBehaviour mb && mb.awoken) Lifecycle.Call(mb, "OnDestroy");
					Coroutines.StopAll(c as MonoBehaviour);
					c.destroyed = true;
				}
				go.destroyed = true;
			}
			mTransform.Detach();
			Scene.roots.Remove(this);
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (c is T t) return t;
			return default;
		}

		internal T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (var c in components)
				if (c is T t) list.Add(t);
			return list.ToArray();
		}

		/// <summary>The first T on this object or an active child, depth first.</summary>
		public T GetComponentInChildren<T>()
		{
			if (!activeSelf) return default;
			foreach (var c in components)
				if (c is T t) return t;
			foreach (var child in transform.children)
			{
				var found = child.gameObject.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default;
		}

		/// <summary>The first active GameObject with this name, in hierarchy order.</summary>
		public static GameObject Find(string name)
		{
			foreach (var go in Scene.AllObjects())
				if (go.activeInHierarchy && go.name == name) return go;
			return null;
		}
	}

	/// <summary>Every GameObject has one of these (a RectTransform, so UI code can cast it).</summary>
	public class Transform : Component
	{
		Transform mParent;
		internal readonly List<Transform> children = new List<Transform>();
		[SerializeField] Vector3 m_LocalPosition;
		[SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] Vector3 m_LocalScale = Vector3.one;

		public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

		public Quaternion rotation
		{
			get => mParent == null ? m_LocalRotation : mParent.rotation * m_LocalRotation;
			set => m_LocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value;
		}

		public Vector3 position
		{
			get => mParent == null ? m_LocalPosition : mParent.TransformPoint(m_LocalPosition);
			set => m_LocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value);
		}

		internal Vector3 forward => rotation * Vector3.forward;
		internal Vector3 up => rotation * Vector3.up;
		internal Vector3 right => rotation * Vector3.right;

		internal Vector3 TransformPoint(Vector3 p)
		{
			var s = m_LocalScale;
			var local = m_LocalRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z) + m_LocalPosition;
			return mParent == null ? local : mParent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			var p = mParent == null ? position : mParent.InverseTransformPoint(position);
			var q = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
			var s = m_LocalScale;
			return new Vector3(s.x == 0 ? 0 : q.x / s.x, s.y == 0 ? 0 : q.y / s.y, s.z == 0 ? 0 : q.z / s.z);
		}

		public Transform parent
		{
			get => mParent;
			set => SetParent(value, true);
		}


		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == mParent) return;
			bool was = gameObject.activeInHierarchy;
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Detach();
			if (parent == null)
			{
				gameObject.inScene = true;
				Scene.roots.Add(gameObject);
			}
			else
			{
				mParent = parent;
				parent.children.Add(this);
			}
			SetInScene(gameObject, parent == null || parent.gameObject.inScene);
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
			}
			bool now = gameObject.activeInHierarchy;
			if (was != now) Lifecycle.ActiveChanged(gameObject, now);
		}

		static void SetInScene(GameObject go, bool inScene)
		{
			go.inScene = inScene;
			foreach (var c in go.transform.children) SetInScene(c.gameObject, inScene);
		}

		internal void Detach()
		{
			if (mParent != null) mParent.children.Remove(this);
			else Scene.roots.Remove(gameObject);
			mParent = null;
		}

		public void SetAsFirstSibling()
		{
			var list = mParent?.children;
			// A root object is left where it is, whereas Unity moves it to the top of the scene's
			// root order.
			if (list == null) return;
			list.Remove(this);
			list.Insert(0, this);
		}

		/// <summary>A child by name, or by a path "A/B" below this transform (inactive ones too).</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				Transform next = null;
				foreach (var c in t.children)
					if (c.gameObject.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);

		public void Rotate(Vector3 axis, float angle) => m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		[SerializeField] Vector2 m_Size = new Vector2(100, 100);
		[SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// Built from the stored size and pivot only, so anchorMax never affects it, whereas Unity
		/// also derives the size from the anchors and the parent's rect.
		/// </summary>
		public Rect rect => new Rect(-m_Pivot.x * m_Size.x, -m_Pivot.y * m_Size.y, m_Size.x, m_Size.y);
		public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			if (axis == Axis.Horizontal) m_Size.x = size;
			else m_Size.y = size;
		}
	}

	public class Renderer : Component
	{
		[SerializeField] Material m_Material = new Material();
		[SerializeField] bool m_Enabled = true;
		bool mOwnsMaterial;

		/// <summary>Like Unity, the first read gives this renderer its own copy of a shared (e.g. prefab's) material.</summary>
		public Material material
		{
			get
			{
				if (!mOwnsMaterial)
				{
					// The copy keeps the source's name, whereas Unity's copy gets " (Instance)"
					// added to its name.
					m_Material = new Material(m_Material);
					mOwnsMaterial = true;
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				mOwnsMaterial = true;
			}
		}

		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
	}

	public class MeshRenderer : Renderer { }

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Size = Vector3.one;
		public Vector3 center { get => m_Center; set => m_Center = value; }
		public Vector3 size { get => m_Size; set => m_Size = value; }
	}

	public class Texture : Object { }

	public class Texture2D : Texture { }

	public class Material : Object
	{
		readonly Dictionary<string, float> mFloats = new Dictionary<string, float>();

		/// <summary>
		/// Unity's Material has no parameterless constructor and needs a Shader or a Material to
		/// copy.
		/// </summary>
		public Material() { }

		internal Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
			mFloats = new Dictionary<string, float>(source.mFloats);
		}

		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public void SetFloat(string name, float value) => mFloats[name] = value;
	}
}
