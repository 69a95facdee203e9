using UnityEngine;
using LitJson;
using System;
using System.Collections.Generic;

/// <summary>
/// Base of every model that is saved as JSON. Subclasses write their fields in toJSON and read
/// them back in parseJSON; the static helpers turn lists and dictionaries into JSON and back.
/// Enums are written as their integer values, also as dictionary keys.
/// </summary>
public class MyJsonObject
{
	#region log

	public static void log(string str)
	{
		Utils.log(str);
	}

	public static void logWarning(string str)
	{
		Utils.logWarning(str);
	}

	#endregion

	#region MyJsonObject Impl

	/// <summary>
	/// A model with nothing of its own to save writes an empty object.
	/// </summary>
	public virtual JsonData toJSON()
	{
		JsonData jsonData = new JsonData();
		jsonData.SetJsonType(JsonType.Object);
		return jsonData;
	}

	/// <summary>
	/// Accepts any JSON object; subclasses read their own keys and return false on a failure.
	/// </summary>
	public virtual bool parseJSON(JsonData jsonData)
	{
		if (jsonData == null || !jsonData.IsObject) {
			logWarning("the json data is not an object!");
			return false;
		}
		return true;
	}

	#endregion

	#region list -> json

	/// <summary>
	/// Models are written through their toJSON, enums as integers, other values as they are.
	/// An empty list gives an empty array.
	/// </summary>
	public static JsonData List2JsonArray<T>(List<T> list)
	{
		JsonData jsonArray = new JsonData();
		jsonArray.SetJsonType(JsonType.Array);
		if (list != null) {
			foreach (T val in list) {
				jsonArray.Add(value2Json(val));
			}
		}
		return jsonArray;
	}

	/// <summary>
	/// JSON object keys are strings: enum keys are written as their integer values, other keys
	/// with ToString.
	/// </summary>
	public static JsonData Dic2JsonObject<K, V>(Dictionary<K, V> dic)
	{
		JsonData jsonObj = new JsonData();
		jsonObj.SetJsonType(JsonType.Object);
		if (dic != null) {
			foreach (KeyValuePair<K, V> pair in dic) {
				string key = (pair.Key is Enum) ? Convert.ToInt32(pair.Key).ToString() : pair.Key.ToString();
				jsonObj[key] = value2Json(pair.Value);
			}
		}
		return jsonObj;
	}

	private static JsonData value2Json(object val)
	{
		if (val == null) {
			return null;
		}
		if (val is MyJsonObject) {
			return ((MyJsonObject)val).toJSON();
		}
		if (val is Enum) {
			return new JsonData(Convert.ToInt32(val));
		}
		if (val is int) {
			return new JsonData((int)val);
		}
		if (val is long) {
			return new JsonData((long)val);
		}
		if (val is float) {
			return new JsonData((double)(float)val);
		}
		if (val is double) {
			return new JsonData((double)val);
		}
		if (val is bool) {
			return new JsonData((bool)val);
		}
		return new JsonData(val.ToString());
	}

	#endregion

	#region json -> list

	/// <summary>
	/// Each element is parsed into a new T; an element that fails to parse is left out.
	/// </summary>
	public static List<T> JsonArray2List<T>(JsonData jsonData) where T : MyJsonObject, new()
	{
		List<T> list = new List<T>();
		if (isArray(jsonData)) {
			for (int i = 0; i < jsonData.Count; i++) {
				T obj = new T();
				if (obj.parseJSON(jsonData[i])) {
					list.Add(obj);
				} else {
					logWarning("cannot parse the element " + i + " of " + typeof(T).Name);
				}
			}
		}
		return list;
	}

	public static List<int> JsonArray2IntList(JsonData jsonData)
	{
		List<int> list = new List<int>();
		if (isArray(jsonData)) {
			for (int i = 0; i < jsonData.Count; i++) {
				list.Add(json2Int(jsonData[i]));
			}
		}
		return list;
	}

