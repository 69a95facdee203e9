using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Static helpers shared by the whole game: logging, localised strings, random numbers, time,
/// sprites and prefabs, UI texts and colours, sorting orders, files and geometry.
/// </summary>
public static class Utils
{
	public delegate void MyCallback();

	/// <summary>
	/// The format of the timestamps saved in data and exchanged with the server.
	/// </summary>
	private const string TIMESTAMP_FORMAT = "yyyy-MM-dd HH:mm:ss";
	private const string DATE_FORMAT = "yyyy-MM-dd";

	private const string PREFAB_DIR = "Prefabs/";
	/// <summary>
	/// Each sprite sheet is a folder of sprites under this folder, one sprite a name.
	/// </summary>
	private const string SPRITE_DIR = "Sprites/";
	private const string MATERIAL_DIR = "Materials/";
	private const string FONT_DIR = "Fonts/";
	private const string ANIM_CONTROLLER_DIR = "Animations/AnimController/";

	private const string FLASH_MATERIAL_NAME = "FlashMaterial";
	private const string SHINE_MATERIAL_NAME = "ShineMaterial";
	private const string GRAYSCALE_MATERIAL_NAME = "GrayscaleMaterial";
	private const string FILL_COLOR_MATERIAL_NAME = "FillColorMaterial";
	private const string COLOR_FX_MATERIAL_NAME = "ColorFxMaterial";
	/// <summary>
	/// The colour that the colour-fx material mixes into the sprite.
	/// </summary>
	private const string FX_COLOR_PROPERTY = "_FxColor";
	/// <summary>
	/// Where the shine band of the shine material is, from 0 (not yet in) to 1 (passed).
	/// </summary>
	private const string SHINE_LOCATION_PROPERTY = "_ShineLocation";

	private static Dictionary<string, Sprite> spriteDic = new Dictionary<string, Sprite>();
	private static List<GameObject> tempObjects = new List<GameObject>();

	#region log

	public static void log(object msg)
	{
		Debug.Log(msg);
	}

	public static void logWarning(object msg)
	{
		Debug.LogWarning(msg);
	}

	public static void logError(object msg)
	{
		Debug.LogError(msg);
	}

	public static void logFormat(string format, params object[] args)
	{
		Debug.LogFormat(format, args);
	}

	/// <summary>
	/// Logs the pairs as "{key: value, ...}".
	/// </summary>
	public static void logDictionary<K, V>(Dictionary<K, V> dic)
	{
		if (dic == null) {
			log("null");
			return;
		}
		StringBuilder sb = new StringBuilder("{");
		bool bFirst = true;
		foreach (KeyValuePair<K, V> pair in dic) {
			if (!bFirst) {
				sb.Append(", ");
			}
			sb.Append(pair.Key).Append(": ").Append(pair.Value);
			bFirst = false;
		}
		sb.Append("}");
		log(sb.ToString());
	}

	#endregion

	#region strings

	/// <summary>
	/// The text of key in the current language, with {0}, {1}... replaced by args. A key without
	/// a text gives the key itself, so texts already translated pass through unchanged.
	/// </summary>
	public static string getString(string key, params object[] args)
	{
		return Mgl.I18n.Instance.__(key, args);
	}

	public static void initLocale(string locale)
	{
		Mgl.I18n.Instance.SetLocale(locale);
		log("current locale: " + Mgl.I18n.Instance.GetLocale());
	}

	/// <summary>
	/// True when the length is within min..max, both ends included.
	/// </summary>
	public static bool checkStringLength(string str, int min, int max)
	{
		if (str == null) {
			return false;
		}
		return str.Length >= min && str.Length <= max;
	}

	/// <summary>
	/// True when the string is not empty and holds only the letters a-z, A-Z and the digits 0-9.
	/// </summary>
	public static bool isAlphaNumber(string str)
	{
		if (string.IsNullOrEmpty(str)) {
			return false;
		}
		foreach (char c in str) {
			bool bAlphaNum = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');
			if (!bAlphaNum) {
				return false;
			}
		}
		return true;
	}

	public static string removeCRLF(string str)
	{
		if (str == null) {
			return null;
		}
		return str.Replace("\r", string.Empty).Replace("\n", string.Empty);
	}

