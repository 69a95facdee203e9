using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Fades a GameObject with its children (sprites, images, texts and text meshes) in or out over
/// a time. A new fade or Set on the same object replaces the fade still running on it. Fades run
/// on the game manager, so they also work on inactive objects.
/// </summary>
public static class Fade
{
	private static Dictionary<GameObject, IEnumerator> fadingRoutines = new Dictionary<GameObject, IEnumerator>();

	/// <summary>
	/// From the current opacity to fully opaque.
	/// </summary>
	public static void In(GameObject go, float duration)
	{
		startFade(go, 1f, duration, null, false);
	}

	/// <summary>
	/// From the current opacity to fully transparent; the callback runs once the fade has ended.
	/// </summary>
	public static void Out(GameObject go, float duration, Utils.MyCallback callback = null)
	{
		startFade(go, 0f, duration, callback, false);
	}

	/// <summary>
	/// Fades out, then destroys the object.
	/// </summary>
	public static void OutAndDestroy(GameObject go, float duration)
	{
		startFade(go, 0f, duration, null, true);
	}

	/// <summary>
	/// Sets the opacity at once, ending a fade still running on the object.
	/// </summary>
	public static void Set(GameObject go, float alpha)
	{
		if (go == null) {
			return;
		}
		stopFade(go);
		Utils.setOpacity(go, alpha);
	}

	private static void startFade(GameObject go, float toAlpha, float duration, Utils.MyCallback callback, bool bDestroy)
	{
		if (go == null) {
			return;
		}
		stopFade(go);
		IEnumerator routine = processFade(go, getOpacity(go), toAlpha, duration, callback, bDestroy);
		fadingRoutines[go] = routine;
		Singleton<GameManager>.Instance.StartCoroutine(routine);
	}

	private static void stopFade(GameObject go)
	{
		IEnumerator routine;
		if (fadingRoutines.TryGetValue(go, out routine)) {
			fadingRoutines.Remove(go);
			Singleton<GameManager>.Instance.StopCoroutine(routine);
		}
	}

	private static IEnumerator processFade(GameObject go, float fromAlpha, float toAlpha, float duration, Utils.MyCallback callback, bool bDestroy)
	{
		float elapsedTime = 0f;
		while (elapsedTime < duration) {
			if (go == null) {
				fadingRoutines.Remove(go);
				yield break;
			}
			Utils.setOpacity(go, Mathf.Lerp(fromAlpha, toAlpha, elapsedTime / duration));
			yield return null;
			elapsedTime += Time.deltaTime;
		}

		fadingRoutines.Remove(go);
		if (go == null) {
			yield break;
		}
		Utils.setOpacity(go, toAlpha);
		if (callback != null) {
			callback();
		}
		if (bDestroy) {
			Object.Destroy(go);
		}
	}

	/// <summary>
	/// The opacity of the first sprite, image, text or text mesh found on the object or under it;
	/// fully opaque when there is none.
	/// </summary>
	private static float getOpacity(GameObject go)
	{
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr != null) {
			return sr.color.a;
		}
		Image img = go.GetComponent<Image>();
		if (img != null) {
			return img.color.a;
		}
		Text text = go.GetComponent<Text>();
		if (text != null) {
			return text.color.a;
		}
		TextMesh tm = go.GetComponent<TextMesh>();
		if (tm != null) {
			return tm.color.a;
		}
		foreach (Transform child in go.transform) {
			if (hasGraphic(child.gameObject)) {
				return getOpacity(child.gameObject);
			}
		}
		return 1f;
	}

	private static bool hasGraphic(GameObject go)
	{
		if (go.GetComponent<SpriteRenderer>() != null || go.GetComponent<Image>() != null ||
			go.GetComponent<Text>() != null || go.GetComponent<TextMesh>() != null) {
			return true;
		}
		foreach (Transform child in go.transform) {
			if (hasGraphic(child.gameObject)) {
				return true;
			}
		}
		return false;
	}
}
