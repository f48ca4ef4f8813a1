/*
 * Singleton Unity component that owns the game's GameSettings: it loads them from an encoded file
 * in persistent storage, writes them back, downloads newer copies from the server and uploads
 * local ones. The file holds an encoded JSON list whose first element is the settings and whose
 * further elements belong to OnlyHddSavable objects registered through LinkToOnlyHddSave; Parse
 * splits that list and Save rebuilds it. A change to gameSettings has to pass through SetJson
 * before Save, because Save writes the Json string, not the object. Server data is applied at
 * once, or in the Taldania build held back until UpdateDefferedSettings is called.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using UniRx.Async;
using Assets.Scripts.Naurasha;

public class SettingsController : EncodedPersistable
{
    /// <summary>
    /// Raised once per logged-in product after an upload, with true on success and false on
    /// failure; the empty delegate lets it be invoked without a null check.
    /// </summary>
    public event Action<bool> OnSettingsUpload = delegate (bool a) { };
    /// <summary>
    /// Static, so registered objects outlive any one controller instance until
    /// DestroyObjectInOnDestroyList clears them.
    /// </summary>
    private static readonly List<GameObject> dontDestroyObjectList = new List<GameObject>();

    [SerializeField]
    private TextAsset _textAsset;
    [SerializeField]
    protected TextAsset _customAsset;

    [SerializeField]
    private SettingsEditorScenes settingsEditorScenes;
    [SerializeField]
    private RepetitionsCustomContainer repetitionsCustomContainer;
    [SerializeField]
    private SavedServerTime savedServerTime;

    public GameObject NoInternetWindow;

    protected string _externalPath;

    protected GameSettings gameSettings;
    private DefferedSettingsData defferedSettings;
    private string _url;

    public const string PATH_TO_SAVE_FILE = "/Data/settings.json";
    public const string SETTINGS_PATH_WIN = "\\settings.json";
    /// <summary>
    /// Joined to Application.persistentDataPath in Awake to form the settings file path.
    /// </summary>
    public const string SETTINGS_PATH_LIN = "/settings.json";

    private const string SAVE_SETTINGS_URL = "/game/settings";
    private const string SAVE_SENSOR = "/game/sensors";
    public const int LIMIT_OF_ATTEMPTS_DOWNLOADING = 10;

    /// <summary>
    /// Settings download path. For any sync mode other than Slave the first logged-in product is
    /// appended, so product "p1" gives "/game/settings/p1/"; a slave gets "/game/settings/".
    /// DownLoad then appends the stored serverTime.
    /// </summary>
    private string getSettingsUrl
    {
        get
        {
            return "/game/settings/" + ((VersionController.Instance.Sync != Sync.Slave) ? Authorization.AuthorizationController.Instance.FirstLoggedInProduct() + "/" : "");
        }
    }

    public static SettingsController Instance { get; protected set; }

    /// <summary>
    /// Null until an instance has registered in Awake, so callers such as PlayerSettings need the
    /// controller to exist first.
    /// </summary>
    public static GameSettings GameSettings
    {
        get
        {
            if (Instance == null)
                return null;
            return Instance.gameSettings;
        }
    }

    public RepetitionsCustomContainer RepetitionsCustomContainer
    {
        get
        {
            return repetitionsCustomContainer;
        }
    }

    public SavedServerTime SavedServerTime => savedServerTime;

    /// <summary>
    /// True from a deferred TryUpdateSettings until UpdateDefferedSettings consumes the data.
    /// </summary>
    public bool HasNewSettings
    {
        get
        {
            return defferedSettings != null;
        }
    }

    public static void AddObjectToDontDestroy(GameObject gameObject)
    {
        dontDestroyObjectList.Add(gameObject);
    }

    /// <summary>
    /// Tells PreloaderContent whether anything was destroyed, then empties the list so later
    /// registrations start fresh.
    /// </summary>
    public static void DestroyObjectInOnDestroyList()
    {
        if(dontDestroyObjectList.Count < 1)
        {
            PreloaderContent.SetOutOfPreloader(false);
            return;
        }
        PreloaderContent.SetOutOfPreloader(true);
        foreach (var obj in dontDestroyObjectList)
        {
            UnityEngine.Object.Destroy(obj);
        }
        dontDestroyObjectList.Clear();
    }

    /// <summary>
    /// The first instance becomes the singleton. A later one replaces it only when
    /// PreloaderContent.outOfAccount is set; otherwise it destroys its own GameObject and returns
    /// before loading. The initial language is set before Load, because Parse may then switch it to
    /// the saved one.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                Instance = this;
            }
        }

        _externalPath = Application.persistentDataPath + SETTINGS_PATH_LIN;
        SetInitialLanguage();
        Load();
    }

    /// <summary>
    /// Runs the same registration and load as Awake; on a later instance that is not out of
    /// account, this destroys the object.
    /// </summary>
    public void ManualAwake()
    {
        Awake();
    }

    public override string Path
    {
        get
        {
            return _externalPath;
        }
    }

    public override TextAsset TextAsset
    {
        get
        {
            return _textAsset;
        }
    }

    /// <summary>
    /// Null: DownLoad builds its address from getSettingsUrl.
    /// </summary>
    public override string Url
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// A missing file is created empty and parsed from empty text. Any exception in Parse lands in
    /// its catch, which builds default settings and saves them.
    /// </summary>
    public override void Load()
    {
        if (File.Exists(Path))
        {
            base.Load();
        }
        else
        {
            File.WriteAllBytes(Path, new byte[]{});
            Parse("");
        }
    }

    /// <summary>
    /// Refreshes the Json string from gameSettings; Save writes Json, so skipping this after a
    /// change would save stale settings.
    /// </summary>
    public override void SetJson()
    {
        base.Json = JsonConvert.SerializeObject(gameSettings);
    }

    public override MongoDbData PersistentData { get; }

    /// <summary>
    /// The input is encoded text that decodes to a JSON list whose element 0 is the settings and
    /// whose other elements are only-HDD objects. For ["S","R"], Json becomes "S", "R" is appended
    /// to OnlyHddObjectsAfterParse, and each linked object parses itself. An empty list means the
    /// decoded text itself is taken as the settings.
    /// </summary>
    public override void Parse(string json)
    {
        try
        {
            var decodedJson = EncodedPersistable.Decode(json);
            var objects = JsonUtilityWrapper.GetJsonList<string>(decodedJson);
            Json = objects.Count == 0 ? decodedJson : objects[0];
            if (objects.Count > 1)
            {
                OnlyHddObjectsAfterParse.AddRange(objects.GetRange(1, objects.Count - 1));
                onlyHddSavableSettings.ForEach(obj => obj.ParseSavableObject());
            }
            // A deserialization or language failure falls to the catch, which discards the
            // settings and creates defaults.
            gameSettings = JsonConvert.DeserializeObject<GameSettings>(Json);
            LanguageControl.languagecontrol.SetLanguage(gameSettings._language);
            LanguageControl.languagecontrol.AddCustom(gameSettings.customTexts);
        }
        catch (Exception)
        {
            gameSettings = null;
            CreateGameSettings();
        }
    }

    public void ParseGameSettingsFromServer(string json)
    {
        try
        {
            // base.Parse fills Json from the server payload before it is deserialized. Screen mode
            // listeners are then told the received window mode.
            base.Parse(json);
            gameSettings = JsonConvert.DeserializeObject<GameSettings>(Json);
            ApplyReceivedLanguage();
            UpdateScreenMode.Invoke(gameSettings.windowMode);
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed parse gameSettings from server: " + ex);
            gameSettings = null;
            CreateGameSettings();
        }
    }

    public event Action<bool> UpdateScreenMode = delegate (bool a) { };

    /// <summary>
    /// A language change clears the cached speech, rebuilds the dictionaries and refreshes all
    /// displayed texts; an unchanged language only merges the received custom texts.
    /// </summary>
    public void ApplyReceivedLanguage()
    {
        if (GameSettings._language != LanguageControl.languagecontrol.Language)
        {
            SpeechCashe.speechCashe.ClearCache();
            LanguageControl.languagecontrol.SetLanguageAndRebuildDictionaries(GameSettings._language);
            CaptionTranslateController.Instance.UpdateAllTexts();
            NaurashaMainControlWithLangSwitch.ApplyReceivedLanguage();
        }
        else
        {
            LanguageControl.languagecontrol.AddCustom(GameSettings.customTexts);
        }
    }

    /// <summary>
    /// Starts from GameSettings.GetEmpty. In the Taldania build it also copies custom tasks and
    /// texts from the decoded bundled asset into new lists, so later edits do not touch the asset's
    /// deserialized object. It then marks the player as new and writes the defaults to disk.
    /// </summary>
    protected virtual void CreateGameSettings()
    {
        gameSettings = global::GameSettings.GetEmpty();
        if (VersionController.Instance.Build == Build.Taldania)
        {
            var textData = JsonConvert.DeserializeObject<GameSettings>(EncodedPersistable.Decode(_customAsset.text));
            if (textData != null)
            {
                gameSettings.customTasks = new List<Assets.Scripts.Naurasha.CustomTaskData>(textData.customTasks);
                gameSettings.customTexts = new List<CustomExpressionData>(textData.customTexts);
                LanguageControl.languagecontrol.AddCustom(gameSettings.customTexts);
            }
        }
        isNew = true;
        SetJson();
        Save();
    }

    /// <summary>
    /// Rebuilds the file list with the settings first, then one string per linked object in link
    /// order, then the stored strings beyond the linked count. With three parsed extras and one
    /// linked object the result is [Json, linked0, parsed[1], parsed[2]], so the first stored
    /// extras are taken to belong to the linked objects by position.
    /// </summary>
    public override void Save()
    {
        var objects = new List<string> { Json };

        if (onlyHddSavableSettings.Count > 0)
        {
            objects.AddRange(onlyHddSavableSettings.Select(obj => obj.SavableObject));
        }
        if(onlyHddSavableSettings.Count < OnlyHddObjectsAfterParse.Count)
        {
            objects.AddRange(OnlyHddObjectsAfterParse.GetRange(onlyHddSavableSettings.Count, OnlyHddObjectsAfterParse.Count - onlyHddSavableSettings.Count));
        }
        var allObjects = JsonUtilityWrapper.ToJson(objects);
        // The whole list is encoded before JSONRepository writes it to Path.
        JSONRepository.Instance.Save(EncodedPersistable.Encode(allObjects), Path, TextAsset);
    }

    private void SetInitialLanguage()
    {
        global::GameSettings.ChangeInitalLanguage(LanguageControl.languagecontrol.Language);
    }

    /// <summary>
    /// Ids of the custom texts whose type is "speech".
    /// </summary>
    public List<string> GetLocalVoiceOver()
    {
        return gameSettings.customTexts
                        .Where(expression => expression.type == "speech")
                        .Select(expression => expression._id)
                        .ToList();
    }

    /// <summary>
    /// Registers the task's texts with LanguageControl at once and saves. DeleteCustomTask removes
    /// only the task and leaves its texts in customTexts.
    /// </summary>
    public void AddCustomTask(Assets.Scripts.Naurasha.CustomTaskData taskData, List<CustomExpressionData> texts)
    {
        gameSettings.customTasks.Add(taskData);
        gameSettings.customTexts.AddRange(texts);
        LanguageControl.languagecontrol.AddCustom(texts);
        SaveObject();
    }

    public void DeleteCustomTask(Assets.Scripts.Naurasha.CustomTaskData taskData)
    {
        gameSettings.customTasks.Remove(taskData);
        SaveObject();
    }

    /// <summary>
    /// Removes the first text with that id; no save follows.
    /// </summary>
    public void DeleteCustomText(string id)
    {
        var customText = gameSettings.customTexts.Find(text => text._id == id);
        gameSettings.customTexts.Remove(customText);
    }

    public void AddCustomText(CustomExpressionData text)
    {
        gameSettings.customTexts.Add(text);
        LanguageControl.languagecontrol.AddCustom(text);
        SaveObject();
    }
    public List<Assets.Scripts.Naurasha.CustomTaskData> GetCustomTasksForScene(string scene)
    {
        return gameSettings.customTasks.Where(task => task.location == scene).ToList();
    }

    public List<Assets.Scripts.Naurasha.CustomTaskData> GetCustomTasks()
    {
        return gameSettings.customTasks;
    }

    /// <summary>
    /// Matches on taskData._id and stores a copy made by the copy constructor, so the caller's
    /// object is not kept; nothing is saved.
    /// </summary>
    public void UpdateCustomTask(Assets.Scripts.Naurasha.CustomTaskData customTask)
    {
        var index = GameSettings.customTasks.FindIndex(custom => custom.taskData._id == customTask.taskData._id);
        if (index == -1)
            GameSettings.customTasks.Add(new Assets.Scripts.Naurasha.CustomTaskData(customTask));
        else
            GameSettings.customTasks[index] = new Assets.Scripts.Naurasha.CustomTaskData(customTask);
    }

    /// <summary>
    /// An entry matches only when both label and _id agree, so the same _id with another label is
    /// added as a new entry. Only replacements are pushed to LanguageControl here.
    /// </summary>
    public void UpdateCustomText(CustomExpressionData data)
    {
        var index = GameSettings.customTexts.FindIndex(custom => custom.label == data.label && custom._id == data._id);
        if (index == -1)
        {
            GameSettings.customTexts.Add(new CustomExpressionData(data));
        }
        else
        {
            LanguageControl.languagecontrol.AddCustom(new CustomExpressionData(data));
            GameSettings.customTexts[index] = new CustomExpressionData(data);
        }
    }

    public List<CustomExpressionData> GetCustomTexts()
    {
        return gameSettings.customTexts;
    }

    /// <summary>
    /// Speech texts whose id does not contain "custom_speech", each turned into a resource key from
    /// its id and language; Item1 of the tuple that CreateKey returns is kept.
    /// </summary>
    public List<UpdateResourceKey> GetUsingCustomSpeeches()
    {
        return gameSettings.customTexts
            .Where(t => t.type.Equals("speech") && !t._id.Contains("custom_speech"))
            .Select(t => UpdateResourceKey.CreateKey(t._id, LanguageControl.StringToLanguage(t.language)).Item1)
            .ToList();
    }

    /// <summary>
    /// Always false outside the editor version; in the editor version it reads the current
    /// editor-scene flag.
    /// </summary>
    public bool WorkingWithEditorScene
    {
        get
        {
            if (VersionController.Instance.EditorVersion)
                return settingsEditorScenes.WorkingInEditorScene.Value;
            return false;
        }
    }

    public void SwitchMainEditorQuestScene(bool editor)
    {
        settingsEditorScenes.WorkingWithEditorScene(editor);
    }    

    /// <summary>
    /// Link order decides each object's slot in Save, and an object must be linked before Parse
    /// runs to receive ParseSavableObject.
    /// </summary>
    public void LinkToOnlyHddSave(OnlyHddSavable onlyHddSavable)
    {
        onlyHddSavableSettings.Add(onlyHddSavable);
    }

    /// <summary>
    /// Raw strings read after the settings element; Save writes back those beyond the linked
    /// objects' count.
    /// </summary>
    public readonly List<string> OnlyHddObjectsAfterParse = new List<string>();
    private readonly List<OnlyHddSavable> onlyHddSavableSettings = new List<OnlyHddSavable>();
    /// <summary>
    /// Set only by CreateGameSettings, so it tells whether defaults were built in this run.
    /// </summary>
    private bool isNew;
    /// <summary>
    /// Device list from the last Synchronize. While it is set, Taldania uploads outside the
    /// JapanSchool version send it along with the settings.
    /// </summary>
    private List<string> devices;
    public Action OnDefferSettings;

    public bool isNewPlayer
    {
        get
        {
            return isNew;
        }
    }

    /// <summary>
    /// Asks for settings newer than the stored serverTime, e.g. "/game/settings/p1/0" before the
    /// first sync. With serverTime 0, the server copy is applied if it has settings; if not, this
    /// device uploads its own and stores the server time plus one, so 41 becomes 42. After that,
    /// only responses flagged isNew are applied, and never on a master. IsUpdated is reset first,
    /// and SetUpdated ends both the success path and the parse-failure path.
    /// </summary>
    public override void DownLoad()
    {
        IsUpdated = false;

        Statistics.statistics.SendInThreadPoolWithCustomParsing(new Statistics.ApiCall<BaseResponse<SettingsResponse>>(getSettingsUrl + gameSettings.serverTime, Statistics.HttpMethod.GET, resp =>
        {
            if(gameSettings.serverTime == 0)
            {
                if (!string.IsNullOrEmpty(resp.data.settings))
                {
                    TryUpdateSettings(new DefferedSettingsData(resp.data.settings, resp.data.save, resp.data.serverTime));
                }
                else
                {
                    Synchronize(new List<string> { Authorization.AuthorizationController.HardwareId });
                    gameSettings.serverTime = resp.data.serverTime + 1;
                }
            }
            else if (resp.data.isNew && !VersionController.Instance.IsMasterNaurasha)
            {
                TryUpdateSettings(new DefferedSettingsData(resp.data.settings, resp.data.save, resp.data.serverTime));
            }
            SetUpdated();
        }), resp =>
        {
            try
            {
                // The custom parser wraps the plain SettingsResponse JSON in a BaseResponse.
                return BaseResponse<SettingsResponse>.WrapOk(JsonConvert.DeserializeObject<SettingsResponse>(resp));
            }
            catch (Exception)
            {
                SetUpdated();
                return BaseResponse<SettingsResponse>.WrapNoOk(null);
            }
        });
    }

    /// <summary>
    /// Outside Taldania new data is applied at once. In Taldania it is stored and OnDefferSettings
    /// is raised, and nothing changes until UpdateDefferedSettings.
    /// </summary>
    public void TryUpdateSettings(DefferedSettingsData data)
    {
        if(VersionController.Instance.Build != Build.Taldania)
        {
            UpdateSettingsByNewEntities(data.settings, data.save, data.time);
        }
        else
        {
            defferedSettings = data;
            OnDefferSettings?.Invoke();
        }
    }

    /// <summary>
    /// Needs HasNewSettings to be true; the stored data is cleared after it is applied.
    /// </summary>
    public void UpdateDefferedSettings()
    {
        UpdateSettingsByNewEntities(defferedSettings.settings, defferedSettings.save, defferedSettings.time);
        defferedSettings = null;
    }

    /// <summary>
    /// Captures the current settings before they are replaced, parses the server copy, replaces the
    /// game data, and reinitializes quests in independent sync. serverTime becomes uploadTime plus
    /// one so the next DownLoad asks only for newer data; SetJson has to precede Save so that value
    /// reaches the file.
    /// </summary>
    public void UpdateSettingsByNewEntities(string newSettings, string newGameData, long uploadTime)
    {
        Debug.Log("UpdateSettingsByNewEntities");
        var oldGameSettings = GameSettings;
        ParseGameSettingsFromServer(newSettings);
        CompareLincenceState(oldGameSettings);
        SaveController.Instance.UpdateGameData(newGameData);
        if (VersionController.Instance.Sync == Sync.Independent)
            QuestController.Instance.Initializing();
        LanguageControl.languagecontrol.SetLanguageAndRebuildDictionaries(gameSettings._language);
        gameSettings.serverTime = uploadTime + 1;
        SetJson();
        Save();
        SaveController.Instance.SaveObject();
        ConnectionStatus.Instance.ShowGreenMessage("new settings received");
        if (VersionController.Instance.Build == Build.Taldania)
        {
            SoundResourceLoader.Instance.GetMyCustomSpeeches();
            MissionLoadingHolder.CheckMissionsToBlock();
        }
        if (GameMainControl.gameMainControl != null)
            GameMainControl.gameMainControl.ApplySoundSettings();
    }

    /// <summary>
    /// Saves settings and game data locally before uploading. On a master, the sync field is set to
    /// Slave only while the request is built, so the uploaded copy reads as a slave's; it is then
    /// restored and Json rebuilt so the local copy keeps the real mode. The same request body is
    /// posted once per logged-in product.
    /// </summary>
    public void SaveAndUploadSavesSettings()
    {
        SaveObject();
        SaveController.Instance.SaveObject();
        var localSync = GameSettings.sync;
        if (VersionController.Instance.IsMasterNaurasha)
        {
            GameSettings.sync = Sync.Slave;
            SetJson();
        }
        SaveSettingsRequest saveRequest;
        if (devices != null && VersionController.Instance.Build == Build.Taldania && VersionController.Instance.Version != Version.JapanSchool)
        {
            saveRequest = new SaveSettingsRequestWithHardwares(EncodedJson, SaveController.Instance.EncodedJson, devices);
        }
        else
        {
            saveRequest = new SaveSettingsRequest(EncodedJson, SaveController.Instance.EncodedJson);
        }
        if (VersionController.Instance.IsMasterNaurasha)
        {
            GameSettings.sync = localSync;
            SetJson();
        }

        var logged = Authorization.AuthorizationController.Instance.AllLoggedInProducts;
        foreach (var product in logged)
        {
            Statistics.statistics.SendInThreadPool(new Statistics.ApiCall<BaseResponse>(SAVE_SETTINGS_URL, Statistics.HttpMethod.POST, JsonConvert.SerializeObject(saveRequest), response =>
            {
                OnSettingsUpload(true);
            }, (BaseResponse respNoOk, ResponseParser.BadResponseStatus status) =>
            {
                OnSettingsUpload(false);
            }, product));
        }
    }

    private void CompareLincenceState(GameSettings oldGameSettings)
    {
        var newLicenceState = gameSettings.licenseAgreementAccepted;
        var oldLicenceState = oldGameSettings.licenseAgreementAccepted;

        if (newLicenceState != oldLicenceState)
        {
            gameSettings.licenseAgreementAccepted = newLicenceState;
        }
    }


    public void SynchronizeMyDevice()
    {
        Synchronize(new List<string> { Authorization.AuthorizationController.HardwareId });
    }

    /// <summary>
    /// Stores the device list for this upload and every later one, then saves and uploads.
    /// </summary>
    public void Synchronize(List<string> newDevices)
    {
        devices = newDevices;
        SaveAndUploadSavesSettings();
    }

    /// <summary>
    /// Ids posted successfully in this session; UploadSensor skips them.
    /// </summary>
    List<string> sensorsInSession = new List<string>();

    /// <summary>
    /// On success the id is remembered and, if it is not yet in sensorsInfo, recorded with owner
    /// status. On failure the sensor is recorded as sharing when the server's details text is
    /// exactly "sensor already connected", and as none otherwise. A failed id is not remembered, so
    /// a later call posts it again.
    /// </summary>
    public void UploadSensor(string id, string type)
    {
        if (sensorsInSession.Contains(id))
            return;
        var jsonObjToServer = new SensorRequestToServer()
        {
            id = id,
            type = type
        };

        Statistics.statistics.SendInThreadPool(new Statistics.ApiCall<BaseResponse>(SAVE_SENSOR, Statistics.HttpMethod.POST, JsonConvert.SerializeObject(jsonObjToServer), response =>
        {
            sensorsInSession.Add(id);
            var sensorExists = GameSettings.sensorsInfo.Exists(sensorInfo => sensorInfo.id == id);
            if (!sensorExists)
                AddSensorToGameSettings(id, type, SensorInfo.OwnerStatus.owner);
        }, (BaseResponse resp, ResponseParser.BadResponseStatus status) =>
        {
            AddSensorToGameSettings(id, type, resp.details == "sensor already connected" ? SensorInfo.OwnerStatus.sharing : SensorInfo.OwnerStatus.none);
            Debug.LogError("Fail upload sensor" + resp.details);
        }));
    }

    /// <summary>
    /// Appends to sensorsInfo without saving.
    /// </summary>
    private void AddSensorToGameSettings(string id, string type, SensorInfo.OwnerStatus status)
    {
        gameSettings.sensorsInfo.Add(new SensorInfo()
        {
            id = id,
            type = type,
            status = status
        });
    }
}
