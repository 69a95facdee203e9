// Stand-in for Unity's engine: Resources and TextAsset (engine not rebuilt). Text assets are read from files under
// EngineHost.ResourcesRoot; prefabs are template objects carrying the MonoBehaviour class of their name; other assets
// are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			data = Encoding.UTF8.GetBytes(text ?? "");
		}

		internal TextAsset(byte[] bytes)
		{
			data = bytes;
		}

		public string text {
			get {
				string s = Encoding.UTF8.GetString(data);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public byte[] bytes {
			get { return data; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		static readonly string[] textExtensions = { ".json", ".txt", ".bytes" };

		public static Object Load(string path)
		{
			return Load(path, null);
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) {
				return null;
			}
			Type type = systemTypeInstance;
			if (type == null || type == typeof(Object)) {
				TextAsset t = LoadText(path);
				return t != null ? (Object)t : Prefab(path);
			}
			if (typeof(TextAsset).IsAssignableFrom(type)) {
				return LoadText(path);
			}
			if (type == typeof(GameObject)) {
				return Prefab(path);
			}
			if (typeof(Component).IsAssignableFrom(type)) {
				GameObject go = Prefab(path);
				return go == null ? null : go.FindComponent(type);
			}
			return Asset(path, type);
		}

		static TextAsset LoadText(string path)
		{
			foreach (string ext in textExtensions) {
				string file = Path.Combine(EngineHost.ResourcesRoot, path + ext);
				if (File.Exists(file)) {
					TextAsset t = new TextAsset(File.ReadAllBytes(file));
					t.name = LastPart(path);
					return t;
				}
			}
			return null;
		}

		static string LastPart(string path)
		{
			int i = path.LastIndexOf('/');
			return i < 0 ? path : path.Substring(i + 1);
		}

		// An inactive template object (a prefab asset) carrying the MonoBehaviour class named as the path's last part
		// (the same letters in another case when no class has that exact name).
		static GameObject Prefab(string path)
		{
			GameObject go;
			if (prefabs.TryGetValue(path, out go) && !Object.IsNull(go)) {
				return go;
			}
			string n = LastPart(path);
			go = new GameObject(n);
			go.isPrefabAsset = true;
			go.isPlaceholder = true;
			go.activeSelfFlag = false;
			// The game names a prefab's class after it, or after it with "Sprite" or "Object" (Monster: MonsterSprite).
			Type type = Engine.FindMonoBehaviourType(n, true) ?? Engine.FindMonoBehaviourType(n + "Sprite", true) ?? Engine.FindMonoBehaviourType(n + "Object", true);
			if (type != null) {
				Placeholders.AddTriggerCollider(go, type);
				Placeholders.AddFilled(go, type, 0);
			}
			prefabs[path] = go;
			return go;
		}

		static Object Asset(string path, Type type)
		{
			string key = type.FullName + "|" + path;
			Object a;
			if (assets.TryGetValue(key, out a)) {
				return a;
			}
			Type concrete = type.IsAbstract ? Placeholders.PickConcrete(type, LastPart(path)) : type;
			a = null;
			if (concrete != null) {
				try {
					a = (Object)Activator.CreateInstance(concrete, true);
					a.name = LastPart(path);
				}
				catch (Exception) {
					a = null;
				}
			}
			assets[key] = a;
			return a;
		}

		internal static void Clear()
		{
			prefabs.Clear();
			assets.Clear();
		}
	}
}
