// Stand-in for the Mgl I18n localisation helper: strings from Resources/Locales/<locale>.json.
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Mgl
{
	/// <summary>
	/// Translates string keys with the table of the current locale, read from the text asset
	/// "Locales/&lt;locale&gt;" (a JSON object key -> text). A key missing from the table translates
	/// to the key itself. The locales are listed in the order of the game's language setting.
	/// </summary>
	public class I18n
	{
		private static readonly string[] locales = new string[] { "en-US", "zh-TW", "zh-CN" };

		private static I18n instance;

		private string locale = locales[0];
		private Dictionary<string, string> texts;

		public static I18n Instance {
			get {
				if (instance == null) {
					instance = new I18n();
				}
				return instance;
			}
		}

		/// <summary>The supported locales: index 0 English, 1 Traditional Chinese, 2 Simplified Chinese.</summary>
		public static string[] GetLocaleArray()
		{
			return (string[])locales.Clone();
		}

		public string GetLocale()
		{
			return locale;
		}

		/// <summary>
		/// Switches to newLocale and loads its table. A locale without a table file is refused with a
		/// warning and the current one stays.
		/// </summary>
		public void SetLocale(string newLocale)
		{
			Dictionary<string, string> table = load(newLocale);
			if (table == null) {
				Debug.LogWarning("no strings for locale " + newLocale + ", keeping " + locale);
				return;
			}
			locale = newLocale;
			texts = table;
		}

		/// <summary>The text of key in the current locale, formatted with args when any are given.</summary>
		public string __(string key, params object[] args)
		{
			if (key == null) {
				return null;
			}
			if (texts == null) {
				texts = load(locale) ?? new Dictionary<string, string>();
			}
			string text;
			if (!texts.TryGetValue(key, out text)) {
				return key;
			}
			if (args != null && args.Length > 0) {
				return string.Format(text, args);
			}
			return text;
		}

		private static Dictionary<string, string> load(string name)
		{
			if (string.IsNullOrEmpty(name)) {
				return null;
			}
			TextAsset asset = Resources.Load<TextAsset>("Locales/" + name);
			if (asset == null) {
				return null;
			}
			JsonData json = JsonMapper.ToObject(asset.text);
			Dictionary<string, string> table = new Dictionary<string, string>();
			if (json.IsObject) {
				foreach (string key in json.Keys) {
					JsonData value = json[key];
					if (value != null) {
						table[key] = value.IsString ? (string)value : value.ToJson();
					}
				}
			}
			return table;
		}
	}
}
