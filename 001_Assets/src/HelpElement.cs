/*
 * Base for one timed step of a help sequence. Play marks the step as playing and records its start
 * time. If a clip is set, Play stretches playTime to the clip length plus silence at both ends and
 * plays the clip through HelpPlayer. It can also start noise on a local AudioSource and a
 * coroutine that drives BarControl, then hands over to the subclass's Perform. Subclasses end a
 * step by calling Stop, which clears coroutines and pending Invokes, optionally empties the bar,
 * stops noise, raises OnStop and disables the component. Awake fixes the noise window and then
 * calls Prepare.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class HelpElement : MonoBehaviour
{

    public float playTime = 1f;
    
    private bool _isPlaying = false;

    protected bool isSoundPlayed = false;

    public AudioClip clip;   
    
    public bool workWithBar = false;

    public bool resetBarAfterMe;

    public bool fastBar;

    public float[] values;

    public float[] times;

    public AudioClip noise;

    public AudioSource source;

    public float borderSilenceTimes = 0.3f;

    public float noiseStartTime;

    public float noiseEndTime;

    protected bool playNoiseOnces;

    /// <summary>
    /// Invokes when it time to stop this element
    /// </summary>
    /// <param name="element">element that invoke</param>
    public delegate void HelpDelegate(HelpElement element);

    public event HelpDelegate OnStop;

    public bool isPlaying
    {
        get { return _isPlaying; }
    }

    public float clipTime
    {
        get
        {
            if (clip == null)
            {
                return 0;
            }
            return clip.length;
        }
    }

    protected float startTime;

    protected float alreadyPlayedTime;

    /// <summary>
    /// Adds HelpPlayer.PlayNextElement only when OnStop already has a handler; with no handler,
    /// nothing is subscribed.
    /// </summary>
    public void connectToPlayer()
    {
        if (OnStop != null)
        {
            OnStop += HelpPlayer.helpPlayer.PlayNextElement;
        }
    }

    protected void AdjustTimeToClip(float additionaltime)
    {
        playTime = clipTime + additionaltime;
    }

    /// <summary>
    /// With borderSilenceTimes 0.3 and a 2 s clip, playTime becomes 2.6.
    /// </summary>
    protected void AdjustTimeToClipAndBorders()
    {
        AdjustTimeToClip(2*borderSilenceTimes);
    }

    public void Play()
    {
        _isPlaying = true;
        startTime = Time.time;
        if (clip != null)
        {
            AdjustTimeToClipAndBorders();
            HelpPlayer.helpPlayer.PlaySound(clip);
        }

        if (isReadyForNoise)
        {
            StartNoise();
        }

        if (workWithBar)
        {
            StartCoroutine(WorkWithBar());
        }

        Perform();
    }


    /// <summary>
    /// times holds the delays between steps, not absolute times, and needs at least as many entries
    /// as values. For example, values {2,5} with times {1,0.5} set 2 at 1 s and 5 at 1.5 s.
    /// </summary>
    protected IEnumerator WorkWithBar()
    {
        for (int i = 0; i < values.Length; i++)
        {
            yield return new WaitForSeconds(times[i]);
            if (fastBar)
            {
               BarControl.barContorl.setValueInstant(values[i]);
            }
            else
            {
               BarControl.barContorl.setValue(values[i]);
            }
        }
    }

    public bool isReadyForNoise
    {
        get
        {
            return source != null && noise != null;
        }
    }
    
    /// <summary>
    /// Throws when the noise would begin after the step ends. The noise loops unless Awake made it
    /// one-shot.
    /// </summary>
    protected void StartNoise()
    {
        if (noiseStartTime >= playTime)
        {
            throw new Exception("Noise start time out of the element life time");
        }

        source.clip = noise;
        source.loop = !playNoiseOnces;
   
        StartCoroutine(MakeNoise());

    }

    protected void StopNoise()
    {
        if (source != null && source.clip != null)
        {
            source.Stop();
            source.clip = null;
        }
    }


    protected IEnumerator MakeNoise()
    {
        yield return new WaitForSeconds(noiseStartTime);
        source.Play();
        yield return new WaitForSeconds(noiseEndTime  - noiseStartTime);
        StopNoise();
    }

    protected abstract void Perform();

    /// <summary>
    /// Pause the element
    /// </summary>
    public void Pause()
    {
        _isPlaying = false;
        alreadyPlayedTime = Time.time - startTime;
        if (clip != null)
        {
            HelpPlayer.helpPlayer.StopSound();
        }
        
        PausePerform();
    }

    protected virtual void PausePerform()
    {

    }

    public virtual void Reset()
    {
        
    }

    protected abstract void Prepare();

    private void Awake()
    {
        if (isReadyForNoise)
        {
            // A zero end time means the noise plays once and ends one noise length after it
            // starts.
            if (noiseEndTime == 0)
            {
                playNoiseOnces = true;
                noiseEndTime = noiseStartTime + noise.length;
            }

            // Clamps the noise to the step's life. With a 3 s clip and 0.3 borders the life is 3.6
            // s, so noise starting at 1 s from a 4 s clip would end at 3.6 s less one frame.
            float lifeTime = clip != null ? clipTime + 2*borderSilenceTimes : playTime;
            if (noiseEndTime > lifeTime)
            {
                noiseEndTime = lifeTime - Time.deltaTime;
            }
        }

        Prepare();
    }

    public void PlaySound()
    {
        HelpPlayer.helpPlayer.PlaySound(clip);
    }

    /// <summary>
    /// You must call this function when you extending this class
    /// </summary>
    public virtual void Stop()
    {
        _isPlaying = false;
        startTime = 0;
        alreadyPlayedTime = 0;
        StopAllCoroutines();
        CancelInvoke();
        if (workWithBar && resetBarAfterMe)
        {
            BarControl.barContorl.Reset();
        }

        StopNoise();

        if (OnStop != null)
        {
            OnStop(this);
        }

        enabled = false;
    }
}
