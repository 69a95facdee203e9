/*
 * A UI InputField that calls an optional deselectCB after the base deselect handling. It also has
 * log helpers that forward to Utils.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyInputField : InputField
{
	public const float ANIM_DURATION_ZOOM = 0.15f;

	public delegate void OnDeselectDelagte(MyInputField inputer);
	public OnDeselectDelagte deselectCB;

	public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
	{
		base.OnDeselect (eventData);
		log ("deselected..."+ this);
		if (deselectCB != null) {
			deselectCB (this);
		}
	}

	public void log(string str)
	{
		Utils.log (str);
	}

	public void logWarning(string str)
	{
		Utils.logWarning (str);
	}

	public void logError(string str)
	{
		Utils.logError (str);
	}
}
