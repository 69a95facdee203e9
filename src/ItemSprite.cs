using UnityEngine;
using System.Collections;

/// <summary>
/// The picture of an item: held by a creature (master), shown on a rack, or in a dialog. Its
/// offset places it in the holder's hand; epic items shine.
/// </summary>
public class ItemSprite : MonoBehaviour
{
	public const float SHINE_INTERVAL = 3f;

	public Item dataobj;
	public MonsterSprite master;

	protected float offsetX;
	protected float offsetY;

	private IEnumerator shineCoroutine;

	public Vector2 getOffset()
	{
		return new Vector2(offsetX, offsetY);
	}

	public void setOffset(float x, float y)
	{
		offsetX = x;
		offsetY = y;
	}

	/// <summary>
	/// The offsets are for a holder facing left; facing right mirrors the item around the
	/// holder.
	/// </summary>
	public void flipHorizontalAsRight()
	{
		Vector3 scale = transform.localScale;
		scale.x = -Mathf.Abs(scale.x);
		transform.localScale = scale;

		Vector3 pos = transform.localPosition;
		pos.x = -pos.x;
		transform.localPosition = pos;
	}

	/// <summary>
	/// Shines the item every SHINE_INTERVAL seconds for as long as it exists.
	/// </summary>
	public void shining()
	{
		if (shineCoroutine == null)
		{
			shineCoroutine = processShining();
			StartCoroutine(shineCoroutine);
		}
	}

	private IEnumerator processShining()
	{
		while (true)
		{
			Utils.shineObject(gameObject, 0.1f, 1f);
			yield return new WaitForSeconds(SHINE_INTERVAL);
		}
	}
}
