// Stand-in for Unity's engine: Instantiate's copying of a hierarchy and its components' fields (engine not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static bool IsEngineBase(Type t)
		{
			return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);
		}

		// Every instance field of a component's class and its bases, down to the engine's own bases.
		static List<FieldInfo> InstanceFields(Type type)
		{
			List<FieldInfo> list;
			if (fieldCache.TryGetValue(type, out list)) {
				return list;
			}
			list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(AnyInstance)) {
					if (!f.IsLiteral) {
						list.Add(f);
					}
				}
			}
			fieldCache[type] = list;
			return list;
		}

		internal static GameObject CloneHierarchy(GameObject source, out Dictionary<Object, Object> map)
		{
			map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneObject(source, null, map, pairs);
			Dictionary<object, object> visited = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			foreach (KeyValuePair<Component, Component> p in pairs) {
				if (p.Key is Behaviour) {
					((Behaviour)p.Value).enabledFlag = ((Behaviour)p.Key).enabledFlag;
				}
				// Every instance field is copied, private and [NonSerialized] ones too; Unity's
				// Instantiate copies only serialized fields and leaves the rest as a newly
				// constructed component has them.
				foreach (FieldInfo f in InstanceFields(p.Key.GetType())) {
					f.SetValue(p.Value, MapValue(f.GetValue(p.Key), map, visited));
				}
			}
			return clone;
		}

		static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name);
			go.tag = src.tag;
			go.layer = src.layer;
			go.activeSelfFlag = src.activeSelfFlag;
			go.isPlaceholder = src.isPlaceholder;
			go.runTimeChildren = src.runTimeChildren;
			go.transform.CopyPlacementFrom(src.transform);
			if (parent != null) {
				go.transform.parentRef = parent;
				parent.children.Add(go.transform);
			}
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.components.ToArray()) {
				if (c is Transform || c.destroyed) {
					continue;
				}
				Component copy = Engine.CreateComponent(go, c.GetType());
				if (copy == null) {
					continue;
				}
				if (copy is MonoBehaviour) {
					((MonoBehaviour)copy).holdMessages = true;
				}
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src.transform.children.ToArray()) {
				CloneObject(child.gameObject, go.transform, map, pairs);
			}
			return go;
		}

		// References into the copied hierarchy point at the copies; collections and serializable classes are copied.
		static object MapValue(object v, Dictionary<Object, Object> map, Dictionary<object, object> visited)
		{
			if (v == null) {
				return null;
			}
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) {
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate || v is Type || v is MemberInfo) {
				return v;
			}
			object done;
			if (visited.TryGetValue(v, out done)) {
				return done;
			}
			if (t.IsArray) {
				Array a = (Array)v;
				if (a.Rank != 1) {
					return v;
				}
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				visited[v] = copy;
				for (int i = 0; i < a.Length; i++) {
					copy.SetValue(MapValue(a.GetValue(i), map, visited), i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList src = (IList)v;
				IList copy = (IList)Activator.CreateInstance(t);
				visited[v] = copy;
				foreach (object e in src) {
					copy.Add(MapValue(e, map, visited));
				}
				return copy;
			}
			// Unity does not serialize dictionaries, so its copies do not get the original's
			// entries; this stub builds a new dictionary with the same comparer and mapped keys
			// and values.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
				IDictionary src = (IDictionary)v;
				IDictionary copy;
				try {
					copy = (IDictionary)Activator.CreateInstance(t, t.GetProperty("Comparer").GetValue(v));
				}
				catch (Exception) {
					copy = (IDictionary)Activator.CreateInstance(t);
				}
				visited[v] = copy;
				foreach (DictionaryEntry e in src) {
					copy[MapValue(e.Key, map, visited)] = MapValue(e.Value, map, visited);
				}
				return copy;
			}
			if (IsSerializedClass(t)) {
				object copy = memberwiseClone.Invoke(v, null);
				visited[v] = copy;
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType) {
					foreach (FieldInfo f in bt.GetFields(AnyInstance)) {
						if (!f.IsLiteral) {
							f.SetValue(copy, MapValue(f.GetValue(v), map, visited));
						}
					}
				}
				return copy;
			}
			return v;
		}

		// Unity copies the data of [Serializable] classes (and its events) instead of sharing them.
		static bool IsSerializedClass(Type t)
		{
			if (t.Namespace == "UnityEngine.Events") {
				return true;
			}
			if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly) {
				return false;
			}
			string asm = t.Assembly.GetName().Name;
			return !asm.StartsWith("System", StringComparison.Ordinal) && !asm.StartsWith("Microsoft", StringComparison.Ordinal);
		}

		// After all fields are copied: Awake/OnEnable of the copy's components, parents first.
		internal static void Awaken(GameObject clone)
		{
			List<GameObject> all = Engine.Subtree(clone);
			foreach (GameObject go in all) {
				foreach (Component c in go.components) {
					if (c is MonoBehaviour) {
						((MonoBehaviour)c).holdMessages = false;
					}
				}
			}
			Engine.RefreshHierarchy(clone);
		}
	}
}
