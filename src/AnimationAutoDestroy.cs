/*
 * Destroys the object after its Animator's current layer-0 state length plus delay.
 */
using UnityEngine;

public class AnimationAutoDestroy : MonoBehaviour {
	public float delay = 0;

	// Use this for initialization
	void Start () {
		Destroy(gameObject, gameObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length + delay);
	}
}
