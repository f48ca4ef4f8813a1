/*
 * Plays an AudioSource clip and, while it plays, mutes an exposed mixer parameter and stops the
 * background music and an optional main source. Play and Pause toggle the play and pause buttons,
 * the frames and isPaused. Update restores the mixer parameter whenever the clip is not playing,
 * and restarts mainSource once the clip ends if it was stopped for it. The volume to restore is
 * read in Awake and refreshed before each mute.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;


public class VideoPlayer : MonoBehaviour
{
    AudioSource source;
    AudioClip clip;

    public Button next;
    public Button prev;
    public Button restart;
    public Button play;
    public Button pause;

    public GameObject playFrame;
    public GameObject pauseFrame;


    private int nextMovie
    {
        get
        {
            return movieToPlay + 1;
        }
    }
    private int prevMovie
    {
        get
        {
            return movieToPlay - 1;
        }
    }
    public void PlayNextDelayed()
    {
        // Invoke finds the method by name after half a second, so renaming PlayNext breaks this
        // call without a compile error.
        Invoke("PlayNext", 0.5f);
    }

    public void PlayNext()
    {
        // GotoNext pauses, which restarts the background music, and Play then stops it again.
        GotoNext();
        Play();
        MuteMain();
    }

    public void PlayPrev()
    {
        movieToPlay = prevMovie;
        Play();
        MuteMain();
    }

    private void GotoNext()
    {
        movieToPlay = nextMovie;
        Pause();
    }

    private void MuteMain()
    {
        if (mainMixer.GetFloat("Boy", out float vol))
        {
            // A reading at or below -80 is not stored, so muting twice does not overwrite the
            // saved volume with the muted level.
            if (vol > -80f)
            {
                mainVolume = vol;
            }
        }
        else
        {
            // If the parameter cannot be read, 0 is saved and later restored.
            mainVolume = 0;
            Debug.Log("Can't get volume settings");
        }
        // The parameter is set to -80 whether or not the read succeeded.
        mainMixer.SetFloat("Boy", -80);
    }

    private void UnMuteMain()
    {
        mainMixer.SetFloat("Boy", mainVolume);
    }
    
    void Awake()
    {
        source = GetComponent<AudioSource>();
        // Records the starting value, so UnMuteMain has something to restore before any mute has
        // happened.
        if (mainMixer.GetFloat("Boy", out float vol))
        {
            mainVolume = vol;
        }
        else
        {
            mainVolume = 0;
        }
    }

    
    public void Play()
    {
        source.Play();
        pause.interactable = true;
        play.interactable = false;
        isPaused = false;
        MuteMain();
        // BGMusic.bgMusic must be set before Play or Pause runs.
        BGMusic.bgMusic.Stop();
        playFrame.SetActive(true);
        pauseFrame.SetActive(false);
    }
    public void Pause()
    {
        playFrame.SetActive(false);
        pauseFrame.SetActive(true);
        source.Pause();
        pause.interactable = false;
        play.interactable = true;
        isPaused = true;
        BGMusic.bgMusic.Play();
    }

    public void ExternalPause()
    {
        Pause();
        // Unlike Pause, this also restores the mixer parameter immediately.
        UnMuteMain();
    }

    public void Restart()
    {
        // Stop followed by Play starts the clip from the beginning; the frames and the background
        // music are left as they were.
        source.Stop();
        source.Play();
        pause.interactable = true;
        play.interactable = false;
        isPaused = false;
        MuteMain();
    }
    public AudioMixer mainMixer;
    public AudioMixer musicMixer;
    public AudioSource mainSource;
    public bool isPaused;

    int movieToPlay = 0;
    /// <summary>
    /// StartMain clears this, so mainSource is restarted only once after each stop.
    /// </summary>
    bool mainPlayed = false;
    float mainVolume;
    float musicVolume;
    void StartMain()
    {
        if (mainSource != null)
        {
            mainSource.Play();
        }
        mainPlayed = false;
    }
    void Update()
    {
        // The main group is restored whenever the lesson clip is not playing.
        if (!source.isPlaying)
        {
            UnMuteMain();
        }
        if (mainPlayed && !source.isPlaying)
        {
            StartMain();
        }
        // Playback of mainSource is stopped while the lesson clip plays, and it is restarted once
        // the clip is no longer playing via mainPlayed.
        if (mainSource != null && mainSource.isPlaying && source.isPlaying)
        {
            mainSource.Stop();
            mainPlayed = true;
        }
    }
}
