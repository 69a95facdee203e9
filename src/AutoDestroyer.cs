using UnityEngine;

public class AutoDestroyer : MonoBehaviour {
	public float delay = 3;

	// Use this for initialization
	void Start () {
		// Destroys the object delay seconds after Start, three by default.
		Destroy(gameObject, delay);
	}
}
