/*
 * Drives the boy character's talk animation, voice clip and subtitles, plus a set of laboratory
 * animators and particles that freeze on pause. Say stores the pending clip and text and raises
 * the animator's IsTalk flag; animation timeline events then call Timeline_SayCurrent to play the
 * clip and Timeline_SayComplete to finish. StopCurrent clears IsTalk shortly before the clip ends,
 * and OnSayComplete is raised only after that. The SayAfter methods first jump to a
 * sensor-specific finishing animation, feeding it the sensor value, and SayAndPlay chooses among
 * them by the current sensor type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Animator))]
public class Boy : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static Boy boy;
    /// <summary>
    /// Invoking this event does not remove subscribers; they stay until removed or ClearCallBacks
    /// runs.
    /// </summary>
    public event Action OnSayComplete;

    [SerializeField]
    private List<Animator> laboratoryAnimators;

    [SerializeField]
    private List<ParticleSystem> laboratoryParticles;

    private AudioSource audioSource;
    private Animator animator;
    private AudioClip voice;
    /// <summary>
    /// Together with voice this forms the pending line; a null clip or empty text means there is
    /// nothing to say.
    /// </summary>
    private string text = string.Empty;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        animator = GetComponent<Animator>();
        boy = this;
    }

    public bool IsTalk
    {
        get
        {
            return animator.GetBool("IsTalk");
        }
    }

    public void Say(AudioClip voice, string text)
    {
        this.voice = voice;
        this.text = text;

        // When IsTalk is already set, the animator will not transition again, so the line plays at
        // once. Otherwise setting the flag lets the animation reach its timeline event.
        if (animator.GetBool("IsTalk"))
        {
            Timeline_SayCurrent();
        }
        else
        {
            animator.SetBool("IsTalk", true);
        }
    }

    public void Say(Task.Info info)
    {
        Say(info.clip, info.say);
    }

    public void Say(Task.Info info, Action callBack)
    {
        Say(info);
        OnSayComplete += callBack;
    }

    public void SayAndPlay(AnimationData animationData, Task.Info info, Action callBack)
    {
        // Subscribed before the switch, so the callback stays attached even on the default branch,
        // which starts no speech.
        OnSayComplete += callBack;
        MissionControl.missionControl.SpeedUpOff();
        
        if (info.clip == null) Debug.LogError($"{info.id} clip is null");
        // Picks the finishing animation by the current sensor type; Pulse and Power only speak,
        // with no animation.
        switch (SensorsController.sensorsController.CurrentSensor.Type)
        {
            case SensorType.Temperature:
                SayAfterTemperature(animationData.value, info.clip, info.say);
                break;
            case SensorType.Light:
                SayAfterLight(info.clip, info.say);
                break;
            case SensorType.Sound:
                SayAfterSound(animationData.value, info.clip, info.say);
                break;
            case SensorType.Electricity:
                SayAfterElectricity(animationData.value, info.clip, info.say);
                break;
            case SensorType.Magnet:
                SayAfterMagnet(info.clip, info.say);
                break;
            case SensorType.Ph:
                SayAfterBlend(animationData.value, false, info.clip, info.say);
                break;
            case SensorType.Pulse:
                Say(info);
                //У пульса нет анимации, отсюда solution
                break;
            case SensorType.Power:
                Say(info);
                break;
            default:
                break;
        }

    }

    public struct AnimationData
    {
        public double value;
    }

    public void Pause()
    {
        // The clip is also stopped and cleared, so UnPause replays the line from the start instead
        // of resuming it.
        audioSource.Pause();
        audioSource.Stop();
        audioSource.clip = null;
        animator.speed = 0;

        foreach (var item in laboratoryAnimators)
        {
            item.speed = 0;
        }

        foreach (var item in laboratoryParticles)
        {
            item.Pause();
        }
    }

    public void UnPause()
    {
        UnFreezeAnimationsAndParticles();

        // A line that was still in progress when paused is replayed from the beginning.
        if (animator.GetBool("IsTalk"))
        {
            Timeline_SayCurrent();
        }
    }

    public void UnFreezeAnimationsAndParticles()
    {
        animator.speed = 1;

        foreach (var item in laboratoryAnimators)
        {
            item.speed = 1;
        }

        foreach (var item in laboratoryParticles)
        {
            item.Play();
        }
    }

    public void StopSaying()
    {
        // Returns early when no line is pending, leaving the animator state untouched.
        if(voice == null || string.IsNullOrEmpty(text))
        {
            return;
        }

        CancelInvoke();
        StopAllCoroutines();

        audioSource.Stop();
        audioSource.clip = null;
        animator.SetBool("IsTalk", false);
        voice = null;
        text = string.Empty;
        animator.Play("Boy_waiting");
    }

    public void HardPlayTalk()
    {
        CancelInvoke();
        StopAllCoroutines();
        animator.Play("Boy_talk_in");
    }

    public void SayAfterTemperature(double value, AudioClip voice, string text)
    {
        animator.SetFloat("SensorCurrentValue", Convert.ToSingle(value));
        animator.Play("Boy_Temperature_Finish");
        Say(voice, text);
    }

    public void SayAfterLight(AudioClip voice, string text)
    {
        animator.Play("Boy_Light_Finish");
        Say(voice, text);
    }

    public void SayAfterSound(double volumeIndex, AudioClip voice, string text)
    {
        animator.SetFloat("SensorCurrentValue", Convert.ToSingle(volumeIndex));
        animator.Play("Boy_Sound_Finish");
        Say(voice, text);
    }

    public void SayAfterMagnet(AudioClip voice, string text)
    {
        animator.Play("Boy_Magnet_Finish");
        Say(voice, text);
    }

    public void SayAfterElectricity(double value, AudioClip voice, string text)
    {
        // The absolute value makes negative and positive currents drive the animation alike.
        animator.SetFloat("SensorCurrentValue", Mathf.Abs(Convert.ToSingle(value)));
        animator.Play("Boy_Tesla_Finish");
        Say(voice, text);
    }

    /// <summary>
    /// Stores the line without setting IsTalk, so playback waits for the pointing animation's
    /// timeline event.
    /// </summary>
    public void SayAndPointLeft(AudioClip voice, string text)
    {
        animator.Play("Boy_to_point_left");
        this.voice = voice;
        this.text = text;
    }

    public void SayAfterBlend(double value, bool isCup1, AudioClip voice, string text)
    {
        animator.SetFloat("SensorCurrentValue", Convert.ToSingle(value));

        if(isCup1)
        {
            animator.Play("Boy_Lemonade_cup1");
        }
        else
        {
            animator.Play("Boy_Lemonade_Finish");
        }

        Say(voice, text);
    }

    /// <summary>
    /// Играем с точки на таймлайне соответствующий голос и текст (голос зациклен на непродолжительное время).
    /// </summary>
    private void Timeline_SayCurrent()
    {
        // With no clip or text to play, the talk state is cleared.
        if (voice == null || string.IsNullOrEmpty(text))
        {
            animator.SetBool("IsTalk", false);
            StopSaying();
            return;
        }

        CancelInvoke();
        StopAllCoroutines();

        audioSource.Stop();
        audioSource.clip = voice;
        audioSource.Play();

        SubtitlesBox.subtitlesBox.ShowSubs(text, voice);
        // Started by name with a delay of the clip length minus 1 s, e.g. a 5 s clip clears IsTalk
        // after 4 s of real time.
        StartCoroutine("StopCurrent", voice.length - 1);
    }

    private System.Collections.IEnumerator StopCurrent(float startDelay)
    {
        CancelInvoke();

        yield return new CustomWaitForSecondsRealtime(startDelay, () => 
        {
            voice = null;
            text = string.Empty;
            animator.SetBool("IsTalk", false);
        });
    }

    /// <summary>
    /// Ивент навешан на TimeLine.
    /// </summary>
    private void Timeline_SayComplete()
    {
        // Ignored while IsTalk is set, so callbacks fire only after StopCurrent or StopSaying has
        // cleared it.
        if (animator.GetBool("IsTalk"))
        {
            return;
        }

        OnSayComplete?.Invoke();
    }

    /// <summary>
    /// Используется в симуляторе когда удаляем задание, чтобы оно завершилось
    /// </summary>
    public void SpeedUp()
    {
        // Ends speech and raises the completion callbacks at once, without waiting for the
        // timeline.
        StopSaying();

        OnSayComplete?.Invoke();
    }

    public void ClearCallBacks ()
    {
        OnSayComplete = null;
    }
}
