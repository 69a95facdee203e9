// Stand-in for Unity's engine: the object registry, message sending, activation and destruction (engine not rebuilt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> timedDestroys = new List<KeyValuePair<Object, float>>();
		internal static bool inFrame;

		// List lookups by reference: destroyed engine objects compare equal to each other, like null.
		internal static int IndexOfRef<T>(List<T> list, T item) where T : class
		{
			for (int i = 0; i < list.Count; i++) {
				if (ReferenceEquals(list[i], item)) {
					return i;
				}
			}
			return -1;
		}

		internal static bool RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = IndexOfRef(list, item);
			if (i >= 0) {
				list.RemoveAt(i);
			}
			return i >= 0;
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static void Register(Component c)
		{
			components.Add(c);
		}

		// ---- messages ----

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// The most derived declaration of a message method (any access level); one that takes the message's
		// argument is preferred, and Unity also accepts the method without it.
		internal static MethodInfo FindMessage(Type type, string message, bool withArgument)
		{
			Dictionary<string, MethodInfo> perType;
			if (!messageCache.TryGetValue(type, out perType)) {
				perType = new Dictionary<string, MethodInfo>();
				messageCache[type] = perType;
			}
			string key = withArgument ? message + "/1" : message;
			MethodInfo found;
			if (perType.TryGetValue(key, out found)) {
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType) {
				MethodInfo noArgument = null;
				foreach (MethodInfo m in t.GetMethods(AnyInstance)) {
					if (m.Name != message || m.IsGenericMethodDefinition) {
						continue;
					}
					int n = m.GetParameters().Length;
					if (n == 1 && withArgument) {
						found = m;
					}
					else if (n == 0) {
						noArgument = m;
					}
				}
				found = found ?? noArgument;
				if (found != null) {
					break;
				}
			}
			perType[key] = found;
			return found;
		}

		internal static void Send(Component c, string message, object arg = null)
		{
			MethodInfo m = FindMessage(c.GetType(), message, arg != null);
			if (m == null) {
				return;
			}
			try {
				if (m.GetParameters().Length == 0) {
					m.Invoke(c, null);
				}
				else {
					m.Invoke(c, new object[] { arg });
				}
			}
			catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}

		// Sends a message to every live MonoBehaviour on a game object (trigger messages also reach disabled ones, as in Unity).
		internal static void SendToObject(GameObject go, string message, object arg = null, bool includeDisabled = false)
		{
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && (IsLive(mb) || (includeDisabled && !mb.destroyed && mb.awoken && go.activeInHierarchy))) {
					Send(mb, message, arg);
				}
			}
		}

		internal static bool IsLive(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabledFlag && mb.gameObjectRef != null && mb.gameObjectRef.activeInHierarchy;
		}

		// ---- activation ----

		// Brings one MonoBehaviour's Awake/OnEnable/OnDisable state in line with its object's activity.
		internal static void Refresh(MonoBehaviour mb)
		{
			if (mb.destroyed || mb.holdMessages || mb.gameObjectRef == null) {
				return;
			}
			GameObject go = mb.gameObjectRef;
			if (go.activeInHierarchy && !mb.awoken) {
				mb.awoken = true;
				Send(mb, "Awake");
				if (mb.destroyed) {
					return;
				}
			}
			bool active = go.activeInHierarchy;
			bool shouldBeEnabled = active && mb.enabledFlag && mb.awoken;
			if (shouldBeEnabled && !mb.onEnableCalled) {
				mb.onEnableCalled = true;
				Send(mb, "OnEnable");
			}
			else if (!shouldBeEnabled && mb.onEnableCalled) {
				mb.onEnableCalled = false;
				Send(mb, "OnDisable");
			}
			if (!go.activeInHierarchy) {
				Coroutine.StopAllOf(mb);
			}
		}

		internal static void RefreshHierarchy(GameObject root)
		{
			foreach (GameObject go in Subtree(root)) {
				foreach (Component c in go.components.ToArray()) {
					if (c is MonoBehaviour) {
						Refresh((MonoBehaviour)c);
					}
				}
			}
		}

		// The object and all its descendants, parents before children.
		internal static List<GameObject> Subtree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			AddSubtree(root.transform, list);
			return list;
		}

		static void AddSubtree(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (Transform c in t.children.ToArray()) {
				AddSubtree(c, list);
			}
		}

		internal static int RootIndex(Transform t)
		{
			int i = 0;
			foreach (GameObject go in objects) {
				if (go.transform == t) {
					return i;
				}
				if (go.transform.parentRef == null) {
					i++;
				}
			}
			return 0;
		}

		// ---- components ----

		internal static Component CreateComponent(GameObject go, Type type)
		{
			if (go == null || go.destroyed || type == null || !typeof(Component).IsAssignableFrom(type) || typeof(Transform).IsAssignableFrom(type)) {
				Debug.LogError("AddComponent failed for type " + type);
				return null;
			}
			Component c;
			try {
				c = (Component)Activator.CreateInstance(type, true);
			}
			catch (Exception e) {
				Debug.LogError("AddComponent failed: can't create " + type + ": " + (e.InnerException ?? e).Message);
				return null;
			}
			c.gameObjectRef = go;
			go.components.Add(c);
			Register(c);
			return c;
		}

		internal static GameObject FindActive(string name)
		{
			// Only an exact name matches here; Unity's GameObject.Find also resolves
			// slash-separated hierarchy paths.
			for (int i = objects.Count - 1; i >= 0; i--) {
				GameObject go = objects[i];
				if (go.name == name && go.activeInHierarchy) {
					return go;
				}
			}
			return null;
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (delay > 0f) {
				timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
			}
			else if (IndexOfRef(destroyQueue, obj) < 0) {
				destroyQueue.Add(obj);
			}
		}

		// Run at the end of a frame: objects whose Destroy was asked for (or whose delay has passed) are destroyed.
		internal static void ProcessDestroyQueue()
		{
			for (int i = 0; i < timedDestroys.Count; i++) {
				if (timedDestroys[i].Value <= Time.time) {
					if (IndexOfRef(destroyQueue, timedDestroys[i].Key) < 0) {
						destroyQueue.Add(timedDestroys[i].Key);
					}
					timedDestroys.RemoveAt(i);
					i--;
				}
			}
			while (destroyQueue.Count > 0) {
				Object o = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) {
				return;
			}
			if (obj is GameObject) {
				DestroyGameObject((GameObject)obj);
			}
			else if (obj is Transform) {
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			}
			else if (obj is Component) {
				DestroyComponent((Component)obj);
			}
			else {
				obj.destroyed = true;
			}
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				Coroutine.StopAllOf(mb);
				if (mb.onEnableCalled) {
					mb.onEnableCalled = false;
					Send(mb, "OnDisable");
				}
				if (mb.awoken) {
					Send(mb, "OnDestroy");
				}
				Coroutine.StopAllOf(mb);
			}
			c.destroyed = true;
			if (c.gameObjectRef != null) {
				RemoveRef(c.gameObjectRef.components, c);
			}
			RemoveRef(components, c);
		}

		static void DestroyGameObject(GameObject root)
		{
			List<GameObject> all = Subtree(root);
			foreach (GameObject go in all) {
				go.beingDestroyed = true;
			}
			foreach (GameObject go in all) {
				foreach (Component c in go.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.onEnableCalled) {
						mb.onEnableCalled = false;
						Coroutine.StopAllOf(mb);
						Send(mb, "OnDisable");
					}
				}
			}
			foreach (GameObject go in all) {
				foreach (Component c in go.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null) {
						Coroutine.StopAllOf(mb);
						if (mb.awoken && !mb.destroyed) {
							Send(mb, "OnDestroy");
						}
						Coroutine.StopAllOf(mb);
					}
				}
			}
			Transform p = root.transform.parentRef;
			if (p != null) {
				RemoveRef(p.children, root.transform);
				root.transform.parentRef = null;
			}
			HashSet<GameObject> gone = new HashSet<GameObject>(all, ReferenceEqualityComparer.Instance);
			foreach (GameObject go in all) {
				foreach (Component c in go.components) {
					c.destroyed = true;
				}
				go.destroyed = true;
			}
			objects.RemoveAll(go => gone.Contains(go));
			components.RemoveAll(c => c.destroyed);
		}

		internal static void ClearDestroyQueues()
		{
			destroyQueue.Clear();
			timedDestroys.Clear();
		}

		// ---- types ----

		static Dictionary<string, List<Type>> typesByName;
		static List<Type> objectTypes;
		static int scannedAssemblyCount = -1;
		static bool baseDirectoryLoaded;

		static void IndexTypes()
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (typesByName != null && assemblies.Length == scannedAssemblyCount) {
				return;
			}
			scannedAssemblyCount = assemblies.Length;
			typesByName = new Dictionary<string, List<Type>>();
			objectTypes = new List<Type>();
			foreach (Assembly a in assemblies) {
				string an = a.GetName().Name;
				if (a.IsDynamic || an.StartsWith("System", StringComparison.Ordinal) || an.StartsWith("Microsoft", StringComparison.Ordinal)
					|| an == "netstandard" || an == "mscorlib" || an.StartsWith("xunit", StringComparison.Ordinal)) {
					continue;
				}
				Type[] types;
				try {
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e) {
					types = e.Types.Where(t => t != null).ToArray();
				}
				catch (Exception) {
					continue;
				}
				foreach (Type t in types) {
					if (!typeof(Object).IsAssignableFrom(t) || t.IsGenericTypeDefinition) {
						continue;
					}
					objectTypes.Add(t);
					List<Type> list;
					if (!typesByName.TryGetValue(t.Name, out list)) {
						list = new List<Type>();
						typesByName[t.Name] = list;
					}
					list.Add(t);
				}
			}
		}

		// The game's assemblies may not be loaded yet when a scene is asked for by name: load those beside the program.
		static void LoadBaseDirectoryAssemblies()
		{
			if (baseDirectoryLoaded) {
				return;
			}
			baseDirectoryLoaded = true;
			HashSet<string> loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
			string dir = AppContext.BaseDirectory;
			if (!Directory.Exists(dir)) {
				return;
			}
			foreach (string file in Directory.GetFiles(dir, "*.dll")) {
				string n = Path.GetFileNameWithoutExtension(file);
				if (loaded.Contains(n) || n.StartsWith("System.", StringComparison.OrdinalIgnoreCase) || n.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase)) {
					continue;
				}
				try {
					Assembly.LoadFrom(file);
				}
				catch (Exception) {
				}
			}
		}

		internal static Type FindMonoBehaviourType(string name, bool ignoreCase = false)
		{
			for (int pass = 0; pass < 2; pass++) {
				IndexTypes();
				List<Type> list;
				if (typesByName.TryGetValue(name, out list)) {
					foreach (Type t in list) {
						if (typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract) {
							return t;
						}
					}
				}
				if (ignoreCase) {
					foreach (KeyValuePair<string, List<Type>> e in typesByName) {
						if (!string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase)) {
							continue;
						}
						foreach (Type t in e.Value) {
							if (typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract) {
								return t;
							}
						}
					}
				}
				if (pass == 0) {
					LoadBaseDirectoryAssemblies();
				}
			}
			return null;
		}

		internal static List<Type> ConcreteSubtypes(Type baseType)
		{
			IndexTypes();
			List<Type> list = new List<Type>();
			foreach (Type t in objectTypes) {
				if (baseType.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters) {
					list.Add(t);
				}
			}
			return list;
		}

		// ---- instantiation ----

		internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation, bool worldPositionStays)
		{
			if (Object.IsNull(original)) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			if (Object.IsNull(parent)) {
				parent = null;
			}
			GameObject source = original as GameObject;
			if (source == null && original is Component) {
				source = ((Component)original).gameObject;
			}
			if (source == null) {
				Object asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<Object, Object> map;
			GameObject clone = Cloner.CloneHierarchy(source, out map);
			clone.name = source.name + "(Clone)";
			if (source.isPrefabAsset) {
				clone.activeSelfFlag = true;
			}
			if (parent != null) {
				clone.transform.SetParent(parent, worldPositionStays);
			}
			else if (!placed && source.transform.parentRef != null) {
				// A copy of a child object starts at the top level, where the original is in the world.
				clone.transform.position = source.transform.position;
				clone.transform.rotation = source.transform.rotation;
			}
			if (placed) {
				clone.transform.position = position;
				clone.transform.rotation = rotation;
			}
			Cloner.Awaken(clone);
			return map[original];
		}
	}
}
