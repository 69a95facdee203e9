using UnityEngine;

/// <summary>
/// Lets the pointer drag its object: a press on the object starts the drag (onDragCB), the object
/// follows the pointer while it is held (onDraggingCB with the new position) and the release drops
/// it (onDropCB).
/// </summary>
public class Draggable : MonoBehaviour
{
	public DragDelegate onDragCB;
	public DropDelegate onDropCB;
	public DraggingDelegate onDraggingCB;

	private bool bDragging = false;
	/// <summary>
	/// Where the object sits relative to the pointer, kept so the grabbed point stays under it.
	/// </summary>
	private Vector2 grabOffset = Vector2.zero;

	void Update()
	{
		if (!bDragging) {
			if (isButtonDown() && isPointerOnObject()) {
				bDragging = true;
				grabOffset = (Vector2)transform.position - getPointerPos();
				if (onDragCB != null) {
					onDragCB();
				}
			}
		}

		if (bDragging) {
			Vector2 pos = getPointerPos() + grabOffset;
			Vector3 newPos = transform.position;
			newPos.x = pos.x;
			newPos.y = pos.y;
			transform.position = newPos;
			if (onDraggingCB != null) {
				onDraggingCB(pos);
			}

			if (isButtonUp()) {
				bDragging = false;
				if (onDropCB != null) {
					onDropCB();
				}
			}
		}
	}

	/// <summary>
	/// A drag cut off by disabling the component still drops the object.
	/// </summary>
	void OnDisable()
	{
		if (bDragging) {
			bDragging = false;
			if (onDropCB != null) {
				onDropCB();
			}
		}
	}

	public bool isDragging()
	{
		return bDragging;
	}

	private bool isButtonDown()
	{
		return Input.GetMouseButtonDown(0) || Input.GetButtonDown("Fire1");
	}

	private bool isButtonUp()
	{
		return Input.GetMouseButtonUp(0) || Input.GetButtonUp("Fire1");
	}

	private Vector2 getPointerPos()
	{
		if (Camera.main == null) {
			return (Vector2)Input.mousePosition;
		}
		return (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
	}

	private bool isPointerOnObject()
	{
		if (Utils.isClickingGUI()) {
			return false;
		}
		Vector2 pointer = getPointerPos();
		Collider2D collider = GetComponent<Collider2D>();
		if (collider != null) {
			Bounds bounds = collider.bounds;
			return bounds.Contains(new Vector3(pointer.x, pointer.y, bounds.center.z));
		}
		Vector2 size = Utils.getBoundarySize(this);
		Vector2 center = (Vector2)transform.position;
		return Mathf.Abs(pointer.x - center.x) <= size.x / 2 && Mathf.Abs(pointer.y - center.y) <= size.y / 2;
	}

	public delegate void DragDelegate();
	public delegate void DropDelegate();
	public delegate void DraggingDelegate(Vector2 pos);
}
