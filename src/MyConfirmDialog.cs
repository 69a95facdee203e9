/*
 * A yes/no dialog that reuses the base alert display and adds a cancel button. show lets the base
 * set the message, okay label and panel, then sets both button labels, using localized S_YES and
 * S_NO when no text is given. Each button hides the dialog and only then calls its optional
 * callback.
 */
using UnityEngine;

public class MyConfirmDialog : MyAlertDialog
{
	public GameObject btnCancel;
	public OnCancelDelegate onCancelCB;
	public OnOkayDelegate onOkayCB;


	public void show(string msg, string buttonOkayText = null, string buttonCancelText = null, GameObject custPanel = null)
	{
		// This must run first, because the label lines below overwrite the okay text that the base
		// call set.
		show (msg, buttonOkayText, custPanel);

		GameObject textObj = null;
		textObj = btnOkay.transform.Find ("Text").gameObject;
		if (textObj != null) {
			if (buttonOkayText == null) buttonOkayText = Utils.getString ("S_YES");
			Utils.changeText (textObj, buttonOkayText);
		}

		textObj = btnCancel.transform.Find ("Text").gameObject;
		if (textObj != null) {
			if (buttonCancelText == null) buttonCancelText = Utils.getString ("S_NO");
			Utils.changeText (textObj, buttonCancelText);
		}
	}

	public void doCancel()
	{
		hide ();

		if (onCancelCB != null) {
			onCancelCB ();
		}
	}

	///////////////////////////////////////
	// callback/delegate
	public override void doOkay()
	{
		// This overrides the base doOkay without calling it, so only onOkayCB runs after the hide.
		hide ();

		if (onOkayCB != null) {
			onOkayCB ();
		}
	}

	public delegate void OnCancelDelegate();
	public delegate void OnOkayDelegate();
}
