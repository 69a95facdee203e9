// Stand-in for DOTween's tween types (DG.Tweening.Tween, Tweener, Sequence, Ease, TweenCallback), advanced by the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
		Unset,
		Linear,
		InQuad,
		OutQuad,
		InOutQuad,
	}

	/// <summary>
	/// A running tween: on its first frame it reads its start value, then each frame it sets its
	/// target's value for the eased time, ends exactly at the end value and calls OnComplete once.
	/// A tween whose target was destroyed is killed without its callback.
	/// </summary>
	public abstract class Tween
	{
		internal readonly UnityEngine.Object target;
		internal readonly float duration;
		internal Ease ease = Ease.OutQuad;
		internal int loops = 1;
		internal TweenCallback onComplete;
		internal bool active = true;

		private readonly Action begin;
		private readonly Action<float> apply;
		private bool started;
		private float elapsed;
		private int completedLoops;

		internal Tween(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
		{
			this.target = target;
			this.duration = duration;
			this.begin = begin;
			this.apply = apply;
			TweenManager.add(this);
		}

		internal bool targetDestroyed {
			get { return target == null; }
		}

		/// <summary>Advances by dt seconds; true when the last loop has ended.</summary>
		internal bool step(float dt)
		{
			if (!started) {
				started = true;
				begin();
			}
			if (duration <= 0f) {
				apply(1f);
				return loops >= 0;
			}
			elapsed += dt;
			while (elapsed >= duration) {
				completedLoops++;
				if (loops >= 0 && completedLoops >= loops) {
					apply(1f);
					return true;
				}
				elapsed -= duration;
			}
			apply(evaluate(ease, elapsed / duration));
			return false;
		}

		/// <summary>Sets the end value at once and calls OnComplete (used by DOKill(true)).</summary>
		internal void complete()
		{
			if (!started) {
				started = true;
				begin();
			}
			apply(1f);
			active = false;
			if (onComplete != null) {
				onComplete();
			}
		}

		internal static float evaluate(Ease ease, float t)
		{
			switch (ease) {
			case Ease.Linear:
				return t;
			case Ease.InQuad:
				return t * t;
			case Ease.InOutQuad:
				return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			default:
				// Unset and OutQuad: DOTween's default ease.
				return 1f - (1f - t) * (1f - t);
			}
		}
	}

	/// <summary>A tween of one value of one target.</summary>
	public class Tweener : Tween
	{
		internal Tweener(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
			: base(target, duration, begin, apply)
		{
		}
	}

	/// <summary>A composed tween (DOJump's move plus its jumps), played as one.</summary>
	public sealed class Sequence : Tween
	{
		internal Sequence(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
			: base(target, duration, begin, apply)
		{
		}
	}

	/// <summary>Runs every live tween once per engine frame.</summary>
	internal static class TweenManager
	{
		private static readonly List<Tween> tweens = new List<Tween>();
		private static bool subscribed;

		internal static void add(Tween tween)
		{
			if (!subscribed) {
				subscribed = true;
				EngineHost.FrameUpdate += update;
			}
			tweens.Add(tween);
		}

		internal static int kill(UnityEngine.Object target, bool complete)
		{
			int count = 0;
			foreach (Tween tween in tweens.ToArray()) {
				if (tween.active && ReferenceEquals(tween.target, target)) {
					count++;
					if (complete) {
						tween.complete();
					} else {
						tween.active = false;
					}
				}
			}
			tweens.RemoveAll(t => !t.active);
			return count;
		}

		private static void update(float deltaTime)
		{
			foreach (Tween tween in tweens.ToArray()) {
				if (!tween.active) {
					continue;
				}
				if (tween.targetDestroyed) {
					tween.active = false;
					continue;
				}
				if (tween.step(deltaTime)) {
					tween.active = false;
					if (tween.onComplete != null) {
						try {
							tween.onComplete();
						} catch (Exception e) {
							Debug.LogError("tween OnComplete callback failed: " + e);
						}
					}
				}
			}
			tweens.RemoveAll(t => !t.active);
		}
	}
}
