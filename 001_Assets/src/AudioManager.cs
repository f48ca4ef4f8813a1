/*
 * Holds a shared set of named sounds and gives each its own AudioSource, set from the sound's
 * clip, volume, pitch and loop. It plays, stops and mutes those sounds by name. A second instance
 * normally destroys its object, but when PreloaderContent.outOfAccount is set it takes over and
 * builds fresh sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	private string isPlaying = "";

	public static AudioManager instance;
	public List<Sound> sounds;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else if (!PreloaderContent.outOfAccount)
		{
			Destroy(gameObject);
			return;
		}
		else
			instance = this;

		foreach (var sound in sounds)
		{
			sound.source = gameObject.AddComponent<AudioSource>();
			sound.source.clip = sound.clip;
			sound.source.volume = sound.volume;
			sound.source.pitch = sound.pitch;
			sound.source.loop = sound.loop;
		}
	}

	public void Play(string name)
	{
		var sound = sounds.Find(item => item.name == name);
		// An unknown name or a sound already playing is ignored, so repeated calls never restart
		// it.
		if (sound == null || sound.source.isPlaying)
			return;

		sound.source.Play();
	}

	public void PlayWithVolume(string name, float volume)
	{
		var sound = sounds.Find(item => item.name == name);
		if (sound == null)
			return;
		// The volume is updated even while the sound plays; only the restart is skipped.
		sound.source.volume = Mathf.Clamp01(volume);
		if (sound.source.isPlaying)
			return;

		sound.source.Play();
	}

	/// <summary>
	/// As an iterator it does nothing until run as a coroutine; after the wait it plays without
	/// checking whether the sound is already playing.
	/// </summary>
	public System.Collections.IEnumerator Play(string name, float time)
	{
		yield return new CustomWaitForSecondsRealtime(time, () =>
		{
			var sound = sounds.Find(item => item.name == name);
			sound?.source.Play();
		});
	}

	public void Stop(string name)
	{
		var sound = sounds.Find(item => item.name == name);
		sound?.source.Stop();
	}

	public void MuteAllSounds(bool mute)
	{
		MuteAllSoundsWithExcepted(mute, Enumerable.Empty<string>());
	}

	public void MuteAllSoundsWithExcepted(bool mute, IEnumerable<string> exceptedSounds)
	{
		foreach (var sound in sounds.Where(sound => !exceptedSounds.Contains(sound.name)))
		{
			sound.source.mute = mute;
		}
	}

	public static void MuteAudioListener()
	{
		AudioListener.pause = true;
	}

	public static void UnMuteAudioListener()
	{
		AudioListener.pause = false;
	}

	[Obsolete("Устаревшее использование, используйте класс ClickSoundHelper")]
	public static void ClickSound()
	{
		instance.Play("Click");
	}
}
