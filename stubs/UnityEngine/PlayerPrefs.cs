// Stand-in for Unity's engine: PlayerPrefs, kept as JSON in <persistentDataPath>/PlayerPrefs.txt (engine not rebuilt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// key -> [kind ("int", "float" or "string"), value]
		static Dictionary<string, string[]> prefs;
		static string loadedFrom;

		static string FilePath {
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		static Dictionary<string, string[]> Prefs {
			get {
				string file = FilePath;
				if (prefs == null || loadedFrom != file) {
					prefs = new Dictionary<string, string[]>();
					loadedFrom = file;
					if (File.Exists(file)) {
						try {
							prefs = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)) ?? new Dictionary<string, string[]>();
						}
						catch (Exception e) {
							Debug.LogWarning("PlayerPrefs: can't read " + file + ": " + e.Message);
						}
					}
				}
				return prefs;
			}
		}

		static void Set(string key, string kind, string value)
		{
			Prefs[key] = new string[] { kind, value };
			// Every change is written to the file at once, whereas Unity keeps changes in memory
			// until Save is called or the application quits.
			Save();
		}

		static string Get(string key, string kind)
		{
			string[] v;
			if (Prefs.TryGetValue(key, out v) && v != null && v.Length == 2 && v[0] == kind) {
				return v[1];
			}
			return null;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string s = Get(key, "int");
			int v;
			return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string s = Get(key, "float");
			float v;
			return s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Set(key, "string", value ?? "");
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			string s = Get(key, "string");
			return s ?? defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Prefs.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Prefs.Remove(key)) {
				Save();
			}
		}

		public static void DeleteAll()
		{
			Prefs.Clear();
			Save();
		}

		public static void Save()
		{
			Dictionary<string, string[]> p = Prefs;
			File.WriteAllText(loadedFrom, JsonSerializer.Serialize(p));
		}

		internal static void DropCache()
		{
			prefs = null;
			loadedFrom = null;
		}
	}
}
