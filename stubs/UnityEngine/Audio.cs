// Stand-in for part of Unity's engine: audio (AudioClip, AudioSource). Nothing sounds; playback state is kept (engine not rebuilt).
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		// Clips carry no samples in this build; a placeholder clip lasts one second.
		internal AudioClip()
		{
		}

		public float length { get; internal set; } = 1f;
	}

	public sealed class AudioSource : Behaviour
	{
		float volumeValue = 1f;
		bool playing;
		float playStart;          // Time.time when the current play began
		float oneShotsEnd = float.NegativeInfinity;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float pitch { get; set; } = 1f;

		public float volume {
			get { return volumeValue; }
			set { volumeValue = Mathf.Clamp01(value); }
		}

		float ClipDuration(AudioClip c)
		{
			float p = Math.Abs(pitch);
			return c == null ? 0f : (p > 0f ? c.length / p : float.PositiveInfinity);
		}

		// True while the clip (or a one-shot) would still be sounding.
		public bool isPlaying {
			get {
				if (!isActiveAndEnabled) return false;
				float now = Time.time;
				if (now < oneShotsEnd) return true;
				if (!playing || clip == null) return false;
				return loop || now - playStart < ClipDuration(clip);
			}
		}

		public void Play()
		{
			if (!isActiveAndEnabled) {
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			playing = true;
			playStart = Time.time;
		}

		public void Stop()
		{
			playing = false;
			oneShotsEnd = float.NegativeInfinity;
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		// Plays over whatever plays already, until it ends or Stop is called.
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null || !isActiveAndEnabled) return;
			oneShotsEnd = Math.Max(oneShotsEnd, Time.time + ClipDuration(clip));
		}
	}
}
