using UnityEngine;

/// <summary>
/// Size and position helpers for UI rects, callable on a RectTransform, on any component of a UI
/// object (its Transform, a dialog...) or on the GameObject itself. Sizes are the rect's size;
/// setting a size keeps the pivot where it is, whatever the anchors.
/// </summary>
public static class RectTransformExtensions
{
	#region RectTransform

	public static Vector2 GetSize(this RectTransform trans)
	{
		return trans.rect.size;
	}

	public static void GetSize(this RectTransform trans, out float width, out float height)
	{
		Vector2 size = trans.GetSize();
		width = size.x;
		height = size.y;
	}

	public static void SetSize(this RectTransform trans, Vector2 newSize)
	{
		Vector2 oldSize = trans.rect.size;
		Vector2 deltaSize = newSize - oldSize;
		trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
		trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
	}

	public static void SetSize(this RectTransform trans, float width, float height)
	{
		trans.SetSize(new Vector2(width, height));
	}

	/// <summary>
	/// Places the rect so that its left-top corner is at pos in the parent's local space.
	/// </summary>
	public static void SetLeftTopPosition(this RectTransform trans, Vector2 pos)
	{
		Rect rect = trans.rect;
		trans.localPosition = new Vector3(pos.x + trans.pivot.x * rect.width, pos.y - (1f - trans.pivot.y) * rect.height, trans.localPosition.z);
	}

	#endregion

	#region any component or GameObject of a UI object

	public static Vector2 GetSize(this Component comp)
	{
		return getRectTransform(comp).GetSize();
	}

	public static Vector2 GetSize(this GameObject go)
	{
		return getRectTransform(go).GetSize();
	}

	public static void SetSize(this Component comp, Vector2 size)
	{
		getRectTransform(comp).SetSize(size);
	}

	public static void SetSize(this GameObject go, Vector2 size)
	{
		getRectTransform(go).SetSize(size);
	}

	public static float GetWidth(this Component comp)
	{
		return comp.GetSize().x;
	}

	public static float GetWidth(this GameObject go)
	{
		return go.GetSize().x;
	}

	public static float GetHeight(this Component comp)
	{
		return comp.GetSize().y;
	}

	public static float GetHeight(this GameObject go)
	{
		return go.GetSize().y;
	}

	public static void SetWidth(this Component comp, float width)
	{
		comp.SetSize(new Vector2(width, comp.GetSize().y));
	}

	public static void SetWidth(this GameObject go, float width)
	{
		go.SetSize(new Vector2(width, go.GetSize().y));
	}

	public static void SetHeight(this Component comp, float height)
	{
		comp.SetSize(new Vector2(comp.GetSize().x, height));
	}

	public static void SetHeight(this GameObject go, float height)
	{
		go.SetSize(new Vector2(go.GetSize().x, height));
	}

	private static RectTransform getRectTransform(Component comp)
	{
		RectTransform rt = comp as RectTransform;
		if (rt == null) {
			rt = comp.GetComponent<RectTransform>();
		}
		return rt;
	}

	private static RectTransform getRectTransform(GameObject go)
	{
		return go.GetComponent<RectTransform>();
	}

	#endregion
}
