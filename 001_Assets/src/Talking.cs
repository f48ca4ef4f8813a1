/*
 * Plays queued voice lines through one AudioSource, driving an ITalking animation and optional
 * subtitles. Say fetches a clip from SpeechCashe and enqueues the request, and the head of
 * talkingQueue is the line being played. PlayVoice schedules SayNext after the clip length, which
 * calls StopAndTrySayNext to dequeue the finished line, start the next and report completion.
 * Pausing and continuing cancel and re-create the SayNext coroutine so that the remaining time is
 * kept.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

[RequireComponent(typeof(ITalking))]
public class Talking : Interactable
{
    [SerializeField]
    protected AudioSource audioSource;

    /// <summary>
    /// Each entry holds the speech id, the callback run when the line ends (true if heard to the
    /// end), and the callback run with the cached speech just before playback.
    /// </summary>
    protected readonly Queue<(string id, Action<bool> afterSay, Action<SpeechCashe.SpeechCacheObject> beforeSay)> talkingQueue = new Queue<(string id, Action<bool> afterSay, Action<SpeechCashe.SpeechCacheObject> beforeSay)>(); 
    protected const float EXTRA_TIME = 0.1f;
    
    protected Coroutine sayNextCoroutine;
    protected Coroutine playVoiceCoroutine;
    private bool sayNextPaused;

    protected ITalking animatedObject;

    public event Action<bool> FinishSay = delegate{};

    public virtual bool IsTalkingNow => audioSource.isPlaying;
    public AudioSource AudioSource => audioSource;

    protected override void Awake()
    {
        base.Awake();
        animatedObject = GetComponent<ITalking>();
    }

    public void SkipSpeech_OnlyForEditorVersion()
    {
        StopAndTrySayNext(true);
    }

    public void CachingSpeeches(List<string> speeches)
    {
        // Passes a null callback, so the speeches are only fetched and stored, not enqueued or
        // played.
        speeches.ForEach(speech => {
            Action<SpeechCashe.SpeechCacheObject> res = null;
            SpeechCashe.speechCashe.TryGetAndPut(speech, res, audioSource);
        });
    }

    public virtual void Say(
        string id, 
        Action<bool> afterSay = null, 
        Action<SpeechCashe.SpeechCacheObject> beforeSay = null, 
        Action afterGetSpeech = null)
    {
        void CorrectSpeech(SpeechCashe.SpeechCacheObject cachedSpeech)
        {
            afterGetSpeech?.Invoke();

            talkingQueue.Enqueue((id, afterSay, beforeSay));
            // A request is enqueued when its clip arrives, not when Say is called. A line starts
            // here only if it is alone in the queue; otherwise it waits for StopAndTrySayNext.
            if(talkingQueue.Count != 1) {return;}
            beforeSay?.Invoke(cachedSpeech);
            playVoiceCoroutine = StartCoroutine( PlayVoice(cachedSpeech) );
        }
        Action<SpeechCashe.SpeechCacheObject> thisCorrectSpeech = CorrectSpeech;
        SpeechCashe.speechCashe.TryGetAndPut(id, thisCorrectSpeech, audioSource);
    }

    protected IEnumerator SayNext(float delay)
    {
        yield return new CustomWaitForSecondsRealtime(delay);
        // An empty queue means it was cleared in the meantime, so no completion is reported.
        if(talkingQueue.Count == 0) {yield break;}
        StopAndTrySayNext(true);
    }
    
    protected virtual IEnumerator PlayVoice(SpeechCashe.SpeechCacheObject cacheObject)
    {
        yield return new CustomWaitForSecondsRealtime(EXTRA_TIME); // чтобы не случилась херня если не загрузился клип
        
        audioSource.clip = cacheObject.clip;
        audioSource.Play();

        animatedObject.Say();
        if(SubtitlesBox.subtitlesBox!=null)
            SubtitlesBox.subtitlesBox.ShowSubs(cacheObject.say, cacheObject.clip);
        
        // Completion is driven by this timer on the clip length, not by the AudioSource stopping.
        sayNextCoroutine = StartCoroutine( SayNext(cacheObject.clip.length) );
    }

    public virtual void StopCurrentSaying()
    {
        if(sayNextCoroutine != null) 
        {
            StopCoroutine(sayNextCoroutine);
            sayNextCoroutine = null;
        }
        if(playVoiceCoroutine != null) 
        {
            StopCoroutine(playVoiceCoroutine);
            playVoiceCoroutine = null;
        }
        // false tells afterSay and FinishSay that the line was cut short.
        StopAndTrySayNext(false);
    }
    protected virtual void StopAndTrySayNext(bool fullListening)
    {
        (string id, Action<bool> afterSay, Action<SpeechCashe.SpeechCacheObject>)next;
        sayNextPaused = false;
        animatedObject.Stop();
        audioSource.Stop();
        audioSource.clip = null;

        // Removes the entry that just finished. On an empty queue the default tuple comes back,
        // and its null afterSay is skipped.
        talkingQueue.TryDequeue(out var afterSayWas);
        if(talkingQueue.Count!=0)
        {
            // Peek, not Dequeue, keeps the next line at the head, so it is the entry removed when
            // it ends.
            next = talkingQueue.Peek();

            void SayQueue(SpeechCashe.SpeechCacheObject cachedSpeech)
            {
                next.Item3?.Invoke(cachedSpeech);
                playVoiceCoroutine = StartCoroutine( PlayVoice(cachedSpeech) );
            }
            Action<SpeechCashe.SpeechCacheObject> thisSayQueue = SayQueue;
            
            SpeechCashe.speechCashe.TryGetAndPut(next.id, thisSayQueue, audioSource);
        }
        // The finished line's callbacks run after the fetch for the next line has been requested.
        afterSayWas.Item2?.Invoke(fullListening);
        
        FinishSay(fullListening);
    }

    public (string id, Action<bool> afterSay, Action<SpeechCashe.SpeechCacheObject> beforeSay) TalkingDequeue()
    {
        // An empty queue yields an empty id with null callbacks.
        if(talkingQueue.Count>0) {return talkingQueue.Dequeue();}
        else {return ("", null, null);}
    }
    public void ClearTalkingQueue()
    {
        // Does not stop audio or coroutines. A SayNext that fires afterwards finds the queue empty
        // and exits.
        talkingQueue.Clear();
    }
    public virtual void PauseTalking()
    {
        if(audioSource.isPlaying)
        {
            audioSource.Pause();
            // Only a pending SayNext is cancelled and flagged, and ContinueTalking restarts it.
            if(sayNextCoroutine != null)
            {
                StopCoroutine(sayNextCoroutine);
                sayNextCoroutine = null;
                sayNextPaused = true;
            }
        }
        animatedObject.Pause();
    }
    public virtual void ContinueTalking()
    {
        audioSource.UnPause();
        if(sayNextPaused && audioSource.clip != null)
        {
            sayNextPaused = false;
            // Restarts the wait with the remaining clip time: a 5 s clip at time 2 s waits 3 s.
            // Max keeps the delay from going negative.
            sayNextCoroutine = StartCoroutine( SayNext(Mathf.Max(0f, audioSource.clip.length - audioSource.time)) );
        }
        animatedObject.UnPause();
    }
}
