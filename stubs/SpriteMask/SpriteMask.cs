// Stand-in for the third-party SpriteMask component (global namespace; not UnityEngine.SpriteMask): masks child sprites to a rectangle.
using UnityEngine;

/// <summary>
/// A rectangular mask of the given size over its child sprites. Nothing is clipped here;
/// updateSprites records the size the children were last updated for.
/// </summary>
public class SpriteMask : MonoBehaviour
{
	public Vector2 size = new Vector2(1f, 1f);

	/// <summary>The size applied by the last updateSprites call.</summary>
	public Vector2 appliedSize { get; private set; }

	public void updateSprites()
	{
		appliedSize = size;
	}
}
