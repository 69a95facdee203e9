/*
 * Throws a short-lived stone effect sideways from a point, then fades it out and destroys it.
 */
using UnityEngine;
using DG.Tweening;

public class FlyingStone : MyObject
{
	public Vector2 fromPos = Vector2.zero;

	public static FlyingStone getInstance(Vector2 fromPos, bool bRight)
	{
		GameObject prefab = Utils.getPrefab("FlyingStone");
		if (prefab != null)
		{
			GameObject clone = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			MyScene currScene = Singleton<GameManager>.Instance.getCurrScene();
			clone.transform.SetParent(currScene.getEffectLayer());

			FlyingStone obj = clone.GetComponent<FlyingStone>();
			obj.fromPos = fromPos;
			obj.changeDirection(bRight);
			obj.move(fromPos, bRight);

			return obj;
		}
		Utils.log("cannot find prefab!");

		return null;
	}

	/// <summary>
	/// Stones moving right are rotated 180 degrees about y, which mirrors the sprite; stones moving
	/// left keep the identity rotation.
	/// </summary>
	protected void changeDirection(bool bRight)
	{
		if (bRight)
		{
			transform.rotation = Quaternion.Euler(0, 180, 0);
		}
		else
		{
			transform.rotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Jumps 3 units left or right with height 0.2 over 0.3 s at a linear ease, and returns that
	/// duration. On completion, onStopped fades the object out over 0.2 s and destroys it.
	/// </summary>
	public float move(Vector2 fromPos, bool bRight)
	{
		transform.position = fromPos;

		float moveLen = 3f;
		Vector2 toPos = fromPos +  (bRight ? new Vector2(moveLen ,0) : new Vector2(-moveLen ,0));
		float jumpHeight = 0.2f;
		float time = 0.3f;

		Sequence tw = transform.DOJump(toPos, jumpHeight, 0, time).SetEase(Ease.Linear).OnComplete(onStopped);

		SoundManager.play("jump");

		return time;
	}

	private void onStopped()
	{
		Fade.OutAndDestroy(gameObject, 0.2f);
	}
}
