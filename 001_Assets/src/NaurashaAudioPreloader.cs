/*
 * Asks SpeechCashe to cache a list of speech ids and marks all tracks as preloaded once a callback
 * has arrived for each id.
 */
using System.Collections.Generic;
using UnityEngine;

public class NaurashaAudioPreloader : MonoBehaviour
{
    protected List<string> speechesToLoad;
    private bool allTracksPrealoaded;


    void Awake()
    {
        AddLoadComponent();

        // The list must exist before CachingSpeeches is given it; subclasses pick its contents.
        CreateListOfSpeeches();

        SpeechCashe.speechCashe.CachingSpeeches(speechesToLoad, OnSpeechLoaded);
    }

    void AddLoadComponent()
    {
        allTracksPrealoaded = false;
    }

    protected virtual void CreateListOfSpeeches()
    {
        speechesToLoad = new List<string>(NaurashaMainControl.missionDictionary.Values);
    }

    void OnSpeechLoaded(SpeechCashe.SpeechCacheObject loadedSpeech)
    {
        // Remove drops only the first match, so a duplicated id needs one callback per copy.
        speechesToLoad.Remove(loadedSpeech.Id);
        if (speechesToLoad.Count < 1)
        {
            allTracksPrealoaded = true;
        }
    }

}
