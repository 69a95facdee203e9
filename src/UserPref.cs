/*
 * Wraps Unity PlayerPrefs in static getters and setters for per-device settings: developer mode,
 * device and account ids, language, volumes, login credentials, save and load timestamps, and
 * control and display options. Booleans are stored as 1 or 0, and the getters compare with 1, so
 * any other stored number reads as false. Apart from setLanguage, the setters do not call
 * PlayerPrefs.Save themselves; savePeference does that.
 */
using UnityEngine;

using System;
using System.Linq;

public class UserPref : Singleton<UserPref> {

	#region constants

	private const string PREF_DEVELOPER_MODE = "DEVELOPER_MODE";

	private const string PREF_DEVICE_ID = "DEVICE_ID";
	private const string PREF_CONNECTED_ACCOUNT = "CONNECTED_ACCOUNT";

	private const string PREF_LANGUAGE_IDX = "LANGUAGE_IDX";

	private const string PREF_BGM_VOLUME = "BGM_VOLUME";
	private const string PREF_SFX_VOLUME = "SFX_VOLUME";
	private const string PREF_SHOW_TIP = "SHOW_TIP";

	private const string PREF_UID = "UID";
	private const string PREF_TOKEN = "TOKEN";
	private const string PREF_EMAIL = "EMAIL";
	
	private const string PREF_LAST_SAVE_DATA_TIME = "LAST_SAVE_DATA_TIME";
	private const string PREF_LAST_LOAD_DATA_TIME = "LAST_LOAD_DATA_TIME";

	private const string PREF_JOYSTICK_MODE = "JOYSTICK_MODE";
	private const string PREF_MINIMAP_MODE = "MINIMAP_MODE";
	private const string PREF_MONSTER_LIST_SORTING_MODE = "MONSTER_LIST_SORTING_MODE";

	private const string PREF_SHOW_DAMAGE_TEXT = "SHOW_DAMAGE_TEXT";
	private const string PREF_SHOW_RESTORE_HP_TEXT = "SHOW_RESTORE_HP_TEXT";
	private const string PREF_SHOW_RESTORE_MP_TEXT = "SHOW_RESTORE_MP_TEXT";
	private const string PREF_SHOW_HURT_EFFECT = "SHOW_HURT_EFFECT";
	private const string PREF_SHOW_OTHER_FLYING_TEXT = "SHOW_OTHER_FLYING_TEXT";
	private const string PREF_SHOW_MINI_MAP = "SHOW_MINI_MAP";

	#endregion

	#region methods

	public static void savePeference()
	{
		PlayerPrefs.Save ();
	}

	public static void reset()
	{
		// DeleteAll removes every PlayerPrefs key of the app, not just the ones named in this
		// class.
		PlayerPrefs.DeleteAll ();
	}
	
	#region developer mode

	public static void setDeveloperMode(bool val)
	{
		PlayerPrefs.SetInt (PREF_DEVELOPER_MODE, (val) ? 1 : 0);
	}

	public static bool getDeveloperMode()
	{
		int bDevMode = PlayerPrefs.GetInt (PREF_DEVELOPER_MODE, 0);
		
		return (bDevMode == 1);
	}

	#endregion

	#region track id

	public static void setDeviceId(string val)
	{
		PlayerPrefs.SetString (PREF_DEVICE_ID, val);
	}

	public static string getDeviceId()
	{
		// A missing key reads as an empty string here, so both missing and empty come back as
		// null.
		string deviceId = PlayerPrefs.GetString (PREF_DEVICE_ID);
		if (string.IsNullOrEmpty (deviceId)) {
			return null;
		}

		return deviceId;
	}

	public static void setConnectedAccount(string val)
	{
		PlayerPrefs.SetString (PREF_CONNECTED_ACCOUNT, val);
	}

	public static string getConnectedAccount()
	{
		// Unlike getDeviceId, this does not turn a stored empty string into null.
		return PlayerPrefs.GetString (PREF_CONNECTED_ACCOUNT, null);
	}

	#endregion

	#region language

	public static Const.Language getLanguage()
	{
		// −1 means never set. The cast does no range check, so callers can receive a value that
		// names no member.
		int langIdx = PlayerPrefs.GetInt (PREF_LANGUAGE_IDX, -1);
		return (Const.Language)langIdx;
	}

