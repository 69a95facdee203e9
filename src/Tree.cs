/*
 * Draws a resource tree as a body sprite over a root sprite, with a brief shake, a hidden state
 * and a fade-out.
 */
using UnityEngine;
using System.Collections;

public class Tree : ResourceObject
{
	public const int TOTAL_TYPE = 2;
	public GameObject body;

	public GameObject root;

	public float width;
	public float height;

	public void shake() {
		StartCoroutine (processShakeAnimation ());
	}

	private IEnumerator processShakeAnimation() {
		// Tilts 1 degree and nudges 0.03 left for 0.1 s, then sets rotation back to zero and
		// undoes the nudge.
		float angle = 1;
		body.transform.rotation = Quaternion.Euler (0, 0, angle);
		Vector3 pos = body.transform.localPosition;
		pos.x -= 0.03f;
		body.transform.localPosition = pos;
		yield return new WaitForSeconds(0.1f);
		angle = 0;
		body.transform.rotation = Quaternion.Euler (0, 0, angle);
		pos.x += 0.03f;
		body.transform.localPosition = pos;
	}

	public override void changeToEmptySprite ()
	{
		// Only the body is hidden; the root stays visible.
		body.SetActive (false);
	}

	public override Vector2 getSize ()
	{
		return new Vector2 (width, height);
	}
		
	public override int getSortingOrder ()
	{
		// Read from the root, which setSortingOrder puts one below the body.
		return Utils.getSortingOrder (root);
	}

	public override void setSortingOrder (int z)
	{
		Utils.setSortingOrder (body, z);
		Utils.setSortingOrder (root, z - 1);
	}

	public override void fadeOut ()
	{
		Fade.OutAndDestroy (body, 0.5f);
		Fade.OutAndDestroy (root, 0.5f);
	}

}
