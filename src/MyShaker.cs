using UnityEngine;

/// <summary>
/// Shakes its object back and forth around the position it had when shaking began, along the
/// chosen direction: distance is the largest offset, speed how fast it swings.
/// </summary>
public class MyShaker : MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public Direction direction = Direction.Horizontal;
	public float speed = 10f;
	public float distance = 0.1f;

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
		float offset = Mathf.Sin(elapsedTime * speed) * distance;
		Vector3 pos = orgPos;
		if (direction == Direction.Vertical) {
			pos.y += offset;
		} else {
			pos.x += offset;
		}
		transform.localPosition = pos;
	}
}
