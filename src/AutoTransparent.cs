/*
 * On start, makes the object fully transparent through Utils.setOpacity if it has a SpriteRenderer
 * or UI Image, and only logs otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoTransparent : MonoBehaviour {
	// Use this for initialization
	void Start () {
		SpriteRenderer renderer = GetComponent<SpriteRenderer> ();
		if (renderer != null) {
			Utils.setOpacity(gameObject, 0f);
		}
		else {
			Image image = GetComponent<Image> ();
			if (image != null) {
				Utils.setOpacity(gameObject, 0f);
			}
			else {
				Utils.log("cannot find sprite or image component...");
			}
		}
	}
}
