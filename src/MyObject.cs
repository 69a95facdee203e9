using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base of every object placed in a scene: click and press detection, jumping, sorting order by
/// the bottom position, collider switches, trigger flag and small helpers shared by the sprites.
/// </summary>
public class MyObject : MonoBehaviour {

	// const
	protected const float DOUBLE_CLICK_INTERVAL = 0.3f;
	protected const float LONG_PRESS_DURATION = 0.8f;
	protected const float DEFAULT_JUMP_DURATION = 0.5f;
	protected const float DEFAULT_JUMP_HEIGHT = 0.5f;

	// user data
	[HideInInspector]
	public int custValue = 0;
	[HideInInspector]
	public string custStr = string.Empty;

	// callbacks
	public OnClickDelegate onClickCB;
	public OnMouseDownDelegate onMouseDownCB;
	public OnJumpDelegate onJumpCB;

	/// <summary>
	/// Set by sprites that find clicks by polling the mouse against their responsible area instead
	/// of waiting for the engine's mouse messages.
	/// </summary>
	protected bool _bDetectClickingByCheckMousePos = false;
	/// <summary>
	/// True between the press on this object and the release.
	/// </summary>
	protected bool bClicking = false;

	/// <summary>
	/// Whether landing from a jump makes the object triggerable again.
	/// </summary>
	[HideInInspector]
	public bool bAutoSetTriggerFlag = true;
	protected bool _bTriggerFlag = true;
	protected bool bJumping = false;

	private bool bPressed = false;
	/// <summary>
	/// From the start of a press until it is answered by a click or released without one.
	/// </summary>
	private bool bPressOpen = false;
	private bool bLongPressed = false;
	private float pressTime = 0f;
	private float lastClickTime = -1f;
	private Vector2 lastMousePos = Vector2.zero;

	private Vector3 jumpStartPos = Vector3.zero;
	private Vector3 jumpToPos = Vector3.zero;
	private float jumpHeight = 0f;
	private float jumpDuration = 0f;
	private float jumpElapsedTime = 0f;

	private List<Coroutine> tempCoroutines = new List<Coroutine>();

	protected virtual void Awake() {
		bPressed = false;
		bClicking = false;
		bJumping = false;
	}

	protected virtual void Start() {
		// A click from before the object started never counts toward a double click.
		lastClickTime = -1f;
		bLongPressed = false;
	}

	protected virtual void Update() {
		if (_bDetectClickingByCheckMousePos) {
			detectClickingByMousePos();
		}
	}

	/// <summary>
	/// Moves a running jump along its arc: straight toward the landing point with a parabolic
	/// lift that peaks halfway.
	/// </summary>
	protected virtual void FixedUpdate() {
		if (bJumping) {
			jumpElapsedTime += Time.deltaTime;
			float percent = (jumpDuration > 0f) ? (jumpElapsedTime / jumpDuration) : 1f;
			if (percent >= 1f) {
				transform.position = jumpToPos;
				bJumping = false;
				afterJump();
			} else {
				Vector3 pos = Vector3.Lerp(jumpStartPos, jumpToPos, percent);
				pos.y += jumpHeight * 4f * percent * (1f - percent);
				transform.position = pos;
			}
		}
	}

	public bool isValid {
		get {
			return (this != null && gameObject != null);
		}
	}

	#region Clicking

	protected virtual void OnMouseDown() {
		if (!_bDetectClickingByCheckMousePos) {
			beginPress();
		}
	}

	protected virtual void OnMouseDrag() {
		if (!_bDetectClickingByCheckMousePos && bPressed) {
			didMouseMove();
		}
	}

	protected virtual void OnMouseUp() {
		if (!_bDetectClickingByCheckMousePos && bPressed) {
			endPress();
		}
	}

	/// <summary>
	/// The engine's tap on this object. A press that was not seen before it is played through
	/// first; a press already answered by a click (found by polling) is not clicked again.
	/// </summary>
	protected virtual void OnMouseUpAsButton() {
		if (lastClickTime == Time.time) {
			return;
		}
		if (!bPressOpen) {
			beginPress();
			endPress();
		}
		if (!bLongPressed) {
			click();
		}
		bPressOpen = false;
	}

	private void detectClickingByMousePos() {
		if (isMouseButtonDown()) {
			// A tap already clicked in this frame through OnMouseUpAsButton is not pressed again.
			if (lastClickTime != Time.time && isMouseInside()) {
				beginPress();
			}
		}

		if (bPressed) {
			if (isMouseButtonUp()) {
				bool bInside = isMouseInside();
				endPress();
				if (bPressOpen && !bLongPressed && bInside) {
					click();
				}
				bPressOpen = false;
			} else {
				Vector2 mousePos = getMouseWorldPos();
				if (mousePos != lastMousePos) {
					didMouseMove();
				}
				if (!bLongPressed && Time.time - pressTime >= LONG_PRESS_DURATION) {
					didLongPressed();
				}
			}
		}
	}

