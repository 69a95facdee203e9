// Stand-in for part of Unity's engine: renderers (Renderer, SpriteRenderer, MeshRenderer, TextMesh), Canvas, CanvasGroup and ParticleSystem (engine not rebuilt).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum SpriteDrawMode
	{
		Simple = 0,
		Sliced = 1,
		Tiled = 2
	}

	public enum TextAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	// Sorting layers by name; "Default" is 0 and other names get ids as first used.
	internal static class SortingLayers
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int> { { "Default", 0 } };
		static readonly Dictionary<int, string> names = new Dictionary<int, string> { { 0, "Default" } };

		internal static int IdOf(string name)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			int id;
			if (!ids.TryGetValue(name, out id)) {
				id = ids.Count;
				ids[name] = id;
				names[id] = name;
			}
			return id;
		}

		internal static string NameOf(int id)
		{
			string n;
			return names.TryGetValue(id, out n) ? n : "Default";
		}
	}

	public class Renderer : Component
	{
		Material sharedMat;
		int materialOwnerId;      // instance id of the renderer that made sharedMat its own copy (0: none)

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }

		public string sortingLayerName {
			get { return SortingLayers.NameOf(sortingLayerID); }
			set { sortingLayerID = SortingLayers.IdOf(value); }
		}

		public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

		public Material sharedMaterial {
			get {
				if (sharedMat == null) sharedMat = new Material();
				return sharedMat;
			}
			set { sharedMat = value; materialOwnerId = 0; }
		}

		// Like Unity, reading material gives this renderer its own copy of the shared material
		// (a renderer copied by Instantiate makes its own copy again).
		public Material material {
			get {
				if (materialOwnerId != GetInstanceID()) {
					Material m = new Material(sharedMaterial);
					m.name = sharedMaterial.name + " (Instance)";
					sharedMat = m;
					materialOwnerId = GetInstanceID();
				}
				return sharedMat;
			}
			set { sharedMat = value; materialOwnerId = GetInstanceID(); }
		}

		// Size and centre in the object's own space (before its transform), for bounds.
		internal virtual Bounds LocalBounds()
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}

		// The world-space box around what this renderer draws.
		public Bounds bounds {
			get {
				Transform t = transform;
				Bounds local = LocalBounds();
				if (t == null) return local;
				Vector3 scale = t.lossyScale;
				Quaternion rot = t.rotation;
				Vector3 pos = t.position;
				Vector3 c = local.center, e = local.extents;
				Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
				Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
				for (int i = 0; i < 8; i++) {
					Vector3 corner = new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z));
					Vector3 w = pos + rot * Vector3.Scale(scale, corner);
					min = Vector3.Min(min, w);
					max = Vector3.Max(max, w);
				}
				Bounds b = new Bounds();
				b.SetMinMax(min, max);
				return b;
			}
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		Vector2 drawSize = Vector2.one;

		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public SpriteDrawMode drawMode { get; set; } = SpriteDrawMode.Simple;

		// The drawn size in local units: the sprite's own size when Simple, else the size set.
		public Vector2 size {
			get {
				if (drawMode == SpriteDrawMode.Simple && sprite != null) return sprite.bounds.size;
				return drawSize;
			}
			set { drawSize = value; }
		}

		internal override Bounds LocalBounds()
		{
			if (sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
			Bounds b = sprite.bounds;
			if (drawMode != SpriteDrawMode.Simple) {
				// Sliced and tiled sprites keep the pivot's relative place inside the set size.
				Vector3 spriteSize = b.size;
				Vector3 rel = new Vector3(spriteSize.x == 0 ? 0 : b.center.x / spriteSize.x, spriteSize.y == 0 ? 0 : b.center.y / spriteSize.y, 0f);
				b = new Bounds(new Vector3(rel.x * drawSize.x, rel.y * drawSize.y, 0f), new Vector3(drawSize.x, drawSize.y, 0f));
			}
			Vector3 center = b.center;
			if (flipX) center.x = -center.x;
			if (flipY) center.y = -center.y;
			return new Bounds(center, b.size);
		}
	}

	public sealed class MeshRenderer : Renderer
	{
		// A TextMesh's mesh is measured from its text; no other meshes exist in this build.
		internal override Bounds LocalBounds()
		{
			TextMesh tm = gameObject == null ? null : gameObject.GetComponent<TextMesh>();
			if (tm != null) return tm.LocalBounds();
			return new Bounds(Vector3.zero, Vector3.zero);
		}
	}

	public sealed class TextMesh : Component
	{
		// Unity's default dynamic font size when fontSize is 0.
		const int DefaultFontSize = 13;
		static readonly Regex RichTag = new Regex("<[^<>]*>");

		string textValue = "";

		public string text {
			get { return textValue; }
			set { textValue = value ?? ""; }
		}

		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; } = FontStyle.Normal;
		public TextAlignment alignment { get; set; } = TextAlignment.Left;
		public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
		public float characterSize { get; set; } = 1f;
		public float lineSpacing { get; set; } = 1f;
		public float tabSize { get; set; } = 4f;
		public float offsetZ { get; set; }
		public bool richText { get; set; } = true;
		public Color color { get; set; } = Color.white;

		// Glyph metrics of the stand-in font: a line is one em (fontSize / 10 units at characterSize 1),
		// a narrow glyph half an em, a wide (CJK) glyph a full em.
		internal Bounds LocalBounds()
		{
			string shown = richText ? RichTag.Replace(textValue, "") : textValue;
			string[] lines = shown.Split('\n');
			float em = characterSize * (fontSize > 0 ? fontSize : DefaultFontSize) / 10f;
			float width = 0f;
			foreach (string line in lines) {
				float w = 0f;
				foreach (char c in line) {
					if (c == '\r') continue;
					if (c == '\t') w += em * 0.5f * tabSize;
					else w += IsWide(c) ? em : em * 0.5f;
				}
				width = Math.Max(width, w);
			}
			float height = shown.Length == 0 ? 0f : em * (1f + (lines.Length - 1) * lineSpacing);
			if (shown.Length == 0) width = 0f;

			// The anchor says which point of the text block sits at the object's origin.
			int col = (int)anchor % 3, row = (int)anchor / 3;
			float cx = col == 0 ? width / 2f : col == 1 ? 0f : -width / 2f;
			float cy = row == 0 ? -height / 2f : row == 1 ? 0f : height / 2f;
			return new Bounds(new Vector3(cx, cy, 0f), new Vector3(width, height, 0f));
		}

		internal static bool IsWide(char c)
		{
			return (c >= 0x1100 && c <= 0x115F) || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3)
				|| (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6);
		}
	}

	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
		public int sortingLayerID { get; set; }

		public string sortingLayerName {
			get { return SortingLayers.NameOf(sortingLayerID); }
			set { sortingLayerID = SortingLayers.IdOf(value); }
		}

		public bool isRootCanvas {
			get {
				Transform p = transform == null ? null : transform.parent;
				return p == null || p.GetComponentInParent<Canvas>() == null;
			}
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		float alphaValue = 1f;

		public float alpha {
			get { return alphaValue; }
			set { alphaValue = Mathf.Clamp01(value); }
		}

		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class ParticleSystem : Component
	{
		bool playing = true;     // play on awake
		float startTime = Time.time;

		[Obsolete("duration property is deprecated. Use main.duration instead.")]
		public float duration { get; set; } = 5f;

		[Obsolete("startColor property is deprecated. Use main.startColor instead.")]
		public Color startColor { get; set; } = Color.white;

		[Obsolete("loop property is deprecated. Use main.loop instead.")]
		public bool loop { get; set; } = true;

		public bool isPlaying {
			get {
#pragma warning disable 618
				return playing && (loop || Time.time - startTime < duration);
#pragma warning restore 618
			}
		}

		public void Play()
		{
			if (!isPlaying) {
				playing = true;
				startTime = Time.time;
			}
		}

		public void Stop()
		{
			playing = false;
		}
	}
}