	/// <summary>
	/// Compares against the stored index; only a real change writes it, saves at once and reloads
	/// the locale. A first call always counts as a change, since the stored index is −1.
	/// </summary>
	public static void setLanguage(Const.Language lang)
	{
		int langIdx = (int)lang;
		int prevLangIdx = PlayerPrefs.GetInt(PREF_LANGUAGE_IDX, -1);
		if (langIdx != prevLangIdx) {
			PlayerPrefs.SetInt (PREF_LANGUAGE_IDX, langIdx);
			PlayerPrefs.Save ();

			initLocale ();
		}
		else {
			Utils.log ("same language, no need to change...");
		}
	}

	public static void initLocale()
	{
		string[] localeArray = Mgl.I18n.GetLocaleArray();
		int langIdx = (int)getLanguage ();
		// An unset language (−1) falls back to the first supported locale.
		if (langIdx < 0) {
			langIdx = 0;
		}
		// An index beyond the supported locales logs a warning and leaves the current locale
		// unchanged.
		if (langIdx < localeArray.Count()) {
			string locale = localeArray [langIdx];
			Utils.initLocale (locale);
		} else {
			Utils.logWarning ("the language index is not in support locales array!");
		}
	}

	#endregion

	#region sound

	public static float getSFXVolume()
	{
		// Both volumes default to 0.5 when unset; values are stored as given, with no clamping.
		return PlayerPrefs.GetFloat (PREF_SFX_VOLUME, 0.5f);
	}
	
	public static void setSFXVolume(float val)
	{
		PlayerPrefs.SetFloat (PREF_SFX_VOLUME, val);
	}
	
	public static float getBGMVolume()
	{
		return PlayerPrefs.GetFloat (PREF_BGM_VOLUME, 0.5f);
	}
	
	public static void setBGMVolume(float val)
	{
		PlayerPrefs.SetFloat (PREF_BGM_VOLUME, val);
	}

	public static bool isTipOn()
	{
		// Tips are on unless a 0 or another non-1 value has been stored.
		return (PlayerPrefs.GetInt (PREF_SHOW_TIP, 1) == 1);
	}
	
	public static void setTipOn(bool val)
	{
		PlayerPrefs.SetInt (PREF_SHOW_TIP, (val) ? 1 : 0);
	}

	#endregion

	#region token

	public static void setUserId(string val)
	{
		PlayerPrefs.SetString (PREF_UID, val);
	}
	
	public static string getUserId()
	{
		// Same rule as the device id: missing or empty returns null.
		string val = PlayerPrefs.GetString (PREF_UID);
		if (string.IsNullOrEmpty (val)) {
			return null;
		}
		
		return val;
	}

	public static void setToken(string val)
	{
		PlayerPrefs.SetString (PREF_TOKEN, val);
	}
	
	public static string getToken()
	{
		string val = PlayerPrefs.GetString (PREF_TOKEN);
		if (string.IsNullOrEmpty (val)) {
			return null;
		}
		
		return val;
	}

	public static void setEmail(string val)
	{
		PlayerPrefs.SetString (PREF_EMAIL, val);
	}
	
	public static string getEmail()
	{
		string val = PlayerPrefs.GetString (PREF_EMAIL);
		if (string.IsNullOrEmpty (val)) {
			return null;
		}
		
		return val;
	}


	#endregion

	#region save/load data time

	public static void updateLastSaveDataTime()
	{
		// Stored as the string Utils.getNow returns. getLastSaveDataTime parses it with
		// "yyyy-MM-dd HH:mm:ss", so the round trip depends on that format matching.
		PlayerPrefs.SetString (PREF_LAST_SAVE_DATA_TIME, Utils.getNow ());
	}

	public static void resetLastSaveDataTime()
	{
		// Writes a fixed literal timestamp in the same format the getter parses.
		PlayerPrefs.SetString(PREF_LAST_SAVE_DATA_TIME, "2017-09-17 00:00:00");
	}
	
	/// <summary>
	/// With no stored value, returns a fixed literal timestamp instead of failing.
	/// </summary>
	public static DateTime getLastSaveDataTime()
	{
		string val = PlayerPrefs.GetString (PREF_LAST_SAVE_DATA_TIME);
		if (!string.IsNullOrEmpty (val)) {
			return Utils.parseTimestamp(val, "yyyy-MM-dd HH:mm:ss");
		}

		return Utils.parseTimestamp("2017-10-01 00:00:00", "yyyy-MM-dd HH:mm:ss");
	}

	public static void updateLastLoadDataTime()
	{
		PlayerPrefs.SetString (PREF_LAST_LOAD_DATA_TIME, Utils.getNow ());
	}