	private bool isMouseButtonDown() {
		return Input.GetMouseButtonDown(0) || Input.GetButtonDown("Fire1");
	}

	private bool isMouseButtonUp() {
		return Input.GetMouseButtonUp(0) || Input.GetButtonUp("Fire1");
	}

	private Vector2 getMouseWorldPos() {
		if (Camera.main == null) {
			return (Vector2)Input.mousePosition;
		}
		return (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
	}

	private bool isMouseInside() {
		if (!gameObject.activeInHierarchy || Utils.isClickingGUI()) {
			return false;
		}
		Rect area = getResponsibleArea();
		return area.Contains(getMouseWorldPos());
	}

	private void beginPress() {
		bPressed = true;
		bPressOpen = true;
		bLongPressed = false;
		pressTime = Time.time;
		lastMousePos = getMouseWorldPos();
		didMouseDown();
	}

	private void endPress() {
		bPressed = false;
		didMouseUp();
	}

	private void click() {
		bPressOpen = false;
		bool bDouble = (lastClickTime >= 0f && Time.time - lastClickTime <= DOUBLE_CLICK_INTERVAL);
		lastClickTime = Time.time;
		didClick();
		if (bDouble) {
			didDoubleClick();
		}
	}

	protected virtual void didMouseDown() {
		bClicking = true;
		if (onMouseDownCB != null) {
			onMouseDownCB(this);
		}
	}

	protected virtual void didMouseMove() {
		lastMousePos = getMouseWorldPos();
	}

	protected virtual void didMouseUp() {
		bClicking = false;
	}

	protected virtual void didClick() {
		if (onClickCB != null) {
			onClickCB(this);
		}
	}

	/// <summary>
	/// The second click of a pair; the pair is used up, so a third quick click starts a new one.
	/// </summary>
	protected virtual void didDoubleClick() {
		lastClickTime = -1f;
	}

	/// <summary>
	/// The press is held long enough; its release is then no longer a click.
	/// </summary>
	protected virtual void didLongPressed() {
		bLongPressed = true;
	}

	#endregion

	#region Area and sorting order

	public virtual Vector2 getSize() {
		return Utils.getBoundarySize(this);
	}

	public virtual Vector2 getActualCenter() {
		Collider2D collider = GetComponent<Collider2D>();
		if (collider != null) {
			return (Vector2)collider.bounds.center;
		}
		return (Vector2)transform.position;
	}

	public virtual Vector2 getCenterBottomPos() {
		Vector2 result = Vector2.zero;
		if (this != null && this.transform != null) {
			result = (Vector2)this.transform.position;
			float boundSizeY = Utils.getBoundarySize(this).y;
			result.y -= (boundSizeY / 2);
		}
		return result;
	}

	public virtual Rect getResponsibleArea() {
		return getResponsibleArea(Vector2.zero, Vector2.zero);
	}

	/// <summary>
	/// The collider's box when there is one, else a box of getSize() around the actual center;
	/// posOffset moves the corner and sizeOffset grows the box.
	/// </summary>
	public virtual Rect getResponsibleArea(Vector2 posOffset, Vector2 sizeOffset) {
		Vector2 center;
		Vector2 size;
		Collider2D collider = GetComponent<Collider2D>();
		if (collider != null) {
			center = (Vector2)collider.bounds.center;
			size = (Vector2)collider.bounds.size;
		} else {
			center = getActualCenter();
			size = getSize();
		}
		Vector2 pos = center + new Vector2(-size.x / 2, -size.y / 2);
		return new Rect(pos + posOffset, size + sizeOffset);
	}

	/// <summary>
	/// Lower objects draw in front: the order is (world height - bottom y) * 100 plus the offset.
	/// </summary>
	public virtual int initSortingOrder(int offset = 0) {
		Vector2 worldBound = Utils.getWorldSize();
		Vector2 bottomCenterOfObj = getCenterBottomPos();
		int order = (int)((worldBound.y - bottomCenterOfObj.y) * 100f) + offset;
		setSortingOrder(order);
		return order;
	}

	public virtual void setSortingOrder(int z) {
		Utils.setSortingOrder(this, z);
	}

	public virtual int getSortingOrder() {
		return Utils.getSortingOrder(this);
	}

	#endregion

	#region Jumping

	public void jump(float distH, float distV, float duration) {
		Vector3 endPos = transform.position;
		endPos.x += distH;
		endPos.y += distV;
		jumpTo((Vector2)endPos, duration);
	}

	public void jumpTo(Vector2 endPos) {
		jumpTo(endPos, DEFAULT_JUMP_DURATION);
	}

	private void jumpTo(Vector2 endPos, float duration) {
		jumpStartPos = transform.position;
		jumpToPos = new Vector3(endPos.x, endPos.y, jumpStartPos.z);
		jumpHeight = DEFAULT_JUMP_HEIGHT;
		jumpDuration = duration;
		jumpElapsedTime = 0f;
		bJumping = true;
	}

	/// <summary>
	/// Pushed away from fromPos by power units, e.g. by an explosion or a knockback.
	/// </summary>
	public void jumpFromPos(Vector2 fromPos, float power, float duration = DEFAULT_JUMP_DURATION) {
		Vector2 myPos = getCenterBottomPos();
		Vector2 dir = myPos - fromPos;
		if (dir.sqrMagnitude < 0.0001f) {
			dir = (Random.Range(0, 2) == 0) ? Vector2.left : Vector2.right;
		}
		dir.Normalize();
		jump(dir.x * power, dir.y * power, duration);
	}

	public void jumpRandomly(float power = 1f) {
		jumpRandomly(Vector2.zero, power);
	}

	/// <summary>
	/// Lands at a random spot around the current position, moved by offset.
	/// </summary>
	public void jumpRandomly(Vector2 offset, float power = 1f) {
		float x = Random.Range(-0.5f, 0.5f) * power + offset.x;
		float y = Random.Range(-0.3f, 0.3f) * power + offset.y;
		jump(x, y, DEFAULT_JUMP_DURATION);
	}

	public void jumpByDirection(Const.Direction dir, float power) {
		float x = 0f;
		float y = Random.Range(-0.1f, 0.1f);
		if (dir == Const.Direction.Left) {
			x = -power;
		} else if (dir == Const.Direction.Right) {
			x = power;
		} else if (dir == Const.Direction.Up) {
			x = 0f;
			y = power;
		} else if (dir == Const.Direction.Down) {
			x = 0f;
			y = -power;
		}
		jump(x, y, DEFAULT_JUMP_DURATION);
	}

	/// <summary>
	/// After landing the object can be triggered (collected) again, unless bAutoSetTriggerFlag was
	/// turned off, and the jump callback runs.
	/// </summary>
	protected virtual void afterJump() {
		if (bAutoSetTriggerFlag) {
			setTriggerFlag(true);
		}
		if (onJumpCB != null) {
			onJumpCB(this);
		}
	}

	#endregion

	#region Trigger, visibility and colliders

	public virtual void setTriggerFlag(bool value) {
		_bTriggerFlag = value;
	}

	public virtual bool isTriggerable() {
		return _bTriggerFlag;
	}

	public void setVisible(bool bVisible) {
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) {
			r.enabled = bVisible;
		}
		foreach (Canvas c in GetComponentsInChildren<Canvas>(true)) {
			c.enabled = bVisible;
		}
	}

