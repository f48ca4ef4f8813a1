/*
 * Plays background music from a random clip and starts another random clip each time the current
 * clip's length has passed. Update compares real time since startup with the start time plus the
 * track length and calls Play when it is exceeded. PlayClip resets that timer, or pushes it to
 * infinity when loop is off. Awake stores the instance in the static bgMusic.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class BGMusic : MonoBehaviour
{
	public float playBGMusicTime = 0.01f;
	public AudioClip[] clips = new AudioClip[0];
	public bool loop = true;

	public static BGMusic bgMusic;
	public AudioClip videoHelpMusic;
	
	private AudioSource audioSource;

	private float _currentTime;
	private float _trackTime;

	void Awake () {
		bgMusic = this;
		audioSource = GetComponent<AudioSource>();
	}

	protected virtual void Start()
	{
		// The first Play runs once realtimeSinceStartup passes this level time plus
		// playBGMusicTime.
		_currentTime = Time.timeSinceLevelLoad;
		_trackTime = playBGMusicTime;
	}

	void Update () {
		if (Time.realtimeSinceStartup > _currentTime + _trackTime)
		{
			Play();
		}
	}

	public void PlayForVideoHelp()
	{
		PlayClip(videoHelpMusic);
	}
	
	public void Play ()
	{
		// An empty or null clip list stops playback instead of choosing a clip.
		if (clips == null || clips.Length < 1)
		{
			Stop();
			return;
		}
		PlayClip(clips[Random.Range(0, clips.Length)]);
	}

	public void Stop()
	{
		audioSource.Stop();
		audioSource.clip = null;
	}
	
	public void PlayClip(AudioClip clip)
	{
		if (clip == null)
			throw new AudioClipMissedException("BGmusic audioClip null(not link in editor or not found in resources and hdd)");
		
		audioSource.clip = clip;
		audioSource.Play();
		// Without loop the timer is pushed out of reach, so Update does not play again.
		if (!loop)
		{
			_trackTime = float.PositiveInfinity;
			return;
		}

		_currentTime = Time.realtimeSinceStartup;
		_trackTime = audioSource.clip.length;
	}
}
