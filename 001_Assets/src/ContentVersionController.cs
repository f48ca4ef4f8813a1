/*
 * Tracks the stored content and dictionary version numbers and decides, after authorization,
 * whether dependent content must be downloaded again. On authorization it requests the dictionary
 * version and the remote content version. When the remote content version is higher than the
 * stored one, it starts downloads on the listed persistables, on the controller containers and on
 * linked download actions, and records each persistable it starts in contentLoaders. IsUpdated
 * turns true only when this controller and every recorded loader report updated, and callbacks
 * queued through CheckUpdatedOtherLink wait for that state. Version numbers are written through
 * SetValue, which serialises the whole settings record and saves it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using static Statistics;
using System;
using Newtonsoft.Json;
using Authorization;

public class ContentVersionController : Persistable
{
    /// <summary>
    /// Singleton reference assigned in Awake.
    /// </summary>
    public static ContentVersionController Instance { get; protected set; }

    [SerializeField]
    TextAsset _textAsset;

    /// <summary>
    /// With no loaders recorded, only this controller's own flag counts. Otherwise every
    /// persistable started through DownloadPersistable must also report updated, so one unfinished
    /// download keeps the result false.
    /// </summary>
    public override bool IsUpdated
    {
        get
        {
            if (contentLoaders.Count == 0)
            {
                return _isUpdated;
            }
            
            return contentLoaders.All(loader => loader.IsUpdated)&& _isUpdated;
        }
        protected set => _isUpdated = value;
    }
    
    public override string Path => _externalPath;
    public override TextAsset TextAsset => _textAsset;
    public override void SetJson() => _json = JsonUtility.ToJson(settings);
    public override MongoDbData PersistentData => settings;
    /// <summary>
    /// Remote content version endpoint: VERSION_URL with the content-type suffix from
    /// VersionController appended.
    /// </summary>
    public override string Url => VERSION_URL + VersionController.Instance.ContentTypeUrl;

    /// <summary>
    /// Inspector-assigned persistables that are downloaded again when the remote content version is
    /// newer; FilterPersistable drops null entries from this list.
    /// </summary>
    [SerializeField]
    List<Persistable> persistablesDependentContentVersion;
    /// <summary>
    /// Every persistable whose download was started here. Entries are only added, so IsUpdated and
    /// GetDownloadingPersistables account for all of them.
    /// </summary>
    private readonly List<Persistable> contentLoaders = new List<Persistable>();
    /// <summary>
    /// Download actions registered by other components. They run only when a content update is
    /// triggered, and the list is cleared when this component is disabled.
    /// </summary>
    private readonly List<System.Action> downloadsLinkedPersistables = new List<Action>();
    
    private const string PATH_LIN = "/content-version.json";
    private const string PATH_WIN = "\\content-version.json";
    /// <summary>
    /// _id keys of the records in settings.Settings, used by GetValue, SetValue and
    /// DictionaryVersionGetter.
    /// </summary>
    private const string DICTIONARY_VERSION_KEY = "dictionary version";
    private const string CONTENT_VERSION_KEY = "content version";

    private const string VERSION_URL = "/game/quests/version";
    private const string DICTIONARY_VERSION_URL = "/game/course/dictionary/version";
    private const string DICTIONARY_URL = "/game/course/dictionary/all";

    /// <summary>
    /// Parsed version records; each entry pairs an _id key with a stored version number.
    /// </summary>
    private SettingsData settings;
    private string _externalPath;
    private bool _isUpdated;

    /// <summary>
    /// A second instance takes over only when PreloaderContent.outOfAccount is set. Otherwise it
    /// destroys its own object and returns before building the path or subscribing to
    /// authorization.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (PreloaderContent.outOfAccount)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Forward-slash path is used on every platform.
        _externalPath = Application.persistentDataPath + PATH_LIN;
        AuthorizationController.Instance.AuthorizeCompleted += OnAuth;
    }

    /// <summary>
    /// Reruns Awake, so the same singleton choice applies; if this object is kept, OnAuth is
    /// subscribed again.
    /// </summary>
    public void ManualAwake()
    {
        Awake();
    }

    void Start() => Load();

    void OnDisable() => downloadsLinkedPersistables.Clear();

    /// <summary>
    /// The dictionary check and the content download are separate requests, started one after the
    /// other without waiting for each other.
    /// </summary>
    private void OnAuth()
    {
        DownloadDictionaryVersion();
        DownLoad();
    }

    /// <summary>
    /// A parse exception or a missing Settings list both fall back to SettingsData.Empty(), so
    /// later lookups work on an empty record instead of a failed parse.
    /// </summary>
    public override void Parse(string json)
    {
        base.Parse(json);
        try
        {
            settings = JsonUtility.FromJson<SettingsData>(json);
            if (settings.Settings is null)
            {
                settings = SettingsData.Empty();
            }
        }
        catch (Exception)
        {
            settings = SettingsData.Empty();
        }
    }

    /// <summary>
    /// Outside the JapanSchool version, player settings are fetched for a new player or when sync
    /// is independent, and that download joins contentLoaders. The content version request follows,
    /// with TryUpdatePersistables as its success callback; the body is deserialised into one
    /// MongoDbData and wrapped as an OK response.
    /// </summary>
    public override void DownLoad()
    {
        if (VersionController.Instance.Version != Version.JapanSchool)
        {
            if (SettingsController.Instance.isNewPlayer || VersionController.Instance.Sync == Sync.Independent)
            {
                DownloadPersistable(SettingsController.Instance);
            }
        }

        PreventLongDownLoad();

        statistics.SendInThreadPoolWithCustomParsing<BaseResponse<MongoDbData>>(
            new ApiCall<BaseResponse<MongoDbData>>(Url, HttpMethod.GET, TryUpdatePersistables), resp =>
                BaseResponse<MongoDbData>.WrapOk(JsonConvert.DeserializeObject<MongoDbData>(resp)));
    }

    /// <summary>
    /// Runs the callback at once if everything is already updated; otherwise queues it until
    /// HasAllContentUpdated finds IsUpdated true.
    /// </summary>
    public void CheckUpdatedOtherLink(System.Action callback)
    {
        if (IsUpdated)
        {
            callback();
            return;
        }

        updatePersistables += callback;
    }

    /// <summary>
    /// Fires every queued callback once, then resets the event to an empty delegate so none of them
    /// runs twice. While not updated it returns and leaves the queue intact.
    /// </summary>
    public void HasAllContentUpdated()
    {
        if (!IsUpdated)
        {
            return;
        }
        
        updatePersistables();
        updatePersistables = () => { };
    }

    /// <summary>
    /// Starts as an empty delegate, so invoking it with nothing queued does not hit a null event.
    /// </summary>
    event System.Action updatePersistables = () => { };

    /// <summary>
    /// Example: stored content version 3 and remote version 5 start every download and save 5 only
    /// after all loaders finish; a remote version of 3 or lower only marks this controller updated.
    /// In the editor version the stored value reads as 0, so any positive remote version triggers
    /// the update.
    /// </summary>
    void TryUpdatePersistables(BaseResponse<MongoDbData> versionResponse)
    {
        if (versionResponse.data.version > GetContentVersion())
        {
            foreach (var persistable in FilterPersistable())
            {
                DownloadPersistable(persistable);
            }

            // Each container passes its active controllers to DownloadPersistable, so they also
            // count toward IsUpdated.
            DLCInfoRepositoryContainer.Instance.DownloadControllers();
            GameStagesControllersContainer.Instance.DownloadControllers();
            SceneControllersContainer.Instance.DownloadControllers();
            ProjectsControllersContainer.Instance.DownloadControllers();
            LevelMapRepositoryContainer.Instance.DownloadControllers();

            DownloadLinkedPersistables();

            // This controller's own flag is set here, so IsUpdated now depends only on the loaders
            // started above.
            SetUpdated();
            Debug.Log("Content version: " + GetContentVersion() + " remote: " + versionResponse.data.version + " >> UPDATE CONTENT");

            // The new version is saved once every download has finished, so content left unfinished
            // is fetched again at the next start.
            CheckUpdatedOtherLink(() => SetContentValue(versionResponse.data.version));
            return;
        }

        SetUpdated();
    }

    /// <summary>
    /// Changes the inspector list itself by removing null or destroyed entries. The Where result is
    /// lazy and is evaluated by the caller's foreach.
    /// </summary>
    private IEnumerable<Persistable> FilterPersistable()
    {
        persistablesDependentContentVersion.RemoveAll(persistable => persistable == null);
        return persistablesDependentContentVersion.Where((persistable) =>
            VersionController.Instance.IsComponentActive(persistable) &&
            persistable.isActiveAndEnabled);
    }

    /// <summary>
    /// Null actions are ignored.
    /// </summary>
    public void AddLinkingDownload(System.Action download)
    {
        if (download is not null)
        {
            downloadsLinkedPersistables.Add(download);
        }
    }

    /// <summary>
    /// The persistable is wrapped, so it is downloaded and added to contentLoaders only when linked
    /// downloads run.
    /// </summary>
    public void AddLinkingPersistablesForDownload(Persistable persistable)
    {
        downloadsLinkedPersistables.Add(() =>
        {
            DownloadPersistable(persistable);
        });
    }

    void DownloadLinkedPersistables()
    {
        downloadsLinkedPersistables.ForEach(action =>
        {
            action.Invoke();
        });
    }
    
    /// <summary>
    /// Records the persistable after starting it, so IsUpdated stays false until it reports
    /// updated. A persistable passed twice is recorded twice.
    /// </summary>
    public void DownloadPersistable(Persistable persistable)
    {
        persistable.DownLoad();
        contentLoaders.Add(persistable);
    }

    /// <summary>
    /// Type names of everything still pending: this controller first if its own flag is false, then
    /// each recorded loader not yet updated; a loader recorded twice is listed twice.
    /// </summary>
    public List<string> GetDownloadingPersistables()
    {
        List<string> downloadingPersistables = new List<string>();
        if (!_isUpdated)
        {
            downloadingPersistables.Add(GetType().Name);
        }
        var anotherNotUpdated = contentLoaders.Where(loader => !loader.IsUpdated).Select(loader => loader.GetType().Name);
        downloadingPersistables.AddRange(anotherNotUpdated);
        return downloadingPersistables;
    }

    /// <summary>
    /// Returns 0 in the editor version and for a missing key. Example: a record with _id "content
    /// version" and version 7 gives 7 for CONTENT_VERSION_KEY.
    /// </summary>
    int GetValue(string key)
    {
        if (VersionController.Instance.EditorVersion)
        {
            return 0;
        }

        int index = settings.Settings.FindIndex(data => data._id == key);
        if (index <= -1)
        {
            return 0;
        }

        return settings.Settings[index].version;
    }

    private int GetContentVersion() => GetValue(CONTENT_VERSION_KEY);

    public int GetDictionaryVersion(bool fromBuiltInAsset)
    {
        if (VersionController.Instance.EditorVersion)
        {
            return 0;
        }

        return DictionaryVersionGetter(fromBuiltInAsset);
    }

    /// <summary>
    /// Reads a separate copy instead of settings, either from the built-in TextAsset or from the
    /// saved file at Path. A missing file, unparsable JSON, a missing Settings list or a missing
    /// dictionary key all give 0.
    /// </summary>
    private int DictionaryVersionGetter(bool fromBuiltInAsset)
    {
        SettingsData tempSettings;
        
        try
        {
            tempSettings = fromBuiltInAsset 
                ? JsonUtility.FromJson<SettingsData>(TextAsset.text)
                : File.Exists(Path) 
                    ? JsonUtility.FromJson<SettingsData>(File.ReadAllText(Path, Encoding.UTF8))
                    : null;
        }
        catch (Exception)
        {
            return 0;
        }

        if (tempSettings?.Settings is null)
        {
            return 0;
        }
        
        int index = tempSettings.Settings.FindIndex(data => data._id == DICTIONARY_VERSION_KEY);
        if (index <= -1)
        {
            return 0;
        }
        
        return tempSettings.Settings[index].version;
    }
    
    /// <summary>
    /// Updates the record with the matching _id or appends a new one, then serialises and saves the
    /// whole settings record. settings must already have been parsed.
    /// </summary>
    void SetValue(string key, int value)
    {
        Debug.Log(key + " Set value: " + value);
        int index = settings.Settings.FindIndex(data => data._id == key);
        if (index > -1)
        {
            settings.Settings[index].version = value;
        }
        else
        {
            settings.Settings.Add(new MongoDbData(key, value));
        }

        SetJson();
        Save();
    }
    
    void SetContentValue(int value)
    {
        SetValue(CONTENT_VERSION_KEY, value);
    }

    /// <summary>
    /// Skips saving when the value equals the dictionary version already in the saved file.
    /// </summary>
    private void SetDictionaryValue(int value)
    {
        if (value == GetDictionaryVersion(fromBuiltInAsset: false))
        {
            Debug.LogError("ОТЛОЖЕННАЯ УСТАНОВКА ВЕРСИИ НЕ ТРЕБУЕТСЯ");
            return;
        }
        
        SetValue(DICTIONARY_VERSION_KEY, value);
    }

    public void DelayedSetDictionaryValue()
    {
        // The version comes from the first item of SoundResourceLoader's preloaded dictionary
        // info.
        Debug.LogError($"ОТЛОЖЕННАЯ УСТАНОВКА ВЕРСИИ {SoundResourceLoader.Instance.PreloadedDictionaryInfo.Item1.version}");
        SetDictionaryValue(SoundResourceLoader.Instance.PreloadedDictionaryInfo.Item1.version);
    }
    
    private void DownloadDictionaryVersion()
    {
        statistics.SendInThreadPoolWithCustomParsing<BaseResponse<MongoDbData>>(
            new ApiCall<BaseResponse<MongoDbData>>(
                DICTIONARY_VERSION_URL, 
                HttpMethod.GET, 
                OnSuccessResponseByDictionaryVersion,
                OnBadResponseByDictionaryVersion), 
            response => BaseResponse<MongoDbData>.WrapOk(JsonConvert.DeserializeObject<MongoDbData>(response)));
    }

    /// <summary>
    /// Compares the server version with the saved-file and built-in versions through
    /// SoundResourceLoader. The result selects between downloading the full dictionary and asking
    /// SoundResourceLoader whether the saved version should be applied.
    /// </summary>
    private async void OnSuccessResponseByDictionaryVersion(BaseResponse<MongoDbData> response)
    {
        int versionFromServer = response.data.version;
        int versionFromExternal = GetDictionaryVersion(fromBuiltInAsset: false);
        int versionFromBuiltInAsset = GetDictionaryVersion(fromBuiltInAsset: true);

        var needDownloadDictionary = await SoundResourceLoader.Instance.CheckNeedDownloadDictionary(
            versionFromServer: versionFromServer,
            versionFromExternal: versionFromExternal,
            versionFromAsset: versionFromBuiltInAsset);
        
        if (!needDownloadDictionary)
        {
            Debug.LogError("НАЧАТА ЗАГРУЗКА НОВОГО СЛОВАРЯ");
            DownloadDictionary();
        }
        else
        {
            SoundResourceLoader.Instance.CheckNeedApplyDictionary(versionFromExternal);
        }
    }

    /// <summary>
    /// A failed version request shows the server-unreachable notice.
    /// </summary>
    void OnBadResponseByDictionaryVersion(BaseResponse<MongoDbData> response, ResponseParser.BadResponseStatus status)
    {
        Debug.LogError($"Not download dictionary version. Load old version. Status {status}");
        LoadingProgress.instance.ShowServerUnreachable();
    }

    /// <summary>
    /// The parsed response keeps both the raw text and the deserialised DictionaryData.
    /// </summary>
    private void DownloadDictionary()
    {
        statistics.SendInThreadPoolWithCustomParsing<BaseResponse<DictionaryDataResponse>>(
            new ApiCall<BaseResponse<DictionaryDataResponse>>(
                DICTIONARY_URL, 
                HttpMethod.GET, 
                OnSuccessResponseByDictionary,
                OnBadResponseByDictionary), 
            response => BaseResponse<DictionaryDataResponse>
                .WrapOk(new DictionaryDataResponse(
                    response, 
                    JsonConvert.DeserializeObject<DictionaryData>(response))));
    }

    /// <summary>
    /// Hands the downloaded dictionary to SoundResourceLoader, which saves and applies it.
    /// </summary>
    private void OnSuccessResponseByDictionary(BaseResponse<DictionaryDataResponse> response)
    {
        Debug.LogError("CЛОВАРЬ ПОЛУЧЕН");
        SoundResourceLoader.Instance.SaveAndApplyPreloadedDictionary(response);
    }

    void OnBadResponseByDictionary(BaseResponse<DictionaryDataResponse> response, ResponseParser.BadResponseStatus status)
    {
        Debug.LogError($"Not download dictionary version. Load old version. Status {status}");
        LoadingProgress.instance.ShowServerUnreachable();
    }

    /// <summary>
    /// Reruns Start, which loads the stored version data again.
    /// </summary>
    public void ManualStart()
    {
        Start();
    }
}
