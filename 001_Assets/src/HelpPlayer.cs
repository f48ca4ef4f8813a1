/*
 * Plays a list of help elements in sequence and owns the audio source that plays their clips.
 * Awake subscribes PlayNextElement to every element's OnStop, so when one element stops, the next
 * one starts. After the last element, currentElement wraps to 0. Play resets all elements and
 * starts the current one. StopCurrent stops them all without chaining to the next, then resets the
 * bar and the sound. Pause and UnPause freeze or restore Time.timeScale and flip the play, pause
 * and restart buttons. The static helpPlayer is set in Awake, and other components subscribe to
 * OnPlayerReset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class HelpPlayer : MonoBehaviour {
    /// <summary>
    /// Fraction of elements passed, or 1 when the list is null or empty. For example, with 4
    /// elements and currentElement 2 it gives 0.5.
    /// </summary>
    public float progress => (elements == null || elements.Count == 0) ? 1: currentElement * 1f / elements.Count;
    public static HelpPlayer helpPlayer;
    public List<HelpElement> elements;
    public int currentElement;
    AudioSource source;
    public Action OnPlayerReset;
    
    public Button playButton;
    public Button pauseButton;
    public Button restartButton;

    public void Play() {
        Reset();
        if (elements != null && elements.Count > 0) {
            // An out-of-range index, such as one left from an earlier run, restarts from the first
            // element.
            if (currentElement < 0 || currentElement >= elements.Count) {
                currentElement = 0;
            }
            elements[currentElement].Play();
        }

        BGMusic.bgMusic.PlayForVideoHelp();
    }

    public void PlayNextElement(HelpElement element) {
        // IndexOf gives -1 for an element not in the list, so playback then starts at element 0.
        currentElement = elements.IndexOf(element) + 1;
        if (currentElement < elements.Count) {
            elements[currentElement].Play();
        } else {
            currentElement = 0;
        }
    }

    public void Next() {
        // Advancing depends on the OnStop subscription made in Awake: stopping the current element
        // is what leads PlayNextElement to start the following one.
        elements[currentElement].Stop();
    }

    public void Previous() {
        // The index is saved first because StopCurrent resets currentElement to 0. From 3 this
        // plays 2; from 0 it stays at 0.
        int index = currentElement;
        StopCurrent();
        currentElement = index - 1;
        if (currentElement < 0) {
            currentElement = 0;
        }
        elements[currentElement].Play();
    }

    public void StopCurrent()
    {
        foreach (var element in elements)
        {
            // The handler is detached so that stopping does not trigger PlayNextElement and
            // restart playback. It is reattached right after so later stops chain again.
            element.OnStop -= PlayNextElement;  
            element.Stop();
            element.OnStop += PlayNextElement;  
        }
        BarControl.barContorl.Reset();
        currentElement = 0;
        StopSound();
    }

    public void PlayerReset() {
        OnPlayerReset?.Invoke();
    }

    public void Reset() {
        foreach (var element in elements) {
            element.enabled = true;
            element.Reset();
        }
    }

    public void Stop() {
        StopCurrent();
        PlayerReset();
        BGMusic.bgMusic.Play();
    }

    public void Restart() {
        Stop();
        Play();
    }

    /// <summary>
    /// This is the only place the OnStop handlers are added. StopCurrent removes and restores them
    /// around each Stop.
    /// </summary>
    void Awake() {
        helpPlayer = this;
        source = GetComponent<AudioSource>();
        foreach (var element in elements) {
            element.OnStop += PlayNextElement;
        }
    }

    void Start() {
        Play();
    }

    public void PlaySound(AudioClip clip) {
        // Asking for the clip that is already playing does not restart it.
        if (source.clip == clip && source.isPlaying) return;
        source.clip = clip;
        source.loop = false;
        source.Play();
    }

    public void StopSound() {
        source.clip = null;
        source.Stop();
    }
    
    public void Pause()
    {
        // The guard keeps a second Pause from pausing twice or changing the buttons again.
        if (PauseController.instance.isPaused) return;
        PauseController.instance.Pause();
        source.Pause();
        Time.timeScale = 0f;
        
        playButton.interactable = true;
        pauseButton.interactable = false;
        restartButton.interactable = false;
    }

    public void UnPause()
    {
        if(!PauseController.instance.isPaused) return;
        PauseController.instance.UnPause();
        source.UnPause();
        Time.timeScale = 1f;
        
        playButton.interactable = false;
        pauseButton.interactable = true;
        restartButton.interactable = true;
    }
}
