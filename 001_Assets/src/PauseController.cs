using System;
using UnityEngine;

/// <summary>
/// The game's pause flag. What runs on pause (time scale, tasks, sound) is done by the callers;
/// callbacks added during a pause run once, at the next UnPause.
/// </summary>
public class PauseController : MonoBehaviour
{
    public static PauseController instance;

    public bool isPaused { get; private set; }

    private Action onUnPause;

    private void Awake()
    {
        if (instance == null || PreloaderContent.outOfAccount)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Pause()
    {
        isPaused = true;
    }

    public void UnPause()
    {
        isPaused = false;
        var callbacks = onUnPause;
        onUnPause = null;
        callbacks?.Invoke();
    }

    /// <summary>
    /// Pauses and holds the speech that is playing, so it goes on from there.
    /// </summary>
    public void PauseAndSaveSpeechCashe()
    {
        Pause();
        SpeechCashe.speechCashe.PauseSound();
    }

    public void UnPauseAndSaveSpeechCashe(Action callback)
    {
        UnPause();
        SpeechCashe.speechCashe.ContinueSound();
        callback?.Invoke();
    }

    public void AddCallback(Action callback)
    {
        onUnPause += callback;
    }
}
