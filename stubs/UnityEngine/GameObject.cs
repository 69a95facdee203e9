// Stand-in for Unity's engine: GameObject (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool dontDestroyOnLoad;
		internal bool isPrefabAsset;
		internal bool isPlaceholder;
		internal bool foundByName;
		internal bool runTimeChildren;
		internal bool beingDestroyed;
		readonly Transform tr;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			// Every object gets a RectTransform here, while Unity gives a plain Transform to
			// objects made with this constructor.
			tr = new RectTransform();
			tr.gameObjectRef = this;
			components.Add(tr);
			Engine.Register(this);
			Engine.Register(tr);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) {
				if (t != null && !typeof(Transform).IsAssignableFrom(t)) {
					AddComponent(t);
				}
			}
		}

		public Transform transform {
			get { return tr; }
		}

		public GameObject gameObject {
			get { return this; }
		}

		public string tag { get; set; } = "Untagged";

		public int layer { get; set; }

		public bool CompareTag(string tag)
		{
			// This is a plain string comparison, so a tag that is not defined gives false here,
			// while Unity reports it as an error.
			return this.tag == tag;
		}

		public bool activeSelf {
			get { return activeSelfFlag; }
		}

		public bool activeInHierarchy {
			get {
				if (destroyed || beingDestroyed || !activeSelfFlag) {
					return false;
				}
				Transform p = tr.parentRef;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (destroyed || activeSelfFlag == value) {
				return;
			}
			activeSelfFlag = value;
			Engine.RefreshHierarchy(this);
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = Engine.CreateComponent(this, componentType);
			if (c is MonoBehaviour) {
				Engine.Refresh((MonoBehaviour)c);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			Component c = GetComponent(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		// A placeholder object (standing for an unwritten scene or prefab object) carries the component that the
		// code looks for on it, as the scene would have given it: any engine or plug-in one, and a game class
		// only when asked of the object itself (not while searching children or parents).
		public Component GetComponent(Type type)
		{
			return GetComponent(type, true);
		}

		internal Component GetComponent(Type type, bool asked)
		{
			Component found = FindComponent(type);
			if (found == null && isPlaceholder && !destroyed) {
				found = Placeholders.Supply(this, type, asked);
			}
			return found;
		}

		internal Component FindComponent(Type type)
		{
			foreach (Component c in components) {
				if (!c.destroyed && type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components) {
				if (!c.destroyed && c is T) {
					list.Add((T)(object)c);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)(object)c;
		}

		internal Component GetComponentInChildren(Type type, bool includeInactive)
		{
			foreach (GameObject go in Engine.Subtree(this)) {
				if (!includeInactive && !go.activeInHierarchy) {
					continue;
				}
				Component c = go.GetComponent(type, false);
				if (c != null) {
					return c;
				}
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			foreach (GameObject go in Engine.Subtree(this)) {
				if (includeInactive || go.activeInHierarchy) {
					list.AddRange(go.GetComponents<T>());
				}
			}
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = tr; t != null; t = t.parentRef) {
				if (!t.gameObject.activeInHierarchy) {
					continue;
				}
				Component c = t.gameObject.GetComponent(typeof(T), false);
				if (c != null) {
					return (T)(object)c;
				}
			}
			return default(T);
		}

		// ---- lookup ----

		public static GameObject Find(string name)
		{
			return Engine.FindActive(name);
		}
	}
}
