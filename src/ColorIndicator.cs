using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// The drawing board's custom colour swatch. It keeps the colour picked last; when the player
/// touches it, the colour its Image shows is picked and handed to onSetColorCB.
/// </summary>
public class ColorIndicator : MonoBehaviour, IPointerClickHandler
{
	public delegate void SetColorDelegate(Color color);

	public SetColorDelegate onSetColorCB;

	protected Color color = Color.white;

	protected virtual void Awake()
	{
		Image image = GetComponent<Image>();
		if (image != null) {
			color = image.color;
		}
	}

	public Color getColor()
	{
		return color;
	}

	public virtual void OnPointerClick(PointerEventData eventData)
	{
		Image image = GetComponent<Image>();
		if (image != null) {
			color = image.color;
		}
		if (onSetColorCB != null) {
			onSetColorCB(color);
		}
	}
}
