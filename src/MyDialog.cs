using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// Base of every dialog: hidden until show(), slides in and out, tells its scene before and after
/// it hides, and can lock its buttons while a tutorial step runs.
/// </summary>
public class MyDialog : MonoBehaviour {

	public enum AnimationMode {
		Unknow = 0,
		Slide = 1,
		Immediately = 2,
	}

	public const float ANIM_DURATION_SLIDE = 0.25f;
	public const float ANIM_DURATION_ZOOM = 0.15f;
	/// <summary>
	/// How far below its place the dialog starts its slide in (and ends its slide out).
	/// </summary>
	private const float SLIDE_DISTANCE = 100f;

	/// <summary>
	/// The scene owning the dialog, set by MyScene.setupDialog or by the scene passed to show.
	/// </summary>
	[HideInInspector]
	public MyScene scene;

	public GameObject lblTitle;
	public GameObject btnClose;
	public GameObject icon;
	public GameObject content;
	public GameObject displayPanel;
	public GameObject templateBlock;
	public Vector2 gridCellSize = new Vector2(100f, 100f);

	[HideInInspector]
	public DialogDelegate willHideCB;
	[HideInInspector]
	public DialogDelegate didHideCB;

	private bool bVisible = false;
	private bool bGUIEnabled = true;
	private bool bAnimating = false;
	private bool bShowingAnim = false;
	private bool bHiding = false;
	private AnimationMode shownMode = AnimationMode.Slide;
	private Vector3 restLocalPos = Vector3.zero;
	private Vector3 animFromPos = Vector3.zero;
	private Vector3 animToPos = Vector3.zero;
	private float animStartTime = 0f;
	private IEnumerator slideCoroutine = null;

