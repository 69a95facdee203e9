// Stand-in for part of Unity's engine: UnityEngine.UI (Graphic, Text, Image, Selectable, Button, InputField, Slider, ScrollRect, Shadow, Outline) (engine not rebuilt).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		static Material defaultMaterial;
		Material graphicMaterial;

		public virtual Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;

		public static Material defaultGraphicMaterial {
			get {
				if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("UI/Default"));
				return defaultMaterial;
			}
		}

		public virtual Material material {
			get { return graphicMaterial != null ? graphicMaterial : defaultGraphicMaterial; }
			set { graphicMaterial = value; }
		}

		public RectTransform rectTransform => transform as RectTransform;

		public Canvas canvas => gameObject == null ? null : gameObject.GetComponentInParent<Canvas>();
	}

	public class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public enum HorizontalWrapMode
	{
		Wrap = 0,
		Overflow = 1
	}

	public enum VerticalWrapMode
	{
		Truncate = 0,
		Overflow = 1
	}

	// Lays out a Text with the stand-in font's metrics: a narrow glyph is half the font size wide, a wide
	// (CJK) glyph the full size, and a line is fontSize * lineSpacing high.
	public class TextGenerator
	{
		static readonly Regex RichTag = new Regex("<[^<>]*>");
		readonly Text owner;

		public TextGenerator()
		{
		}

		internal TextGenerator(Text owner)
		{
			this.owner = owner;
		}

		internal bool IsFor(Text t) => ReferenceEquals(owner, t);

		// Lines the owner's text takes in its rectangle (wrapped to its width when wrapping is on).
		public int lineCount {
			get {
				// Counts are measured from the owner's current text on every read, with no
				// Populate step, so a generator from the public constructor has no owner and
				// reports 0, whereas Unity's counts describe the last Populate call.
				if (owner == null) return 0;
				return CountLines(owner, owner.fontSizeUsedForBestFit);
			}
		}

		public int characterCount {
			get {
				if (owner == null) return 0;
				return Visible(owner).Length;
			}
		}

		internal static string Visible(Text t)
		{
			string s = t.text ?? "";
			return t.supportRichText ? RichTag.Replace(s, "") : s;
		}

		internal static float GlyphWidth(char c, int size)
		{
			return TextMesh.IsWide(c) ? size : size * 0.5f;
		}

		internal static float LineWidth(string line, int size)
		{
			float w = 0f;
			foreach (char c in line) if (c != '\r') w += GlyphWidth(c, size);
			return w;
		}

		internal static int CountLines(Text t, int size)
		{
			string s = Visible(t);
			float maxWidth = t.horizontalOverflow == HorizontalWrapMode.Wrap && t.rectTransform != null ? t.rectTransform.rect.width : 0f;
			int lines = 0;
			foreach (string para in s.Split('\n')) {
				lines += maxWidth > 0f ? WrappedLines(para, size, maxWidth) : 1;
			}
			return lines;
		}

		// Greedy wrapping: words (runs of narrow glyphs) move whole to the next line, wide glyphs and
		// over-long words break anywhere; spaces at a line's end don't wrap.
		static int WrappedLines(string para, int size, float maxWidth)
		{
			int lines = 1;
			float x = 0f;
			int i = 0;
			while (i < para.Length) {
				char c = para[i];
				if (c == ' ' || c == '\r') {
					x += c == ' ' ? GlyphWidth(c, size) : 0f;
					i++;
					continue;
				}
				int end = i + 1;
				if (!TextMesh.IsWide(c)) {
					while (end < para.Length && para[end] != ' ' && para[end] != '\r' && !TextMesh.IsWide(para[end])) end++;
				}
				float w = LineWidth(para.Substring(i, end - i), size);
				if (x > 0f && x + w > maxWidth) {
					lines++;
					x = 0f;
				}
				if (w > maxWidth) {
					for (int k = i; k < end; k++) {
						float cw = GlyphWidth(para[k], size);
						if (x > 0f && x + cw > maxWidth) {
							lines++;
							x = 0f;
						}
						x += cw;
					}
				}
				else {
					x += w;
				}
				i = end;
			}
			return lines;
		}
	}

	public class Text : MaskableGraphic
	{
		string textValue = "";
		TextGenerator generator;

		public virtual string text {
			get { return textValue; }
			set {
				string v = value ?? "";
				textValue = v;
			}
		}

		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; } = FontStyle.Normal;
		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
		public float lineSpacing { get; set; } = 1f;
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
		public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
		public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;

		public TextGenerator cachedTextGenerator {
			get {
				// A Text copied by Instantiate gets its own generator.
				if (generator == null || !generator.IsFor(this)) generator = new TextGenerator(this);
				return generator;
			}
		}

		// With best fit, the largest size from max down to min whose lines fit the rectangle's height.
		internal int fontSizeUsedForBestFit {
			get {
				if (!resizeTextForBestFit || rectTransform == null) return fontSize;
				float height = rectTransform.rect.height;
				for (int size = resizeTextMaxSize; size > resizeTextMinSize; size--) {
					if (TextGenerator.CountLines(this, size) * size * lineSpacing <= height) return size;
				}
				return resizeTextMinSize;
			}
		}

		// Width of the longest line, unwrapped.
		public float preferredWidth {
			get {
				float w = 0f;
				foreach (string line in TextGenerator.Visible(this).Split('\n')) w = Math.Max(w, TextGenerator.LineWidth(line, fontSize));
				return w;
			}
		}

		// Height of the lines as wrapped to the current width.
		public float preferredHeight => TextGenerator.CountLines(this, fontSize) * fontSize * lineSpacing;
	}

	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
			Filled = 3
		}

		public enum FillMethod
		{
			Horizontal = 0,
			Vertical = 1,
			Radial90 = 2,
			Radial180 = 3,
			Radial360 = 4
		}

		Sprite spriteValue;
		Sprite overrideSpriteValue;
		float fillAmountValue = 1f;

		public Sprite sprite {
			get { return spriteValue; }
			set {
				spriteValue = value;
			}
		}

		// Shown in place of sprite while set.
		public Sprite overrideSprite {
			get { return overrideSpriteValue != null ? overrideSpriteValue : spriteValue; }
			set { overrideSpriteValue = value; }
		}

		public Type type { get; set; } = Type.Simple;
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
		public int fillOrigin { get; set; }
		public bool fillClockwise { get; set; } = true;
		public bool preserveAspect { get; set; }

		public float fillAmount {
			get { return fillAmountValue; }
			set { fillAmountValue = Mathf.Clamp01(value); }
		}

		// Sizes the rectangle to the sprite's pixel size (at the canvas' 100 reference pixels per unit).
		public void SetNativeSize()
		{
			Sprite s = overrideSprite;
			RectTransform rt = rectTransform;
			if (s == null || rt == null) return;
			// Unity divides by the referencePixelsPerUnit of the image's canvas rather than always
			// by 100, so a canvas set to another value sizes images differently there.
			float w = s.rect.width / s.pixelsPerUnit * 100f;
			float h = s.rect.height / s.pixelsPerUnit * 100f;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(w, h);
		}
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
	{
		bool interactableValue = true;

		public Graphic targetGraphic { get; set; }

		public Image image {
			get { return targetGraphic as Image; }
			set { targetGraphic = value; }
		}

		// True between OnSelect and OnDeselect.
		protected bool hasSelection { get; private set; }

		public bool interactable {
			get { return interactableValue; }
			set {
				if (interactableValue == value) return;
				interactableValue = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) {
					EventSystem.current.SetSelectedGameObject(null);
				}
			}
		}

		// Interactable, and no enclosing CanvasGroup forbids it.
		public virtual bool IsInteractable()
		{
			if (!interactableValue) return false;
			for (Transform t = transform; t != null; t = t.parent) {
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled) {
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) break;
				}
			}
			return true;
		}

		// Pressing a selectable selects it, as Unity's UI does.
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// A null eventData counts as a left press here, whereas Unity's Selectable reads
			// eventData.button and would throw.
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			}
		}

		public virtual void Select()
		{
			// Unity's Select also returns while the event system is already selecting, and this
			// stub has no such check.
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
		}
	}

	/// <summary>
	/// Unlike Unity's Button, this one has no OnSubmit handler, so only OnPointerClick invokes
	/// onClick.
	/// </summary>
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		ButtonClickedEvent clicked = new ButtonClickedEvent();

		public ButtonClickedEvent onClick {
			get { return clicked; }
			set { clicked = value; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			if (!isActiveAndEnabled || !IsInteractable()) return;
			clicked.Invoke();
		}
	}

	public class InputField : Selectable
	{
		public enum ContentType
		{
			Standard = 0,
			Autocorrected = 1,
			IntegerNumber = 2,
			DecimalNumber = 3,
			Alphanumeric = 4,
			Name = 5,
			EmailAddress = 6,
			Password = 7,
			Pin = 8,
			Custom = 9
		}

		public enum InputType
		{
			Standard = 0,
			AutoCorrect = 1,
			Password = 2
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		string textValue = "";
		int characterLimitValue;
		Text textComponentValue;
		Graphic placeholderValue;
		bool focused;

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public ContentType contentType { get; set; } = ContentType.Standard;
		public InputType inputType { get; set; } = InputType.Standard;
		public bool readOnly { get; set; }

		public string text {
			get { return textValue; }
			set {
				// No characters are filtered by contentType and no newlines are removed, whereas
				// Unity's setter drops characters the content type forbids (letters in an
				// IntegerNumber field) and drops newlines and tabs in a single-line field.
				string v = value ?? "";
				if (characterLimitValue > 0 && v.Length > characterLimitValue) v = v.Substring(0, characterLimitValue);
				if (v == textValue) return;
				textValue = v;
				UpdateLabel();
				onValueChanged.Invoke(textValue);
			}
		}

		// 0 means no limit; a new limit cuts the current text.
		public int characterLimit {
			get { return characterLimitValue; }
			set {
				characterLimitValue = Math.Max(0, value);
				if (characterLimitValue > 0 && textValue.Length > characterLimitValue) text = textValue;
			}
		}

		public Text textComponent {
			get { return textComponentValue; }
			set { textComponentValue = value; UpdateLabel(); }
		}

		public Graphic placeholder {
			get { return placeholderValue; }
			set { placeholderValue = value; UpdateLabel(); }
		}

		public bool isFocused => focused;

		// Shows the text in the text component (masked for passwords) and the placeholder while empty.
		void UpdateLabel()
		{
			if (textComponentValue != null) {
				bool masked = contentType == ContentType.Password || contentType == ContentType.Pin || inputType == InputType.Password;
				textComponentValue.text = masked ? new string('*', textValue.Length) : textValue;
			}
			if (placeholderValue != null) {
				placeholderValue.enabled = textValue.Length == 0;
			}
		}

		public void ActivateInputField()
		{
			if (!isActiveAndEnabled || !IsInteractable()) return;
			// Focus comes at once and needs no text component, whereas Unity's ActivateInputField
			// returns when there is no text component with a font and sets focus only at its next
			// LateUpdate.
			focused = true;
		}

		// Ends editing: onEndEdit gets the text.
		public void DeactivateInputField()
		{
			if (!focused) return;
			focused = false;
			onEndEdit.Invoke(textValue);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}
	}

	public class Slider : Selectable, IDragHandler
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		float valueValue;
		float minValueValue;
		float maxValueValue = 1f;
		bool wholeNumbersValue;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float minValue {
			get { return minValueValue; }
			set { minValueValue = value; Set(valueValue); }
		}

		public float maxValue {
			get { return maxValueValue; }
			set { maxValueValue = value; Set(valueValue); }
		}

		public bool wholeNumbers {
			get { return wholeNumbersValue; }
			set { wholeNumbersValue = value; Set(valueValue); }
		}

		public virtual float value {
			get { return wholeNumbersValue ? Mathf.Round(valueValue) : valueValue; }
			set { Set(value); }
		}

		// Clamps (and rounds for whole numbers); listeners hear of a change.
		void Set(float input)
		{
			float v = Mathf.Clamp(input, Math.Min(minValueValue, maxValueValue), Math.Max(minValueValue, maxValueValue));
			if (wholeNumbersValue) v = Mathf.Round(v);
			if (valueValue == v) return;
			valueValue = v;
			onValueChanged.Invoke(v);
		}

		// The player drags the handle: the value follows the pointer across the slider's width.
		public void OnDrag(PointerEventData eventData)
		{
			// Neither the button nor IsInteractable is checked, and the value always runs left to
			// right, whereas Unity's Slider ignores a drag unless it is a left-button drag on an
			// active, interactable slider and follows its direction setting.
			Camera cam = Camera.main;
			Vector3 p = cam == null ? (Vector3)eventData.position : cam.ScreenToWorldPoint(eventData.position);
			Rect r = ((RectTransform)transform).rect;
			float sx = transform.lossyScale.x;
			value = Mathf.Lerp(minValue, maxValue, Mathf.Clamp01((p.x - transform.position.x - r.xMin * sx) / (r.width * sx)));
		}
	}

	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType
		{
			Unrestricted = 0,
			Elastic = 1,
			Clamped = 2
		}

		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		Vector2 lastContentPos;
		bool hasLastPos;
		bool dragging;

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public bool inertia { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
		public Vector2 velocity { get; set; }

		RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

		// The content's rectangle in the view's space (from their pivots' world positions; no scaling).
		Rect ContentInView()
		{
			Vector3 offset = m_Content.position - viewRect.position;
			Rect r = m_Content.rect;
			return new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
		}

		// 0 at the left/bottom end of the content, 1 at the right/top end.
		float GetNormalized(int axis)
		{
			if (content == null || viewRect == null) return 0f;
			Rect c = ContentInView(), v = viewRect.rect;
			float cMin = axis == 0 ? c.xMin : c.yMin, vMin = axis == 0 ? v.xMin : v.yMin;
			float hidden = axis == 0 ? c.width - v.width : c.height - v.height;
			if (hidden <= 0f) return vMin > cMin ? 1f : 0f;
			return (vMin - cMin) / hidden;
		}

		void SetNormalized(float value, int axis)
		{
			if (content == null || viewRect == null) return;
			Rect c = ContentInView(), v = viewRect.rect;
			float cMin = axis == 0 ? c.xMin : c.yMin, vMin = axis == 0 ? v.xMin : v.yMin;
			float hidden = axis == 0 ? c.width - v.width : c.height - v.height;
			float delta = vMin - value * hidden - cMin;
			Vector3 lp = content.localPosition;
			if (axis == 0) lp.x += delta; else lp.y += delta;
			content.localPosition = lp;
		}

		public float horizontalNormalizedPosition {
			get { return GetNormalized(0); }
			set { SetNormalized(value, 0); }
		}

		public float verticalNormalizedPosition {
			get { return GetNormalized(1); }
			set { SetNormalized(value, 1); }
		}

		public Vector2 normalizedPosition {
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		public virtual void StopMovement()
		{
			velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !isActiveAndEnabled) return;
			dragging = true;
			velocity = Vector2.zero;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!dragging || content == null) return;
			// The screen-space delta moves the content unconverted, whereas Unity maps the pointer
			// into the view rectangle's local space, so there canvas scale and camera change the
			// scrolled distance but here they don't.
			Move(eventData.delta);
			float dt = Time.unscaledDeltaTime;
			// Velocity is taken straight from this drag step, whereas Unity eases it each
			// LateUpdate toward the content's change in position.
			if (dt > 0f) velocity = eventData.delta / dt;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			dragging = false;
		}

		void Move(Vector2 delta)
		{
			if (!horizontal) delta.x = 0f;
			if (!vertical) delta.y = 0f;
			Vector3 lp = content.localPosition;
			content.localPosition = new Vector3(lp.x + delta.x, lp.y + delta.y, lp.z);
		}

		// Keeps the content covering the view on the scrolling axes (Elastic settles at once here).
		// Content smaller than the view counts as view-sized, grown around its pivot.
		void Clamp()
		{
			if (movementType == MovementType.Unrestricted) return;
			Rect c = ContentInView(), v = viewRect.rect;
			Vector2 pivot = m_Content.pivot;
			Vector2 shift = Vector2.zero;
			for (int axis = 0; axis < 2; axis++) {
				if (axis == 0 ? !horizontal : !vertical) continue;
				float cMin = axis == 0 ? c.xMin : c.yMin, cMax = axis == 0 ? c.xMax : c.yMax;
				float vMin = axis == 0 ? v.xMin : v.yMin, vMax = axis == 0 ? v.xMax : v.yMax;
				float excess = (vMax - vMin) - (cMax - cMin);
				if (excess > 0f) {
					float p = axis == 0 ? pivot.x : pivot.y;
					cMin -= excess * p;
					cMax += excess * (1f - p);
				}
				float s = 0f;
				if (cMin > vMin) s = vMin - cMin;
				else if (cMax < vMax) s = vMax - cMax;
				if (axis == 0) shift.x = s; else shift.y = s;
			}
			if (shift != Vector2.zero) {
				Vector3 lp = content.localPosition;
				content.localPosition = new Vector3(lp.x + shift.x, lp.y + shift.y, lp.z);
				velocity = new Vector2(shift.x != 0f ? 0f : velocity.x, shift.y != 0f ? 0f : velocity.y);
			}
		}

		// Inertia after a drag, bounds, and onValueChanged when the content moved since last frame.
		protected virtual void LateUpdate()
		{
			if (content == null || viewRect == null) return;
			float dt = Time.unscaledDeltaTime;
			if (!dragging && velocity != Vector2.zero) {
				if (inertia) {
					Move(velocity * dt);
					velocity *= Mathf.Pow(decelerationRate, dt);
					// Motion stops only when the whole velocity's magnitude drops below 1, whereas
					// Unity zeroes each axis on its own once that axis falls below 1.
					if (velocity.magnitude < 1f) velocity = Vector2.zero;
				}
				else {
					velocity = Vector2.zero;
				}
			}
			if (!dragging) Clamp();
			Vector2 pos = content.localPosition;
			if (hasLastPos && pos != lastContentPos) onValueChanged.Invoke(normalizedPosition);
			lastContentPos = pos;
			hasLastPos = true;
		}
	}

	public class Shadow : UIBehaviour
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
		public bool useGraphicAlpha { get; set; } = true;
	}

	public class Outline : Shadow
	{
	}
}
