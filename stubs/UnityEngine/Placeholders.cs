// Stand-in for Unity's engine: scene and prefab data are not written, so the serialized reference fields that a
// scene or prefab would have filled in get placeholder objects instead (engine not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		const int MaxDepth = 3;
		const int ListCount = 3;
		const BindingFlags AnyInstanceInherited = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
		static readonly Dictionary<string, Type> concreteCache = new Dictionary<string, Type>();

		// Adds a component whose serialized reference fields are filled before its Awake.
		internal static Component AddFilled(GameObject go, Type type, int depth)
		{
			Component c = Engine.CreateComponent(go, type);
			if (c == null) {
				return null;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				mb.holdMessages = true;
			}
			Fill(c, depth);
			if (mb != null) {
				mb.holdMessages = false;
				Engine.Refresh(mb);
			}
			return c;
		}

		internal static void Fill(Component c, int depth)
		{
			if (depth >= MaxDepth) {
				return;
			}
			foreach (FieldInfo f in SerializedFields(c.GetType())) {
				if (f.GetValue(c) != null) {
					continue;
				}
				object v = MakeValue(c, f.FieldType, f.Name, depth);
				if (v != null) {
					f.SetValue(c, v);
				}
			}
		}

		static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list;
			if (fieldCache.TryGetValue(type, out list)) {
				return list;
			}
			list = new List<FieldInfo>();
			for (Type t = type; t != null && !Cloner.IsEngineBase(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(AnyInstance)) {
					if (f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) {
						continue;
					}
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) {
						continue;
					}
					if (f.IsDefined(typeof(HideInInspector), true)) {
						continue;
					}
					if (ElementType(f.FieldType) != null) {
						list.Add(f);
					}
				}
			}
			fieldCache[type] = list;
			return list;
		}

		// The engine object type a field holds (itself, or the element type of an array or List), or null.
		static Type ElementType(Type t)
		{
			if (t.IsArray && t.GetArrayRank() == 1) {
				t = t.GetElementType();
			}
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				t = t.GetGenericArguments()[0];
			}
			if (!typeof(Object).IsAssignableFrom(t) || t == typeof(Object) || t.ContainsGenericParameters) {
				return null;
			}
			return t;
		}

		static object MakeValue(Component owner, Type type, string name, int depth)
		{
			if (type.IsArray) {
				Type e = type.GetElementType();
				Array a = Array.CreateInstance(e, ListCount);
				for (int i = 0; i < ListCount; i++) {
					a.SetValue(MakeSingle(owner, e, name + "_" + i, depth), i);
				}
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				Type e = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				for (int i = 0; i < ListCount; i++) {
					object v = MakeSingle(owner, e, name + "_" + i, depth);
					if (v != null) {
						list.Add(v);
					}
				}
				return list;
			}
			return MakeSingle(owner, type, name, depth);
		}

		static object MakeSingle(Component owner, Type type, string name, int depth)
		{
			if (type == typeof(GameObject)) {
				return NewChild(owner, name);
			}
			if (typeof(Component).IsAssignableFrom(type)) {
				if (RunTimeEntity(type)) {
					return null;
				}
				if (typeof(Transform).IsAssignableFrom(type)) {
					return NewChild(owner, name).transform;
				}
				// A reference to a component that the owner or one of its parents carries (the scene, the
				// dialog...) points at that one, as the scene data would; never at the owner itself (a dialog's
				// sub-panel typed MyDialog is another object).
				for (Transform t = owner.transform; t != null; t = t.parentRef) {
					Component up = t.gameObject.FindComponent(type);
					if (up != null && up != owner) {
						return up;
					}
				}
				Type concrete = PickConcrete(type, name);
				if (concrete == null) {
					return null;
				}
				GameObject child = NewChild(owner, name);
				AddTriggerCollider(child, concrete);
				return AddFilled(child, concrete, depth + 1);
			}
			Type assetType = type.IsAbstract ? PickConcrete(type, name) : type;
			if (assetType == null) {
				return null;
			}
			try {
				Object asset = (Object)Activator.CreateInstance(assetType, true);
				asset.name = name;
				return asset;
			}
			catch (Exception) {
				return null;
			}
		}

		// An object whose component answers trigger messages (an exit, a portal, a coin...) carries the trigger collider
		// that its scene or prefab gives it (a creature's collider is the game's to switch).
		internal static void AddTriggerCollider(GameObject go, Type concrete)
		{
			if (!RunTimeEntity(concrete) && (concrete.GetMethod("OnTriggerEnter2D", AnyInstanceInherited) != null || concrete.GetMethod("OnTriggerStay2D", AnyInstanceInherited) != null)) {
				Collider2D col = (Collider2D)Engine.CreateComponent(go, typeof(BoxCollider2D));
				col.isTrigger = true;
			}
		}

		// A creature or a piece of furniture (the game's MonsterSprite, EquipmentSprite or a subclass) is made at run
		// time from the game's data, so no scene or prefab holds a reference to one: such a field stays empty.
		static bool RunTimeEntity(Type type, bool furniture = true)
		{
			for (Type t = type; t != null; t = t.BaseType) {
				if (t.Namespace == null && (t.Name == "MonsterSprite" || (furniture && t.Name == "EquipmentSprite"))) {
					return true;
				}
			}
			return false;
		}

		static GameObject NewChild(Component owner, string name)
		{
			GameObject go = new GameObject(name);
			go.isPlaceholder = true;
			// A creature's canvas and panels hold the icons, packages and effects that the code adds at run time.
			go.runTimeChildren = RunTimeEntity(owner.GetType()) && (name == "canvas" || name.EndsWith("Panel"));
			go.transform.SetParent(owner.transform, false);
			// A panel or an area holds blocks and cells that the code lays out inside it: it is wider than they are.
			if (name.EndsWith("Panel", StringComparison.OrdinalIgnoreCase) || name.EndsWith("Area", StringComparison.OrdinalIgnoreCase)) {
				((RectTransform)go.transform).sizeDelta = new Vector2(1000f, 600f);
			}
			// The spawn areas lie beyond the left and right edges, outside the shop and its other areas.
			if (name.StartsWith("leftSpawnArea") || name.StartsWith("rightSpawnArea")) {
				go.transform.localPosition = new Vector3(name[0] == 'l' ? -1000f : 1000f, 0f, 0f);
			}
			return go;
		}

		// The component that code asks a placeholder object for, added on the spot: one of an outside library
		// (engine or plug-in, in a namespace; the SpriteMask plug-in sits in the global namespace), or a game class
		// (global namespace) when asked of the object itself, as the scene object would carry it (frontWalls,
		// shop furniture with MyObject...). As in Unity, an engine base type (Component, Behaviour, MonoBehaviour)
		// finds only what the object already carries.
		internal static Component Supply(GameObject go, Type type, bool asked)
		{
			if (!typeof(Component).IsAssignableFrom(type) || typeof(Transform).IsAssignableFrom(type) || (!asked && !Outside(type)) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) {
				return null;
			}
			Type concrete = PickConcrete(type, go.name);
			// The scene gives an area or a piece of scenery (an object with no game class) that the code measures a
			// box around its rect and the children it holds (the shop floor around its cells), or the engine's
			// default box for a part that the code only finds by name.
			if (type == typeof(Collider2D) && (concrete == null || concrete == type) && !go.components.Exists(c => !Outside(c.GetType()))) {
				BoxCollider2D box = (BoxCollider2D)AddFilled(go, typeof(BoxCollider2D), MaxDepth);
				if (!go.foundByName) {
					Rect area = WorldRect(go.transform);
					foreach (Transform child in go.transform) {
						Rect r = WorldRect(child);
						area = Rect.MinMaxRect(Math.Min(area.xMin, r.xMin), Math.Min(area.yMin, r.yMin), Math.Max(area.xMax, r.xMax), Math.Max(area.yMax, r.yMax));
					}
					Vector3 s = go.transform.lossyScale;
					box.size = new Vector2(area.width / s.x, area.height / s.y);
					box.offset = new Vector2((area.center.x - go.transform.position.x) / s.x, (area.center.y - go.transform.position.y) / s.y);
				}
				return box;
			}
			// No creature is conjured either: a trigger asking an area for a MonsterSprite finds none.
			if (concrete == null || (!asked && !Outside(concrete)) || RunTimeEntity(concrete, false) || typeof(EventSystems.EventSystem).IsAssignableFrom(concrete)) {
				return null;
			}
			// An object that already carries a game class (a prefab with its class) answers for that class alone:
			// asking a weapon's sprite for RackSprite finds none.
			if (!Outside(concrete) && go.components.Exists(c => !Outside(c.GetType()))) {
				return null;
			}
			// A game class gets its own serialized fields, as its prefab would carry them.
			return AddFilled(go, concrete, Outside(concrete) ? MaxDepth : MaxDepth - 1);
		}

		static Rect WorldRect(Transform t)
		{
			Vector2 size = Vector2.Scale(((RectTransform)t).rect.size, t.lossyScale);
			return new Rect((Vector2)t.position - size / 2f, size);
		}

		static bool Outside(Type type)
		{
			return type.Namespace != null || type == typeof(global::SpriteMask);
		}

		// For an abstract or base declared type: the concrete subclass whose name shares the longest
		// case-insensitive prefix (at least 4 letters) with the field name; else the declared type if concrete.
		internal static Type PickConcrete(Type declared, string fieldName)
		{
			string key = declared.AssemblyQualifiedName + "|" + fieldName;
			Type found;
			if (concreteCache.TryGetValue(key, out found)) {
				return found;
			}
			List<Type> candidates = Engine.ConcreteSubtypes(declared);
			Type best = null;
			int bestLen = 3;
			foreach (Type t in candidates) {
				int len = CommonPrefix(t.Name, fieldName);
				if (len > bestLen || (len == bestLen && best != null && (t == declared || (best != declared && t.Name.Length < best.Name.Length)))) {
					best = t;
					bestLen = len;
				}
			}
			if (best == null && !declared.IsAbstract && !declared.IsInterface) {
				best = declared;
			}
			concreteCache[key] = best;
			return best;
		}

		static int CommonPrefix(string a, string b)
		{
			int n = Math.Min(a.Length, b.Length);
			int i = 0;
			while (i < n && char.ToLowerInvariant(a[i]) == char.ToLowerInvariant(b[i])) {
				i++;
			}
			return i;
		}

		internal static void ClearCaches()
		{
			concreteCache.Clear();
		}
	}
}
