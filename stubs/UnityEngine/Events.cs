// Stand-in for part of Unity's engine: UnityEngine.Events (UnityAction, UnityEvent) (engine not rebuilt).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		// Listeners added at run time, kept outside the event's fields so that a copy made by
		// Instantiate starts without them, as in Unity. They run in the order they were added.
		static readonly ConditionalWeakTable<UnityEventBase, List<System.Delegate>> runtimeListeners = new ConditionalWeakTable<UnityEventBase, List<System.Delegate>>();

		List<System.Delegate> listeners => runtimeListeners.GetValue(this, _ => new List<System.Delegate>());

		protected void Add(System.Delegate call)
		{
			if (call != null) listeners.Add(call);
		}

		// A listener added several times is removed once.
		protected void Remove(System.Delegate call)
		{
			int i = listeners.IndexOf(call);
			if (i >= 0) listeners.RemoveAt(i);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		// A copy, so that listeners may add or remove listeners while being called.
		protected System.Delegate[] Snapshot() => listeners.ToArray();
	}

	[System.Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);

		public void Invoke()
		{
			foreach (System.Delegate d in Snapshot()) ((UnityAction)d)();
		}
	}

	[System.Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);

		public void Invoke(T0 arg0)
		{
			foreach (System.Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
		}
	}
}
