// Stand-in for Unity's engine: 2D colliders and trigger messages between overlapping collider boxes
// (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }

		// The collider's size in its object's own space.
		internal virtual Vector2 LocalSize {
			get { return new Vector2(1f, 1f); }
		}

		public Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				Vector3 p = transform.position;
				Vector2 o = offset;
				Vector2 size = LocalSize;
				// The box only offsets and scales the shape and ignores rotation, whereas Unity's
				// bounds enclose the rotated collider; a circle's bounds come out as the same
				// square.
				return new Bounds(new Vector3(p.x + o.x * s.x, p.y + o.y * s.y, p.z),
					new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0f));
			}
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(1f, 1f);

		internal override Vector2 LocalSize {
			get { return size; }
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		internal override Vector2 LocalSize {
			get { return new Vector2(radius * 2f, radius * 2f); }
		}
	}

	// Each frame: pairs of enabled colliders on different active objects whose boxes overlap get
	// OnTriggerEnter2D, then OnTriggerStay2D while they overlap, and OnTriggerExit2D when they part.
	internal static class Triggers
	{
		static readonly Dictionary<long, KeyValuePair<Collider2D, Collider2D>> touching = new Dictionary<long, KeyValuePair<Collider2D, Collider2D>>();

		static bool Live(Collider2D c)
		{
			return !c.destroyed && c.enabledFlag && c.gameObject != null && c.gameObject.activeInHierarchy;
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			Vector3 ac = a.center, asz = a.size, bc = b.center, bsz = b.size;
			if (asz.x <= 0f || asz.y <= 0f || bsz.x <= 0f || bsz.y <= 0f) {
				return false;
			}
			return Math.Abs(ac.x - bc.x) * 2f < asz.x + bsz.x && Math.Abs(ac.y - bc.y) * 2f < asz.y + bsz.y;
		}

		internal static void Step()
		{
			List<Collider2D> live = new List<Collider2D>();
			foreach (Component c in Engine.components) {
				Collider2D col = c as Collider2D;
				if (col != null && Live(col)) {
					live.Add(col);
				}
			}
			Bounds[] boxes = new Bounds[live.Count];
			for (int i = 0; i < live.Count; i++) {
				boxes[i] = live[i].bounds;
			}
			Dictionary<long, KeyValuePair<Collider2D, Collider2D>> now = new Dictionary<long, KeyValuePair<Collider2D, Collider2D>>();
			for (int i = 0; i < live.Count; i++) {
				for (int j = i + 1; j < live.Count; j++) {
					// Unity raises trigger messages only when one collider of the pair is a
					// trigger and a Rigidbody2D takes part, and it tests the real shapes; this
					// stub pairs any two live colliders on different objects whose boxes overlap,
					// whether they are triggers or not.
					if (live[i].gameObject == live[j].gameObject || !Overlap(boxes[i], boxes[j])) {
						continue;
					}
					Collider2D a = live[i], b = live[j];
					if (a.GetInstanceID() > b.GetInstanceID()) {
						Collider2D t = a;
						a = b;
						b = t;
					}
					now[Key(a, b)] = new KeyValuePair<Collider2D, Collider2D>(a, b);
				}
			}
			List<KeyValuePair<Collider2D, Collider2D>> entered = new List<KeyValuePair<Collider2D, Collider2D>>();
			List<KeyValuePair<Collider2D, Collider2D>> stayed = new List<KeyValuePair<Collider2D, Collider2D>>();
			List<KeyValuePair<Collider2D, Collider2D>> exited = new List<KeyValuePair<Collider2D, Collider2D>>();
			foreach (KeyValuePair<long, KeyValuePair<Collider2D, Collider2D>> p in now) {
				(touching.ContainsKey(p.Key) ? stayed : entered).Add(p.Value);
			}
			foreach (KeyValuePair<long, KeyValuePair<Collider2D, Collider2D>> p in touching) {
				if (!now.ContainsKey(p.Key)) {
					exited.Add(p.Value);
				}
			}
			touching.Clear();
			foreach (KeyValuePair<long, KeyValuePair<Collider2D, Collider2D>> p in now) {
				touching[p.Key] = p.Value;
			}
			Send(entered, "OnTriggerEnter2D");
			Send(stayed, "OnTriggerStay2D");
			Send(exited, "OnTriggerExit2D");
		}

		static long Key(Collider2D a, Collider2D b)
		{
			return ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();
		}

		static void Send(List<KeyValuePair<Collider2D, Collider2D>> pairs, string message)
		{
			foreach (KeyValuePair<Collider2D, Collider2D> p in pairs) {
				if (!p.Key.destroyed && p.Key.gameObject.activeInHierarchy) {
					Engine.SendToObject(p.Key.gameObject, message, p.Value, true);
				}
				if (!p.Value.destroyed && p.Value.gameObject.activeInHierarchy) {
					Engine.SendToObject(p.Value.gameObject, message, p.Key, true);
				}
			}
		}

		internal static void Reset()
		{
			touching.Clear();
		}
	}
}
