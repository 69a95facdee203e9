using UnityEngine;

/// <summary>
/// Message box with one okay button. The message is shown as given (callers translate keys
/// first); an optional custom panel is shown under it in place of the plain text area.
/// </summary>
public class MyAlertDialog : MyDialog
{
	public GameObject btnOkay;
	public GameObject lblMessage;
	public GameObject custPanelArea;

	[HideInInspector]
	public Utils.MyCallback didOkayCB;

	protected override void Awake()
	{
		base.Awake ();

		// Every button of the box carries a "Text" label that show() relabels.
		foreach (Transform child in transform) {
			if (child.name.StartsWith ("btn") && child.Find ("Text") == null) {
				GameObject textObj = Utils.createTextGameObject (string.Empty, MyColor.textColor, 32);
				textObj.name = "Text";
				textObj.transform.SetParent (child, false);
			}
		}
	}

	/// <summary>
	/// Fills the message and the okay label (S_OKAY when null), puts the custom panel in place of
	/// the previous one, then opens the box.
	/// </summary>
	public bool show(string msg, string buttonOkayText = null, GameObject custPanel = null)
	{
		Utils.changeText (lblMessage, msg);

		Utils.removeAllChildren (custPanelArea.transform);
		if (custPanel != null) {
			custPanel.transform.SetParent (custPanelArea.transform, false);
			custPanel.transform.localPosition = Vector3.zero;
			custPanelArea.SetActive (true);
		} else {
			custPanelArea.SetActive (false);
		}

		Transform textTr = btnOkay.transform.Find ("Text");
		if (textTr != null) {
			if (buttonOkayText == null) buttonOkayText = Utils.getString ("S_OKAY");
			Utils.changeText (textTr, buttonOkayText);
		}

		return show (AnimationMode.Slide, true);
	}

	/// <summary>
	/// Okay button: the box hides before the callback runs, so a callback may open it again.
	/// </summary>
	public virtual void doOkay()
	{
		if (!isAbleToClickButton ())
			return;

		hide ();

		Utils.MyCallback cb = didOkayCB;
		didOkayCB = null;
		if (cb != null) {
			cb ();
		}
	}
}
