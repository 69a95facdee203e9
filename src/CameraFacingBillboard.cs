using UnityEngine;

/// <summary>
/// Turns its object each frame toward the main camera: by default its forward axis points back
/// at the camera; reverseFace makes it point the way the camera looks, which keeps text meshes
/// readable rather than mirrored.
/// </summary>
public class CameraFacingBillboard : MonoBehaviour
{
	public bool reverseFace = false;

	void LateUpdate()
	{
		Camera cam = Camera.main;
		if (cam != null) {
			Quaternion rot = cam.transform.rotation;
			if (!reverseFace) {
				rot = rot * Quaternion.Euler(0f, 180f, 0f);
			}
			transform.rotation = rot;
		}
	}
}