	public static List<string> JsonArray2StringList(JsonData jsonData)
	{
		List<string> list = new List<string>();
		if (isArray(jsonData)) {
			for (int i = 0; i < jsonData.Count; i++) {
				list.Add(json2String(jsonData[i]));
			}
		}
		return list;
	}

	public static List<double> JsonArray2DoubleList(JsonData jsonData)
	{
		List<double> list = new List<double>();
		if (isArray(jsonData)) {
			for (int i = 0; i < jsonData.Count; i++) {
				list.Add(json2Double(jsonData[i]));
			}
		}
		return list;
	}

	/// <summary>
	/// Reads the integers that List2JsonArray wrote for the enum values.
	/// </summary>
	public static List<E> JsonArray2EnumList<E>(JsonData jsonData) where E : struct, Enum
	{
		List<E> list = new List<E>();
		if (isArray(jsonData)) {
			for (int i = 0; i < jsonData.Count; i++) {
				list.Add((E)Enum.ToObject(typeof(E), json2Int(jsonData[i])));
			}
		}
		return list;
	}

	#endregion

	#region json -> dictionary

	public static Dictionary<string, int> JsonObject2Dic(JsonData jsonData)
	{
		return JsonObject2Dic<string, int>(jsonData);
	}

	/// <summary>
	/// Enum keys are read from their integer strings (enum names are accepted too), int keys with
	/// int.Parse. Values may be int, bool, string or double.
	/// </summary>
	public static Dictionary<K, V> JsonObject2Dic<K, V>(JsonData jsonData)
	{
		Dictionary<K, V> dic = new Dictionary<K, V>();
		if (jsonData != null && jsonData.IsObject) {
			foreach (string key in jsonData.Keys) {
				K k = (K)string2Key(key, typeof(K));
				V v = (V)json2Value(jsonData[key], typeof(V));
				dic[k] = v;
			}
		}
		return dic;
	}

	private static object string2Key(string key, Type keyType)
	{
		if (keyType.IsEnum) {
			return Enum.Parse(keyType, key);
		}
		if (keyType == typeof(int)) {
			return int.Parse(key);
		}
		return key;
	}

	private static object json2Value(JsonData jsonData, Type valueType)
	{
		if (valueType == typeof(int)) {
			return json2Int(jsonData);
		}
		if (valueType == typeof(bool)) {
			if (jsonData != null && jsonData.IsBoolean) {
				return (bool)jsonData;
			}
			return json2Int(jsonData) != 0;
		}
		if (valueType == typeof(double)) {
			return json2Double(jsonData);
		}
		if (valueType.IsEnum) {
			return Enum.ToObject(valueType, json2Int(jsonData));
		}
		return json2String(jsonData);
	}

	#endregion

	#region json values

	private static bool isArray(JsonData jsonData)
	{
		return jsonData != null && jsonData.IsArray;
	}

	private static int json2Int(JsonData jsonData)
	{
		if (jsonData == null) {
			return 0;
		}
		if (jsonData.IsInt) {
			return (int)jsonData;
		}
		if (jsonData.IsLong) {
			return (int)(long)jsonData;
		}
		if (jsonData.IsDouble) {
			return (int)(double)jsonData;
		}
		if (jsonData.IsBoolean) {
			return (bool)jsonData ? 1 : 0;
		}
		return int.Parse((string)jsonData);
	}

	private static double json2Double(JsonData jsonData)
	{
		if (jsonData == null) {
			return 0;
		}
		if (jsonData.IsDouble) {
			return (double)jsonData;
		}
		if (jsonData.IsInt) {
			return (int)jsonData;
		}
		if (jsonData.IsLong) {
			return (long)jsonData;
		}
		return double.Parse((string)jsonData, System.Globalization.CultureInfo.InvariantCulture);
	}

	private static string json2String(JsonData jsonData)
	{
		if (jsonData == null) {
			return null;
		}
		if (jsonData.IsString) {
			return (string)jsonData;
		}
		return jsonData.ToString();
	}

	#endregion
}
