/*
 * A dialog with a single text field and an okay button. A successful show gives the field keyboard
 * focus, and doOkay passes the dialog to didOkayCB so the handler can read or clear the text
 * through the helpers here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MyInputDialog : MyDialog
{
	public GameObject btnOkay;
	public InputField inputer;

	public DidOkayDelagte didOkayCB;

	public override bool show(Vector2 fullScale, AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if (base.show (fullScale, mode, bPlaySoundEffect) == true) {
			// Selecting the field right after a successful base show lets the user type without
			// clicking it first.
			EventSystem.current.SetSelectedGameObject (inputer.gameObject, null);
			return true;
		}
		return false;
	}

	public virtual void doOkay()
	{
		// The base decides whether clicks are accepted right now, and a refused click does
		// nothing.
		if (isAbleToClickButton () == false)
			return;

		if (didOkayCB != null) {
			didOkayCB (this);
		}
	}

	public string getInputtedText()
	{
		if (inputer != null) {
			return inputer.text;
		}
		// This returns null, not an empty string, when no input field is assigned.
		return null;
	}

	public void clearInputtedText()
	{
		inputer.text = string.Empty;
	}

	public void setPlaceholderText(string text)
	{
		// The placeholder label is looked up by the child name "Placeholder" under the input
		// field.
		GameObject obj = inputer.transform.Find ("Placeholder").gameObject;
		if (obj != null) {
			Utils.changeText (obj, text);
		} else {
			Utils.logWarning ("cannot find placeholder game object.");
		}
	}


	#region Callback/Deletgate
	public delegate void DidOkayDelagte(MyInputDialog dlg);
	#endregion
}
