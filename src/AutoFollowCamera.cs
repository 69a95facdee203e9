/*
 * Each frame places this object at the named camera's x and y plus offset, keeping its own z; the
 * camera is looked up only in Awake.
 */
using UnityEngine;

public class AutoFollowCamera : MonoBehaviour {
	private GameObject cameraObj;
	public string cameraName = "MainCamera";
	public Vector2 offset = Vector2.zero;	//based on camera position

	void Awake() {
		cameraObj = GameObject.Find (cameraName);
	}

	void Update () {
		if (cameraObj != null) {
			Vector3 pos = transform.position;
			pos.x = cameraObj.transform.position.x + offset.x;
			pos.y = cameraObj.transform.position.y + offset.y;
			transform.position = pos;
		}
	}
}