	/// <summary>
	/// The MD5 of the UTF-8 bytes, as 32 lowercase hex digits.
	/// </summary>
	public static string md5(string str)
	{
		using (MD5 hasher = MD5.Create()) {
			byte[] hash = hasher.ComputeHash(Encoding.UTF8.GetBytes(str ?? string.Empty));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash) {
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// "RRGGBBAA", read back by Hex2Color.
	/// </summary>
	public static string Color2Hex(Color color)
	{
		Color32 c = color;
		return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
	}

	/// <summary>
	/// Reads "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
	/// </summary>
	public static Color Hex2Color(string hex)
	{
		hex = hex.TrimStart('#');
		byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
		byte a = (hex.Length >= 8) ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
		return new Color32(r, g, b, a);
	}

	public static string getCurrVersion()
	{
		return Application.version;
	}

	/// <summary>
	/// The text shown by the object's Text, TextMesh or InputField; null when it has none.
	/// </summary>
	public static string getTextFromComponent(Component comp)
	{
		if (comp == null) {
			return null;
		}
		Text text = comp.GetComponent<Text>();
		if (text != null) {
			return text.text;
		}
		TextMesh tm = comp.GetComponent<TextMesh>();
		if (tm != null) {
			return tm.text;
		}
		InputField inputer = comp.GetComponent<InputField>();
		if (inputer != null) {
			return inputer.text;
		}
		return null;
	}

	public static Font getFontAsia()
	{
		return Resources.Load<Font>(FONT_DIR + Const.DEFAULT_ASIA_FONT_NAME);
	}

	public static Font getFontDefault()
	{
		return Resources.Load<Font>(FONT_DIR + Const.DEFAULT_FONT_NAME);
	}

	#endregion

	#region random

	/// <summary>
	/// 0..max-1.
	/// </summary>
	public static int randomInt(int max)
	{
		return UnityEngine.Random.Range(0, max);
	}

	/// <summary>
	/// min..max, both ends included.
	/// </summary>
	public static int randomIntWithin(int min, int max)
	{
		return UnityEngine.Random.Range(min, max + 1);
	}

	public static float randomWithin(float min, float max)
	{
		return UnityEngine.Random.Range(min, max);
	}

	/// <summary>
	/// 0..max.
	/// </summary>
	public static float random(float max)
	{
		return UnityEngine.Random.Range(0f, max);
	}

	/// <summary>
	/// True with the given chance in percent: 0 never, 100 always.
	/// </summary>
	public static bool chance(float percent)
	{
		return UnityEngine.Random.Range(0f, 100f) < percent;
	}

	/// <summary>
	/// Puts the list in a random order, in place.
	/// </summary>
	public static void shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--) {
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	/// <summary>
	/// A random world position inside the area's box, kept margin away from its edges.
	/// </summary>
	public static Vector2 getRandomPosWithin(GameObject area, float margin = 0f)
	{
		Rect rect = getAreaRect(area);
		float x = UnityEngine.Random.Range(rect.xMin + margin, rect.xMax - margin);
		float y = UnityEngine.Random.Range(rect.yMin + margin, rect.yMax - margin);
		return new Vector2(x, y);
	}

	/// <summary>
	/// A random world position inside the outline of the object's collider (a round collider
	/// gives positions inside its circle, not in the corners of its box); the centre when no try
	/// lands inside.
	/// </summary>
	public static Vector2 getRandomPosWithinPolygon(GameObject area)
	{
		Rect rect = getAreaRect(area);
		for (int i = 0; i < 30; i++) {
			Vector2 pos = new Vector2(UnityEngine.Random.Range(rect.xMin, rect.xMax), UnityEngine.Random.Range(rect.yMin, rect.yMax));
			if (isPosInsideArea(pos, area)) {
				return pos;
			}
		}
		return rect.center;
	}

	#endregion

	#region time

	public static string getNow(string format = TIMESTAMP_FORMAT)
	{
		return getTimestamp(getNowDate(), format);
	}

	public static DateTime getNowDate()
	{
		return DateTime.Now;
	}

	public static DayOfWeek getNowWeekday()
	{
		return getNowDate().DayOfWeek;
	}

	public static string getTimestamp(DateTime time, string format = TIMESTAMP_FORMAT)
	{
		return time.ToString(format, CultureInfo.InvariantCulture);
	}

	public static string getTimestampDate(DateTime time)
	{
		return getTimestamp(time, DATE_FORMAT);
	}

	public static DateTime parseTimestamp(string timestamp, string format = TIMESTAMP_FORMAT)
	{
		return DateTime.ParseExact(timestamp, format, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Seconds from the time until now; negative for a time still to come.
	/// </summary>
	public static int getElapsedSeconds(DateTime since)
	{
		return getDiffSeconds(since, getNowDate());
	}

	/// <summary>
	/// Seconds from "from" to "to".
	/// </summary>
	public static int getDiffSeconds(DateTime from, DateTime to)
	{
		return (int)(to - from).TotalSeconds;
	}

	/// <summary>
	/// "hh:mm:ss", hours not wrapped at a day.
	/// </summary>
	public static string getTimeString(int seconds)
	{
		seconds = Mathf.Max(0, seconds);
		int h = seconds / 3600;
		int m = (seconds % 3600) / 60;
		int s = seconds % 60;
		return string.Format("{0:D2}:{1:D2}:{2:D2}", h, m, s);
	}

	/// <summary>
	/// "mm:ss", minutes not wrapped at an hour.
	/// </summary>
	public static string getTimeStringShort(int seconds)
	{
		seconds = Mathf.Max(0, seconds);
		int m = seconds / 60;
		int s = seconds % 60;
		return string.Format("{0:D2}:{1:D2}", m, s);
	}

	/// <summary>
	/// How long ago, in the largest whole unit: seconds, minutes, hours or days.
	/// </summary>
	public static string getTimeSinceString(int seconds)
	{
		seconds = Mathf.Max(0, seconds);
		if (seconds < 60) {
			return getString("S_TIME_SINCE_SECONDS", seconds);
		}
		if (seconds < 3600) {
			return getString("S_TIME_SINCE_MINUTES", seconds / 60);
		}
		if (seconds < 86400) {
			return getString("S_TIME_SINCE_HOURS", seconds / 3600);
		}
		return getString("S_TIME_SINCE_DAYS", seconds / 86400);
	}

	/// <summary>
	/// Runs the callback after the delay (game time). The wait runs on the game manager, which
	/// lives across scenes, so it does not end with the object that asked for it.
	/// </summary>
	public static Coroutine delayProcess(float delay, MyCallback callback)
	{
		return getHost().StartCoroutine(delayRoutine(delay, callback));
	}

	private static IEnumerator delayRoutine(float delay, MyCallback callback)
	{
		yield return new WaitForSeconds(delay);
		if (callback != null) {
			callback();
		}
	}

	private static MonoBehaviour getHost()
	{
		return Singleton<GameManager>.Instance;
	}

	/// <summary>
	/// Coroutines that belong to an object run on one of its own behaviours while it is active,
	/// so stopAllCoroutines on it ends them; otherwise on the game manager.
	/// </summary>
	private static MonoBehaviour getHost(GameObject go)
	{
		MonoBehaviour mb = go.GetComponent<MonoBehaviour>();
		if (mb != null && mb.isActiveAndEnabled) {
			return mb;
		}
		return getHost();
	}

	#endregion

	#region sprites and prefabs

	/// <summary>
	/// The named sprite of the sheet (the default sheet when none is given); null when missing.
	/// </summary>
	public static Sprite getSpriteFromSheet(string spriteName, string sheetName = null)
	{
		if (string.IsNullOrEmpty(spriteName)) {
			return null;
		}
		if (string.IsNullOrEmpty(sheetName)) {
			sheetName = Const.DEFAULT_SPRITE_SHEET_NAME;
		}
		string path = SPRITE_DIR + sheetName + "/" + spriteName;
		Sprite sprite;
		if (!spriteDic.TryGetValue(path, out sprite) || sprite == null) {
			sprite = Resources.Load<Sprite>(path);
			if (sprite == null) {
				logWarning("cannot find the sprite: " + spriteName + " in " + sheetName);
				return null;
			}
			spriteDic[path] = sprite;
		}
		return sprite;
	}

	/// <summary>
	/// A sprite made from a PNG file; null when the file is missing or cannot be read.
	/// </summary>
	public static Sprite loadPNG2Sprite(string path)
	{
		if (!File.Exists(path)) {
			logWarning("cannot find the file: " + path);
			return null;
		}
		byte[] data = File.ReadAllBytes(path);
		Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
		if (!texture.LoadImage(data)) {
			logWarning("cannot read the image: " + path);
			return null;
		}
		texture.filterMode = Const.DEFAULT_TEXTURE_FILTER_MODE;
		return loadTexture2Sprite(texture, Const.DEFAULT_PIXELS_PER_UNITY);
	}

	/// <summary>
	/// A sprite showing the whole texture, pivot in the centre.
	/// </summary>
	public static Sprite loadTexture2Sprite(Texture2D texture, int pixelsPerUnit)
	{
		Rect rect = new Rect(0, 0, texture.width, texture.height);
		return Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), pixelsPerUnit);
	}

	/// <summary>
	/// A new texture holding a copy of the sprite's pixels, to be drawn on.
	/// </summary>
	public static Texture2D readTextureFromSprite(Sprite sprite)
	{
		Rect rect = sprite.rect;
		int width = (int)rect.width;
		int height = (int)rect.height;
		Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
		texture.SetPixels(sprite.texture.GetPixels((int)rect.x, (int)rect.y, width, height));
		texture.filterMode = sprite.texture.filterMode;
		texture.Apply();
		return texture;
	}

	public static void fillTextureWithColor(Texture2D texture, Color color)
	{
		for (int y = 0; y < texture.height; y++) {
			for (int x = 0; x < texture.width; x++) {
				texture.SetPixel(x, y, color);
			}
		}
		texture.Apply();
	}

	/// <summary>
	/// The prefab (not an instance of it) from Resources/Prefabs; null when missing, with a
	/// warning unless bLogWarning is off.
	/// </summary>
	public static GameObject getPrefab(string name, bool bLogWarning = true)
	{
		GameObject prefab = Resources.Load(PREFAB_DIR + name, typeof(GameObject)) as GameObject;
		if (prefab == null && bLogWarning) {
			logWarning("cannot find the prefab: " + name);
		}
		return prefab;
	}

	/// <summary>
	/// A new object showing the sprite with a SpriteRenderer.
	/// </summary>
	public static GameObject createSpriteGameObject(Sprite sprite)
	{
		GameObject go = new GameObject((sprite != null) ? sprite.name : "Sprite");
		SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
		sr.sprite = sprite;
		return go;
	}

	public static GameObject createSpriteGameObject(string spriteName, string sheetName = null)
	{
		GameObject go = createSpriteGameObject(getSpriteFromSheet(spriteName, sheetName));
		go.name = spriteName;
		return go;
	}

	/// <summary>
	/// A new UI object showing the sprite with an Image, sized to the sprite.
	/// </summary>
	public static GameObject createImageGameObject(Sprite sprite)
	{
		GameObject go = createUIGameObject((sprite != null) ? sprite.name : "Image");
		Image img = go.AddComponent<Image>();
		img.sprite = sprite;
		if (sprite != null) {
			go.GetComponent<RectTransform>().sizeDelta = sprite.rect.size;
		}
		return go;
	}

	public static GameObject createImageGameObject(string spriteName, string sheetName = null)
	{
		GameObject go = createImageGameObject(getSpriteFromSheet(spriteName, sheetName));
		go.name = spriteName;
		return go;
	}

	/// <summary>
	/// A row "[icon] text" of the given height: the square icon at the left, the text after it.
	/// The row is as wide as both; its pivot is the left-top corner.
	/// </summary>
	public static GameObject createImageTextPanel(string name, float height, Sprite sprite, string text)
	{
		GameObject panel = createUIGameObject(name);
		RectTransform panelRt = panel.GetComponent<RectTransform>();
		setLeftTopPivot(panelRt);

		GameObject iconObj = createImageGameObject(sprite);
		iconObj.name = "Icon";
		iconObj.transform.SetParent(panel.transform);
		RectTransform iconRt = iconObj.GetComponent<RectTransform>();
		setLeftTopPivot(iconRt);
		iconRt.sizeDelta = new Vector2(height, height);
		iconRt.localPosition = Vector3.zero;
		iconRt.localScale = Vector3.one;

		int fontSize = Mathf.RoundToInt(height * 0.8f);
		GameObject textObj = createUITextObject(text, MyColor.textColor, fontSize);
		textObj.name = "Text";
		textObj.transform.SetParent(panel.transform);
		Text textComp = textObj.GetComponent<Text>();
		textComp.alignment = TextAnchor.MiddleLeft;
		RectTransform textRt = textObj.GetComponent<RectTransform>();
		float textWidth = textComp.preferredWidth;
		textRt.sizeDelta = new Vector2(textWidth, height);
		textRt.localPosition = new Vector3(height + 5f, 0f, 0f);
		textRt.localScale = Vector3.one;

		panelRt.sizeDelta = new Vector2(height + 5f + textWidth, height);
		return panel;
	}

	/// <summary>
	/// A UI text centred in its box, for messages.
	/// </summary>
	public static GameObject createTextGameObject(string text, Color color, int fontSize)
	{
		GameObject go = createUIText(text, color, fontSize);
		go.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		return go;
	}

	/// <summary>
	/// A UI label whose text starts at the left-top corner of its box.
	/// </summary>
	public static GameObject createUITextObject(string text, Color color, int fontSize)
	{
		GameObject go = createUIText(text, color, fontSize);
		go.GetComponent<Text>().alignment = TextAnchor.UpperLeft;
		return go;
	}

	/// <summary>
	/// A text shown in the world (not on a canvas), at localPos once parented.
	/// </summary>
	public static GameObject createTextMeshGameObject(string text, Vector2 localPos, Color color, int fontSize)
	{
		GameObject go = new GameObject("Text");
		go.AddComponent<MeshRenderer>();
		TextMesh tm = go.AddComponent<TextMesh>();
		tm.text = text;
		tm.color = color;
		tm.fontSize = fontSize;
		tm.font = getCurrentFont();
		go.transform.localPosition = localPos;
		return go;
	}

	public static GameObject createUIPanel(Color color)
	{
		GameObject go = createUIGameObject("Panel");
		Image img = go.AddComponent<Image>();
		img.color = color;
		return go;
	}

	/// <summary>
	/// An instance of the effect prefab under parent, at the world position pos.
	/// </summary>
	public static GameObject createParticleEffectGameObject(string prefabName, Vector2 pos, Transform parent)
	{
		GameObject prefab = getPrefab(prefabName);
		if (prefab == null) {
			return null;
		}
		GameObject go = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		go.name = prefabName;
		go.transform.SetParent(parent);
		go.transform.position = pos;
		return go;
	}

	/// <summary>
	/// A small red mark at the world position, to see a position while testing. Removed by
	/// clearAllTempObjects.
	/// </summary>
	public static void createCheckPoint(Vector2 pos)
	{
		GameObject go = createSpriteGameObject("white_block");
		go.name = "Check Point";
		go.AddComponent<TempObject>();
		go.transform.position = pos;
		go.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
		setColor(go, Color.red);
		setSortingOrder(go, Const.SORTING_ORDER_TOPMOST);
		tempObjects.Add(go);
	}

	public static void clearAllTempObjects()
	{
		foreach (GameObject go in tempObjects) {
			if (go != null) {
				UnityEngine.Object.Destroy(go);
			}
		}
		tempObjects.Clear();
	}

	private static GameObject createUIGameObject(string name)
	{
		return new GameObject(name, typeof(RectTransform));
	}

	private static GameObject createUIText(string text, Color color, int fontSize)
	{
		GameObject go = createUIGameObject("Text");
		Text textComp = go.AddComponent<Text>();
		textComp.text = text;
		textComp.color = color;
		textComp.fontSize = fontSize;
		textComp.font = getCurrentFont();
		return go;
	}

	private static void setLeftTopPivot(RectTransform rt)
	{
		rt.anchorMin = new Vector2(0f, 1f);
		rt.anchorMax = new Vector2(0f, 1f);
		rt.pivot = new Vector2(0f, 1f);
	}

	private static Font getCurrentFont()
	{
		return GameManager.isAsiaLanguage() ? getFontAsia() : getFontDefault();
	}

	#endregion

	#region texts, images and colours

	/// <summary>
	/// Sets the text of the object's Text or TextMesh.
	/// </summary>
	public static void changeText(GameObject go, string text)
	{
		if (go == null) {
			logWarning("cannot change the text of a null object: " + text);
			return;
		}
		Text textComp = go.GetComponent<Text>();
		if (textComp != null) {
			textComp.text = text;
			return;
		}
		TextMesh tm = go.GetComponent<TextMesh>();
		if (tm != null) {
			tm.text = text;
			return;
		}
		logWarning("there is no text on " + go.name);
	}

	public static void changeText(Component comp, string text)
	{
		changeText((comp != null) ? comp.gameObject : null, text);
	}

	/// <summary>
	/// Sets the text of the button's "Text" child.
	/// </summary>
	public static void changeButtonText(GameObject btn, string text)
	{
		Transform textTr = btn.transform.Find("Text");
		changeText((textTr != null) ? textTr.gameObject : btn, text);
	}

	public static void changeImage(GameObject go, Sprite sprite)
	{
		Image img = go.GetComponent<Image>();
		if (img != null) {
			img.sprite = sprite;
		} else {
			logWarning("there is no image on " + go.name);
		}
	}

	public static void changeImage(Component comp, Sprite sprite)
	{
		changeImage(comp.gameObject, sprite);
	}

	public static void changeSprite(GameObject go, Sprite sprite)
	{
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr != null) {
			sr.sprite = sprite;
		} else {
			logWarning("there is no sprite renderer on " + go.name);
		}
	}

	public static void changeSprite(Component comp, Sprite sprite)
	{
		changeSprite(comp.gameObject, sprite);
	}

	/// <summary>
	/// Gives the object's Animator the controller of that name from the animation controllers.
	/// </summary>
	public static void changeAnimator(GameObject go, string controllerName)
	{
		Animator animator = go.GetComponent<Animator>();
		if (animator == null) {
			animator = go.AddComponent<Animator>();
		}
		RuntimeAnimatorController controller = Resources.Load(ANIM_CONTROLLER_DIR + controllerName, typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
		if (controller == null) {
			logWarning("cannot find the animator controller: " + controllerName);
			return;
		}
		animator.runtimeAnimatorController = controller;
	}

	/// <summary>
	/// Draws the object's sprite or image with the named material; null brings back the default
	/// material.
	/// </summary>
	public static void changeMaterial(GameObject go, string materialName)
	{
		Material material = (materialName != null) ? loadMaterial(materialName) : null;
		setMaterial(go, material, true, true);
	}

	/// <summary>
	/// The default material again on the object's UI image or text.
	/// </summary>
	public static void resetMaterial(GameObject go)
	{
		setMaterial(go, null, true, false);
	}

	/// <summary>
	/// The default material again on the object's sprite.
	/// </summary>
	public static void resetSpriteMaterial(GameObject go)
	{
		setMaterial(go, null, false, true);
	}

	public static void grayscale(GameObject go)
	{
		setMaterial(go, loadMaterial(GRAYSCALE_MATERIAL_NAME), true, true);
	}

	public static void grayscale(Component comp)
	{
		grayscale(comp.gameObject);
	}

	/// <summary>
	/// Draws the shape of the picture in one flat colour (a silhouette).
	/// </summary>
	public static void fillColor(GameObject go)
	{
		setMaterial(go, loadMaterial(FILL_COLOR_MATERIAL_NAME), true, true);
	}

	/// <summary>
	/// Mixes the colour into the sprite through the colour-fx material, over its own colour.
	/// </summary>
	public static void setFxColorRGB(GameObject go, Color color)
	{
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr == null) {
			return;
		}
		Material material = loadMaterial(COLOR_FX_MATERIAL_NAME);
		if (material == null) {
			return;
		}
		// Reading material gives the renderer its own copy, so the colour is this sprite's alone.
		sr.sharedMaterial = material;
		sr.material.SetColor(FX_COLOR_PROPERTY, color);
	}

	public static void removeFxColorRGB(GameObject go)
	{
		resetSpriteMaterial(go);
	}

	private static Material loadMaterial(string materialName)
	{
		Material material = Resources.Load<Material>(MATERIAL_DIR + materialName);
		if (material == null) {
			logWarning("cannot find the material: " + materialName);
		}
		return material;
	}

	private static void setMaterial(GameObject go, Material material, bool bUI, bool bSprite)
	{
		if (bSprite) {
			SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
			if (sr != null) {
				sr.sharedMaterial = material;
			}
		}
		if (bUI) {
			Graphic graphic = go.GetComponent<Graphic>();
			if (graphic != null) {
				graphic.material = material;
			}
		}
	}

	private static Material getMaterial(GameObject go)
	{
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr != null) {
			return sr.material;
		}
		Graphic graphic = go.GetComponent<Graphic>();
		if (graphic != null) {
			return graphic.material;
		}
		return null;
	}

