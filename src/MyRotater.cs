using UnityEngine;

/// <summary>
/// Turns its object around the z axis: speed is in turns per second (0 holds it still),
/// bClockwise picks the direction; stop and resume pause and restart the turning.
/// </summary>
public class MyRotater : MonoBehaviour
{
	public float speed = 1f;
	public bool bClockwise = true;

	private bool bRotating = true;

	public void resume()
	{
		bRotating = true;
	}

	public void stop()
	{
		bRotating = false;
	}

	void Update()
	{
		if (bRotating && speed != 0f) {
			float angle = 360f * speed * Time.deltaTime;
			// A positive angle around z turns counter-clockwise.
			if (bClockwise) {
				angle = -angle;
			}
			Vector3 euler = transform.localRotation.eulerAngles;
			euler.z += angle;
			transform.localRotation = Quaternion.Euler(euler);
		}
	}
}
