/*
 * Finds, loads, downloads and saves the app's audio. It covers four kinds: speeches listed in a
 * descriptor dictionary, standalone sounds listed in sounds data, per-language custom voice-overs,
 * and temporary lesson audio. Init picks the bundled or on-disk dictionary, reads sounds data and
 * creates the per-language folders. GotDictionary compares a server dictionary with the stored
 * descriptors; speeches marked "expecting" get URLs from the server and download in sequence into
 * updatingStoredDescriptors, whose JSON a 15-second realtime coroutine writes after the last
 * change. GetAudioAsync picks disk, temp folder or Resources for playback and registers a
 * cancellation token per AudioSource, so StopLoadingAudio can drop a pending load.
 */
using Authorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UniRx.Async;

public class SoundResourceLoader : MonoBehaviour, IContentLoader, IManagerDownloadRepositories
{
    /// <summary>
    /// Bundled AudioDescriptors JSON. LoadDictionary parses it when the bundled version is at least
    /// the external one, or when reading the external file fails.
    /// </summary>
    [SerializeField] private TextAsset dictionary;
    
    /// <summary>
    /// Bundled SoundsData JSON, used when the file on disk can't be read. While this field is null,
    /// SaveSoundsData writes nothing.
    /// </summary>
    [SerializeField] private TextAsset sounds;

    public TextAsset TextAsset => dictionary;

    private static readonly string[] AUDIO_FORMATS = { ".mp3", ".ogg", ".wav" };
    /// <summary>
    /// Static, so every instance shares it. Each loader adds one entry before its await and removes
    /// it in its finally, so an entry lives only while a load of that audio for that AudioSource
    /// instance is in flight.
    /// </summary>
    private static List<(int audioSourceID, CancellationTokenSource cts, string audioID)> cancellationTokenSources = new List<(int audioSourceID, CancellationTokenSource cts, string audioID)>();

    /// <summary>
    /// Set by Init. Awake keeps the first instance, and a later one only takes over when
    /// PreloaderContent.outOfAccount is set.
    /// </summary>
    public static SoundResourceLoader Instance { get; private set; }
    
    /// <summary>
    /// The descriptors that lookups read: existence checks, resource status and the version
    /// comparison in IsRemoteVersionNew. Saving never writes this copy.
    /// </summary>
    private AudioDescriptors storedDescriptors;
    
    /// <summary>
    /// Descriptor leave in RAM only while the dictionary is being updated 
    /// </summary>
    private AudioDescriptors updatingStoredDescriptors;

    /// <summary>
    /// Descriptor leave in RAM only while the dictionary is being updated or last save task not finished
    /// </summary>
    private AudioDescriptors downloadedDescriptors;
    
    /// <summary>
    /// Ids of standalone sounds known to be stored. GetAudioAsync checks it before the speech
    /// dictionary, and each downloaded sound is added to it before the delayed save.
    /// </summary>
    private SoundsData soundsData;

    /// <summary>
    /// Holds the dictionary read from new_dictionary.json or taken from a server response. IsInit
    /// is false when no such file exists, and then data is null.
    /// </summary>
    private (DictionaryData data, bool IsInit) preloadedDictionaryInfo;

    /// <summary>
    /// Keys for speeches and languages whose download is still accepted. A URL that comes back for
    /// a key not in this map is skipped, and a key is removed once its clip is saved.
    /// </summary>
    public Dictionary<UpdateResourceKey, MongoDbData> WaitingForUpdate { get; protected set; }

    /// <summary>
    /// The extension is prefixed with a dot and compared exactly with the three entries, so
    /// "voice/a.ogg" gives true and a name with no extension gives false.
    /// </summary>
    public static bool IsAudioFile(string file) => AUDIO_FORMATS.Contains("." + PictureRepository.GetExtension(file));

    private string _path;
    private string _externalPath;
    private string _tempAudioPath;
    /// <summary>
    /// Receivers told through RemoveBySpeech each time a speech is settled, either kept as it is or
    /// freshly saved.
    /// </summary>
    private List<IUploadedContentRepository> uploadedContentRepository = new List<IUploadedContentRepository>();

    public const string POINT_MP3_TYPE = ".mp3";
    public const string POINT_OGG_TYPE = ".ogg";
    public const string POINT_WAV_TYPE = ".wav";
    public const string BASE_PATH = "/sound/";
    public const string SOUNDS_PATH = "sounds/";
    public const string SOUNDS_RES_PATH = "sound/sounds/";
    public const string BASE_PATH_RES = "sound/";
    public const string BASE_TEMP_PATH = "/temp_audio/";
    public const string CUSTOM_DIR = "/custom";
    public const string SLASH_LIN = "/";
    public const string SLASH_WIN = "\\";
    public const string FAILED_DOWNLOAD_CLIP = "interface_label_806";
    private const string GET_VOICE_OVER_LIST_URL = "/game/res/custom/audio/";
    private const string DELETE_CUSTOM_SPEECH = "/game/res/audio/del";
    public const string CREATE_STUDENT_VOICE_URL = "/game/speech/student";
    public const string RESOURCES_URL = "/game/course/resources/";
    public const string UPLOAD_FAILED = "upload_failed";
    public const string UPLOAD_SPEECH_FAILED = "interface_label_937";
    private const string GET_SOUNDS = "/game/res/sounds";

    // Downloading
    public ConcurrentDictionary<UpdateResourceKey, RemoteVoiceoverDescription> WaitingForUpdateCustomSpeeches { get; private set; } = new ConcurrentDictionary<UpdateResourceKey, RemoteVoiceoverDescription>();

    #region Events
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event Action<string, bool, int> CustomSpeechDownloaded = (a, b, c) => { };

    public event Action<string, bool, int> LessonSpeechDownloaded = (a, b, c) => { };

    public event Action<string> CustomClipDownloaded = (a) => { };

    public event Action OnStateCanBeSaved = () => { };

    /// <summary>
    /// Holds work that must run in the next LateUpdate, such as starting the save coroutine. Each
    /// queued handler removes itself after its first run.
    /// </summary>
    private Action lateUpdateAction;
    #endregion

    #region Dictionary

    private const string _DB_PATH = "/dictionary.json";
    private const string _DB_PATH_NEW = "/new_dictionary.json";
    private const string _SOUNDS_DATA_PATH = "/soundsData.json";
    /// <summary>
    /// Realtime seconds of quiet after the last change before the dictionary or sounds data is
    /// written.
    /// </summary>
    private const float SAVE_TIME = 15f;

    private string textAssetPath;
    private string soundsAssetPath;
    private string externalDictionaryPath;
    private string newExternalDictionaryPath;
    private string externalSoundsDataPath;
    /// <summary>
    /// Static locks taken with Monitor.TryEnter. A save that starts while another is running
    /// returns at once instead of waiting.
    /// </summary>
    private static readonly object LockSaveDescriptor = new object();
    private static readonly object LockSaveSounds = new object();
    private static readonly object LockUpdatingDescriptors = new object();
    /// <summary>
    /// Set only by DelayUpdateDescriptors. It lets only the timed save call
    /// ContentVersionController.DelayedSetDictionaryValue.
    /// </summary>
    private bool isExpectedSaveDictionary = false;
    /// <summary>
    /// Set by SaveData when it stops a pending save, and never cleared here. From then on every
    /// later DelayUpdateDescriptors run ends without saving.
    /// </summary>
    private bool isDelayUpdateDescriptorsCoroutineStopped = false;
    private Coroutine delayUpdateDescriptorsCoroutine;
    private Coroutine delayUpdateSoundsDataCoroutine;

    public string ExternalDictionaryPath => externalDictionaryPath;
    public string NewExternalDictionaryPath => newExternalDictionaryPath;
    public AudioDescriptors SoundDescriptors => storedDescriptors;
    public (DictionaryData data, bool IsInit) PreloadedDictionaryInfo => preloadedDictionaryInfo;
    public bool IsUpdatedDictionary { get; private set; }
    #endregion