	/// <summary>
	/// Sets the colour of the object's sprite, UI image or text, or text mesh.
	/// </summary>
	public static void setColor(GameObject go, Color color)
	{
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr != null) {
			sr.color = color;
		}
		Graphic graphic = go.GetComponent<Graphic>();
		if (graphic != null) {
			graphic.color = color;
		}
		TextMesh tm = go.GetComponent<TextMesh>();
		if (tm != null) {
			tm.color = color;
		}
	}

	/// <summary>
	/// Changes the colour from one to the other over the duration.
	/// </summary>
	public static void fadeColor(GameObject go, Color fromColor, Color toColor, float duration)
	{
		getHost(go).StartCoroutine(processFadeColor(go, fromColor, toColor, duration));
	}

	private static IEnumerator processFadeColor(GameObject go, Color fromColor, Color toColor, float duration)
	{
		float elapsedTime = 0f;
		while (elapsedTime < duration) {
			if (go == null) {
				yield break;
			}
			setColor(go, Color.Lerp(fromColor, toColor, elapsedTime / duration));
			yield return null;
			elapsedTime += Time.deltaTime;
		}
		if (go != null) {
			setColor(go, toColor);
		}
	}

	/// <summary>
	/// Sets the opacity (0 transparent .. 1 opaque) of the object and everything under it,
	/// keeping their colours.
	/// </summary>
	public static void setOpacity(GameObject go, float alpha)
	{
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr != null) {
			Color c = sr.color;
			c.a = alpha;
			sr.color = c;
		}
		Graphic graphic = go.GetComponent<Graphic>();
		if (graphic != null) {
			Color c = graphic.color;
			c.a = alpha;
			graphic.color = c;
		}
		TextMesh tm = go.GetComponent<TextMesh>();
		if (tm != null) {
			Color c = tm.color;
			c.a = alpha;
			tm.color = c;
		}
		foreach (Transform child in go.transform) {
			setOpacity(child.gameObject, alpha);
		}
	}

	/// <summary>
	/// Hides and shows the object in turn, times times, interval seconds apart; it ends shown.
	/// </summary>
	public static void blink(GameObject go, int times, float interval)
	{
		getHost().StartCoroutine(processBlink(go, times, interval));
	}

	private static IEnumerator processBlink(GameObject go, int times, float interval)
	{
		for (int i = 0; i < times; i++) {
			if (go == null) {
				yield break;
			}
			setOpacity(go, 0f);
			yield return new WaitForSeconds(interval / 2f);
			if (go == null) {
				yield break;
			}
			setOpacity(go, 1f);
			yield return new WaitForSeconds(interval / 2f);
		}
	}

	/// <summary>
	/// Blinks times times while fading out over the duration; destroys the object at the end when
	/// bDestroy.
	/// </summary>
	public static void blinkFadeOut(GameObject go, float duration, int times, bool bDestroy)
	{
		getHost().StartCoroutine(processBlinkFadeOut(go, duration, times, bDestroy));
	}

	private static IEnumerator processBlinkFadeOut(GameObject go, float duration, int times, bool bDestroy)
	{
		float interval = (times > 0) ? duration / times : duration;
		float elapsedTime = 0f;
		while (elapsedTime < duration) {
			if (go == null) {
				yield break;
			}
			float alpha = 1f - elapsedTime / duration;
			// The first half of each interval is shown, the second half hidden.
			bool bShown = (elapsedTime % interval) < (interval / 2f);
			setOpacity(go, bShown ? alpha : 0f);
			yield return null;
			elapsedTime += Time.deltaTime;
		}
		if (go != null) {
			setOpacity(go, 0f);
			if (bDestroy) {
				UnityEngine.Object.Destroy(go);
			}
		}
	}

	/// <summary>
	/// A band of light sweeps over the picture through the shine material, once every duration
	/// seconds, moving each interval. It goes on until the object's material is changed (or its
	/// coroutines are stopped).
	/// </summary>
	public static void shineObject(GameObject go, float interval = 0.05f, float duration = 1f)
	{
		Material material = loadMaterial(SHINE_MATERIAL_NAME);
		if (material == null) {
			return;
		}
		setMaterial(go, material, true, true);
		getHost(go).StartCoroutine(processShine(go, getMaterial(go), interval, duration));
	}

	private static IEnumerator processShine(GameObject go, Material material, float interval, float duration)
	{
		while (go != null && material != null && getMaterial(go) == material) {
			for (float t = 0f; t <= duration; t += interval) {
				if (go == null || getMaterial(go) != material) {
					yield break;
				}
				material.SetFloat(SHINE_LOCATION_PROPERTY, t / duration);
				yield return new WaitForSeconds(interval);
			}
		}
	}

	/// <summary>
	/// A short pop of the label: it grows a little and comes back to its size.
	/// </summary>
	public static void animateText(GameObject go)
	{
		getHost(go).StartCoroutine(processAnimateText(go.transform, 0.3f, 1.3f));
	}

	private static IEnumerator processAnimateText(Transform tr, float duration, float maxScale)
	{
		Vector3 orgScale = Vector3.one;
		float elapsedTime = 0f;
		while (elapsedTime < duration) {
			if (tr == null) {
				yield break;
			}
			float p = elapsedTime / duration;
			// Up to maxScale at the middle, back to 1 at the end.
			float scale = 1f + (maxScale - 1f) * (1f - Mathf.Abs(p * 2f - 1f));
			tr.localScale = orgScale * scale;
			yield return null;
			elapsedTime += Time.deltaTime;
		}
		if (tr != null) {
			tr.localScale = orgScale;
		}
	}

	/// <summary>
	/// Stops the coroutines running on the object's behaviour (its shine, for one).
	/// </summary>
	public static void stopAllCoroutines(GameObject go)
	{
		MonoBehaviour mb = go.GetComponent<MonoBehaviour>();
		if (mb != null) {
			mb.StopAllCoroutines();
		}
	}

	public static void enableButton(GameObject go)
	{
		setButtonInteractable(go, true);
	}

	public static void disableButton(GameObject go)
	{
		setButtonInteractable(go, false);
	}

	private static void setButtonInteractable(GameObject go, bool bInteractable)
	{
		Button btn = go.GetComponent<Button>();
		if (btn != null) {
			btn.interactable = bInteractable;
		} else {
			logWarning("there is no button on " + go.name);
		}
	}

	#endregion

	#region sorting order

	/// <summary>
	/// Sets the sorting order of the object's renderer (sprite, text mesh, particles) or canvas.
	/// </summary>
	public static void setSortingOrder(GameObject go, int order)
	{
		Renderer renderer = go.GetComponent<Renderer>();
		if (renderer != null) {
			renderer.sortingOrder = order;
		}
		Canvas canvas = go.GetComponent<Canvas>();
		if (canvas != null) {
			canvas.sortingOrder = order;
		}
	}

	public static void setSortingOrder(Component comp, int order)
	{
		setSortingOrder(comp.gameObject, order);
	}

	/// <summary>
	/// The sorting order of the object's renderer or canvas; 0 when it has neither.
	/// </summary>
	public static int getSortingOrder(GameObject go)
	{
		Renderer renderer = go.GetComponent<Renderer>();
		if (renderer != null) {
			return renderer.sortingOrder;
		}
		Canvas canvas = go.GetComponent<Canvas>();
		if (canvas != null) {
			return canvas.sortingOrder;
		}
		return 0;
	}

	public static int getSortingOrder(Component comp)
	{
		return getSortingOrder(comp.gameObject);
	}

	#endregion

	#region hierarchy and sizes

	/// <summary>
	/// Destroys every child of the object (at the end of the frame, as Destroy does).
	/// </summary>
	public static void removeAllChildren(GameObject go)
	{
		removeAllChildren(go.transform);
	}

	public static void removeAllChildren(Component comp)
	{
		foreach (Transform child in comp.transform) {
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	public static void removeChild(GameObject parent, string name)
	{
		Transform child = parent.transform.Find(name);
		if (child != null) {
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	public static GameObject getChild(GameObject parent, string name)
	{
		Transform child = parent.transform.Find(name);
		return (child != null) ? child.gameObject : null;
	}

	/// <summary>
	/// The size of the object: its rect for UI objects, else the world size of its renderer, else
	/// of its collider.
	/// </summary>
	public static Vector2 getBoundarySize(GameObject go)
	{
		RectTransform rt = go.GetComponent<RectTransform>();
		if (rt != null) {
			return rt.rect.size;
		}
		Renderer renderer = go.GetComponent<Renderer>();
		if (renderer != null) {
			return renderer.bounds.size;
		}
		Collider2D collider = go.GetComponent<Collider2D>();
		if (collider != null) {
			return collider.bounds.size;
		}
		return Vector2.zero;
	}

	public static Vector2 getBoundarySize(Component comp)
	{
		return getBoundarySize(comp.gameObject);
	}

	/// <summary>
	/// The width the object's text needs to show in full; the rect width when it has no text.
	/// </summary>
	public static float getActualWidth(GameObject go)
	{
		Text text = go.GetComponent<Text>();
		if (text != null) {
			return text.preferredWidth;
		}
		return getBoundarySize(go).x;
	}

	/// <summary>
	/// The height the object's text needs to show in full; the rect height when it has no text.
	/// </summary>
	public static float getActualHeight(GameObject go)
	{
		Text text = go.GetComponent<Text>();
		if (text != null) {
			return text.preferredHeight;
		}
		return getBoundarySize(go).y;
	}

	/// <summary>
	/// The world size of the sprite as it is drawn (scale included).
	/// </summary>
	public static Vector2 getSpriteActualSize(GameObject go)
	{
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr != null) {
			return sr.bounds.size;
		}
		return Vector2.zero;
	}

	public static Vector2 getSpriteActualSize(Component comp)
	{
		return getSpriteActualSize(comp.gameObject);
	}

	/// <summary>
	/// The rect's left inset from its anchors.
	/// </summary>
	public static float getRTLeft(GameObject go)
	{
		return go.GetComponent<RectTransform>().offsetMin.x;
	}

	/// <summary>
	/// Sets the rect's left and right insets from its anchors.
	/// </summary>
	public static void setRTLeftRight(GameObject go, float left, float right)
	{
		RectTransform rt = go.GetComponent<RectTransform>();
		rt.offsetMin = new Vector2(left, rt.offsetMin.y);
		rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
	}

	/// <summary>
	/// Sets the rect's insets from its anchors: left, right, bottom and top.
	/// </summary>
	public static void setRTLeftRightBottomTop(GameObject go, float left, float right, float bottom, float top)
	{
		RectTransform rt = go.GetComponent<RectTransform>();
		rt.offsetMin = new Vector2(left, bottom);
		rt.offsetMax = new Vector2(-right, -top);
	}

	#endregion

	#region input and screen

	/// <summary>
	/// The UI object that was pressed last (the selected one).
	/// </summary>
	public static GameObject getSelectedGUI()
	{
		EventSystem es = EventSystem.current;
		return (es != null) ? es.currentSelectedGameObject : null;
	}

	/// <summary>
	/// True while the pointer is over a UI object, so a touch there is not a touch on the world.
	/// </summary>
	public static bool isClickingGUI()
	{
		EventSystem es = EventSystem.current;
		return es != null && es.IsPointerOverGameObject();
	}

	/// <summary>
	/// The pointer position in world coordinates.
	/// </summary>
	public static Vector3 getMousePos()
	{
		Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		pos.z = 0f;
		return pos;
	}

	public static Vector2 getScreenSize()
	{
		return new Vector2(Screen.width, Screen.height);
	}

	/// <summary>
	/// The size of the world that the main camera shows.
	/// </summary>
	public static Vector2 getWorldSize()
	{
		Vector3 min = Camera.main.ScreenToWorldPoint(Vector3.zero);
		Vector3 max = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0f));
		return new Vector2(max.x - min.x, max.y - min.y);
	}

	/// <summary>
	/// False for null and for destroyed objects.
	/// </summary>
	public static bool isObjValid(UnityEngine.Object obj)
	{
		return obj != null;
	}

	#endregion

	#region files

	/// <summary>
	/// The text of a text asset in Resources, e.g. "Data/monsters_data"; null when missing.
	/// </summary>
	public static string readResFile(string path)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null) {
			logWarning("cannot find the resource file: " + path);
			return null;
		}
		return asset.text;
	}

	public static string readFile(string path)
	{
		return File.ReadAllText(path);
	}

	public static void writeFile(string path, string content)
	{
		createParentDir(path);
		File.WriteAllText(path, content);
	}

	public static byte[] readBinaryFile(string path)
	{
		return File.ReadAllBytes(path);
	}

	public static void writeBinaryFile(string path, byte[] data)
	{
		createParentDir(path);
		File.WriteAllBytes(path, data);
	}

	public static void deleteFile(string path)
	{
		if (File.Exists(path)) {
			File.Delete(path);
		}
	}

	/// <summary>
	/// Deletes the folder with everything in it.
	/// </summary>
	public static void deleteDir(string path)
	{
		if (Directory.Exists(path)) {
			Directory.Delete(path, true);
		}
	}

	/// <summary>
	/// The size in bytes; 0 when the file does not exist.
	/// </summary>
	public static long getFileSize(string path)
	{
		FileInfo info = new FileInfo(path);
		return info.Exists ? info.Length : 0;
	}

	private static void createParentDir(string path)
	{
		string dir = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
			Directory.CreateDirectory(dir);
		}
	}

	#endregion

	#region geometry and areas

	public static float getDistance(Vector2 pos1, Vector2 pos2)
	{
		return Vector2.Distance(pos1, pos2);
	}

	/// <summary>
	/// The direction from one position to the other in degrees: 0 to the right, 90 up.
	/// </summary>
	public static float getAngle(Vector2 fromPos, Vector2 toPos)
	{
		return Mathf.Atan2(toPos.y - fromPos.y, toPos.x - fromPos.x) * Mathf.Rad2Deg;
	}

	public static float angle2Radian(float angle)
	{
		return angle * Mathf.Deg2Rad;
	}

	/// <summary>
	/// The sine of an angle in degrees.
	/// </summary>
	public static float Sin(float angle)
	{
		return Mathf.Sin(angle2Radian(angle));
	}

	/// <summary>
	/// The cosine of an angle in degrees.
	/// </summary>
	public static float Cos(float angle)
	{
		return Mathf.Cos(angle2Radian(angle));
	}

	/// <summary>
	/// The position distance away from pos in the direction angle (degrees, as getAngle).
	/// </summary>
	public static Vector2 getPosWithAngleFromPos(Vector2 pos, float angle, float distance)
	{
		return new Vector2(pos.x + distance * Cos(angle), pos.y + distance * Sin(angle));
	}

	/// <summary>
	/// The position at ratio of the way from pos1 to pos2 (0.5 is the middle).
	/// </summary>
	public static Vector2 getPosBetween2Pos(Vector2 pos1, Vector2 pos2, float ratio)
	{
		return pos1 + (pos2 - pos1) * ratio;
	}

	/// <summary>
	/// The position distance away from pos1 on the way to pos2.
	/// </summary>
	public static Vector2 getPosBetween2PosByDistance(Vector2 pos1, Vector2 pos2, float distance)
	{
		Vector2 dir = pos2 - pos1;
		if (dir.magnitude == 0f) {
			return pos1;
		}
		return pos1 + dir.normalized * distance;
	}

	/// <summary>
	/// Whether the world position is inside the area's collider: its circle for a round
	/// collider, else its box.
	/// </summary>
	public static bool isPosInsideArea(Vector2 pos, GameObject area)
	{
		Rect rect = getAreaRect(area);
		CircleCollider2D circle = area.GetComponent<CircleCollider2D>();
		if (circle != null) {
			Vector2 d = pos - rect.center;
			float rx = rect.width / 2f;
			float ry = rect.height / 2f;
			if (rx <= 0f || ry <= 0f) {
				return false;
			}
			return (d.x * d.x) / (rx * rx) + (d.y * d.y) / (ry * ry) <= 1f;
		}
		return rect.Contains(pos);
	}

	public static bool isCollidersIntersected(GameObject go1, GameObject go2)
	{
		return getAreaRect(go1).Overlaps(getAreaRect(go2));
	}

	/// <summary>
	/// The world centre of the object's collider.
	/// </summary>
	public static Vector2 getColliderPosition(GameObject go)
	{
		return getAreaRect(go).center;
	}

	public static Vector2 getColliderPosition(Component comp)
	{
		return getColliderPosition(comp.gameObject);
	}

	/// <summary>
	/// The world size of the object's collider.
	/// </summary>
	public static Vector2 getColliderSize(Component comp)
	{
		return getAreaRect(comp.gameObject).size;
	}

	/// <summary>
	/// The world box of the object's collider (also right for inactive areas); the renderer's
	/// box when it has no collider.
	/// </summary>
	private static Rect getAreaRect(GameObject go)
	{
		Bounds bounds;
		Collider2D collider = go.GetComponent<Collider2D>();
		Renderer renderer = go.GetComponent<Renderer>();
		if (collider != null) {
			bounds = collider.bounds;
		} else if (renderer != null) {
			bounds = renderer.bounds;
		} else {
			return new Rect((Vector2)go.transform.position, Vector2.zero);
		}
		return new Rect((Vector2)bounds.min, (Vector2)bounds.size);
	}

	#endregion

	#region platform and others

	public static bool isIOS()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer;
	}

	public static bool isAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	public static void openURL(string url)
	{
		Application.OpenURL(url);
	}

	public static List<K> getKeyList<K, V>(Dictionary<K, V> dic)
	{
		return new List<K>(dic.Keys);
	}

	#endregion
}
