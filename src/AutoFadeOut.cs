/*
 * Waits delay seconds, fades the object over duration seconds, then destroys it.
 */
using UnityEngine;

public class AutoFadeOut : MonoBehaviour {
	public float delay = 3;
	public float duration = 1;	// in seconds
	void Start () {
		Utils.delayProcess (delay, ()=> {
			Fade.Out(gameObject, duration, ()=> {
				Destroy(gameObject);
			});
		});
	}
}
