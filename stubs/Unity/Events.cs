// Stand-in for the Unity engine (no rendering): UnityEvent and its listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		public abstract void RemoveAllListeners();
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> mCalls = new List<UnityAction>();

		public void AddListener(UnityAction call) => mCalls.Add(call);
		public override void RemoveAllListeners() => mCalls.Clear();

		public void Invoke()
		{
			foreach (var call in mCalls.ToArray()) call();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> mCalls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => mCalls.Add(call);
		public override void RemoveAllListeners() => mCalls.Clear();

		public void Invoke(T0 arg0)
		{
			foreach (var call in mCalls.ToArray()) call(arg0);
		}
	}
}
