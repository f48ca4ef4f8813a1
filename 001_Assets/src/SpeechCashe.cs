/*
 * Loads speech clips by id, keeps up to 30 in a Cache of SpeechCacheObject entries, and plays one
 * at a time on a single AudioSource with subtitles. Play stores its callbacks, stops the current
 * speech and loads or fetches the clip. When the clip is ready, it calls beforePlay, starts the
 * source and starts a coroutine that stops it after the clip length and reports afterPlay(true). A
 * new Play or Stop reports the previous afterPlay(false). When the cache evicts an entry, it
 * unloads that entry's audio data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;


public class SpeechCashe : MonoBehaviour
{
    /// <summary>
    /// Although this is a struct, usingObjects is a list reference shared by all copies of an
    /// entry, so pruning or adding through any copy shows in every copy.
    /// </summary>
    public struct SpeechCacheObject : ICacheObject<AudioSource>
    {
        public AudioClip clip {get; private set;}
        public string say {get; private set;}
        private string id;
        private List<AudioSource> usingObjects;
        public string Id => id;
        public List<AudioSource> UsingObjects => usingObjects;
        public bool IsUsedNow 
        {
            get
            {
                // Drops sources that are destroyed, have no clip, or now play a clip with another
                // name. Indices are removed in reverse so earlier ones stay valid, and the entry
                // counts as used if any source remains.
                List<int> listForRemove = new List<int>();
                for(int i = 0; i < usingObjects.Count; i++)
                    if(usingObjects[i] == null || usingObjects[i].clip == null || usingObjects[i].clip.name != clip.name)
                        listForRemove.Add(i);
                listForRemove.Reverse();
                foreach(int removeInd in listForRemove)
                    usingObjects.RemoveAt(removeInd);
                return usingObjects.Count > 0;
            }
        }

        public void AddUsingObject(AudioSource usingObject)
        {
            if(usingObject == null) 
                return;
            // A source is added only if no listed source has the same instance id; null is
            // ignored.
            if(usingObjects.All(obj => obj.GetInstanceID()!=usingObject.GetInstanceID()))
                usingObjects.Add(usingObject);
        }

        public float Length
        {
            get
            {
                // Without a clip the length defaults to 10 s, so StopPlay still ends and reports.
                if(clip == null)
                    return NO_CLIP_SPEECH_TIME;
                return clip.length;
            }
        }
        public SpeechCacheObject(string id, AudioClip clip, string say, AudioSource audioSource)
        {
            this.id = id;
            this.clip = clip;
            this.say = say;
            this.usingObjects = new List<AudioSource>() {audioSource};
        }
    }
    public static SpeechCashe speechCashe { get; private set; }
    [SerializeField] private AudioSource source;
    public const int CASHE_SIZE = 30; 
    public const float EXTRA_TIME = 0.1f;
    private const float NO_CLIP_SPEECH_TIME = 10.0f;
    public (bool, string) PlayingClip => source.isPlaying ? (true, source.clip.name) : (false, null);
    private Coroutine stopPlayCoroutine;
    private Action<bool> afterPlay;
    private Action<bool> pendingAfterPlay;
    private Action<SpeechCacheObject> beforePlay;
    private Cache<SpeechCacheObject, AudioSource> cache;
    void Awake()
    {
        // The first instance wins. A later one replaces it only when PreloaderContent.outOfAccount
        // is set; otherwise it destroys its own GameObject and creates no cache.
        if (speechCashe == null)
            speechCashe = this;
        else if (PreloaderContent.outOfAccount)
            speechCashe = this;
        else
        {
            Destroy(gameObject);
            return;
        }
        cache = new Cache<SpeechCacheObject, AudioSource>(CASHE_SIZE, KillAudioData);
    }

    /// <summary>
    /// Being async void, this logs its own errors. On failure loadingSound is never called, so
    /// callbacks waiting for the clip never fire.
    /// </summary>
    private static async void GetSoundFromHdd(string id, Action<AudioClip> loadingSound, AudioSource audioSource)
    {
        try
        {
            var clip = await SoundResourceLoader.Instance.GetAudioAsync(id, LanguageControl.languagecontrol.Language, audioSource);
            if (clip == null)
            {
                throw new AudioClipMissedException($"GetSoundFromHdd audioClip null(not found in resources and hdd or operation was cancelled): {id}");
            }
            loadingSound.Invoke(clip);

        }
        catch (AudioClipMissedException e)
        {
            Debug.LogError("Receive audio from hdd. Clip not found in hdd\n" + e);
        }
        catch (Exception e)
        {
            Debug.LogError($"Receive audio from hdd. Unexpected error\nSpeech id: {id}\n{e}");
        }
    }

    private void StopLoadingSpeeches()
    {
        SoundResourceLoader.Instance.StopLoadingAudio(source);
    }
    
    public void CachingSpeeches(List<string> speeches, Action<SpeechCacheObject> callback)
    {
        // The loop runs over a copy of the list.
        speeches.ToList().ForEach(speech => TryGetAndPut(speech, callback, source));
    }
    
    public void Play(string id, Action<SpeechCacheObject> beforePlay = null, Action<bool> afterPlay = null)
    {
        this.beforePlay = beforePlay;
        // The new afterPlay waits in pendingAfterPlay so that StopSourceAndCoroutines reports
        // false to the previous callback, not to this one.
        this.pendingAfterPlay = afterPlay;
        StopSourceAndCoroutines();
        // If this id is already loading on the source, that load is kept. Its callback reads
        // beforePlay and pendingAfterPlay when it runs, so it picks up the callbacks just stored.
        if (SoundResourceLoader.Instance.IsAudioLoading(source, id))
            return;
        // Other loads on the source are cancelled so a late clip cannot start over this one.
        StopLoadingSpeeches();
        TryGetAndPut(id, speechObj =>
        {
            this.afterPlay = this.pendingAfterPlay;
            this.beforePlay?.Invoke(speechObj);
            Play(speechObj);
            stopPlayCoroutine = StartCoroutine(StopPlay(speechObj.Length));
        }, source);
    }
    public void Play(SpeechCacheObject cacheObject)
    {
        source.clip = cacheObject.clip;
        source.Play();
        if(SubtitlesBox.subtitlesBox!=null)
        {
            SubtitlesBox.subtitlesBox.ShowSubs(cacheObject.say, cacheObject.clip);
        }
    } 

    private IEnumerator StopPlay(float delay)
    {
        yield return new CustomWaitForSecondsRealtime(delay);
        SourceStop();
        ExecuteAfterPlayCallback(true);
    }

    private void StopSourceAndCoroutines()
    {
        // A running coroutine means a clip started and has not finished, so its callback is told
        // the speech was cut short.
        if (stopPlayCoroutine != null) 
        {
            StopCoroutine(stopPlayCoroutine);
            stopPlayCoroutine = null;
            ExecuteAfterPlayCallback(false);
        }

        if (PlayingClip.Item1) 
            SourceStop();
    }

    private void ExecuteAfterPlayCallback(bool fullListening) 
    {
        afterPlay?.Invoke(fullListening);
        // Clearing after the call makes each callback fire at most once.
        afterPlay = null;
    }

    public void Stop()
    {
        StopLoadingSpeeches();
        StopSourceAndCoroutines();
    }
    private void SourceStop()
    {
        source.Stop();
        // Clearing the clip lets IsUsedNow in cache entries stop counting this source.
        source.clip = null;
    }

    public static void StopAllAudioSources()
    {
        QuestController.ShutUpEveryoneNPC();
        speechCashe.Stop();
    }
 
    public (bool, SpeechCacheObject) GetFromCache(string id, AudioSource audioSource) 
    {
        return cache.Get(id, audioSource);
    }
    public void PutToCache(string id, SpeechCacheObject obj, AudioSource audioSource)
    {
        // Entries without a clip are not cached, so the next request for that id loads it again.
        if(obj.clip!=null)
            cache.Put(id, obj, audioSource);
    }

    public void TryGetAndPut(string id, Action<SpeechCacheObject> callback, AudioSource audioSource)
    {
        TryGetAndPut(id, callback, audioSource, () => LanguageControl.languagecontrol.GetbyIndex(id));
    }
    public void TryGetAndPutWithCustomText(string id, Action<SpeechCacheObject> callback, AudioSource audioSource)
    {
        TryGetAndPut(id, callback, audioSource, () =>
        {
            string saveTextValue = LanguageControl.languagecontrol.GetbyIndex(id);
            // When GetbyIndex returns the text "key not found", the custom text for the id is used
            // instead.
            return saveTextValue.Equals("key not found") ?
                LanguageControl.languagecontrol.GetCustomByIndex(id) : saveTextValue;
        });
    }
    
    private void TryGetAndPut(string id, Action<SpeechCacheObject> callback, AudioSource audioSource,
        Func<string> getSayTextDelegate)
    {
        if (string.IsNullOrEmpty(id))
            return;

        // A cache hit calls back right away. A miss loads asynchronously and calls back later, or
        // never if loading fails.
        var (isExist, cacheObject) = GetFromCache(id, audioSource);
        if (!isExist)
        {
            GetSoundFromHdd(id, clip =>
            {
                var speechObject = new SpeechCacheObject(id, clip, getSayTextDelegate.Invoke(), audioSource);
                PutToCache(speechObject.Id, speechObject, audioSource);
                callback?.Invoke(speechObject);
            }, audioSource);
        }
        else
        {
            callback?.Invoke(cacheObject);   
        }
    }
    public void ClearCache()
    {
        cache.Clear();
    }
    private void KillAudioData(SpeechCacheObject cacheObject)
    {
        // Called by the cache when it drops an entry.
        cacheObject.clip.UnloadAudioData();
    }

    public void PauseSound()
    {
        if(source.isPlaying)
            source.Pause();
    }

    public void ContinueSound()
    {
        source.UnPause();
    }

    public SpeechCacheObject CheckCachedCustomSpeech(SpeechCacheObject currentSpeech, AudioSource audioSource)
    {
        // An entry cached while its text was "key not found" gets the custom text read again and
        // its cache entry replaced.
        if (currentSpeech.say.Equals("key not found"))
        {
            var (isUpdatedObject, newSpeechCacheObj) = UpdateCachedCustomSpeech(currentSpeech, audioSource);
            if (isUpdatedObject)
                return newSpeechCacheObj;
        }

        return currentSpeech;
    }

    private (bool, SpeechCacheObject) UpdateCachedCustomSpeech(SpeechCacheObject initial, AudioSource audioSource)
    {
        // The replacement gets a copied clip, so unloading one entry's audio data leaves the
        // other's intact.
        AudioClip clip = CloneAudioClip(initial.clip, initial.clip.name);
        SpeechCacheObject speechCacheObject = new SpeechCacheObject(initial.Id, clip,
            LanguageControl.languagecontrol.GetCustomByIndex(initial.Id), audioSource);
        // If the cache does not update the entry, the original is returned unchanged and the copy
        // is not used.
        if(!cache.UpdateObjectInCache(initial.Id, speechCacheObject))
            return (false, initial);
        return (true, speechCacheObject);
    }
    
    private AudioClip CloneAudioClip(AudioClip audioClip, string newName)
    {
        AudioClip newClip = AudioClip.Create(newName, audioClip.samples, audioClip.channels, audioClip.frequency, false);
        // The buffer holds samples × channels floats; for example, 44100 stereo samples need 88200
        // floats.
        float[] data = new float[audioClip.samples * audioClip.channels];
        audioClip.GetData(data, 0);
        newClip.SetData(data, 0);
        return newClip;
    }
}
