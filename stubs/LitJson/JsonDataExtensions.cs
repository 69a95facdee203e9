// Stand-in for the As* conversion members of the LitJson fork the game was written against (stock LitJson 0.19.0 lacks them).
using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;

// In the global namespace, as the fork's instance members were reachable without `using LitJson;`
// (ArenaHistory.cs, ArenaRanking.cs and ArenaReward.cs name LitJson.JsonData fully and have no such using).
/// <summary>
/// Lenient read-only conversions of a JsonData value. A null JsonData (a missing or null JSON value)
/// gives the type's default: 0, false, null for AsString, an empty dictionary or list for AsObject
/// and AsArray. The dictionary and list are copies; the code only reads them.
/// </summary>
public static class JsonDataExtensions
{
	extension(JsonData d)
	{
		public int AsInt {
			get {
				if (d == null) {
					return 0;
				}
				if (d.IsInt) {
					return (int)d;
				}
				if (d.IsLong) {
					return (int)(long)d;
				}
				if (d.IsDouble) {
					return (int)(double)d;
				}
				if (d.IsBoolean) {
					return (bool)d ? 1 : 0;
				}
				if (d.IsString) {
					string s = ((string)d).Trim();
					int i;
					if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) {
						return i;
					}
					double v;
					if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) {
						return (int)v;
					}
				}
				return 0;
			}
		}

		public float AsFloat {
			get {
				if (d == null) {
					return 0f;
				}
				if (d.IsDouble) {
					return (float)(double)d;
				}
				if (d.IsInt) {
					return (int)d;
				}
				if (d.IsLong) {
					return (long)d;
				}
				if (d.IsBoolean) {
					return (bool)d ? 1f : 0f;
				}
				if (d.IsString) {
					float f;
					if (float.TryParse(((string)d).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						return f;
					}
				}
				return 0f;
			}
		}

		public bool AsBool {
			get {
				if (d == null) {
					return false;
				}
				if (d.IsBoolean) {
					return (bool)d;
				}
				if (d.IsInt) {
					return (int)d != 0;
				}
				if (d.IsLong) {
					return (long)d != 0;
				}
				if (d.IsDouble) {
					return (double)d != 0;
				}
				if (d.IsString) {
					string s = ((string)d).Trim();
					bool b;
					if (bool.TryParse(s, out b)) {
						return b;
					}
					int i;
					if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) {
						return i != 0;
					}
				}
				return false;
			}
		}

		/// <summary>The text of a string; a number or boolean as its JSON text; an object or array as its JSON.</summary>
		public string AsString {
			get {
				if (d == null) {
					return null;
				}
				if (d.IsString) {
					return (string)d;
				}
				if (d.IsInt) {
					return ((int)d).ToString(CultureInfo.InvariantCulture);
				}
				if (d.IsLong) {
					return ((long)d).ToString(CultureInfo.InvariantCulture);
				}
				if (d.IsDouble) {
					return ((double)d).ToString("R", CultureInfo.InvariantCulture);
				}
				if (d.IsBoolean) {
					return (bool)d ? "true" : "false";
				}
				if (d.IsObject || d.IsArray) {
					return d.ToJson();
				}
				return null;
			}
		}

		/// <summary>The members of a JSON object; indexing a missing key throws KeyNotFoundException.</summary>
		public IDictionary<string, JsonData> AsObject {
			get {
				Dictionary<string, JsonData> dict = new Dictionary<string, JsonData>();
				if (d != null && d.IsObject) {
					foreach (string key in d.Keys) {
						dict[key] = d[key];
					}
				}
				return dict;
			}
		}

		/// <summary>The elements of a JSON array, in order.</summary>
		public List<JsonData> AsArray {
			get {
				List<JsonData> list = new List<JsonData>();
				if (d != null && d.IsArray) {
					for (int i = 0; i < d.Count; i++) {
						list.Add(d[i]);
					}
				}
				return list;
			}
		}
	}
}
