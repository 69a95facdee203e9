using UnityEngine;

/// <summary>
/// Keeps targetCamera centred on this object: each frame the camera takes this object's x and y
/// and keeps its own z.
/// </summary>
public class MyCameraFollower : MonoBehaviour
{
	public GameObject targetCamera;

	void LateUpdate()
	{
		if (targetCamera != null) {
			Vector3 camPos = targetCamera.transform.position;
			camPos.x = transform.position.x;
			camPos.y = transform.position.y;
			targetCamera.transform.position = camPos;
		}
	}
}
