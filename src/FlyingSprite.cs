using UnityEngine;

/// <summary>
/// A sprite shown for a moment: it rises by distance while it fades out over duration seconds,
/// then removes its object.
/// </summary>
public class FlyingSprite : MonoBehaviour
{
	public float duration = 1f;
	public float distance = 1f;

	private Vector3 orgPos;
	private float elapsedTime;

	void Start()
	{
		orgPos = transform.localPosition;
		elapsedTime = 0f;
	}

	void Update()
	{
		elapsedTime += Time.deltaTime;
		float p = (duration > 0f) ? Mathf.Clamp01(elapsedTime / duration) : 1f;
		Vector3 pos = orgPos;
		pos.y += distance * p;
		transform.localPosition = pos;
		Utils.setOpacity(gameObject, 1f - p);
		if (p >= 1f) {
			Destroy(gameObject);
		}
	}
}
