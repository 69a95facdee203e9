// Stand-in for part of Unity's engine: animation (AnimationClip, RuntimeAnimatorController, AnimatorOverrideController, Animator, AnimatorStateInfo) (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		// Clips carry no keyframes in this build; a placeholder clip lasts one second.
		public AnimationClip()
		{
		}

		public float length { get; set; } = 1f;
		public float frameRate { get; set; } = 60f;
	}

	public class RuntimeAnimatorController : Object
	{
		internal readonly List<AnimationClip> clips = new List<AnimationClip>();

		// Placeholder controllers (no state machines in this build) have no clips until given some.
		protected internal RuntimeAnimatorController()
		{
		}

		public virtual AnimationClip[] animationClips => clips.ToArray();

		// The clip a state plays: the clip of that name, or null.
		internal virtual AnimationClip ClipFor(string stateName)
		{
			foreach (AnimationClip c in clips) {
				if (c != null && c.name == stateName) return c;
			}
			return null;
		}
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController()
		{
		}

		public AnimatorOverrideController(RuntimeAnimatorController controller)
		{
			runtimeAnimatorController = controller;
		}

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// The clip used in place of the controller's clip of that name (the original when not overridden).
		public AnimationClip this[string name] {
			get {
				AnimationClip c;
				if (overrides.TryGetValue(name, out c) && c != null) return c;
				return runtimeAnimatorController == null ? null : runtimeAnimatorController.ClipFor(name);
			}
			set {
				if (value == null) overrides.Remove(name);
				else overrides[name] = value;
			}
		}

		public override AnimationClip[] animationClips {
			get {
				List<AnimationClip> list = new List<AnimationClip>();
				if (runtimeAnimatorController != null) {
					foreach (AnimationClip c in runtimeAnimatorController.animationClips) {
						list.Add(c == null ? null : this[c.name]);
					}
				}
				return list.ToArray();
			}
		}

		internal override AnimationClip ClipFor(string stateName)
		{
			return this[stateName];
		}
	}

	public struct AnimatorStateInfo
	{
		internal string stateName;
		internal float stateLength;
		internal float stateNormalizedTime;

		public float length => stateLength;
		public float normalizedTime => stateNormalizedTime;

		public bool IsName(string name) => name == stateName;
	}

	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		string currentState = "";
		float stateTime;          // seconds played in the current state
		float lastUpdate = Time.time;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;

		// Advances the state's clock by the game time passed while enabled and active.
		void Advance()
		{
			float now = Time.time;
			if (isActiveAndEnabled) stateTime += (now - lastUpdate) * speed;
			lastUpdate = now;
		}

		public void Play(string stateName)
		{
			Play(stateName, -1, 0f);
		}

		public void Play(string stateName, int layer)
		{
			Play(stateName, layer, 0f);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			Advance();
			currentState = stateName ?? "";
			stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * StateLength();
		}

		float StateLength()
		{
			AnimationClip clip = runtimeAnimatorController == null ? null : runtimeAnimatorController.ClipFor(currentState);
			return clip != null && clip.length > 0f ? clip.length : 1f;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Advance();
			float len = StateLength();
			return new AnimatorStateInfo {
				stateName = currentState,
				stateLength = len,
				stateNormalizedTime = stateTime / len
			};
		}

		public void SetTrigger(string name) { parameters[name] = true; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }

		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
		public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
		public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
	}
}