    #region MonoBehaviour methods
    /// <summary>
    /// Called by Unity, and again by ManualAwake. The first instance runs Init. A duplicate
    /// destroys its own GameObject, unless PreloaderContent.outOfAccount is set, in which case the
    /// newer instance runs Init and becomes Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Init();
        }
        else if (Instance != this)
        {
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
            }
            else
            {
                Init();
            }
        }
    }

    public void ManualAwake()
    {
        Awake();
    }

    /// <summary>
    /// Paths must be set before LoadDictionary and LoadSoundsData, which read from them. The folder
    /// loop then needs _externalPath and _tempAudioPath. Both finalizing hooks attach to
    /// Statistics.OnFinalizingBefore, so duplicate cleanup runs before SaveData, in the order they
    /// were added.
    /// </summary>
    public void Init()
    {
        Instance = this;
        Statistics.OnFinalizingBefore += FindAndDeleteAllDuplicateSpeeches;
        Instance = this;
        Statistics.OnFinalizingBefore += SaveData;
        _path = Application.dataPath + "/Resources/sound/";
        _externalPath = Application.persistentDataPath + BASE_PATH;
        _tempAudioPath = Application.persistentDataPath + BASE_TEMP_PATH;

        _resourcesCustomPath = Application.dataPath + "/Resources/sound/";
        _externalCustomPath = Application.persistentDataPath + BASE_PATH;

        externalDictionaryPath = Application.persistentDataPath + _DB_PATH;
        externalSoundsDataPath = Application.persistentDataPath + _SOUNDS_DATA_PATH;
        newExternalDictionaryPath = Application.persistentDataPath + _DB_PATH_NEW;

        LoadDictionary();

        LoadSoundsData();

        // Creates the sounds folder, then for each Language value a speech folder, its custom
        // subfolder and a temp folder. CreateTempDirectory also empties each temp folder, so temp
        // audio never survives a restart.
        Array languagesArray = Enum.GetValues(typeof(Language));
        Directory.CreateDirectory(_externalPath + SOUNDS_PATH);
        foreach (var language in languagesArray)
        {
            var dirPath = _externalPath + language.ToString().ToLower();
            Directory.CreateDirectory(dirPath);
            Directory.CreateDirectory(dirPath + CUSTOM_DIR);
            CreateTempDirectory(language.ToString());
        }
        // The custom voice-over list is fetched again after each completed authorization.
        AuthorizationController.Instance.AuthorizeCompleted += GetMyCustomSpeeches;
    }

    /// <summary>
    /// Chooses the source by comparing ContentVersionController's bundled and external versions,
    /// and the bundled one wins ties. For example, bundled 12 and external 11 parse the text asset
    /// and queue every speech; external 13 reads dictionary.json instead. Both copies are parsed
    /// separately, so changing updatingStoredDescriptors never changes storedDescriptors.
    /// </summary>
    private void LoadDictionary()
    {
        try
        {
            var resourcesDictionaryVersion = ContentVersionController.Instance.GetDictionaryVersion(true);
            var externalDictionaryVersion = ContentVersionController.Instance.GetDictionaryVersion(false);

            if (resourcesDictionaryVersion >= externalDictionaryVersion)
            {
                Debug.LogError("СЛОВАРЬ РАСПАРСИЛСЯ ТЕКСТ-АССЕТОМ");
                storedDescriptors = JsonConvert.DeserializeObject<AudioDescriptors>(dictionary.text);
                updatingStoredDescriptors = JsonConvert.DeserializeObject<AudioDescriptors>(dictionary.text);
                // downloadedDescriptors is still null on this path, so FillWaitingForUpdate points
                // it at updatingStoredDescriptors and queues every speech of every available
                // language.
                FillWaitingForUpdate();
            }
            else
            {
                Debug.LogError("СЛОВАРЬ РАСПАРСИЛСЯ JSON'om");
                storedDescriptors = JsonConvert.DeserializeObject<AudioDescriptors>(File.ReadAllText(externalDictionaryPath));
                updatingStoredDescriptors = JsonConvert.DeserializeObject<AudioDescriptors>(File.ReadAllText(externalDictionaryPath));

                // An external file that parses to null or has no audio resources is thrown into
                // the catch, which falls back to the bundled asset.
                if (storedDescriptors == null || SoundDescriptors.AudioResources.Count == 0)
                {
                    throw new Exception("External dictionary is empty");
                }
            }
        }
        catch (Exception e)
        {
            // In this fallback both descriptor copies are parsed again from the bundled asset.
            storedDescriptors = JsonConvert.DeserializeObject<AudioDescriptors>(dictionary.text);
            updatingStoredDescriptors = JsonConvert.DeserializeObject<AudioDescriptors>(dictionary.text);
            Debug.Log("Error reading descriptors file - " + e.Message + "; now getting dictionary from resources.");
        }

        // Runs after either branch, so the language dictionary always sees the descriptors that
        // were chosen.
        LanguageControl.languagecontrol.BuildDictionary();
    }

    /// <summary>
    /// Prefers soundsData.json on disk. Any read or parse failure falls back to the bundled asset,
    /// and an empty asset falls back to SoundsData.GetDefault().
    /// </summary>
    private void LoadSoundsData()
    {
        //try read soundsData.json from hdd
        try
        {
            soundsData = JsonConvert.DeserializeObject<SoundsData>(File.ReadAllText(externalSoundsDataPath));
        }
        catch (Exception)
        {
            //if soundsData.json is nonexist read from resources
            soundsData = !string.IsNullOrEmpty(sounds.text) ? JsonConvert.DeserializeObject<SoundsData>(sounds.text) : SoundsData.GetDefault();

            Debug.Log("Error reading soundsData file from hdd, now get from resources");
        }
    }
    #endregion

    /// <summary>
    /// The folder is created first because DeleteAllTempAudio enumerates it, and enumerating a
    /// folder that doesn't exist throws.
    /// </summary>
    private void CreateTempDirectory(string language)
    {
        Directory.CreateDirectory(_tempAudioPath + language.ToLower());
        DeleteAllTempAudio(language);
    }

    /// <summary>
    /// Deletes every file at any depth in parallel, then each top-level subfolder recursively. The
    /// language string is lowercased to match the folder names made in Init.
    /// </summary>
    public void DeleteAllTempAudio(string language)
    {
        Parallel.ForEach(Directory.EnumerateFiles($"{_tempAudioPath}{language.ToLower()}", "*", SearchOption.AllDirectories).AsParallel(), File.Delete);
        Parallel.ForEach(Directory.EnumerateDirectories($"{_tempAudioPath}{language.ToLower()}", "*", SearchOption.TopDirectoryOnly).AsParallel(), dir => new DirectoryInfo(dir).Delete(true));
    }

    /// <summary>
    /// A file only counts when ValidationBrokenFiles doesn't list it as an unfinished download. For
    /// such a file the method returns false and, when a descriptor is passed, sets its status to
    /// "expecting" as a side effect.
    /// </summary>
    private bool AudioFileExistHdd(string path, LanguageDescriptor descriptor)
    {
        var exist = File.Exists(path);
        if (exist && ValidationBrokenFiles.Instance.ExistDownloadableFile(path))
        {
            Debug.Log(path + " Found unloading sound in Hdd.");
            if (descriptor != null)
            {
                descriptor.status = "expecting";
            }

            exist = false;
        }
        return exist;
    }

    #region Has Resource

    /// <summary>
    /// Both lookups always run, and both use the current language rather than taking one as a
    /// parameter.
    /// </summary>
    public bool HasMediaOnHddOrCustomOrTempDirs(string id)
    {
        var foundAudioInCustom = TryGetPathInCustomOrTempDirByName(id, out var pathAudio);
        return HasSpeechOnHdd(id, LanguageControl.languagecontrol.Language) || foundAudioInCustom;
    }

    /// <summary>
    /// The custom folder is checked before the temp folder. When neither holds the file, path is
    /// set to the empty string.
    /// </summary>
    public bool TryGetPathInCustomOrTempDirByName(string fileName, out string path)
    {
        if (CustomSpeechExistsOnHDD(fileName, LanguageControl.languagecontrol.Language))
        {
            path = GetCustomVoiceOverPath(fileName);
            return true;
        }

        if (HasTempAudioOnHdd(fileName, LanguageControl.languagecontrol.Language))
        {
            path = GetTempAudioPath(fileName, LanguageControl.languagecontrol.Language);
            return true;
        }

        path = "";
        return false;
    }
    public bool CustomSpeechExistsOnHDD(string speechID, Language language)
    {
        return AudioFileExistHdd(GetCustomVoicePathByLanguage(speechID, language), null);
    }

    /// <summary>
    /// True only when the id is listed in soundsData and its mp3 also exists in the external sounds
    /// folder.
    /// </summary>
    public bool ExistSoundFile(string id)
    {
        return soundsData.ContainSound(id) && File.Exists(GetSoundsPath(id));
    }

    /**
     * Determines whether the speech exists in resource folder
     */
    public bool HasSpeechInResourcesOrHdd(string id, Language language)
    {
        // The steps below go from the cheapest check to the dearest: unknown id, then a speech
        // with no dlc (true for any language), then a missing language entry, then status strings,
        // and only then the disk check. That last check can switch the status to "expecting".
        var audioDescriptor = storedDescriptors.FindDescriptor(id);
        if (audioDescriptor == null)
        {
            return false;
        }
        if (string.IsNullOrEmpty(audioDescriptor.dlc))
        {
            return true;
        }

        var languageDescriptor = audioDescriptor.GetDescriptorByLanguage(language);
        if (languageDescriptor == null)
        {
            return false;
        }
        //is this speech in resources or are available on HDD
        return languageDescriptor.status == "in resources" || languageDescriptor.status == "on disk" || AudioFileExistHdd(GetExternalPathAudio(id, language), languageDescriptor);
    }
    /**
     * Determines whether the speech exists in HDD
     */
    public bool HasSpeechOnHdd(string id, Language language)
    {
        // Status decides first. "on disk" returns true without touching the file, and "in
        // resources" returns false. Only any other status leads to AudioFileExistHdd on the
        // external mp3 path.
        var languageDescriptor = storedDescriptors.FindLanguageDescriptor(id, language);
        if (languageDescriptor == null)
        {
            return false;
        }

        if (languageDescriptor.status == "on disk")
        {
            return true;
        }

        if (languageDescriptor.status == "in resources")
        {
            return false;
        }

        return AudioFileExistHdd(GetExternalPathAudio(id, language), languageDescriptor);
    }

    public bool HasTempAudioOnHdd(string id, Language language)
    {
        return AudioFileExistHdd(GetTempAudioPath(id, language), null);
    }
    
    public bool HasCustomResourceOnHdd(string id)
    {
        return AudioFileExistHdd(GetCustomVoiceOverPath(id), null);
    }

    #endregion


    #region Audio methods

    /// <summary>
    /// Checks whether the given audio is currently loading for the audio source
    /// </summary>
    public bool IsAudioLoading(AudioSource audioSource, string id)
    {
        // Finds the newest entry for this AudioSource that is not cancelled. When there is none,
        // LastOrDefault returns a default tuple whose audioID is null, and the method returns
        // false.
        var audioSourceID = audioSource.GetInstanceID();
        var currenttoken = cancellationTokenSources.LastOrDefault(token => token.audioSourceID == audioSourceID && !token.cts.IsCancellationRequested);

        var currentAudio = currenttoken.audioID;
        if (currentAudio != null && currentAudio == id)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Initiates a cancel of an existing audio clip operation
    /// </summary>
    public bool StopLoadingAudio(AudioSource audioSource)
    {
        // Cancels every entry for this source, but the entries stay in the list until each
        // loader's finally removes them. The loaders check the token only after their request
        // completes, so the request still finishes and its result is discarded.
        var audioSourceID = audioSource.GetInstanceID();
        bool hasAudioClipOfSameSource = false;
        foreach (var (SourceID, CTS, audioID) in cancellationTokenSources)
        {
            var currentSourceID = SourceID;
            var currentCTS = CTS;
            if (currentSourceID == audioSourceID)
            {
                currentCTS.Cancel();
                hasAudioClipOfSameSource = true;
            }
        }

        return hasAudioClipOfSameSource;
    }

    private static CancellationTokenSource CreateCancellationToken(int audioSourceID, string audioID)
    {
        var cts = new CancellationTokenSource();
        cancellationTokenSources.Add((audioSourceID, cts, audioID));
        return cts;
    }

    /// <summary>
    /// Tuple equality compares the CancellationTokenSource by reference, so only the entry that
    /// CreateCancellationToken added for this call is removed. The source is then disposed.
    /// </summary>
    private static void ClearCancellationTokenSource(int audioSourceID, CancellationTokenSource sourceToClear, string audioID)
    {
        cancellationTokenSources.Remove((audioSourceID, sourceToClear, audioID));
        sourceToClear.Dispose();
    }

    /// <summary>
    /// Gets the audio clip from hdd, temp directory or resources
    /// </summary>
    public async Task<AudioClip> GetAudioAsync(string id, Language language, AudioSource audioSource)
    {
        // Speeches in the language dictionary try the external speech folder, then temp, then
        // Resources "sound/<language>/id". Other ids listed in soundsData try temp, otherwise
        // Resources "sound/sounds/id" and then the external sounds mp3. Remaining ids go through
        // GetCustomClip. Cancellation returns null; other exceptions reach the caller.
        var audioSourceID = audioSource.GetInstanceID();
        AudioClip loadedClip = null;

        try
        {
            if (!LanguageControl.languagecontrol.ContainsInDictionary(id)) //if speech is custom look for it only on hdd or resources
            {
                if (soundsData.ContainSound(id))
                {
                    if (HasTempAudioOnHdd(id, language))
                    {
                        //try get from downloaded sound resource
                        loadedClip = await GetAudioFromHDD(GetTempAudioPath(id, language), audioSourceID, id);
                    }
                    else
                    {
                        //try get from resources
                        loadedClip = await GetAudioFromResources($"{SOUNDS_RES_PATH}{id}", audioSourceID, id);
                        if (loadedClip == null)
                        {
                            //try get audio from hdd
                            loadedClip = await GetAudioFromHDD(GetExternalSoundsPath(id), audioSourceID, id);
                        }
                    }
                }
                else
                {
                    //try get custom voice over from resources and then hdd
                    loadedClip = await GetCustomClip(id, language, audioSourceID);
                }
            }
            else
            {
                //try get audio from hdd
                if (HasSpeechOnHdd(id, language))
                {
                    loadedClip = await GetAudioFromHDD(GetExternalPathAudio(id, language), audioSourceID, id);
                }
                else if (HasTempAudioOnHdd(id, language))
                {
                    loadedClip = await GetAudioFromHDD(GetTempAudioPath(id, language), audioSourceID, id);
                }
                else
                {
                    //try get audio from resources
                    loadedClip = await GetAudioFromResources(BASE_PATH_RES + LanguageControl.LanguageToString(language) + "/" + id, audioSourceID, id);
                }
            }
        }
        catch (OperationCanceledException ex)
        {
            Debug.LogError($"Get audio async. Operation cancelled\nSpeech id: {id}\n{ex.Message}");
            return null;
        }

        return loadedClip;
    }

    /// <summary>
    /// Reads a local file through UnityWebRequestMultimedia, using AddProtocol for the URL and the
    /// file extension for the decoder. A cancellation found after completion throws
    /// OperationCanceledException. A request error returns null, and the using block disposes the
    /// request.
    /// </summary>
    private static async Task<AudioClip> GetAudioFromHDD(string path, int audioSourceID, string audioID)
    {
        using (var webRequest = UnityWebRequestMultimedia.GetAudioClip(AddProtocol(path), GetAudioType(path)))
        {
            var cts = CreateCancellationToken(audioSourceID, audioID);
            try
            {
                await webRequest.SendWebRequest();
                cts.Token.ThrowIfCancellationRequested();
            }
            finally
            {
                ClearCancellationTokenSource(audioSourceID, cts, audioID);
            }

            if (!string.IsNullOrEmpty(webRequest.error))
            {
                Debug.Log(webRequest.error);
                return null;
            }

            var clip = DownloadHandlerAudioClip.GetContent(webRequest);
            return clip == null ? null : clip;
        }
    }

    /// <summary>
    /// Unity Resources paths carry no extension. The asset is null when nothing exists at the path,
    /// so the result is null too.
    /// </summary>
    private static async Task<AudioClip> GetAudioFromResources(string path, int audioSourceID, string audioID)
    {
        var resourceRequest = Resources.LoadAsync<AudioClip>(path);
        var cts = CreateCancellationToken(audioSourceID, audioID);

        try
        {
            await resourceRequest.ToUniTask();
            cts.Token.ThrowIfCancellationRequested();
        }
        finally
        {
            ClearCancellationTokenSource(audioSourceID, cts, audioID);
        }

        return resourceRequest.asset as AudioClip;
    }

    /// <summary>
    /// The hash of the path stands in as the audio id, so IsAudioLoading can't match this load by a
    /// speech id. The callback runs in every handled case, getting null on cancellation or a
    /// request error.
    /// </summary>
    public async void GetAudioFromPath(string filePath, AudioSource audioSource, Action<AudioClip> callback)
    {
        var audioSourceID = audioSource.GetInstanceID();
        var audioID = filePath.GetHashCode().ToString();

        AudioClip loadedClip = null;

        try
        {
            loadedClip = await GetAudioFromHDD(filePath, audioSourceID, audioID);
        }
        catch (OperationCanceledException ex)
        {
            Debug.LogError($"Get audio async. Operation cancelled\nPath: {filePath}\n{ex.Message}");
        }

        callback.Invoke(loadedClip);
    }

    /// <summary>
    /// Returns the path to the sound file, in the local repository. 
    /// </summary>
    /// <param name="id">identifier speech</param>
    /// <param name="language">the language of voice. Russian or English</param>
    /// <returns>Path to file</returns>
    public string GetAudioPath(string id, Language language)
    {
        return GetExternalPathAudio(id, language);
    }

    public string GetSoundsPath(string id)
    {
        return GetExternalSoundsPath(id);
    }

    private string GetResourcePathAudio(string id, Language language)
    {
        return GetResourcePathAudio(id, LanguageControl.LanguageToString(language));
    }

    /// <summary>
    /// Builds an absolute path inside the project's Resources/sound folder, always ending in .mp3.
    /// </summary>
    private string GetResourcePathAudio(string id, string language)
    {
        return _path + language + "/" + id + POINT_MP3_TYPE;
    }

    private string GetResourceSoundsPath(string id)
    {
        return _path + SOUNDS_PATH + id + POINT_MP3_TYPE;
    }

    private string GetExternalSoundsPath(string id)
    {
        return _externalPath + SOUNDS_PATH + id + POINT_MP3_TYPE;
    }

    /// <summary>
    /// The Language overload uses the lowercased enum name as the folder.
    /// </summary>
    public string GetTempAudioPath(string id, Language language)
    {
        return GetTempAudioPath(id, language.ToString().ToLower());
    }

    public string GetTempAudioPath(string id, string language)
    {
        // An id with no extension gets .mp3; an existing extension is kept. For example "intro"
        // with language "en" gives _tempAudioPath + "en/intro.mp3", and "intro.wav" stays
        // "intro.wav".
        var modifiedId = string.IsNullOrEmpty(PictureRepository.GetExtension(id)) ? id + POINT_MP3_TYPE : id;
        return _tempAudioPath + language + "/" + modifiedId;
    }

    public string GetExternalPathAudio(string id, Language language)
    {
        return GetExternalPathAudio(id, language.ToString().ToLower());
    }

    /// <summary>
    /// Unlike the temp and custom paths, .mp3 is always appended, even when the id already has an
    /// extension.
    /// </summary>
    private string GetExternalPathAudio(string id, string language)
    {
        return _externalPath + language + "/" + id + POINT_MP3_TYPE;
    }

    /// <summary>
    /// Adds the protocol to the path if it is not already added.
    /// </summary>
    /// <param name="path">the path to the file</param>
    /// <returns>Protocol path</returns>
    public static string AddProtocol(string path)
    {
        if (path.Contains("file:"))
        {
            return path;
        }

        return (path.First() != '/' ? "file:///" : "file://") + path;
    }

    /// <summary>
    /// Change extension to mp3
    /// </summary>
    /// <param name="path">the path to the file</param>
    /// <returns>path with correct extension</returns>
    public static string ChangeExtensionToMP3(string path)
    {
        return PictureRepository.RemoveExtension(path) + POINT_MP3_TYPE;
    }

    public static string ChangeExtensionToWAV(string path)
    {
        return PictureRepository.RemoveExtension(path) + POINT_WAV_TYPE;
    }
    
    public static string ChangeExtensionToOGG(string path)
    {
        return PictureRepository.RemoveExtension(path) + POINT_OGG_TYPE;
    }

    public static AudioType GetAudioType(string path)
    {
        // A missing or unknown extension decodes as MPEG.
        switch ("." + PictureRepository.GetExtension(path))
        {
            case POINT_MP3_TYPE: return AudioType.MPEG;
            case POINT_OGG_TYPE: return AudioType.OGGVORBIS;
            case POINT_WAV_TYPE: return AudioType.WAV;
            default: return AudioType.MPEG;
        }
    }
    
    /// <summary>
    /// Perform save path correctness both with mp3 and wav extensions
    /// </summary>
    /// <param name="id"></param>
    /// <param name="language"></param>
    /// <returns>the path to the file</returns>
    private string DetermineSavePath(string id, Language language)
    {
        // When the mp3 exists and the server version is newer, the download goes to a .wav path
        // beside it and the mp3 stays in place. For example, an existing "<lang>/a1.mp3" with a
        // newer remote version gives "<lang>/a1.wav". FindAndDeleteAllDuplicateSpeeches later
        // turns such pairs back into one mp3. downloadedDescriptors must be set before this runs.
        var path = GetAudioPath(id, language); // referral to the path with mp3 ext
        var foundMp3 = File.Exists(path);
        var languageDescriptor = downloadedDescriptors.FindLanguageDescriptor(id, language, out DictionaryElementData speechDescriptor);
        var newVersion = foundMp3 && IsRemoteVersionNew(id, language, languageDescriptor);

        if (foundMp3 && newVersion)
        {
            return ChangeExtensionToWAV(path);
        }

        return path;
    }

    #endregion

    #region waitingForUpdate methods

    /// <summary>
    /// Registers a receiver for RemoveBySpeech calls. Adding the same one twice makes it receive
    /// each call twice.
    /// </summary>
    public void AddUploadedContentRepository(IUploadedContentRepository managedContent)
    {
        uploadedContentRepository.Add(managedContent);
    }

    public void FillWaitingForUpdate()
    {
        // The queue is created only once per run. Later calls keep it and add the speeches of a
        // newer dictionary that are not queued yet.
        if (WaitingForUpdate == null) //this need because when user return to main activity order downloaded speeches using queue
        {
            // Only on this first creation does downloadedDescriptors fall back to the updating
            // copy, which gives the loop below something to read when no server dictionary has
            // arrived yet.
            WaitingForUpdate = new Dictionary<UpdateResourceKey, MongoDbData>();
            if (downloadedDescriptors == null)
            {
                downloadedDescriptors = updatingStoredDescriptors;
            }
        }
        else
        {
            Debug.Log("waitingForUpdate not null when try initialization");
        }

        // Each speech of each available language gets one key. For example, two speeches and two
        // languages give four entries of MongoDbData(id, 0); keys already present keep their
        // values.
        foreach (var language in VersionController.Instance.availableLanguages)
        {
            var speechIds = downloadedDescriptors.GetSpeechesList(language);
            foreach (var speechId in speechIds)
            {
                var resourceKey = UpdateResourceKey.CreateKey(speechId, language).key;
                if (!WaitingForUpdate.ContainsKey(resourceKey))
                {
                    WaitingForUpdate[resourceKey] = new MongoDbData(speechId, 0);
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Callback from the server by the dictionary
    /// </summary>
    /// <param name="data"></param>
    public void GotDictionary(DictionaryData data)
    {
        // Order matters here. The queue is filled from the new descriptors, then each language is
        // compared and downloaded against storedDescriptors. Only after that are ids missing from
        // the server dictionary pruned from storedDescriptors.
        downloadedDescriptors = data.GetDescriptors();
        FillWaitingForUpdate();

        foreach (var language in VersionController.Instance.availableLanguages)
        {
            UpdateDictionaryAndDownloadSpeeches(downloadedDescriptors.GetAudioIds(), language);
        }

        DeleteDeletedIdsFromStoredDescriptors();
    }

    /// <summary>
    /// For each id, an entry without a resource, or one that isn't a speech, becomes "does not
    /// exists" and is copied straight into the updating descriptors. Otherwise the status becomes
    /// "on disk" when the file exists, or else whatever storedDescriptors holds. Ids that end
    /// "expecting" go on the download list; every other id is stored and reported through
    /// RemoveBySpeech.
    /// </summary>
    private void UpdateDictionaryAndDownloadSpeeches(List<string> ids, Language language)
    {
        var downloadList = new List<string>();

        using (var idItr = ids.GetEnumerator())
        {
            while (idItr.MoveNext()) // update descriptors and fill download list 
            {
                var id = idItr.Current;

                var speechFromServer = downloadedDescriptors.FindLanguageDescriptor(id, language, out var globalSpeechDesc);

                if (!speechFromServer.hasResource || !globalSpeechDesc.TypeSpeech)
                {
                    speechFromServer.status = "does not exists";

                    updatingStoredDescriptors.AddOrUpdateDescriptor(globalSpeechDesc);

                    continue;
                }

                speechFromServer.status = AudioFileExistHdd(GetExternalPathAudio(id, language), null)
                    ? "on disk"
                    : storedDescriptors.GetResourceStatus(id, language);

                // A speech is marked "expecting" only when the user's DLCs include its dlc, and
                // either it is neither bundled nor on disk, or the server version is newer. For
                // example, "in resources" with a newer version and an owned dlc gets downloaded;
                // with a dlc the user doesn't own, it keeps "in resources".
                if ((speechFromServer.status != "in resources" && speechFromServer.status != "on disk")
                    || IsRemoteVersionNew(id, language, speechFromServer))
                {
                    if (DLCsRepository.Instance.MyDLCs.Contains(globalSpeechDesc.dlc))
                    {
                        speechFromServer.status = "expecting";
                    }
                }

                if (speechFromServer.status == "expecting")
                {
                    downloadList.Add(id);
                }
                else
                {
                    updatingStoredDescriptors.AddOrUpdateDescriptor(globalSpeechDesc);

                    uploadedContentRepository.ForEach(content => content.RemoveBySpeech(id));
                }
            }
        }

        // When nothing needs downloading, only the delayed save is scheduled, so the updated
        // descriptors still reach disk.
        if (downloadList.Count == 0)
        {
            RestartDelayUpdateDescriptors();
            return;
        }

        LoadAudioResources(language, downloadList);
    }

    /// <summary>
    /// Gathers every speech-type id whose dlc is in the list, taken from downloadedDescriptors, and
    /// runs the usual update for the current language only.
    /// </summary>
    public void DownloadSpeechesByDlcList(List<string> dlcList)
    {
        List<string> downloadList = new List<string>();
        using (var dlcsItr = dlcList.GetEnumerator())
        {
            while (dlcsItr.MoveNext())
            {
                var dlc = dlcsItr.Current;
                Debug.Log($"(List function) dlc for speeches update = {dlc}");
                downloadList.AddRange(
                    downloadedDescriptors.AudioResources
                        .Where(speech => speech.Value.dlc == dlc && speech.Value.TypeSpeech)
                        .Select(speech => speech.Key));
            }
        }

        UpdateDictionaryAndDownloadSpeeches(downloadList, LanguageControl.languagecontrol.Language);
    }

    /// <summary>
    /// Determines whether to download the file to be updated.
    /// </summary>
    /// <param name="id">speech identifier</param>
    /// <param name="language">language to download the file</param>
    /// <param name="descriptor">local file descriptor</param>
    /// <returns>Determines whether to download the file to be updated.</returns>
    public bool IsRemoteVersionNew(string id, Language language, LanguageDescriptor descriptor)
    {
        // The comparison is always against storedDescriptors, whatever descriptor is passed in.
        return storedDescriptors.IsVersionOfGivenDescriptorNew(id, language, descriptor);
    }

    private void DeleteDeletedIdsFromStoredDescriptors()
    {
        // Removes from the stored copy the ids that the downloaded dictionary no longer has.
        storedDescriptors.DeleteDeletedIdsFromStoredDescriptors(downloadedDescriptors);
    }

    /// <summary>
    /// Runs under LockUpdatingDescriptors from DownloadWaitingForUpdateSpeeches. The speech entry
    /// is looked up before the downloaded descriptor is merged, and it gets the server version and
    /// "on disk" only when it already existed. The save timer restart waits for LateUpdate because
    /// StartCoroutine must run from Unity's loop.
    /// </summary>
    private void SaveClip(string id, Language language)
    {
        //find this audio descriptor in the updating descriptors
        var speech = updatingStoredDescriptors.FindLanguageDescriptor(id, language);

        // save the downloaded descriptor
        updatingStoredDescriptors.AddOrUpdateDescriptor(downloadedDescriptors.FindDescriptor(id));

        //update descriptor version and status
        if (speech != null)
        {
            speech.version = downloadedDescriptors.FindLanguageDescriptor(id, language).version;
            speech.status = "on disk";
        }

        Action restartDelayUpdate = null;
        restartDelayUpdate = () =>
        {
            RestartDelayUpdateDescriptors();
            lateUpdateAction -= restartDelayUpdate;
        };
        lateUpdateAction += restartDelayUpdate;

        Debug.Log($"Resource {id} SUCCESS SAVING");

        uploadedContentRepository.ForEach(content => content.RemoveBySpeech(id));
    }

    /// <summary>
    /// Each call resets the 15-second timer. For example, saves requested at 0, 5 and 12 seconds
    /// write the dictionary once, at about 27 seconds. OnStateCanBeSaved fires on every call.
    /// </summary>
    private void RestartDelayUpdateDescriptors()
    {
        OnStateCanBeSaved();
        CoroutineStop(ref delayUpdateDescriptorsCoroutine);
        delayUpdateDescriptorsCoroutine = CoroutineStart(DelayUpdateDescriptors());
    }

    /// <summary>
    /// The sound id goes into soundsData before the timer restarts, so the next save includes it.
    /// </summary>
    private void RestartDelayUpdateSoundsData(string soundId)
    {
        OnStateCanBeSaved();
        soundsData.AddSound(soundId);
        CoroutineStop(ref delayUpdateSoundsDataCoroutine);
        delayUpdateSoundsDataCoroutine = CoroutineStart(DelayUpdateSoundsData());
    }


    /// <summary>
    /// Save the lesson
    /// </summary>
    private void SaveLessonClip(string id, PictureRepository.SuccessLoadingLessonElement successLoading, Action allContentLoad)
    {
        try
        {
            if (successLoading != null)
            {
                successLoading.Invoke(out var allMediaLoad);
                if (allMediaLoad)
                {
                    Action onAllContentLoad = null;
                    onAllContentLoad = () =>
                    {
                        allContentLoad?.Invoke();
                        lateUpdateAction -= onAllContentLoad;
                    };
                    lateUpdateAction += onAllContentLoad;
                }
            }
            Debug.LogWarning($"Lesson speech {id} SUCCESS SAVING");
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogWarning($"Lesson speech {id} ERROR SAVING");
        }
    }

    /// <summary>
    /// Realtime waiting ignores Time.timeScale. isExpectedSaveDictionary is set just before the
    /// save, so only this path makes SaveDictionary call DelayedSetDictionaryValue afterwards.
    /// </summary>
    private IEnumerator DelayUpdateDescriptors()
    {
        yield return WaitRealtimeSeconds(SAVE_TIME);

        if (isDelayUpdateDescriptorsCoroutineStopped)
        {
            yield break;
        }

        isExpectedSaveDictionary = true;

        SafeTaskRunner.Run(SaveDictionary);

        Debug.LogError($"СЛОВАРЬ ГОТОВ К ПРИМЕНЕНИЮ");
    }

    /// <summary>
    /// Unlike the descriptor timer, this one has no stop flag, so it always saves once its wait
    /// ends.
    /// </summary>
    private IEnumerator DelayUpdateSoundsData()
    {
        yield return WaitRealtimeSeconds(SAVE_TIME);
        SafeTaskRunner.Run(SaveSoundsData);
        Debug.Log("Save sounds data");
    }

    /// <summary>
    /// Used on application pause. Both timers are stopped first so a timed save can't follow, then
    /// SaveData runs through MainThreadInvoker.
    /// </summary>
    private void HardSaveDictionary()
    {
        CoroutineStop(ref delayUpdateDescriptorsCoroutine);
        CoroutineStop(ref delayUpdateSoundsDataCoroutine);

        MainThreadInvoker.Invoke(SaveData);
    }

    /// <summary>
    /// Saves dictionary and soundsData if user
    ///  left application before autosave condition was fulfilled
    /// </summary>
    public void SaveData()
    {
        if (delayUpdateDescriptorsCoroutine != null)
        {
            isDelayUpdateDescriptorsCoroutineStopped = true;
            CoroutineStop(ref delayUpdateDescriptorsCoroutine);
        }

        if (delayUpdateSoundsDataCoroutine != null)
        {
            CoroutineStop(ref delayUpdateSoundsDataCoroutine);
        }

        SaveDictionary();
        SaveSoundsData();

        dataSaved = true;
    }

    private void LateUpdate()
    {
        // Delegates are immutable, so handlers that remove themselves during this call still let
        // the rest of the current list run.
        lateUpdateAction?.Invoke();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            HardSaveDictionary();
        }
    }

    private void OnDestroy()
    {
        ClearEvents();
    }

    /// <summary>
    /// Loads new_dictionary.json first, then returns true when the server version equals any
    /// version already held. For example, server 20 with asset 18, external 19 and a preloaded file
    /// at 20 gives true; server 21 gives false.
    /// </summary>
    public async Task<bool> CheckNeedDownloadDictionary(int versionFromServer, int versionFromExternal, int versionFromAsset)
    {
        await CheckAndSetNewDictionaryInfo();

        var checkDictionary =
            versionFromServer == versionFromAsset ||
            versionFromServer == versionFromExternal ||
            (preloadedDictionaryInfo.IsInit && versionFromServer == preloadedDictionaryInfo.data.version);

        return checkDictionary;
    }

    public async Task CheckAndSetNewDictionaryInfo()
    {
        // With no file, the preloaded info is reset to (null, false), so later checks ignore it.
        if (!File.Exists(NewExternalDictionaryPath))
        {
            Debug.LogError("ФАЙЛ НОВОГО СЛОВАРЯ НЕ СУЩЕСТВУЕТ");
            preloadedDictionaryInfo = (null, false);
            return;
        }

        var fileContent = await File.ReadAllTextAsync(NewExternalDictionaryPath);
        // Parsing runs on a worker task; only the finished result is stored.
        var preloadedDictionary = await Task.Run(() => JsonConvert.DeserializeObject<DictionaryData>(fileContent));
        preloadedDictionaryInfo = (preloadedDictionary, true);
    }

    /// <summary>
    /// The preloaded dictionary is applied only when it is strictly newer than the external
    /// version. For example, preloaded 20 against external 19 calls GotDictionary; 19 against 19
    /// does nothing.
    /// </summary>
    public void CheckNeedApplyDictionary(int externalDictionaryVersion)
    {
        if (preloadedDictionaryInfo.IsInit &&
            preloadedDictionaryInfo.data.version > externalDictionaryVersion)
        {
            Debug.LogError("ОБРАБАТЫВАЕМ ПРЕДЗАГРУЖЕННЫЙ СЛОВАРЬ");
            GotDictionary(preloadedDictionaryInfo.data);
        }
        else
        {
            Debug.LogError("СЛОВАРЬ НЕ ОБНОВЛЯЕТСЯ, ПРИМЕНЯЕМ ИМЕЮЩУЮСЯ ВЕРСИЮ");
        }
    }

    /// <summary>
    /// The raw JSON is written to new_dictionary.json before applying, so
    /// CheckAndSetNewDictionaryInfo can reload it on a later start.
    /// </summary>
    public async Task SaveAndApplyPreloadedDictionary(BaseResponse<DictionaryDataResponse> response)
    {
        preloadedDictionaryInfo = (response.data.dictionaryData, true);
        await File.WriteAllTextAsync(NewExternalDictionaryPath, response.data.jsonDictionary);

        Debug.LogError("СЛОВАРЬ ЗАГРУЖЕН И СОХРАНЕН В ФАЙЛ: " + NewExternalDictionaryPath);

        GotDictionary(preloadedDictionaryInfo.data);
    }

    #region Save
    private void SaveDictionary()
    {
        // Only the updating copy is serialized; the stored copy is never written. A call that
        // finds the lock taken skips this save entirely.
        if (Monitor.TryEnter(LockSaveDescriptor))
        {
            try
            {
                Debug.Log("Start save dictionary in sound resource loader");

                string json = "";
                try
                {
                    json = JsonConvert.SerializeObject(updatingStoredDescriptors);
                }
                catch (Exception e)
                {
                    Debug.Log($"Save dictionary failed\n{e}");
                }

                var path = "";

                path = externalDictionaryPath;

                File.WriteAllText(path, json);
                Debug.Log("Success save sounds descriptors on path: " + path);
            }
            finally
            {
                Monitor.Exit(LockSaveDescriptor);
            }

            // Checked after the lock is released, so the version controller is notified only after
            // the file was written by the timed save.
            if (isExpectedSaveDictionary)
            {
                isExpectedSaveDictionary = false;
                ContentVersionController.Instance.DelayedSetDictionaryValue();
            }
        }
    }

    /// <summary>
    /// Saves sounds data to hdd
    /// </summary>
    private void SaveSoundsData()
    {
        if (sounds == null)
        {
            return;
        }

        if (Monitor.TryEnter(LockSaveSounds))
        {
            try
            {
                var json = JsonConvert.SerializeObject(soundsData);
                File.WriteAllText(externalSoundsDataPath, json);
                Debug.Log("Success save sounds data");
            }
            finally
            {
                Monitor.Exit(LockSaveSounds);
            }
        }
    }
    #endregion

    #region Custom methods

    #region Get info speeches

    private string _resourcesCustomPath;
    private string _externalCustomPath;

    /// <summary>
    /// Uses the current language's custom folder, and gives names without an extension .mp3, as
    /// GetTempAudioPath does.
    /// </summary>
    public string GetCustomVoiceOverPath(string id)
    {
        var modifiedId = string.IsNullOrEmpty(PictureRepository.GetExtension(id)) ? id + POINT_MP3_TYPE : id;
        return CustomVoicesCustomPath() + modifiedId;
    }

    ///<summary>
    ///local custom speeches
    ///</summary>
    private string CustomVoicesCustomPath()
    {
        return CustomVoicesCustomPath(LanguageControl.languagecontrol.Language);
    }

    private string CustomVoicesCustomPath(Language language)
    {
        return _externalCustomPath + language.ToString().ToLower() + "/custom/";
    }

    /// <summary>
    /// For example, id "lessons/a" gives _externalCustomPath +
    /// "&lt;language&gt;/custom/lessons/a.mp3". A nested id keeps its subfolders.
    /// </summary>
    private string GetCustomVoicePathByLanguage(string id, Language language)
    {
        var modifiedId = string.IsNullOrEmpty(PictureRepository.GetExtension(id)) ? id + POINT_MP3_TYPE : id;
        return $"{_externalCustomPath}{language.ToString().ToLower()}{CUSTOM_DIR}/{modifiedId}";
    }

    /// <summary>
    /// Both paths are made absolute, and the folder gets exactly one trailing separator, so a
    /// sibling such as "custom2" can't pass as inside "custom". An id like "../x" resolves outside
    /// and gives false. The comparison is ordinal, so it is case-sensitive.
    /// </summary>
    private static bool IsPathInsideFolder(string path, string folder)
    {
        var fullFolder = Path.GetFullPath(folder).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
    }

    /// <summary>
    /// Search all language-specific custom voice-overs in specified media directory
    /// </summary>
    /// <returns> list of voice-overs in specific directory </returns>
    public List<string> GetCustomSpeechesInHdd()
    {
        // Top-level files are listed by bare name. Files in subfolders are listed from the
        // subfolder name on: dirIndex points just past the last slash of the subfolder path, so
        // ".../custom/lessons/a.mp3" yields "lessons/a.mp3" before ChangeAllSlashToBackSlash.
        // Names containing ".meta" are left out.
        var mediaDirPath = CustomVoicesCustomPath();

        var customSpeechInHdd = new List<string>(Directory.GetFiles(mediaDirPath)
            .Where(file => !file.Contains(".meta"))
            .Select(Path.GetFileName));

        var dirsWithSpeeches = Directory.GetDirectories(mediaDirPath);
        foreach (var dirPath in dirsWithSpeeches)
        {
            var dirIndex = dirPath.LastIndexOfAny(PictureRepository.SLASHES) + 1;
            var durSpeeches = Directory
                .GetFiles(dirPath, "*.*", SearchOption.AllDirectories)
                .Where(file => !file.Contains(".meta"))
                .Select(path => path.Substring(dirIndex, path.Length - dirIndex)
                    .ChangeAllSlashToBackSlash()
                );
            customSpeechInHdd.AddRange(durSpeeches);
        }

        return customSpeechInHdd;
    }
    #endregion

    #region Download voice-overs

    /// <summary>
    /// Checks the inputs and refuses target paths that resolve outside the language's custom
    /// folder. It then creates any subfolders and streams the URL straight into the file. The
    /// failure handler calls this method again with the remaining attempt count.
    /// </summary>
    public void DownloadCustomClip(string url, string id, Language language, Action successCallback, Action unSuccessCallback, string text = null, int limitOfAttempts = 300)
    {
        if (ResponseParser.ResponseNullOrEmpty(url) || ResponseParser.ResponseNullOrEmpty(id))
        {
            Debug.LogError($"GetFromServerCustomClip url or id null. Url: {url} id: {id}");
            unSuccessCallback?.Invoke();
            return;
        }

        var path = GetCustomVoicePathByLanguage(id, language);

        if (!IsPathInsideFolder(path, CustomVoicesCustomPath(language)))
        {
            Debug.LogError($"GetFromServerCustomClip id points outside the custom folder. Id: {id}");
            unSuccessCallback?.Invoke();
            return;
        }

        Debug.Log($"Call get custom clip. Url: {url} Id: {id}");
        //create dirs if present directories
        var dirEndIndex = id.LastIndexOfAny(PictureRepository.SLASHES);
        // An index of 0 means a leading slash with no folder, so nothing is created. The folder is
        // made under the language of the target path.
        if (dirEndIndex > 0)
        {
            Directory.CreateDirectory(CustomVoicesCustomPath(language) + id.Substring(0, dirEndIndex));
        }

        // The FileStream opens before the request is sent, with FileShare.None, so another open of
        // the same path fails while this download holds it.
        Statistics.statistics.SendInThreadPool(
            new Statistics.ApiCall<BaseResponse>(
                url,
                Statistics.HttpMethod.GetResource,
                path,
                new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None),
                resOk =>
                {
                    Debug.Log($"Success download clip. Id: {id}");
                    if (!string.IsNullOrEmpty(text))
                    {
                        EventProcessor.Instance.AddEvent(UserEventType.EventType.CreateVoiceOver, id, new TextsEventDetails(text));
                    }
                    CustomClipDownloaded(id);
                    successCallback?.Invoke();
                },
                async (resNoOk, status) =>
                {
                    // Each failed response uses one attempt and each offline second uses one more.
                    // With the default 300 and one-second delays, giving up takes about five
                    // minutes, which the log message refers to. The count is passed on to the
                    // recursive call.
                    if (--limitOfAttempts <= 0)
                    {
                        Debug.LogError($"Failed to load custom clip of 5 minutes. The download will be aborted. Id: {id}");
                        SendFeedback.SendCrashMessage(LanguageControl.languagecontrol.GetbyIndex(FAILED_DOWNLOAD_CLIP), id);
                        unSuccessCallback?.Invoke();
                        return;
                    }
                    Debug.Log($"Retry get custom clip. Url: {url} Id: {id}");
                    await Task.Delay(1000);

                    while (!await InternetChecker.CheckInternet())
                    {
                        if (limitOfAttempts <= 0)
                        {
                            Debug.LogError($"Failed to load custom clip of 5 minutes. The download will be aborted. Id: {id}");
                            SendFeedback.SendCrashMessage(LanguageControl.languagecontrol.GetbyIndex(FAILED_DOWNLOAD_CLIP), id);
                            unSuccessCallback?.Invoke();
                            return;
                        }

                        await Task.Delay(1000);
                        limitOfAttempts--;
                    }
                    DownloadCustomClip(url, id, language, successCallback, unSuccessCallback, text, limitOfAttempts);
                }
            ));
    }
    #endregion

    /// <summary>
    /// Copies previously recorded sounds into the custom folder under new names. The source is the
    /// temp file when it exists, otherwise the custom file. The current language's temp folder is
    /// emptied only after the last item is copied.
    /// </summary>
    public void ReSaveLessonSoundToCustomSound(List<string> newSoundsNames, List<string> oldSoundsNames)
    {
        if (newSoundsNames == null || newSoundsNames.Count < 1) return;
        if (newSoundsNames.Count != oldSoundsNames.Count)
        {
            Debug.LogError("Impossible copy custom sounds. New and old sounds not equals");
            return;
        }

        var selectedLanguage = LanguageControl.languagecontrol.Language.ToString().ToLower();

        for (int i = 0; i < newSoundsNames.Count; i++)
        {
            var dirEndIndex = newSoundsNames[i].LastIndexOfAny(PictureRepository.SLASHES);
            if (dirEndIndex > 0)
            {
                Directory.CreateDirectory(CustomVoicesCustomPath() + newSoundsNames[i].Substring(0, dirEndIndex));
            }

            // Pairing is by substring, not by position. For example, new "lesson1/hello.mp3" takes
            // the first old name it contains, such as "hello".
            var oldFileName = oldSoundsNames.Find(sound => newSoundsNames[i].Contains(sound));
            if (!File.Exists(GetTempAudioPath(oldFileName, selectedLanguage)))
            {
                oldFileName = GetCustomVoiceOverPath(oldFileName);
            }
            else
            {
                oldFileName = GetTempAudioPath(oldFileName, selectedLanguage);
            }

            SaveCustomClip(newSoundsNames[i], File.ReadAllBytes(oldFileName));

            if (i == newSoundsNames.Count - 1)
            {
                DeleteAllTempAudio(selectedLanguage);
            }
        }
    }

    /// <summary>
    /// The path is relative to the current language's custom folder, and its parent folder must
    /// already exist. Any existing file is deleted first, then the bytes are copied in 1000-byte
    /// chunks.
    /// </summary>
    public void SaveCustomClip(string path, byte[] file)
    {
        var fullPath = CustomVoicesCustomPath() + path;
        if (File.Exists(fullPath))
        {
            File.Delete(fullPath);
        }
        using (FileStream fs = new FileStream(fullPath, FileMode.Create))
        {
            using (BufferedStream bis = new BufferedStream(new MemoryStream(file)))
            {
                byte[] readByte = new byte[1000];
                int iRead;
                while (bis.CanRead)
                {
                    iRead = bis.Read(readByte, 0, 1000);
                    if (iRead == 0)
                        break;
                    fs.Write(readByte, 0, iRead);
                }
                bis.Flush();
                bis.Close();
                fs.Flush();
                fs.Close();
            }
        }
    }

    /// <summary>
    /// This method compare avaliable wav file inside storage with min-waited dictionary version. If true - for each MP3 shared wav file delete them
    /// </summary>
    private void FindAndDeleteAllDuplicateSpeeches()
    {
        if (!preloadedDictionaryInfo.IsInit || ContentVersionController.Instance.GetDictionaryVersion(false) != preloadedDictionaryInfo.data.version)
        {
            Debug.LogError("ПОИСК И УДАЛЕНИЕ ДУБЛИКАТОВ НЕ ТРЕБУЕТСЯ.");
            return;
        }

        Debug.LogError("ЗАПУЩЕН ПОИСК И УДАЛЕНИЕ ДУБЛИКАТОВ");

        foreach (var language in Enum.GetValues(typeof(Language)))
        {
            var dirEndIndex = _externalPath + language.ToString().ToLower();

            if (!Directory.Exists(dirEndIndex))
                continue;

            var mp3Files = Directory.GetFiles(dirEndIndex, "*.mp3");
            var wavFiles = Directory.GetFiles(dirEndIndex, "*.wav");

            if (wavFiles.Length == 0)
                continue;
            
            var wavSpeechesNames = wavFiles.Select(speech => Path.GetFileNameWithoutExtension(speech)).ToHashSet();

            var countMp3ForDelete = mp3Files.Where(speech => wavSpeechesNames.Contains(Path.GetFileNameWithoutExtension(speech))).ToArray();

            if (countMp3ForDelete.Length == 0)
                continue;

            foreach (var path in countMp3ForDelete)
            {
                File.Delete(path);
            }

            foreach (var path in wavFiles)
            {
                var newPath = ChangeExtensionToMP3(path);
                File.Move(path, newPath);
                Debug.LogError($"CПИЧ ПЕРЕИМЕНОВАН: {path} НА {newPath}");
            }
        }
    }

    /// <summary>
    /// Delete the custom clip on the server and its local version
    /// </summary>
    /// <param name="id"></param>
    /// <param name="success"></param>
    /// <param name="unSuccess"></param>
    public void DeleteCustomClip(string id, Action success, Action<ArrayLessonResponse> unSuccess)
    {
        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    unSuccess?.Invoke(null);
                    return;
                }

                LoadingProgress.isOn = true;

                var idsList = JsonUtility.ToJson(
                    new VoicesOverRequest(id, LanguageControl.languagecontrol.Language.ToString().ToLower()));

                Statistics.statistics.SendInThreadPoolWithCustomParsing(
                    new Statistics.ApiCall<ArrayLessonResponse>(
                        DELETE_CUSTOM_SPEECH,
                        Statistics.HttpMethod.POST,
                        idsList,
                        resObj =>
                        {
                            EventProcessor.Instance.AddEvent(UserEventType.EventType.DeleteVoiceOver, id);
                            File.Delete(CustomVoicesCustomPath() + id);
                            Debug.Log($"Delete clip {id}");
                            success?.Invoke();
                            LoadingProgress.isOn = false;
                        },
                        (resObj, status) =>
                        {
                            unSuccess?.Invoke(resObj);
                            Debug.LogError($"Not delete clip {id}");
                            LoadingProgress.isOn = false;
                        }),
                    resp => new ArrayLessonResponse((JObject)JsonConvert.DeserializeObject(resp)));
            });
    }
    

    /// <summary>
    /// Get clip by path or load from resources by this path
    /// </summary>
    private async Task<AudioClip> GetCustomClip(string id, Language language, int audioSourceID)
    {
        //firstly try get from hdd 
        var pathSpeech = GetCustomVoicePathByLanguage(id, language);
        // Tries the language's custom folder first, then the temp folder, then Resources
        // "sound/<language>/custom/id". The not-found log shows the temp path.
        var clip = await GetAudioFromHDD(pathSpeech, audioSourceID, id);

        //second try get by temp path
        if (clip == null)
        {
            pathSpeech = GetTempAudioPath(id, language);
            clip = await GetAudioFromHDD(pathSpeech, audioSourceID, id);
            //thirdly try get by resources path
            if (clip == null)
            {
                var resPath = BASE_PATH_RES + LanguageControl.LanguageToString(language) + "/custom/" + id;
                Debug.LogError($"Trying to get audio from resources, path: {resPath}");
                clip = await GetAudioFromResources(resPath, audioSourceID, id);
                if (clip == null)
                {
                    Debug.Log($"Not found custom sound. Path: {pathSpeech}");
                }
            }
        }

        return clip;
    }
    #endregion

    /// <summary>
    /// Request custom speeches for all languages and download the missing ones.
    /// </summary>
    public void GetMyCustomSpeeches()
    {
        WaitingForUpdateCustomSpeeches.Clear();
        List<Language> respondedLanguages = new List<Language>();
        //Request custom customSpeeches list for each available language.
        foreach (var language in VersionController.Instance.availableLanguages)
        {
            Statistics.statistics.SendInThreadPoolWithCustomParsing(
                new Statistics.ApiCall<BaseResponse<VoiceoverListResponse>>(
                    GET_VOICE_OVER_LIST_URL + language.ToString().ToLower(),
                    Statistics.HttpMethod.GET,
                    responseObj =>
                    {
                        SafeTaskRunner.Run(() =>
                        {
                            try
                            {
                                if (responseObj.data.items.Count < 1)
                                {
                                    Debug.Log($"Not loading voices. Response not null values count = 0");
                                    FinishCheckingLanguageAndTryDownload(respondedLanguages, language);
                                    return;
                                }

                                foreach (var speech in responseObj.data.items)
                                {
                                    var resourceResult = UpdateResourceKey.CreateKey(speech.key, language);
                                    var resourceKey = resourceResult.key;

                                    if (resourceResult.success == false)
                                    {
                                        Debug.LogError($"Resource key ID is null. Language: {language}");
                                        continue;
                                    }

                                    var existUrl = !string.IsNullOrEmpty(speech.url);

                                    var path = GetCustomVoicePathByLanguage(speech.key, language);
                                    // localExist is true when no finished file is at the path, so
                                    // only speeches missing locally can be queued.
                                    var localExist = !AudioFileExistHdd(path, null);

                                    if (WaitingForUpdateCustomSpeeches == null)
                                    {
                                        Debug.LogError("WaitingForUpdateCustomSpeeches IS NULL");
                                    }

                                    if (resourceKey.id == null)
                                    {
                                        Debug.LogError("Resource key ID IS NULL");
                                    }

                                    var containsInWaiting = !WaitingForUpdateCustomSpeeches.ContainsKey(resourceKey);

                                    if (existUrl && localExist && containsInWaiting)
                                    {
                                        // For example, "a.mp3" listed before "a.wav" is queued and
                                        // then replaced by the wav; with "a.wav" first, the mp3 is
                                        // never queued.
                                        if (speech.key.Contains(POINT_WAV_TYPE))
                                        {
                                            WaitingForUpdateCustomSpeeches.TryRemove(
                                                UpdateResourceKey.CreateKey(ChangeExtensionToMP3(speech.key), language).key, out _);
                                            WaitingForUpdateCustomSpeeches.TryAdd(resourceKey, speech);
                                        }
                                        else
                                        {
                                            var wavFileName = ChangeExtensionToWAV(speech.key);
                                            var wavIsFound = WaitingForUpdateCustomSpeeches.ContainsKey(
                                                UpdateResourceKey.CreateKey(wavFileName, language).key);
                                            var wavIsExist = AudioFileExistHdd(GetCustomVoicePathByLanguage(wavFileName, language), null);
                                            if (speech.mp3 && !wavIsFound && !wavIsExist)
                                            {
                                                WaitingForUpdateCustomSpeeches.TryAdd(resourceKey, speech);
                                            }
                                        }
                                    }
                                }

                                FinishCheckingLanguageAndTryDownload(respondedLanguages, language);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError($"Not loading voices. Error: {e}");
                            }
                        });
                    }),
                resp => BaseResponse<VoiceoverListResponse>.WrapOk(JsonConvert.DeserializeObject<VoiceoverListResponse>(resp)));
        }
    }

    private void FinishCheckingLanguageAndTryDownload(List<Language> respondedLanguages, Language language)
    {
        // The languages respond on pool threads: one at a time here, so none is lost and the last starts the queue.
        lock (respondedLanguages)
        {
        if (!respondedLanguages.Contains(language))
        {
            respondedLanguages.Add(language);
        }
        else
        {
            Debug.LogError("Second response for the same language");
        }

        // The queue starts only after the last language responds, and only when at least one
        // speech is waiting.
        if (VersionController.Instance.availableLanguages.All(respondedLanguages.Contains))
        {
            if (WaitingForUpdateCustomSpeeches.Count > 0)
            {
                DownloadCustomSpeeches();
            }
        }
        }
    }

    /// <summary>
    /// Returns false at the first custom speech from settings whose file is missing or still
    /// downloading.
    /// </summary>
    public bool CheckLocalCustomSpeeches()
    {
        foreach (var idLang in SettingsController.Instance.GetUsingCustomSpeeches())
        {
            var path = GetCustomVoicePathByLanguage(idLang.id, idLang.language);
            if (!AudioFileExistHdd(path, null))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Download custom speeches according to json from server
    /// </summary>
    private void DownloadCustomSpeeches()
    {
        if (WaitingForUpdateCustomSpeeches.Count == 0)
        {
            return;
        }

        var speech = WaitingForUpdateCustomSpeeches.First();
        DownloadCustomClip(
            speech.Value.url,
            speech.Key.id,
            speech.Key.language,
            () =>
            {
                WaitingForUpdateCustomSpeeches.TryRemove(speech.Key, out var _);
                CustomSpeechDownloaded(speech.Key.id, true, WaitingForUpdateCustomSpeeches.Count);

                DownloadCustomSpeeches();
                Debug.Log($"Custom sound load success: {speech.Key.id} remained sounds: {WaitingForUpdateCustomSpeeches.Count}");
            },
            () =>
            {
                WaitingForUpdateCustomSpeeches.TryRemove(speech.Key, out var _);
                CustomSpeechDownloaded(speech.Key.id, false, WaitingForUpdateCustomSpeeches.Count);

                DownloadCustomSpeeches();
                Debug.Log($"Custom sound load success: {speech.Key.id} remained sounds: {WaitingForUpdateCustomSpeeches.Count}");
            },
            ""
            );

    }

    /// <summary>
    /// Download all of list to HDD
    /// </summary>
    /// <param name="speeches"></param>
    /// <param name="successLoading"></param>
    /// <param name="allContentLoad"></param>
    /// <param name="notSuccessLoading"></param>
    public void DownloadTempAudio(List<OriginalPair> speeches,
        PictureRepository.SuccessLoadingLessonElement successLoading, Action allContentLoad, Action notSuccessLoading)
    {
        if (speeches.Count == 0)
        {
            return;
        }

        Debug.Log($"Speeches count for lesson loading: {speeches.Count}");
        var speech = speeches[0];
        if (HasTempAudioOnHdd(speech.Key, LanguageControl.languagecontrol.Language))
        {
            Debug.Log($"Found lesson speech on Hdd: {speech.Key}");
            speeches.RemoveAt(0);
            LessonSpeechDownloaded?.Invoke(speech.Key, true, speeches.Count);
            successLoading.Invoke(out var allMediaLoad);
            if (allMediaLoad)
            {
                allContentLoad?.Invoke();
            }
            else
            {
                DownloadTempAudio(speeches, successLoading, allContentLoad, notSuccessLoading);
            }
            return;
        }

        var tempPath = GetTempAudioPath(speech.Key, LanguageControl.languagecontrol.Language);
        if (!IsPathInsideFolder(tempPath, _tempAudioPath + LanguageControl.languagecontrol.Language.ToString().ToLower()))
        {
            Debug.LogError($"Lesson speech key points outside the temp folder: {speech.Key}");
            notSuccessLoading?.Invoke();
            return;
        }

        var url = speech.GetSpeechLink();
        //update clip
        DownloadAudio(speech.Key, url, tempPath,
            (id, descriptor) =>
            {
                // After a download the next speech is started whatever successLoading reports.
                // allContentLoad waits for LateUpdate in this path.
                SaveLessonClip(id, successLoading, allContentLoad);
                speeches.RemoveAt(0);
                LessonSpeechDownloaded?.Invoke(speech.Key, true, speeches.Count);
                DownloadTempAudio(speeches, successLoading, allContentLoad, notSuccessLoading);
            }, LanguageControl.languagecontrol.Language, notSuccessLoading);
        return;
    }


    /// <summary>
    /// Запрос на загрузку обновляемых ресурсессов
    /// </summary>
    /// <param name="language"></param>
    /// <param name="ids"></param>
    private void LoadAudioResources(Language language, List<string> ids)
    {
        Statistics.statistics.SendInThreadPoolWithCustomParsing(new Statistics.ApiCall<BaseResponse<List<Pair>>>(
            RESOURCES_URL + language.ToString().ToLower(),
            Statistics.HttpMethod.PUT,
            JsonConvert.SerializeObject(new PutIdsLink(ids)),
            resp =>
            {
                var speeches = new List<Pair>();
                try
                {
                    speeches = resp.data;
                }
                catch (Exception e)
                {
                    Debug.LogError($"Couldn't parse LoadAudioResource. Response: {resp}. Error: {e}");
                }

                if (WaitingForUpdate == null)
                {
                    Debug.Log("Speeches waitingForUpdate null. Impossible download speeches");
                    return;
                }

                DownloadWaitingForUpdateSpeeches(speeches, language);
            }),
            resp => BaseResponse<List<Pair>>.WrapOk(JsonUtilityWrapper.GetJsonList<Pair>(resp)));
    }

    /// <summary>
    /// Download speeches for update dictionary and update descriptors
    /// </summary>
    /// <param name="speeches"></param>
    /// <param name="language"></param>
    public void DownloadWaitingForUpdateSpeeches(List<Pair> speeches, Language language)
    {
        if (speeches.Count == 0)
        {
            return;
        }

        var speech = speeches[0];
        var resourceKey = UpdateResourceKey.CreateKey(speech.Key, language).key;
        if (string.IsNullOrEmpty(speech.Key) || string.IsNullOrEmpty(speech.Value) || !WaitingForUpdate.ContainsKey(resourceKey))
        {
            Debug.LogError($"Not waiting this sound or key/value null: {speech.Key}");
            speeches.RemoveAt(0);
            DownloadWaitingForUpdateSpeeches(speeches, language);
            return;
        }

        var savePath = DetermineSavePath(speech.Key, language);
        if (!IsPathInsideFolder(savePath, _externalPath + language.ToString().ToLower()))
        {
            Debug.LogError($"Speech key points outside the speech folder: {speech.Key}");
            speeches.RemoveAt(0);
            DownloadWaitingForUpdateSpeeches(speeches, language);
            return;
        }

        DownloadAudio(speech.Key, speech.Value, savePath, (id, lang) =>
        {
            Debug.Log(" start DownloadAudio ");
            lock (LockUpdatingDescriptors)
            {
                WaitingForUpdate.Remove(UpdateResourceKey.CreateKey(id, language).key);
                SaveClip(id, language);
            }
            speeches.RemoveAt(0);
            DownloadWaitingForUpdateSpeeches(speeches, language);
        }, language, () =>
        {
            speeches.RemoveAt(0);
            DownloadWaitingForUpdateSpeeches(speeches, language);
        });
    }

    // Download speeches for update sounds data and update sounds data
    private void DownloadSounds(List<Pair> sounds, Action onClipGot)
    {
        if (sounds.Count == 0)
        {
            return;
        }

        var speech = sounds[0];
        if (string.IsNullOrEmpty(speech.Key) || string.IsNullOrEmpty(speech.Value))
        {
            Debug.LogError($"Not waiting this sound or key/value null: {speech.Key}");
            sounds.RemoveAt(0);
            DownloadSounds(sounds, onClipGot);
            return;
        }

        var withoutExt = PictureRepository.RemoveExtension(speech.Key);

        var soundPath = GetSoundsPath(withoutExt);
        if (!IsPathInsideFolder(soundPath, _externalPath + SOUNDS_PATH))
        {
            Debug.LogError($"Sound key points outside the sounds folder: {speech.Key}");
            sounds.RemoveAt(0);
            DownloadSounds(sounds, onClipGot);
            return;
        }

        DownloadAudio(withoutExt, speech.Value, soundPath, (id, lang) =>
        {
            RestartDelayUpdateSoundsData(id);

            sounds.RemoveAt(0);

            onClipGot?.Invoke();

            DownloadSounds(sounds, onClipGot);
        }, LanguageControl.languagecontrol.Language, () =>
        {
            sounds.RemoveAt(0);
            DownloadSounds(sounds, onClipGot);
        });
    }

    /// <summary>
    /// Creates the parent folder and streams the URL into savePath. An IOException when opening the
    /// file, for example one already held open, goes straight to failedDownload. Failed responses
    /// retry with the remaining count; while offline, each 2-second wait uses one attempt too, and
    /// reaching zero calls failedDownload.
    /// </summary>
    private void DownloadAudio(string id, string url, string savePath, Action<string, Language> onClipGot, Language language, Action failedDownload, int limitOfAttempts = 10)
    {
        try
        {
            var dirEndIndex = savePath.LastIndexOfAny(PictureRepository.SLASHES);
            if (dirEndIndex > 0)
            {
                var directoryPath = savePath.Substring(0, dirEndIndex);
                Directory.CreateDirectory(directoryPath);
            }

            Statistics.statistics.SendInThreadPool(
                new Statistics.ApiCall<BaseResponse>(
                    url,
                    Statistics.HttpMethod.GetResource,
                    savePath,
                    new FileStream(savePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None),
                    resOk =>
                    {
                        Debug.Log($"Speech successfully downloaded and saved to {savePath}");
                        onClipGot.Invoke(id, language);
                        Debug.Log($"onClipGot {savePath}");
                    },
                    async (resNoOk, status) =>
                    {
                        // With the default 10, the tenth failed response gives up. Offline waits
                        // use up the same budget.
                        if (--limitOfAttempts <= 0)
                        {
                            Debug.LogError($"Failed to load speech of 10 attempts. The download will be aborted. Id: {id}");
                            SendFeedback.SendCrashMessage(LanguageControl.languagecontrol.GetbyIndex(FAILED_DOWNLOAD_CLIP), id);
                            failedDownload?.Invoke();
                            return;
                        }
                        Debug.Log($"Retry download speech. Url: {url} Id: {id}");
                        await Task.Delay(1000);

                        while (!await InternetChecker.CheckInternet())
                        {
                            await Task.Delay(2000);
                            if (--limitOfAttempts == 0)
                            {
                                failedDownload?.Invoke();
                                return;
                            }
                        }
                        DownloadAudio(id, url, savePath, onClipGot, language, failedDownload, limitOfAttempts);
                    }
                ));
        }
        catch (IOException ex)
        {
            failedDownload?.Invoke();
            Debug.LogError($"Trying open or create speech: {savePath}{id} failed. Access to this file is probably blocked now. Error: {ex}");
        }
    }

    /// <summary>
    /// Treats the file as locked when an exclusive read open throws IOException. A missing file
    /// counts as not locked.
    /// </summary>
    protected bool IsFileLocked(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }

        try
        {
            using (FileStream stream = new FileInfo(path).Open(FileMode.Open, FileAccess.Read, FileShare.None))
            {
                stream.Close();
            }
        }
        catch (IOException)
        {
            return true;
        }

        return false;
    }

    public class GetSoundsRequests
    {
        public List<string> items;
    }

    public class GetSoundsResponse
    {
        public List<Pair> items;
    }

    /// <summary>
    /// The ids are copied into the request body. Offline, the method only logs, and onClipGot is
    /// never called.
    /// </summary>
    public void GetSoundResources(List<string> sounds, Action onClipGot)
    {
        if (!sounds.Any())
        {
            return;
        }

        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (!internetConnect)
            {
                Debug.LogError($"Not internet connection. Get sounds not completed");
                return;
            }

            var getSoundsRequests = JsonUtility.ToJson(new GetSoundsRequests { items = new List<string>(sounds) });

            Statistics.statistics.SendInThreadPoolWithCustomParsing(
                new Statistics.ApiCall<BaseResponse<GetSoundsResponse>>(
                    GET_SOUNDS,
                    Statistics.HttpMethod.POST,
                    getSoundsRequests,
                    response => DownloadSounds(response.data.items, onClipGot)),
                resp => BaseResponse<GetSoundsResponse>.WrapOk(JsonUtility.FromJson<GetSoundsResponse>(resp)));
        }, null);
    }

    /// <summary>
    /// Asks the server to create voice-overs for a student in the current language, then downloads
    /// each returned pair into the custom folder with no success callback. unSuccessLoading can run
    /// once per failing clip as well as for the request itself.
    /// </summary>
    public void GetStudentSounds(long student, string[] ids, Action unSuccessLoading)
    {
        if (ids.Length == 0)
        {
            return;
        }

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError($"Get speeches not executed. Not internet connection. Student: {student}");
                    unSuccessLoading();
                    return;
                }

                var voiceOverRequest = JsonUtility.ToJson(new PutStudentSounds
                {
                    language = LanguageControl.languagecontrol.Language.ToString().ToLower(),
                    student = student,
                    speeches = ids
                });

                Statistics.statistics.SendInThreadPool(
                    new Statistics.ApiCall<PutStudentsSoundsResponse>(
                        CREATE_STUDENT_VOICE_URL,
                        Statistics.HttpMethod.POST,
                        voiceOverRequest,
                        response =>
                        {
                            foreach (OriginalPair pair in response.data)
                            {
                                var url = pair.GetSpeechLink();
                                DownloadCustomClip(url, pair.Key, LanguageControl.languagecontrol.Language,
                                    null, unSuccessLoading, "");
                            }
                        },
                        (noOkResponse, status) => unSuccessLoading()));
            });
    }

    /// <summary>
    /// Resets the two speech progress events to empty handlers when the object is destroyed.
    /// </summary>
    private void ClearEvents()
    {
        CustomSpeechDownloaded = (a, b, c) => { };
        LessonSpeechDownloaded = (a, b, c) => { };
    }

    #region Load audio resources
    public AudioClip LoadAudioClip(string path)
    {
        return Resources.Load<AudioClip>(path);
    }

    /// <summary>
    /// The extension is removed because Resources paths carry none. A missing asset gives (false,
    /// null).
    /// </summary>
    public async Task<(bool success, AudioClip clip)> TryGetAudioFromResources(string path)
    {
        var request = Resources.LoadAsync<AudioClip>(PictureRepository.RemoveExtension(path));
        await request.ToUniTask();

        if (request.asset != null)
        {
            return (true, request.asset as AudioClip);
        }

        return (false, null);
    }

    #endregion

    /// <summary>
    /// Set only by SaveData, so IsRepositoryUpdated stays false until a full save has run.
    /// </summary>
    private bool dataSaved = false;

    /// <summary>
    /// Checks if this instance is updated.
    /// </summary>
    /// <returns><c>true</c> if this instance is updated; otherwise, <c>false</c>.</returns>
    public bool IsRepositoryUpdated()
    {
        // A null or empty custom queue counts as done. Both conditions must hold.
        var imDoneWithCustomSpeeches = (WaitingForUpdateCustomSpeeches == null || WaitingForUpdateCustomSpeeches.Count == 0);

        return dataSaved && imDoneWithCustomSpeeches;
    }

    public void PrintUpdatingState()
    {
        Debug.Log($"SoundResourceLoader.IsRepositoryUpdated: {IsRepositoryUpdated()} " +
            $"dataSaved ? {dataSaved} " +
            $"custom null? {WaitingForUpdateCustomSpeeches == null} " +
            $"custom count {(WaitingForUpdateCustomSpeeches == null ? 0 : WaitingForUpdateCustomSpeeches.Count)}");
    }

    private Coroutine CoroutineStart(IEnumerator coroutine)
    {
        return StartCoroutine(coroutine);
    }

    /// <summary>
    /// Nulling the caller's handle through ref lets SaveData's null checks see that no timer is
    /// pending.
    /// </summary>
    private void CoroutineStop(ref Coroutine handler)
    {
        if (handler == null)
        {
            return;
        }

        StopCoroutine(handler);
        handler = null;
    }

    private IEnumerator WaitRealtimeSeconds(float second)
    {
        return new WaitForSecondsRealtime(second);
    }

    public class PutStudentsSoundsResponse : BaseResponse
    {
        public List<OriginalPair> data;
    }

    /// <summary>
    /// JsonUtility only serializes nested classes marked Serializable; GetStudentSounds sends this
    /// as its request body.
    /// </summary>
    [Serializable]
    public class PutStudentSounds
    {
        public string language;
        public long student;
        public string[] speeches;
    }
}
