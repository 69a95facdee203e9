// Stand-in for Unity's engine: coroutines and yield instructions (engine not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current {
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	// A running coroutine: a stack of enumerators (nested IEnumerators run to their end) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;

		// what the coroutine waits for
		int waitFrame = -1;
		float waitUntil = -1f;
		CustomYieldInstruction waitCustom;
		Coroutine waitCoroutine;

		Coroutine(MonoBehaviour owner, IEnumerator root)
		{
			this.owner = owner;
			this.root = root;
			stack.Push(root);
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			owner.coroutines.Add(c);
			running.Add(c);
			c.Advance();
			return c;
		}

		internal void Stop()
		{
			if (done) {
				return;
			}
			done = true;
			owner.coroutines.Remove(this);
			running.Remove(this);
		}

		bool Ready()
		{
			if (waitCoroutine != null) {
				if (!waitCoroutine.done) {
					return false;
				}
				waitCoroutine = null;
			}
			if (waitCustom != null) {
				if (waitCustom.keepWaiting) {
					return false;
				}
				waitCustom = null;
			}
			if (waitFrame >= 0 && Time.frameCount <= waitFrame) {
				return false;
			}
			if (waitUntil >= 0f && Time.time < waitUntil) {
				return false;
			}
			return true;
		}

		// Runs the coroutine until its next wait, or its end.
		void Advance()
		{
			waitFrame = -1;
			waitUntil = -1f;
			while (!done) {
				IEnumerator top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				}
				catch (Exception e) {
					Debug.LogException(e);
					Stop();
					return;
				}
				if (done) {
					return;
				}
				if (!more) {
					stack.Pop();
					if (stack.Count == 0) {
						Stop();
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y == null) {
					waitFrame = Time.frameCount;
					return;
				}
				if (y is WaitForSeconds) {
					waitFrame = Time.frameCount;
					waitUntil = Time.time + ((WaitForSeconds)y).seconds;
					return;
				}
				if (y is CustomYieldInstruction) {
					if (((CustomYieldInstruction)y).keepWaiting) {
						waitCustom = (CustomYieldInstruction)y;
						return;
					}
					continue;
				}
				if (y is Coroutine) {
					if (!((Coroutine)y).done) {
						waitCoroutine = (Coroutine)y;
						return;
					}
					continue;
				}
				if (y is IEnumerator) {
					stack.Push((IEnumerator)y);
					continue;
				}
				waitFrame = Time.frameCount;
				return;
			}
		}

		// One pass of the frame loop: resumes every coroutine whose wait is over.
		internal static void StepAll()
		{
			foreach (Coroutine c in running.ToArray()) {
				if (c.done) {
					continue;
				}
				if (IsNull(c.owner) || c.owner.gameObject == null || !c.owner.gameObject.activeInHierarchy) {
					c.Stop();
					continue;
				}
				if (c.Ready()) {
					c.Advance();
				}
			}
		}

		static bool IsNull(Object o)
		{
			return Object.IsNull(o);
		}

		internal static void StopAllOf(MonoBehaviour mb)
		{
			foreach (Coroutine c in mb.coroutines.ToArray()) {
				c.Stop();
			}
		}
	}
}
