using UnityEngine;

/// <summary>
/// Drop target that tints itself: highlightColor while something lies on it, normalColor
/// otherwise.
/// </summary>
public class Droppable : MonoBehaviour
{
	public Color normalColor = MyColor.transparent;
	public Color highlightColor = MyColor.green;

	public void changeColor()
	{
		Utils.setColor(gameObject, highlightColor);
	}

	public void restoreColor()
	{
		Utils.setColor(gameObject, normalColor);
	}
}
