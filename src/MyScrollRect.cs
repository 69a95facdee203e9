using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// A scroll view that can scroll its content by itself: it rests at the top for the given delay,
/// scrolls down to the bottom, rests there for the same delay, jumps back to the top and repeats
/// until stopAutoScrolling.
/// </summary>
public class MyScrollRect : ScrollRect
{
	/// <summary>
	/// Content units scrolled per second.
	/// </summary>
	private const float AUTO_SCROLL_SPEED = 20f;

	private IEnumerator autoScrollRoutine;

	public void startAutoScrolling(float delay)
	{
		stopAutoScrolling();
		verticalNormalizedPosition = 1f;
		if (gameObject.activeInHierarchy) {
			autoScrollRoutine = processAutoScrolling(delay);
			StartCoroutine(autoScrollRoutine);
		}
	}

	public void stopAutoScrolling()
	{
		if (autoScrollRoutine != null) {
			StopCoroutine(autoScrollRoutine);
			autoScrollRoutine = null;
		}
	}

	private IEnumerator processAutoScrolling(float delay)
	{
		while (true) {
			verticalNormalizedPosition = 1f;
			yield return new WaitForSeconds(delay);

			float scrollHeight = getScrollableHeight();
			if (scrollHeight > 0f) {
				float pos = 1f;
				while (pos > 0f) {
					pos -= (AUTO_SCROLL_SPEED * Time.deltaTime) / scrollHeight;
					verticalNormalizedPosition = Mathf.Clamp01(pos);
					yield return null;
				}
			}
			yield return new WaitForSeconds(delay);
		}
	}

	/// <summary>
	/// How far the content reaches below the visible area; nothing to scroll when it fits.
	/// </summary>
	private float getScrollableHeight()
	{
		if (content == null) {
			return 0f;
		}
		RectTransform view = (viewport != null) ? viewport : (transform as RectTransform);
		float viewHeight = (view != null) ? view.rect.height : 0f;
		return content.rect.height - viewHeight;
	}
}