	protected virtual void Awake() {
		// The scene it belongs to, for dialogs that read it before the scene's setupDialog runs.
		if (scene == null) {
			scene = GetComponentInParent<MyScene>();
		}
		restLocalPos = transform.localPosition;
		// A dialog stays hidden until show() is called.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// A dialog switched on only to get set up (not through show) goes back to hidden.
	/// </summary>
	protected virtual void Start() {
		initText();
		if (!bVisible) {
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Moves the dialog along a running slide; the slide's end itself is kept by a coroutine.
	/// </summary>
	protected virtual void Update() {
		if (bAnimating) {
			float percent = Mathf.Clamp01((Time.time - animStartTime) / ANIM_DURATION_SLIDE);
			transform.localPosition = Vector3.Lerp(animFromPos, animToPos, percent);
		}
	}

	/// <summary>
	/// Puts the localized texts in place; subclasses fill their own labels.
	/// </summary>
	protected virtual void initText() {
		if (btnClose != null) {
			Transform textTr = btnClose.transform.Find("Text");
			if (textTr != null) {
				Utils.changeText(textTr, Utils.getString("S_CLOSE"));
			}
		}
	}

	/// <summary>
	/// Writes the texts again in the current language (after a language change).
	/// </summary>
	public void resetText() {
		initText();
	}

	public virtual bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		return show((Vector2)transform.localScale, mode, bPlaySoundEffect);
	}

	/// <summary>
	/// Returns false while the dialog is still sliding in from an earlier show. A show during the
	/// hide animation cancels the hide.
	/// </summary>
	public virtual bool show(Vector2 fullScale, AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		// A slide cut off by switching the dialog off does not block the next show.
		if (bAnimating && bShowingAnim && gameObject.activeInHierarchy) {
			return false;
		}

		if (scene == null && Singleton<GameManager>.Instance != null) {
			scene = Singleton<GameManager>.Instance.getCurrScene();
		}

		// The dialog slides to where it stands now, unless a slide is moving it.
		if (!bAnimating || !gameObject.activeInHierarchy) {
			restLocalPos = transform.localPosition;
		}
		stopAnimation();
		bHiding = false;
		bVisible = true;
		shownMode = (mode == AnimationMode.Unknow) ? AnimationMode.Slide : mode;

		gameObject.SetActive(true);
		transform.localScale = new Vector3(fullScale.x, fullScale.y, 1f);

		if (bPlaySoundEffect) {
			SoundManager.play("popup_dialog");
		}

		if (shownMode == AnimationMode.Slide && gameObject.activeInHierarchy) {
			bShowingAnim = true;
			startSlide(restLocalPos + new Vector3(0f, -SLIDE_DISTANCE, 0f), restLocalPos);
		} else {
			transform.localPosition = restLocalPos;
		}
		return true;
	}

	/// <summary>
	/// Unknow hides the way the dialog was shown. The scene hears dialogWillHide at once and
	/// dialogDidHide once the dialog is gone. Returns false when it is not showing.
	/// </summary>
	public virtual bool hide(AnimationMode mode = AnimationMode.Unknow, bool bPlaySoundEffect = true) {
		if (!isVisible()) {
			return false;
		}

		bHiding = true;
		bVisible = false;
		if (willHideCB != null) {
			willHideCB(this);
		}

		if (bPlaySoundEffect) {
			SoundManager.play("beep");
		}

		AnimationMode actualMode = (mode == AnimationMode.Unknow) ? shownMode : mode;
		stopAnimation();
		if (actualMode == AnimationMode.Slide && gameObject.activeInHierarchy) {
			bShowingAnim = false;
			startSlide(transform.localPosition, restLocalPos + new Vector3(0f, -SLIDE_DISTANCE, 0f));
		} else {
			finishHiding();
		}
		return true;
	}

	private void startSlide(Vector3 fromPos, Vector3 toPos) {
		animFromPos = fromPos;
		animToPos = toPos;
		animStartTime = Time.time;
		transform.localPosition = fromPos;
		bAnimating = true;
		slideCoroutine = endSlideAfter(ANIM_DURATION_SLIDE);
		StartCoroutine(slideCoroutine);
	}

	/// <summary>
	/// Ends the slide at its target; a slide out then hides the dialog.
	/// </summary>
	IEnumerator endSlideAfter(float duration) {
		yield return new WaitForSeconds(duration);
		slideCoroutine = null;
		transform.localPosition = animToPos;
		bAnimating = false;
		bShowingAnim = false;
		if (bHiding) {
			finishHiding();
		}
	}

	private void stopAnimation() {
		if (slideCoroutine != null) {
			StopCoroutine(slideCoroutine);
			slideCoroutine = null;
		}
		bAnimating = false;
		bShowingAnim = false;
	}

	private void finishHiding() {
		transform.localPosition = restLocalPos;
		gameObject.SetActive(false);
		bHiding = false;
		if (didHideCB != null) {
			didHideCB(this);
		}
	}

	public bool isVisible() {
		return bVisible && gameObject.activeSelf;
	}

	public void enableGUI() {
		bGUIEnabled = true;
	}

	public void disableGUI() {
		bGUIEnabled = false;
	}

	/// <summary>
	/// Buttons answer only while the dialog is showing, not animating and not locked by disableGUI.
	/// </summary>
	public bool isAbleToClickButton() {
		return isVisible() && bGUIEnabled && !bAnimating;
	}

	/// <summary>
	/// The close button: refused with the scene's message while the buttons are locked.
	/// </summary>
	public virtual void doClose() {
		if (!bGUIEnabled) {
			if (scene != null) {
				scene.showDisableUIMsg();
			}
			return;
		}
		hide(AnimationMode.Unknow, true);
	}

	/// <summary>
	/// Keeps the icon's height and gives it the width that matches its sprite's proportions.
	/// </summary>
	public void adjustIconSize() {
		if (icon == null) {
			return;
		}
		RectTransform rt = icon.GetComponent<RectTransform>();
		Vector2 spriteSize = Utils.getSpriteActualSize(icon);
		if (rt != null && spriteSize.x > 0f && spriteSize.y > 0f) {
			float height = rt.sizeDelta.y;
			rt.sizeDelta = new Vector2(height * spriteSize.x / spriteSize.y, height);
		}
	}

	/// <summary>
	/// Stretches the content panel to the lowest bottom edge of its active children.
	/// </summary>
	protected virtual void adjustContentHeight() {
		if (content == null) {
			return;
		}
		RectTransform rt = content.GetComponent<RectTransform>();
		if (rt == null) {
			return;
		}
		float height = 0f;
		foreach (Transform child in content.transform) {
			if (!child.gameObject.activeSelf) {
				continue;
			}
			RectTransform childRt = child.GetComponent<RectTransform>();
			float childHeight = (childRt != null) ? childRt.sizeDelta.y : 0f;
			float bottom = -child.localPosition.y + childHeight;
			if (bottom > height) {
				height = bottom;
			}
		}
		rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
	}

	/// <summary>
	/// The index in the display panel of the block whose button was pressed (the EventSystem's
	/// current selection: the block itself or one of its children), or -1.
	/// </summary>
	protected int getPressedBlockIndex() {
		GameObject clickObj = EventSystem.current.currentSelectedGameObject;
		Transform tr = clickObj == null ? null : clickObj.transform;
		while (tr != null && tr.parent != displayPanel.transform) {
			tr = tr.parent;
		}
		return tr == null ? -1 : tr.GetSiblingIndex();
	}

	/// <summary>
	/// A centred "no data" label in the display panel.
	/// </summary>
	public void showEmptyMessage() {
		if (displayPanel == null) {
			return;
		}
		Vector2 boundarySize = Utils.getBoundarySize(displayPanel.transform.parent);
		string message = Utils.getString("S_NO_DATA");
		GameObject lblNoData = Utils.createTextGameObject(message, MyColor.textColor, 32);
		lblNoData.SetSize(new Vector2(400, 50));
		lblNoData.transform.SetParent(displayPanel.transform);
		lblNoData.transform.localPosition = new Vector2(boundarySize.x / 2, -boundarySize.y / 2);
	}

	public void log(string str) {
		Utils.log("[" + GetType().Name + "] " + str);
	}

	public void logWarning(string str) {
		Utils.logWarning("[" + GetType().Name + "] " + str);
	}

	public delegate void DialogDelegate(MyDialog dlg);
}
