using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plays the sound effects and the background music. Sound names are the names of the clips in
/// Resources/Sounds. Effects play at the SFX volume and music at the BGM volume of UserPref;
/// the music follows a change of the BGM volume while it plays. Lives across scenes.
/// </summary>
public class SoundManager : MonoBehaviour
{
	private const string SOUND_DIR = "Sounds/";
	/// <summary>
	/// At most this many effects sound at once; beyond that the sources are cut off and reused in turn.
	/// </summary>
	private const int MAX_SFX_SOURCES = 16;

	private static SoundManager instance;

	private AudioSource bgmSource;
	private List<AudioSource> sfxSources = new List<AudioSource>();
	private int nextSfxSourceIdx = 0;
	private Dictionary<string, AudioClip> clipDic = new Dictionary<string, AudioClip>();

	public string currBGMName { get; private set; }
	public string lastSoundName { get; private set; }
	public AudioClip lastClip { get; private set; }

	public static SoundManager getInstance()
	{
		if (instance == null) {
			GameObject go = new GameObject("SoundManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<SoundManager>();
		}
		return instance;
	}

	#region static API

	/// <summary>
	/// bExclusive: the sound is not started again while it is still playing.
	/// </summary>
	public static void play(string name, float delay = 0f, bool bExclusive = false)
	{
		getInstance().playSound(name, false, Vector3.zero, delay, -1, bExclusive, 1f);
	}

	/// <summary>
	/// Plays the sound at a world position. maxInstances caps how many copies of this sound play
	/// at once (-1: no cap); volume scales the SFX volume.
	/// </summary>
	public static void play(string name, Vector3 pos, float delay = 0f, int maxInstances = -1, bool bExclusive = false, float volume = 1f)
	{
		getInstance().playSound(name, true, pos, delay, maxInstances, bExclusive, volume);
	}

	public static void playBGM(string name)
	{
		getInstance().playMusic(name);
	}

	public static void playError()
	{
		play("error");
	}

	public static void playPickUp()
	{
		play("pick_up");
	}

	public static void playJump()
	{
		play("jump");
	}

	#endregion

	public void playSoundEffectByName(string name)
	{
		playSound(name, false, Vector3.zero, 0f, -1, false, 1f);
	}

	void Update()
	{
		if (bgmSource != null) {
			bgmSource.volume = UserPref.getBGMVolume();
		}
	}

	private void playMusic(string name)
	{
		if (bgmSource == null) {
			bgmSource = gameObject.AddComponent<AudioSource>();
			bgmSource.loop = true;
		}
		// The same music goes on without starting over.
		if (name == currBGMName && bgmSource.isPlaying) {
			return;
		}
		AudioClip clip = getClip(name);
		if (clip == null) {
			return;
		}
		currBGMName = name;
		bgmSource.clip = clip;
		bgmSource.volume = UserPref.getBGMVolume();
		bgmSource.Play();
	}

	private void playSound(string name, bool bPositional, Vector3 pos, float delay, int maxInstances, bool bExclusive, float volume)
	{
		if (delay > 0f) {
			StartCoroutine(delayPlaySound(name, bPositional, pos, delay, maxInstances, bExclusive, volume));
			return;
		}

		AudioClip clip = getClip(name);
		if (clip == null) {
			return;
		}
		int playingCount = getPlayingCount(clip);
		if (bExclusive && playingCount > 0) {
			return;
		}
		if (maxInstances >= 0 && playingCount >= maxInstances) {
			return;
		}

		AudioSource source = getFreeSfxSource();
		if (bPositional) {
			source.transform.position = pos;
		} else {
			source.transform.localPosition = Vector3.zero;
		}
		source.clip = clip;
		source.loop = false;
		source.volume = UserPref.getSFXVolume() * volume;
		source.Play();

		lastSoundName = name;
		lastClip = clip;
	}

	private IEnumerator delayPlaySound(string name, bool bPositional, Vector3 pos, float delay, int maxInstances, bool bExclusive, float volume)
	{
		yield return new WaitForSeconds(delay);
		playSound(name, bPositional, pos, 0f, maxInstances, bExclusive, volume);
	}

	private AudioClip getClip(string name)
	{
		if (string.IsNullOrEmpty(name)) {
			return null;
		}
		AudioClip clip;
		if (!clipDic.TryGetValue(name, out clip) || clip == null) {
			clip = Resources.Load<AudioClip>(SOUND_DIR + name);
			if (clip == null) {
				Utils.logWarning("cannot find the sound: " + name);
				return null;
			}
			clipDic[name] = clip;
		}
		return clip;
	}

	private int getPlayingCount(AudioClip clip)
	{
		int count = 0;
		foreach (AudioSource source in sfxSources) {
			if (source.isPlaying && source.clip == clip) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Each effect plays from a child object of its own, so it can sit at its own position.
	/// </summary>
	private AudioSource getFreeSfxSource()
	{
		foreach (AudioSource source in sfxSources) {
			if (!source.isPlaying) {
				return source;
			}
		}
		if (sfxSources.Count < MAX_SFX_SOURCES) {
			GameObject child = new GameObject("SFX " + sfxSources.Count);
			child.transform.SetParent(transform);
			AudioSource newSource = child.AddComponent<AudioSource>();
			sfxSources.Add(newSource);
			return newSource;
		}
		AudioSource oldest = sfxSources[nextSfxSourceIdx];
		nextSfxSourceIdx = (nextSfxSourceIdx + 1) % sfxSources.Count;
		oldest.Stop();
		return oldest;
	}
}