	public void disableCollider() {
		foreach (Collider2D c in GetComponents<Collider2D>()) {
			c.enabled = false;
		}
	}

	public void enableCollider() {
		foreach (Collider2D c in GetComponents<Collider2D>()) {
			c.enabled = true;
		}
	}

	public void removeCollider() {
		foreach (Collider2D c in GetComponents<Collider2D>()) {
			Destroy(c);
		}
	}

	public void restoreColliderAfter(float delay) {
		delayProcess(delay, enableCollider);
	}

	#endregion

	#region Utilities

	/// <summary>
	/// Runs the callback after delay seconds; returns null without running it when the object is
	/// inactive, since coroutines cannot start then.
	/// </summary>
	public Coroutine delayProcess(float delay, Utils.MyCallback callback) {
		if (gameObject.activeInHierarchy) {
			Coroutine co = StartCoroutine(delayRoutine(delay, callback));
			tempCoroutines.Add(co);
			return co;
		}
		return null;
	}

	IEnumerator delayRoutine(float delay, Utils.MyCallback callback) {
		yield return new WaitForSeconds(delay);
		if (callback != null) {
			callback();
		}
	}

	public void clearAllTempCoroutines() {
		foreach (Coroutine co in tempCoroutines) {
			if (co != null) {
				StopCoroutine(co);
			}
		}
		tempCoroutines.Clear();
	}

	/// <summary>
	/// Percent chance: chance(30) is true about 30 times in 100.
	/// </summary>
	public bool chance(int percent) {
		return Random.Range(0, 100) < percent;
	}

	/// <summary>
	/// Null in Unity's sense: a null reference or a destroyed engine object.
	/// </summary>
	public bool isUnityNull(object obj) {
		if (obj == null) {
			return true;
		}
		Object uobj = obj as Object;
		if ((object)uobj != null) {
			return uobj == null;
		}
		return false;
	}

	public bool removeChild(GameObject parent, string childName) {
		if (parent != null) {
			Transform child = parent.transform.Find(childName);
			if (child != null) {
				Destroy(child.gameObject);
				return true;
			}
		}
		return false;
	}

	public static void log(string str) {
		Utils.log(str);
	}

	public static void logWarning(string str) {
		Utils.logWarning(str);
	}

	public static void logError(string str) {
		Utils.logError(str);
	}

	#endregion

	public delegate void OnClickDelegate(MyObject obj);
	public delegate void OnMouseDownDelegate(MyObject obj);
	public delegate void OnJumpDelegate(MyObject obj);
}
