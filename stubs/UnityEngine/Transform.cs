// Stand-in for Unity's engine: Transform and RectTransform (engine not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentRef;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = new Vector3(0f, 0f, 0f);
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = new Vector3(1f, 1f, 1f);

		internal Transform()
		{
		}

		// Instantiate: the copy gets the original's local placement (and rect for a RectTransform).
		internal virtual void CopyPlacementFrom(Transform other)
		{
			localPos = other.localPos;
			localRot = other.localRot;
			localScl = other.localScl;
		}

		// ---- hierarchy ----

		public Transform parent {
			get { return parentRef; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (IsNull(p)) {
				p = null;
			}
			if (p == parentRef) {
				return;
			}
			for (Transform t = p; t != null; t = t.parentRef) {
				if (t == this) {
					Debug.LogError("Can't make " + name + " a child of its own descendant " + p.name);
					return;
				}
			}
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			if (parentRef != null) {
				Engine.RemoveRef(parentRef.children, this);
			}
			parentRef = p;
			if (p != null) {
				p.children.Add(this);
			}
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				Vector3 ps = p == null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
				localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			if (gameObject != null) {
				Engine.RefreshHierarchy(gameObject);
			}
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.parentRef != null) {
					t = t.parentRef;
				}
				return t;
			}
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children.Count) {
				throw new UnityException("Transform child out of bounds");
			}
			return children[index];
		}

		// Direct children by name. A placeholder object (standing for an unwritten scene or prefab object) has
		// the child that the code looks for: a placeholder child of that name is made when missing.
		public Transform Find(string n)
		{
			// A name containing '/' is compared whole with each direct child's name, whereas
			// Unity's Find follows such a name as a path down through descendants.
			foreach (Transform c in children) {
				if (c.name == n) {
					return c;
				}
			}
			GameObject go = gameObject;
			if (go != null && go.isPlaceholder && !go.runTimeChildren && !go.destroyed && !string.IsNullOrEmpty(n)) {
				GameObject child = new GameObject(n);
				child.isPlaceholder = true;
				child.foundByName = true;
				child.transform.SetParent(this, false);
				return child.transform;
			}
			return null;
		}

		public Transform FindChild(string n)
		{
			return Find(n);
		}

		public IEnumerator GetEnumerator()
		{
			// Iterates a copy of the child list taken at this call, so reparenting inside a
			// foreach leaves the loop unchanged, whereas Unity's enumerator reads children by
			// index as it goes.
			return children.ToArray().GetEnumerator();
		}

		public int GetSiblingIndex()
		{
			if (parentRef == null) {
				return Engine.RootIndex(this);
			}
			return Engine.IndexOfRef(parentRef.children, this);
		}

		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place here, whereas Unity's SetSiblingIndex reorders the
			// scene's root objects.
			if (parentRef == null) {
				return;
			}
			List<Transform> list = parentRef.children;
			Engine.RemoveRef(list, this);
			if (index < 0) {
				index = 0;
			}
			if (index > list.Count) {
				index = list.Count;
			}
			list.Insert(index, this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		// ---- local and world placement ----

		public Vector3 localPosition {
			get { return localPos; }
			set { localPos = value; }
		}

		public Quaternion localRotation {
			get { return localRot; }
			set { localRot = value; }
		}

		public Vector3 localScale {
			get { return localScl; }
			set { localScl = value; }
		}

		public Vector3 localEulerAngles {
			get { return localRot.eulerAngles; }
			set { localRot = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale {
			get {
				if (parentRef == null) {
					return localScl;
				}
				// Scales multiply axis by axis, ignoring rotation, whereas Unity's lossyScale
				// takes rotated parents into account, so with rotation and uneven scale the two
				// disagree.
				return Vector3.Scale(parentRef.lossyScale, localScl);
			}
		}

		public Vector3 position {
			get {
				if (parentRef == null) {
					return localPos;
				}
				return parentRef.position + parentRef.rotation * Vector3.Scale(parentRef.lossyScale, localPos);
			}
			set {
				if (parentRef == null) {
					localPos = value;
					return;
				}
				Vector3 d = Quaternion.Inverse(parentRef.rotation) * (value - parentRef.position);
				Vector3 ps = parentRef.lossyScale;
				localPos = new Vector3(Div(d.x, ps.x), Div(d.y, ps.y), Div(d.z, ps.z));
			}
		}

		public Quaternion rotation {
			get {
				if (parentRef == null) {
					return localRot;
				}
				return parentRef.rotation * localRot;
			}
			set {
				localRot = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
			}
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public void Rotate(Vector3 eulers)
		{
			localRot = localRot * Quaternion.Euler(eulers);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}

	public sealed class RectTransform : Transform
	{
		Vector2 sizeDeltaValue = new Vector2(100f, 100f);
		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);

		internal RectTransform()
		{
		}

		internal override void CopyPlacementFrom(Transform other)
		{
			base.CopyPlacementFrom(other);
			RectTransform r = other as RectTransform;
			if (r != null) {
				sizeDeltaValue = r.sizeDeltaValue;
				anchorMinValue = r.anchorMinValue;
				anchorMaxValue = r.anchorMaxValue;
				pivotValue = r.pivotValue;
			}
		}

		RectTransform parentRect {
			get { return parentRef as RectTransform; }
		}

		Vector2 ParentSize()
		{
			RectTransform p = parentRect;
			return p == null ? Vector2.zero : p.rect.size;
		}

		// The point in the parent's space that anchoredPosition is measured from.
		Vector2 AnchorReference()
		{
			RectTransform p = parentRect;
			if (p == null) {
				return Vector2.zero;
			}
			Rect pr = p.rect;
			Vector2 f = new Vector2(anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x,
				anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y);
			return pr.min + Vector2.Scale(pr.size, f);
		}

		public Vector2 sizeDelta {
			get { return sizeDeltaValue; }
			set { sizeDeltaValue = value; }
		}

		public Vector2 anchorMin {
			get { return anchorMinValue; }
			set {
				Vector2 ap = anchoredPosition;
				anchorMinValue = value;
				anchoredPosition = ap;
			}
		}

		public Vector2 anchorMax {
			get { return anchorMaxValue; }
			set {
				Vector2 ap = anchoredPosition;
				anchorMaxValue = value;
				anchoredPosition = ap;
			}
		}

		public Vector2 pivot {
			get { return pivotValue; }
			set {
				Vector2 ap = anchoredPosition;
				pivotValue = value;
				anchoredPosition = ap;
			}
		}

		public Vector2 anchoredPosition {
			get {
				Vector3 lp = localPosition;
				return new Vector2(lp.x, lp.y) - AnchorReference();
			}
			set {
				Vector2 r = AnchorReference();
				localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z);
			}
		}

		public Rect rect {
			get {
				Vector2 ps = ParentSize();
				Vector2 size = new Vector2(sizeDeltaValue.x + (anchorMaxValue.x - anchorMinValue.x) * ps.x,
					sizeDeltaValue.y + (anchorMaxValue.y - anchorMinValue.y) * ps.y);
				return new Rect(new Vector2(-pivotValue.x * size.x, -pivotValue.y * size.y), size);
			}
		}

		public Vector2 offsetMin {
			get { return anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue); }
			set {
				Vector2 offset = value - offsetMin;
				Vector2 ap = anchoredPosition;
				sizeDeltaValue -= offset;
				anchoredPosition = ap + Vector2.Scale(offset, Vector2.one - pivotValue);
			}
		}

		public Vector2 offsetMax {
			get { return anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
			set {
				Vector2 offset = value - offsetMax;
				Vector2 ap = anchoredPosition;
				sizeDeltaValue += offset;
				anchoredPosition = ap + Vector2.Scale(offset, pivotValue);
			}
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
