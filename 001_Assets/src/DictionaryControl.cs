/*
 * Keeps the speech dictionary current. After the username check it compares the locally saved
 * dictionary version with the server's and downloads the dictionary only when the server's is
 * newer; otherwise it tells SoundResourceLoader to use its old copy. IsUpdated turns true on each
 * finishing path, including offline mode and failed authorization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DictionaryControl : MonoBehaviour
{

    public static DictionaryControl dictionaryControl { get; private set; }

    public int CurrentVersion { get; private set; }

    public bool IsUpdated { get; private set; }

    private void SaveDictionaryVersion(int version)
    {
        ContentVersionController.Instance.DictionaryVersion = version;
    }

    private int GetDictionaryVersion()
    {
        return ContentVersionController.Instance.DictionaryVersion;
    }

    public void CheckUpdate()
    {
        // Offline mode skips the version check entirely.
        if (Statistics.statistics.isOffline)
        {
            IsUpdated = true;
            return;
        }

        CurrentVersion = GetDictionaryVersion();

        DictionaryRepository.dictionaryRepository.GetData(DataType.DictionaryVersion, GotDictionaryVersion);
    }

    private void GotDictionaryVersion(object data)
    {
        MongoDbData serverCacheVersion = (MongoDbData)data;

        if (serverCacheVersion.version > CurrentVersion)
        {
            DictionaryRepository.dictionaryRepository.GetData(DataType.Dictionary, GotDictionary);
            // Example: local 3 and server 5 fetch the dictionary and set CurrentVersion to 5 at
            // once, but 5 is saved only once GotDictionary runs.
            CurrentVersion = serverCacheVersion.version;
        }
        else
        {
            Debug.Log("NOT UPGRADING DICTIONARY. Load old version");
            SoundResourceLoader.Instance.GotDictionary(null);
            IsUpdated = true;
        }
    }

    private void GotDictionary(object data)
    {
        DictionaryData dictionaryData = (DictionaryData)data;

        SoundResourceLoader.Instance.GotDictionary(dictionaryData);
        LanguageControl.languagecontrol.BuildDictionary();

        IsUpdated = true;
        // The version is saved after the dictionary is built, so a download that never completes
        // leaves the old stored version.
        SaveDictionaryVersion(CurrentVersion);
    }

    private void Awake()
    {
        IsUpdated = false;
        if (dictionaryControl == null)
        {
            dictionaryControl = this;
        }
        else
        {
            // A second instance replaces the first only when PreloaderContent.outOfAccount is set;
            // otherwise the newcomer destroys itself.
            if (dictionaryControl != this && !PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
                return;
            }
            dictionaryControl = this;
        }

        try
        {
            if (!Statistics.statistics.isOffline)
            {
                Statistics.statistics.OnUsernameChecked += OnAuthorized;
            }
        }
        catch (Exception e)
        {
            // If subscribing fails, the control marks itself updated so IsUpdated does not stay
            // false.
            IsUpdated = true;

            Debug.Log("failed to connect to statistics " + e.Message);
        }
    }

    public void OnAuthorized(bool isAuthorized, bool internetConnect)
    {
        if (isAuthorized == true && internetConnect)
        {
            CheckUpdate();
        }
        else
        {
            IsUpdated = true;
            Debug.LogError("Can't get dictionary because not authorized or internet off");
        }
    }

    void OnDisable()
    {
        try
        {
            // Exceptions from reaching Statistics here are logged and ignored.
            if (Statistics.statistics.OnUsernameChecked != null)
            {
                Statistics.statistics.OnUsernameChecked -= OnAuthorized;
            }
        }
        catch (Exception e)
        {
            Debug.Log("failed to disconnect to statistics " + e.Message);
        }
    }
}