	public static void resetLastLoadDataTime()
	{
		PlayerPrefs.SetString(PREF_LAST_LOAD_DATA_TIME, "2017-09-17 00:00:00");
	}
	
	/// <summary>
	/// Mirrors getLastSaveDataTime but reads the load key and has its own fixed fallback literal.
	/// </summary>
	public static DateTime getLastLoadDataTime()
	{
		string val = PlayerPrefs.GetString (PREF_LAST_LOAD_DATA_TIME);
		if (!string.IsNullOrEmpty (val)) {
			return Utils.parseTimestamp(val, "yyyy-MM-dd HH:mm:ss");
		}
		
		return Utils.parseTimestamp("2017-09-17 00:00:00", "yyyy-MM-dd HH:mm:ss");
	}


	#endregion

	#region operation setup

	public static void setJoystickMode(int mode)
	{
		PlayerPrefs.SetInt (PREF_JOYSTICK_MODE, mode);
	}

	public static int getJoystickMode()
	{
		// The mode number is stored as given; 0 when never set.
		return PlayerPrefs.GetInt (PREF_JOYSTICK_MODE, 0);
	}

	public static void setMinimapMode(bool bVisible)
	{
		PlayerPrefs.SetInt (PREF_MINIMAP_MODE, (bVisible) ? 1 : 0);
	}
	
	/// <summary>
	/// Defaults to false, while getShowMiniMap, which uses a separate key, defaults to true.
	/// </summary>
	public static bool getMinimapMode()
	{
		int bMinimapMode = PlayerPrefs.GetInt (PREF_MINIMAP_MODE, 0);
		
		return (bMinimapMode == 1);
	}

	public static void setMonsterListSortingMode(int mode)
	{
		PlayerPrefs.SetInt (PREF_MONSTER_LIST_SORTING_MODE, mode);
	}

	public static int getMonsterListSortingMode()
	{
		return PlayerPrefs.GetInt (PREF_MONSTER_LIST_SORTING_MODE, 0);
	}
	
	#endregion

	#region gameplay setup



	public static void setShowDamageText(bool value)
	{
		PlayerPrefs.SetInt (PREF_SHOW_DAMAGE_TEXT, (value) ? 1 : 0);
	}
	
	public static bool getShowDamageText()
	{
		// Every display toggle in this region defaults to on (1) when it has never been set.
		int val = PlayerPrefs.GetInt (PREF_SHOW_DAMAGE_TEXT, 1);
		
		return (val == 1);
	}
	
	public static void setShowRestoreHpText(bool value)
	{
		PlayerPrefs.SetInt (PREF_SHOW_RESTORE_HP_TEXT, (value) ? 1 : 0);
	}
	
	public static bool getShowRestoreHpText()
	{
		int val = PlayerPrefs.GetInt (PREF_SHOW_RESTORE_HP_TEXT, 1);
		
		return (val == 1);
	}
	
	public static void setShowRestoreMpText(bool value)
	{
		PlayerPrefs.SetInt (PREF_SHOW_RESTORE_MP_TEXT, (value) ? 1 : 0);
	}
	
	public static bool getShowRestoreMpText()
	{
		int val = PlayerPrefs.GetInt (PREF_SHOW_RESTORE_MP_TEXT, 1);
		
		return (val == 1);
	}
	
	public static void setShowHurtEffect(bool value)
	{
		PlayerPrefs.SetInt (PREF_SHOW_HURT_EFFECT, (value) ? 1 : 0);
	}
	
	public static bool getShowHurtEffect()
	{
		int val = PlayerPrefs.GetInt (PREF_SHOW_HURT_EFFECT, 1);
		
		return (val == 1);
	}
	
	public static void setShowOtherFlyingText(bool value)
	{
		PlayerPrefs.SetInt (PREF_SHOW_OTHER_FLYING_TEXT, (value) ? 1 : 0);
	}

	public static bool getShowOtherFlyingText()
	{
		int val = PlayerPrefs.GetInt (PREF_SHOW_OTHER_FLYING_TEXT, 1);
		
		return (val == 1);
	}
	
	public static void setShowMiniMap(bool value)
	{
		PlayerPrefs.SetInt (PREF_SHOW_MINI_MAP, (value) ? 1 : 0);
	}
	
	public static bool getShowMiniMap()
	{
		int val = PlayerPrefs.GetInt (PREF_SHOW_MINI_MAP, 1);
		
		return (val == 1);
	}

	#endregion

	#endregion

}
