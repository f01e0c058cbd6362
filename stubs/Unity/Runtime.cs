// Stand-in for the Unity engine (no rendering): the scene list, the MonoBehaviour lifecycle,
// coroutines and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>The loaded scene: its root objects, in creation order.</summary>
	internal static class Scene
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		/// <summary>While above zero, Awake/OnEnable wait (scene being built or an object being cloned).</summary>
		internal static int loading;
		/// <summary>While set, new GameObjects are assets (prefabs), outside the scene.</summary>
		internal static bool creatingAssets;

		/// <summary>The object and everything below it, depth first.</summary>
		internal static List<GameObject> Walk(GameObject go)
		{
			var list = new List<GameObject>();
			Add(go, list);
			return list;
		}

		static void Add(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (var child in go.transform.children) Add(child.gameObject, list);
		}

		/// <summary>Every object of the scene in hierarchy order.</summary>
		internal static List<GameObject> AllObjects()
		{
			var list = new List<GameObject>();
			foreach (var root in roots) Add(root, list);
			return list;
		}

		/// <summary>Active, enabled MonoBehaviours in hierarchy order.</summary>
		internal static List<MonoBehaviour> ActiveBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var root in roots.ToArray()) CollectActive(root, list);
			return list;
		}

		static void CollectActive(GameObject go, List<MonoBehaviour> list)
		{
			if (!go.activeSelf || go.destroyed) return;
			foreach (var c in go.components)
				if (c is MonoBehaviour mb && mb.enabled) list.Add(mb);
			foreach (var child in go.transform.children.ToArray()) CollectActive(child.gameObject, list);
		}
	}

	/// <summary>Calls the Unity messages (Awake, OnEnable, Start, Update...) a script declares.</summary>
	internal static class Lifecycle
	{
		static readonly Dictionary<(Type, string), MethodInfo> mMethods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Find(Type type, string name)
		{
			if (mMethods.TryGetValue((type, name), out var m)) return m;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
					null, Type.EmptyTypes, null);
			mMethods[(type, name)] = m;
			return m;
		}

		internal static bool Has(MonoBehaviour mb, string name) => Find(mb.GetType(), name) != null;

		internal static object Call(MonoBehaviour mb, string name)
		{
			var m = Find(mb.GetType(), name);
			if (m == null) return null;
			try
			{
				return m.Invoke(mb, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void Awaken(MonoBehaviour mb)
		{
			if (mb.awoken || mb.destroyed) return;
			mb.awoken = true;
			Call(mb, "Awake");
			if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
		}

		/// <summary>The object (and its active children) became active or inactive in the hierarchy.</summary>
		internal static void ActiveChanged(GameObject go, bool active)
		{
			if (Scene.loading > 0) return;
			var list = new List<MonoBehaviour>();
			Collect(go, list);
			foreach (var mb in list)
			{
				if (mb.destroyed || mb.gameObject.activeInHierarchy != active) continue;
				if (active)
				{
					if (!mb.awoken) Awaken(mb);
					else if (mb.enabled) Call(mb, "OnEnable");
				}
				else if (mb.awoken)
				{
					if (mb.enabled) Call(mb, "OnDisable");
					Coroutines.StopAll(mb);
				}
			}
		}

		static void Collect(GameObject go, List<MonoBehaviour> list)
		{
			foreach (var c in go.components)
				if (c is MonoBehaviour mb) list.Add(mb);
			foreach (var child in go.transform.children)
				if (child.gameObject.activeSelf) Collect(child.gameObject, list);
		}

		/// <summary>Ends a scene load: every active script gets Awake (and OnEnable).</summary>
		internal static void AwakenScene()
		{
			foreach (var go in Scene.AllObjects())
				if (go.activeInHierarchy)
					foreach (var c in go.components.ToArray())
						if (c is MonoBehaviour mb) Awaken(mb);
		}
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> mRunning = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			mRunning.Add(co);
			Step(co);
			return co;
		}

		internal static void Stop(Coroutine co)
		{
			if (co == null) return;
			co.done = true;
			mRunning.Remove(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			if ((object)owner == null) return;
			foreach (var co in mRunning.ToArray())
				if (ReferenceEquals(co.owner, owner)) Stop(co);
		}

		internal static void Clear() => mRunning.Clear();

		/// <summary>Resumes the coroutines whose wait is over.</summary>
		internal static void Resume()
		{
			foreach (var co in mRunning.ToArray())
				if (!co.done && Ready(co)) Step(co);
		}

		static bool Ready(Coroutine co)
		{
			switch (co.waitingOn)
			{
				case null: return Time.mFrameCount > co.yieldedFrame;
				case WaitForSeconds _: return Time.time >= co.resumeAt;
				case Coroutine other: return other.done;
				case AsyncOperation op: return op.isDone;
				// In this stub, a value of any other type is ready at the very next Resume, with
				// no frame check. Unity instead treats such a value like null and resumes it in a
				// later frame.
				default: return true;
			}
		}

		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop(co);
					return;
				}
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) Stop(co);
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.waitingOn = y;
				co.yieldedFrame = Time.mFrameCount;
				if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
				return;
			}
		}
	}

	/// <summary>Instantiate: copies a GameObject tree with its components and their serialized fields,
	/// pointing references inside the copied tree at the copies.</summary>
	internal static class Cloner
	{
		static readonly MethodInfo mMemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static GameObject Clone(GameObject original, Transform parent)
		{
			var map = new Dictionary<Object, Object>();
			bool wasAssets = Scene.creatingAssets;
			Scene.creatingAssets = false;
			Scene.loading++;
			GameObject root;
			try
			{
				root = CloneTree(original, map);
				root.name = original.name + "(Clone)";
				foreach (var pair in map)
					if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
				if (parent != null) root.transform.SetParent(parent, false);
			}
			finally
			{
				Scene.loading--;
				Scene.creatingAssets = wasAssets;
			}
			if (root.activeInHierarchy) Lifecycle.ActiveChanged(root, true);
			return root;
		}

		static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(original.name);
			map[original] = copy;
			foreach (var c in original.components)
				map[c] = c is Transform ? copy.transform : copy.AddComponent(c.GetType());
			foreach (var child in original.transform.children)
			{
				var childCopy = CloneTree(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform, false);
			}
			if (!original.activeSelf) copy.SetActive(false);
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (var t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f)) continue;
					f.SetValue(to, Map(f.GetValue(from), map));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.GetCustomAttribute<NonSerializedAttribute>() != null || f.IsInitOnly) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return CanSerialize(f.FieldType);
		}

		/// <summary>The field types Unity saves: plain values, strings, engine objects, [Serializable] classes and
		/// structs, and arrays or Lists of them. Dictionaries, interfaces, delegates and events are not saved.</summary>
		static bool CanSerialize(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && CanSerialize(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && CanSerialize(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t) || t.IsAbstract) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object Map(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
				case string _: return value;
				case Array array:
				{
					var result = (Array)array.Clone();
					for (int i = 0; i < result.Length; i++) result.SetValue(Map(array.GetValue(i), map), i);
					return result;
				}
				case IList list when value.GetType().IsGenericType:
				{
					var result = (IList)Activator.CreateInstance(value.GetType());
					foreach (var item in list) result.Add(Map(item, map));
					return result;
				}
			}
			var type = value.GetType();
			if (!type.IsValueType && CanSerialize(type))
			{
				var result = mMemberwiseClone.Invoke(value, null);
				CopyFields(value, result, map);
				return result;
			}
			return value;
		}
	}
}
