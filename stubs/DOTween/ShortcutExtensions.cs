// Stand-in for DOTween's shortcut and settings extension methods (DG.Tweening.ShortcutExtensions, TweenSettingsExtensions) that the game calls.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			Vector3 start = Vector3.zero;
			return new Tweener(target, duration,
				() => { start = target.position; },
				t => { target.position = snap(lerp(start, endValue, t), snapping); });
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			float start = 0f;
			return new Tweener(target, duration,
				() => { start = target.position.x; },
				t => {
					Vector3 p = target.position;
					p.x = snap(start + (endValue - start) * t, snapping);
					target.position = p;
				});
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			float start = 0f;
			return new Tweener(target, duration,
				() => { start = target.localPosition.y; },
				t => {
					Vector3 p = target.localPosition;
					p.y = snap(start + (endValue - start) * t, snapping);
					target.localPosition = p;
				});
		}

		/// <summary>
		/// Moves to endValue while jumping numJumps times (at least once) jumpPower high over the
		/// straight line.
		/// </summary>
		public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
		{
			if (numJumps < 1) {
				numJumps = 1;
			}
			Vector3 start = Vector3.zero;
			return new Sequence(target, duration,
				() => { start = target.position; },
				t => {
					Vector3 p = lerp(start, endValue, t);
					if (t < 1f) {
						float f = t * numJumps;
						f -= (float)Math.Floor(f);
						p.y += jumpPower * 4f * f * (1f - f);
					}
					target.position = snap(p, snapping);
				});
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 start = Vector3.zero;
			return new Tweener(target, duration,
				() => { start = target.localScale; },
				t => { target.localScale = lerp(start, endValue, t); });
		}

		/// <summary>
		/// Shakes the position around where it was when the tween started, up to strength on each
		/// axis, changing direction vibrato times a second and fading out; it ends back at the start.
		/// </summary>
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false)
		{
			Vector3 start = Vector3.zero;
			Vector3 offset = Vector3.zero;
			int lastShake = -1;
			System.Random random = new System.Random();
			return new Tweener(target, duration,
				() => { start = target.position; },
				t => {
					if (t >= 1f) {
						target.position = start;
						return;
					}
					int shake = (int)(t * duration * Math.Max(1, vibrato));
					if (shake != lastShake) {
						lastShake = shake;
						offset = new Vector3(
							strength.x * (float)(random.NextDouble() * 2 - 1),
							strength.y * (float)(random.NextDouble() * 2 - 1),
							strength.z * (float)(random.NextDouble() * 2 - 1));
					}
					float fade = 1f - t;
					Vector3 p = new Vector3(start.x + offset.x * fade, start.y + offset.y * fade, start.z + offset.z * fade);
					target.position = snap(p, snapping);
				});
		}

		public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
		{
			Color start = Color.white;
			return new Tweener(target, duration,
				() => { start = target.color; },
				t => {
					target.color = new Color(
						start.r + (endValue.r - start.r) * t,
						start.g + (endValue.g - start.g) * t,
						start.b + (endValue.b - start.b) * t,
						start.a + (endValue.a - start.a) * t);
				});
		}

		/// <summary>Kills every tween of target (completing each first when complete is true); returns how many.</summary>
		public static int DOKill(this Component target, bool complete = false)
		{
			return TweenManager.kill(target, complete);
		}

		private static Vector3 lerp(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		private static Vector3 snap(Vector3 v, bool snapping)
		{
			return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
		}

		private static float snap(float v, bool snapping)
		{
			return snapping ? (float)Math.Round(v) : v;
		}
	}

	public static class TweenSettingsExtensions
	{
		/// <summary>Sets the callback run once when the tween ends (never for a killed tween).</summary>
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		/// <summary>Plays the tween loops times, restarting from its start value each time; -1 loops forever.</summary>
		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
			return t;
		}
	}
}
