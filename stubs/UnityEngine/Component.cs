// Stand-in for Unity's engine: Component, Behaviour and MonoBehaviour (engine not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectRef;

		public GameObject gameObject {
			get { return gameObjectRef; }
		}

		public Transform transform {
			get { return gameObjectRef == null ? null : gameObjectRef.transform; }
		}

		public override string name {
			get { return gameObjectRef == null ? base.name : gameObjectRef.name; }
			set {
				if (gameObjectRef == null) {
					base.name = value;
				}
				else {
					gameObjectRef.name = value;
				}
			}
		}

		public string tag {
			get { return gameObjectRef.tag; }
			set { gameObjectRef.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return gameObjectRef.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return gameObjectRef.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return gameObjectRef.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return gameObjectRef.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return gameObjectRef.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return gameObjectRef.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return gameObjectRef.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return gameObjectRef.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return gameObjectRef.GetComponentInParent<T>();
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled {
			get { return enabledFlag; }
			set {
				if (enabledFlag == value) {
					return;
				}
				enabledFlag = value;
				if (this is MonoBehaviour && gameObjectRef != null) {
					Engine.Refresh((MonoBehaviour)this);
				}
			}
		}

		public bool isActiveAndEnabled {
			get { return enabledFlag && !destroyed && gameObjectRef != null && gameObjectRef.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool onEnableCalled;
		internal bool started;
		internal bool holdMessages;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// A null routine gives null here, unlike Unity, which throws a NullReferenceException.
			if (routine == null) {
				return null;
			}
			if (gameObjectRef == null || !gameObjectRef.activeInHierarchy || destroyed) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			if (routine == null) {
				return;
			}
			foreach (Coroutine c in coroutines.ToArray()) {
				if (ReferenceEquals(c.root, routine)) {
					c.Stop();
				}
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this) {
				routine.Stop();
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray()) {
				c.Stop();
			}
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
