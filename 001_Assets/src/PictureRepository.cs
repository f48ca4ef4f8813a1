/*
 * Keeps the app's pictures and user media on disk and in memory. A versioned JSON list of
 * downloaded pictures is saved under persistentDataPath. When every registered content repository
 * reports it is updated, their resource records are merged into WaitingForUpdate, the server's
 * id→URL list is fetched, and newer pictures are downloaded one after another with retries.
 * Lesson, custom and public-link files are downloaded into their own folders. Sprites are loaded
 * from Resources or disk into a size-limited cache that tracks which UI graphics show each sprite.
 * Awake must run first, because it builds every path, the cache and both picture lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UniRx.Async;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Unity component (it uses Awake, coroutines and Destroy) and singleton through Instance. Load,
/// Parse, Save, SetJson, Url and Path override the persisted-JSON behaviour of Persistable.
/// </summary>
public class PictureRepository: Persistable, IContentLoader, IManagerDownloadRepositories
{
    /// <summary>
    /// Set by each DownLoad response and then read by GetPicturesForDownload. It stays null until
    /// the first response arrives.
    /// </summary>
    protected UrlItems urlPairs;

    /// <summary>
    /// Bundled picture list. It is the first-run content of the JSON on disk, and it is always
    /// parsed into FromResourcesPictureList by Load.
    /// </summary>
    [SerializeField] private TextAsset _textAsset;

    /// <summary>
    /// Filled through AddUploadedContentRepository. Proceed waits until all of them report
    /// IsUpdated. Their resource records feed WaitingForUpdate, and they are told which pictures
    /// will be downloaded and which have finished.
    /// </summary>
    private List<IUploadedContentRepository> uploadedContentRepository = new List<IUploadedContentRepository>();

    /// <summary>
    /// GetSpriteFromHdd resizes a texture unless both its width and height are multiples of this
    /// value, and only then calls Compress.
    /// </summary>
    public const int MULTIPLICITY_FOR_COMPRESS_TEXTURE = 4;

    /// <summary>
    /// Seconds DelaySaveJson waits before saving. Each successful download restarts it, so the list
    /// is written once, 30 s after the last download in a burst.
    /// </summary>
    private const float SAVE_TIME = 30;
    private const uint maxCacheSize = 200;
    /// <summary>
    /// The _LIN variants are the ones Awake appends to persistentDataPath. The _RES variants are
    /// relative to the Resources folder and are used with Resources.Load.
    /// </summary>
    public const string LIST_PATH_WIN = @"\pictures.json",
           LIST_PATH_LIN = @"pictures.json",
           FACTS_PATH_WIN = @"\image\facts\",
           FACTS_PATH_LIN = @"/image/facts/",
           TEMP_IMAGE_PATH_WIN = @"\image\temp\",
           TEMP_IMAGE_PATH_LIN = @"/image/temp/",
           CUSTOM_IMAGE_PATH_WIN = @"\image\custom_image\",
           CUSTOM_IMAGE_PATH_LIN = @"/image/custom_image/",
           GENERAL_PATH_WIN = @"\image\",
           GENERAL_PATH_LIN = @"/image/",
           FACTS_PATH_RES = @"image/facts/",
           GENERAL_PATH_RES = @"image/",
           PREVIEWS_PATH_WIN = @"\image\previews",
           PREVIEWS_PATH_LIN = @"/image/previews";

    /// <summary>
    /// Url returns the device (png) endpoint. Both values are relative endpoints handed to
    /// Statistics.ApiCall.
    /// </summary>
    public const string IMAGE_LINK_URL_EDITOR = "/game/res/images/my/svg",
           IMAGE_LINK_URL_DEVICE = "/game/res/images/my/png";

    public const string GET_MY_CUSTOM_FILES = "/game/lessons/files/my";

    /// <summary>
    /// Resources-relative root for study media. GetResourcePathForStudyInDLC and
    /// IsStudyMediaExistsInResources build their paths from it as root/dlc/studyID/id.
    /// </summary>
    private const string PUCHASED_MEDIA_PATH                 = "drasavo-purchase-content";
    public const string  PUCHASED_MEDIA_PATH_WIN = @"\naura-purchase-content\",
                         PUCHASED_MEDIA_PATH_LIN = @"/drasavo-purchase-content/";
    private const string COPY_STUDENT_FILE = "/game/lessons/files/copy";

    public const string
        BYTES_EXTENSION = ".bytes",
        SVG = "svg",
        PNG = "png",
        POINT_PNG = ".png";

    /// <summary>
    /// Ids may contain either separator, so every last-slash search checks both characters.
    /// </summary>
    public static readonly char[] SLASHES = { '/', '\\' };

    /// <summary>
    /// RemoveExtension cuts the path at the last occurrence of each marker, one marker after
    /// another.
    /// </summary>
    public static readonly List<string> ExtensionMarkers = new List<string> { "." };
    protected string _resourcePath;
    private string _externalPath,
           _externalTempPath,
           _generalPath;
    protected string _generalResourcePath;
    private string _localLowPath;
    /// <summary>
    /// Prefix that turns an absolute path into a file URL. It is used by the FullPathTo methods and
    /// by GetFromLink's web request.
    /// </summary>
    private const string LOCAL_PATH_EXTENSION = "file:///";
    /// <summary>
    /// Sprites keyed by id and capped at maxCacheSize entries. The cache is given
    /// DestroySpriteInCache as the routine that releases an entry's texture.
    /// </summary>
    private Cache<PictureCacheObject, MaskableGraphic> cache;
    public Action<string> UpdateFromLinkCallback;
    
    /// <summary>
    /// A lesson download calls this after each success. The out value says whether all lesson
    /// content is now loaded, and true ends the DownloadTempImages chain.
    /// </summary>
    public delegate void SuccessLoadingLessonElement(out bool allContentLoading);

    /// <summary>
    /// Assigned in Awake. A second component replaces the first only while
    /// PreloaderContent.outOfAccount is set; otherwise the newcomer destroys itself.
    /// </summary>
    public static PictureRepository Instance { get; protected set; }

    /// <summary>
    /// Version per picture id for files downloaded to disk, parsed from the JSON at
    /// PictureJsonPath. Parse never leaves it null, falling back to an empty list.
    /// </summary>
    public ResourceStatusList PictureList { get;  private set; }
    /// <summary>
    /// Version per picture id for the pictures shipped in _textAsset. GetPicturesForDownload and
    /// UpdateImagesExtensions consult it to decide whether a bundled copy is enough.
    /// </summary>
    public ResourceStatusList FromResourcesPictureList { get; protected set; }

    /// <summary>
    /// Resources-relative path of a fact picture. For example, "cat.png" becomes
    /// "image/facts/cat.png".
    /// </summary>
    public static string GetFactPicturePath(string pictureId)
    {
        return FACTS_PATH_RES + pictureId;
    }

    public string ExternalPreviewsPath { get; private set; }
    public string externalPathCustomImage { get; private set; }
    public string externalPathPurchasedMedia { get; private set; }
    /// <summary>
    /// Null until the first FillWaitingForUpdate call. After that it maps each picture key to its
    /// newest server record, and entries are removed as their downloads succeed.
    /// </summary>
    public Dictionary<UpdateResourceKey, MongoDbData> WaitingForUpdate { get; protected set; }
    /// <summary>
    /// Relative custom-file id mapped to its full download URL. GetMyCustomFiles fills it on a
    /// background task, so writes are made under a lock on the dictionary.
    /// </summary>
    public Dictionary<string,string> WaitingForUpdateCustomFiles { get; private set; } = new Dictionary<string, string>();

    public bool ExistsPreview(string name)
    {
        return System.IO.File.Exists(System.IO.Path.Combine(ExternalPreviewsPath, name));
    }
	
    /// <summary>
    /// Returns false without touching the disk when the preview file does not exist.
    /// </summary>
    public bool TryDeletePreview(string name)
    {
        if (!ExistsPreview(name))
        {
            return false;
        }

        System.IO.File.Delete(System.IO.Path.Combine(ExternalPreviewsPath, name));
        return true;
    }

    /// <summary>
    /// Order matters: paths first, then folders, then the cache, then Load (which needs
    /// PictureJsonPath and the cache to exist). The auth subscription comes last, so custom-file
    /// sync starts after each login.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			// With outOfAccount set, the new component takes over Instance and the old one is not
			// destroyed here.
			if (!PreloaderContent.outOfAccount)
			{
				Destroy(gameObject);
				return;
			}
			Instance = this;
		}


        _resourcePath = Application.dataPath + "/Resources/" + FACTS_PATH_RES;
        _generalResourcePath = Application.dataPath + "/Resources/" + GENERAL_PATH_RES;
        _localLowPath = Application.persistentDataPath + "/";
        ExternalPreviewsPath = Application.persistentDataPath + PREVIEWS_PATH_LIN;
        _externalPath = Application.persistentDataPath + FACTS_PATH_LIN;
        _externalTempPath = Application.persistentDataPath + TEMP_IMAGE_PATH_LIN;
        externalPathCustomImage = Application.persistentDataPath + CUSTOM_IMAGE_PATH_LIN;
        // Root that TryFindPurchasedFileOnHDD searches recursively for purchased media.
        externalPathPurchasedMedia = Application.persistentDataPath + PUCHASED_MEDIA_PATH_WIN;
        _generalPath = Application.persistentDataPath + GENERAL_PATH_LIN;

        // CreateDirectory does nothing for folders that already exist, so repeated Awake calls are
        // harmless here.
        System.IO.Directory.CreateDirectory(_externalPath);
        System.IO.Directory.CreateDirectory(externalPathCustomImage);
        System.IO.Directory.CreateDirectory(ExternalPreviewsPath);

        // Creates the temp folder and empties it. Lesson images therefore do not survive a restart
        // or a ManualAwake.
        CreateLessonDirectory();

        cache =
            new Cache<PictureCacheObject, MaskableGraphic>(MaxCacheSize, DestroySpriteInCache);

        Load();

        // Every completed authorization triggers a new GetMyCustomFiles request.
        Authorization.AuthorizationController.Instance.AuthorizeCompleted += GetMyCustomFiles;
    }

    /// <summary>
    /// Reruns the whole Awake sequence, including the singleton check, temp cleanup, a new cache,
    /// Load and another AuthorizeCompleted subscription.
    /// </summary>
    public void ManualAwake()
    {
        Awake();
    }

    private void CreateLessonDirectory()
    {
        System.IO.Directory.CreateDirectory(_externalTempPath);
        DeleteAllTempImages();
    }

    /// <summary>
    /// Deletes top-level files, then each top-level directory recursively. Both passes run in
    /// parallel, and any failure surfaces from Parallel.ForEach as an AggregateException.
    /// </summary>
    public void DeleteAllTempImages()
    {
        Parallel.ForEach(System.IO.Directory.EnumerateFiles(_externalTempPath, "*", System.IO.SearchOption.TopDirectoryOnly).AsParallel(),
            System.IO.File.Delete);
        
        Parallel.ForEach(System.IO.Directory.EnumerateDirectories(_externalTempPath, "*", System.IO.SearchOption.TopDirectoryOnly).AsParallel(),
            dir => new System.IO.DirectoryInfo(dir).Delete(true));
    }

    private void OnApplicationPause(bool pause)
    {
    }
    /// <summary>
    /// Persists the picture list on teardown, so versions recorded since the last delayed save are
    /// not lost.
    /// </summary>
    private void OnDestroy()
    {
        SaveObject();
    }

    /// <summary>
    /// Runs only once every registered repository reports IsUpdated; with none registered, All
    /// returns true. It then builds the waiting set, serializes and saves the current list, and
    /// asks the server for URLs. It stops early when nothing is waiting.
    /// </summary>
    public void Proceed()
    {
        if (!uploadedContentRepository.All(content => content.IsUpdated))
        {
            return;
        }
        FillWaitingForUpdate();
        if (WaitingForUpdate.Count == 0)
        {
            return;
        }
        SetJson();
        Save();
        DownLoad();
    }

    /// <summary>
    /// Builds the waiting set only once. Once WaitingForUpdate exists, later calls log and keep the
    /// existing dictionary, so Proceed then checks what is left of the first set.
    /// </summary>
    public void FillWaitingForUpdate()
    {
        if (WaitingForUpdate == null)
        {
            WaitingForUpdate = new Dictionary<UpdateResourceKey, MongoDbData>();
        }
        else
        {
            Debug.Log($"waitingForUpdate not null when try initialization");
            return;
        }

        List<MongoDbData> listResources = new List<MongoDbData>();
        uploadedContentRepository.ForEach(content => { listResources.AddRange(content.GetResourceKeys()); });

        // Records with an empty or null _id are skipped. Every other record goes through
        // TryAddToWaiting, which keeps the highest version.
        foreach(MongoDbData key in listResources.Where(key => !string.IsNullOrEmpty(key._id)))
        {
            TryAddToWaiting(key);
        }
    }

    /// <summary>
    /// Keeps one record per key, the one with the highest version. For records of the same picture
    /// with versions 3 and 5, the 5 wins in either order; with equal versions the first one seen
    /// stays.
    /// </summary>
    protected virtual void TryAddToWaiting(MongoDbData data)
    {
        // PictureKey yields an (id, type) tuple. Only the id part is used as the dictionary key.
        var (id, type) = UpdateResourceKey.PictureKey(data._id);
        if (WaitingForUpdate.ContainsKey(id) && WaitingForUpdate[id].version >= data.version)
        {
            return;
        }
        
        WaitingForUpdate[id] = data;
    }

    /// <summary>
    /// Requests the id→URL list. The custom parser deserializes the raw body as UrlItems and wraps
    /// it as a successful response. A null payload is logged as an error, and an empty list ends
    /// the update without downloading.
    /// </summary>
    public override void DownLoad()
    {
        Statistics.statistics.SendInThreadPoolWithCustomParsing(new Statistics.ApiCall<BaseResponse<UrlItems>>(Url, Statistics.HttpMethod.GET, (BaseResponse<UrlItems> resp) =>
        {
            urlPairs = resp.data;
            if (urlPairs == null)
            {
                Debug.LogError($"urlPairs = null. wtf?");
                return;
            }
            if (urlPairs.items.Count == 0)
            {
                return;
            }

            List<Pair> picturesForDownload = PrepareForDownload();
            // Starts the sequential download chain with a budget of 10 failed attempts.
            DownloadPictures(picturesForDownload, 10);
        }), resp => BaseResponse<UrlItems>.WrapOk(JsonConvert.DeserializeObject<UrlItems>(resp)));
    }

    /// <summary>
    /// Computes the pictures to fetch, then passes their ids to every repository before any
    /// download starts.
    /// </summary>
    protected virtual List<Pair> PrepareForDownload()
    {
        var pictures = GetPicturesForDownload();
        var picturesID = pictures.Select(picture => picture.Key).ToList();
        uploadedContentRepository.ForEach(content => content.PrepareForDownloadFromPictures(picturesID));
        return pictures;
    }

    /// <summary>
    /// A picture is fetched when its key and URL are non-empty and it is waiting. A bundled entry
    /// under the .svg form of the key with a version at least the waiting one rules it out.
    /// Otherwise it is fetched when the file is absent or broken, unlisted, or listed with an older
    /// version. Example: waiting version 4, bundled "cat.svg" at 3, disk list "cat.png" at 4, file
    /// present → skipped; with the disk list at 2 → fetched.
    /// </summary>
    protected virtual List<Pair> GetPicturesForDownload()
    {
        return urlPairs.items.Where(pair =>
                     !string.IsNullOrEmpty(pair.Value)
                     && !string.IsNullOrEmpty(pair.Key)
                     && WaitingForUpdate.ContainsKey(UpdateResourceKey.PictureKey(pair.Key).id))
                 .Where(pair =>
                    {
                        if (!FromResourcesPictureList.Dictionary.ContainsKey(ChangeExtensionToSVG(pair.Key)) ||
                             FromResourcesPictureList.Dictionary[ChangeExtensionToSVG(pair.Key)] < WaitingForUpdate[UpdateResourceKey.PictureKey(pair.Key).id].version)
                        {
                            // PictureExistHdd also removes the entry of a half-downloaded file
                            // from PictureList. The two checks after it then see the picture as
                            // unlisted.
                            return !PictureExistHdd(pair.Key)
                                    || !PictureList.Dictionary.ContainsKey(pair.Key)
                                    || PictureList.Dictionary[pair.Key] < WaitingForUpdate[UpdateResourceKey.PictureKey(pair.Key).id].version;
                        }
                        return false;
                    }).ToList();
    }

    #region Loading
    /// <summary>
    /// Downloads the head of the list and recurses from the response callbacks, so only one request
    /// is in flight. The list is mutated in place. limitOfAttempts is one budget carried from
    /// picture to picture, so failures on earlier pictures shrink what later pictures get.
    /// </summary>
    public virtual void DownloadPictures(List<Pair> pictures, int limitOfAttempts = 10)
    {
        if (WaitingForUpdate == null)
        {
            Debug.Log("Pictures waitingForUpdate null. Impossible download pictures");
            return;
        }
        if (pictures.Count == 0)
        {
            return;
        }

        Pair picture = pictures[0];
        // Keys that are no longer waiting are dropped without a request, and the chain moves on.
        if (!WaitingForUpdate.ContainsKey(UpdateResourceKey.PictureKey(picture.Key).id))
        {
            Debug.Log("Not found key in waitingForUpdate: " + picture.Key);
            pictures.RemoveAt(0);
            DownloadPictures(pictures, limitOfAttempts);
            return;
        }
        
        Debug.Log("Call for download picture: " + picture.Key);
        // Keys that resolve outside the facts folder, for example through "..", are dropped
        // instead of being written.
        if (!IsPathInsideFolder(PicturesPath, PicturesPath + picture.Key))
        {
            Debug.LogError("Picture path is outside of pictures folder: " + picture.Key);
            pictures.RemoveAt(0);
            DownloadPictures(pictures, limitOfAttempts);
            return;
        }
        try
        {
            // The FileStream is opened with FileMode.Create, which truncates any existing copy
            // before the request starts. If opening throws IOException, the catch below logs it
            // and the chain stops with the rest of the list unprocessed.
            string externalPath = PicturesPath + picture.Key;
            Statistics.statistics.SendInThreadPool(new Statistics.ApiCall<BaseResponse>(picture.Value, Statistics.HttpMethod.GetResource, externalPath, new System.IO.FileStream(externalPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None),
                resp =>
                {
                    Debug.Log("Load Success PicturesId = " + picture.Key);
                    // The version must be read from WaitingForUpdate before the entry is removed
                    // on the next line.
                    UpdatePictureInEntities(picture.Key, WaitingForUpdate[UpdateResourceKey.PictureKey(picture.Key).id].version);
                    WaitingForUpdate.Remove(UpdateResourceKey.PictureKey(picture.Key).id);

                    // Restarting the named coroutine debounces the save: only the timer started
                    // after the last success fires.
                    StopCoroutine(nameof(DelaySaveJson));
                    StartCoroutine(nameof(DelaySaveJson));

                    pictures.RemoveAt(0);
                    DownloadPictures(pictures, limitOfAttempts);
                },
                async (resp, status) =>
                {
                    // Each failure costs one attempt. When the budget reaches zero the current
                    // picture is dropped, and the chain goes on to the next one. Example with a
                    // budget of 2: the first failure leaves 1 and retries; the second leaves 0 and
                    // drops the picture. The next picture then starts at 0, so its first failure
                    // drops it at once.
                    bool skipped = false;
                    if (--limitOfAttempts <= 0)
                    {
                        Debug.LogError("Failed to load picture of 10 attempts. The download will be aborted. Id: " + picture.Key);
                        SendFeedback.SendCrashMessage(LanguageControl.languagecontrol.GetbyIndex("upload_failed"), picture.Key);
                        pictures.RemoveAt(0);
                        skipped = true;
                    }
                    Debug.Log("Retry download picture. Url: " + picture.Value + " Id: " + picture.Key);
                    await UniTask.Delay(1000);
                    // While there is no connection it waits 2 s per check and spends one attempt
                    // each time. When the budget runs out, the head is dropped unless it was
                    // already removed above, and the next recursion proceeds.
                    while (!await InternetChecker.CheckInternet())
                    {
                        await UniTask.Delay(2000);
                        if (--limitOfAttempts <= 0)
                        {
                            if (!skipped)
                            {
                                pictures.RemoveAt(0);
                            }
                            break;
                        }
                    }

                    DownloadPictures(pictures, limitOfAttempts);
                }));
                
        }
        catch (System.IO.IOException e)
        {
            Debug.LogError($"Trying open or create picture: {PicturesPath}{picture.Key} failed. Access to this file is probably blocked now. Error: {e}");
        }
    }

    /// <summary>
    /// Same sequential pattern as DownloadPictures. Each Pair's Key is the full destination path
    /// and its Value is the URL. The callback fires only when the list has been fully consumed; an
    /// IOException on opening a file ends the chain without calling it.
    /// </summary>
    public void DownloadResources(List<Pair> resources, int limitOfAttempts, System.Action callback)
    {
        if (resources.Count == 0)
        {
            callback?.Invoke();
            return;
        }

        Pair resource = resources[0];
        Debug.Log("Call for download resource: " + resource.Key);
        try
        {
            Statistics.statistics.SendInThreadPool(new Statistics.ApiCall<BaseResponse>(resource.Value, Statistics.HttpMethod.GetResource, resource.Key, new System.IO.FileStream(resource.Key, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None),
                resp =>
                {
                    Debug.Log($"Media successfully downloaded and saved to {resource.Key}");
                    resources.RemoveAt(0);
                    DownloadResources(resources, limitOfAttempts, callback);
                },
                async (resp, status) =>
                {
                    bool skipped = false;
                    // The attempt budget is shared across all resources in the list, not reset per
                    // item.
                    if (--limitOfAttempts <= 0)
                    {
                        Debug.LogError($"Failed to load resource after 10 attempts. The download will be aborted. Resource: {resource.Key}");
                        SendFeedback.SendCrashMessage(LanguageControl.languagecontrol.GetbyIndex("upload_failed"), resource.Key);
                        resources.RemoveAt(0);
                        skipped = true;
                    }

                    Debug.Log($"Retry download resource. Url: {resource.Value} Resource path: {resource.Key}");

                    await UniTask.Delay(1000);
                    while (!await InternetChecker.CheckInternet())
                    {
                        await UniTask.Delay(2000);
                        if (--limitOfAttempts <= 0)
                        {
                            if (!skipped)
                            {
                                resources.RemoveAt(0);
                            }
                            break;
                        }
                    }

                    DownloadResources(resources, limitOfAttempts, callback);
                }));
        }
        catch (System.IO.IOException e)
        {
            Debug.LogError($"Tried to dl resource: {resource.Key}. Failed. Access to this file is probably blocked now. Error: {e}");
        }
    }

    public void AddUploadedContentRepository(IUploadedContentRepository managedContent)
    {
        uploadedContentRepository.Add(managedContent);
    }

    /// <summary>
    /// Records the new version in PictureList, then lets every repository drop its references to
    /// the picture.
    /// </summary>
    protected void UpdatePictureInEntities(string id, int version)
    {
        PictureList.OnUpdate(id, version);
        uploadedContentRepository.ForEach(content => content.RemoveByPicture(id));
    }

    /// <summary>
    /// WaitForSecondsRealtime keeps the 30 s delay independent of Time.timeScale.
    /// </summary>
    private System.Collections.IEnumerator DelaySaveJson()
    {
        yield return new WaitForSecondsRealtime(SAVE_TIME);
        Debug.Log("Saving pictures update list");
        SaveObject();
    }
    #endregion
    
    #region Work with paths
    /// <summary>
    /// Only the file-name part after lastSlashIndex may change. If CheckNonLatinOrDigitSymbols
    /// flags it, the name without its extension is Base64-converted and the extension re-appended;
    /// the directory prefix stays as is. Passing -1 makes the method find the last slash itself,
    /// while a given index is used unchecked. Example: "dir/&lt;flagged&gt;.png" becomes "dir/" +
    /// converted name + ".png".
    /// </summary>
    public static string FilterPictureFilename(string fileName, int lastSlashIndex = -1)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return "";
        }
        
        if (lastSlashIndex == -1)
        {
            lastSlashIndex = fileName.LastIndexOfAny(SLASHES);
        }
        
        string convertPath = fileName;
        // With no slash, lastSlashIndex is -1 and the whole string is taken as the file name.
        string convertFileWitExtension = fileName.Substring(lastSlashIndex + 1);

        if (StringExtension.CheckNonLatinOrDigitSymbols(convertFileWitExtension))
        {
            string extension = GetExtension(convertFileWitExtension);
            convertPath = fileName.Substring(0, lastSlashIndex + 1) + StringExtension.SafetyConvertToBase64(RemoveExtension(convertFileWitExtension)) + "." + extension;
        }
        
        return convertPath;
    }

    /// <summary>
    /// Reverses FilterPictureFilename on the file-name part, keeping the directory prefix. Any
    /// exception during conversion yields an empty string, which callers treat as "no alternative
    /// name".
    /// </summary>
    public static string TryUnFilterPictureFilename(string fileName)
    {
        int lastSlashIndex = fileName.LastIndexOfAny(SLASHES);
        string convertFileWitExtension = fileName.Substring(lastSlashIndex + 1);
        try
        {
            string extension = GetExtension(convertFileWitExtension);
            fileName = fileName.Substring(0, lastSlashIndex + 1) + StringExtension.SafetyConvertFromBase64(RemoveExtension(convertFileWitExtension)) + "." + extension;
        }
        catch(Exception)
        {
            Debug.Log("Didn't convert string: " + fileName);
            fileName = string.Empty;
        }

        return fileName;
    }

    /// <summary>
    /// Downloads lesson images into the temp folder, one at a time. Files are stored under the
    /// filtered name. An empty list returns without calling any callback. LessonImageDownloaded
    /// reports each outcome with the remaining count.
    /// </summary>
    public void DownloadTempImages(List<Pair> pictures, SuccessLoadingLessonElement successLoading, Action allContentLoad, Action notSuccessLoading)
    {
        if (pictures.Count == 0)
        {
            return;
        }

        Pair picture = pictures[0];
        int lastSlashIndex = picture.Key.LastIndexOfAny(SLASHES);
        
        string isSafetyFilename = FilterPictureFilename(picture.Key, lastSlashIndex);
        string externalPath = _externalTempPath + isSafetyFilename;

        if (!IsPathInsideFolder(_externalTempPath, externalPath))
        {
            Debug.LogError($"Lesson picture path is outside of temp folder: {picture.Key}");
            pictures.RemoveAt(0);
            LessonImageDownloaded.Invoke(picture.Key, false, pictures.Count);
            notSuccessLoading?.Invoke();
            return;
        }

        // Subfolders come from the raw key's directory part. Filtering only changes the file name,
        // so the stored file ends up inside them.
        if (lastSlashIndex > 0)
        {
            System.IO.Directory.CreateDirectory(_externalTempPath + picture.Key.Substring(0, lastSlashIndex));
        }
        
        Statistics.statistics.SendInThreadPool(new Statistics.ApiCall<BaseResponse>(picture.Value, Statistics.HttpMethod.GetResource, externalPath, new System.IO.FileStream(externalPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None),
            resp =>
            {
                // The caller decides through the out value whether loading is complete. If it is,
                // the chain stops even when pictures remain in the list.
                successLoading(out var newAllContentLoad);
                pictures.RemoveAt(0);
                LessonImageDownloaded.Invoke(picture.Key, true, pictures.Count);
                if (newAllContentLoad)
                {
                    allContentLoad?.Invoke();
                }
                else
                {
                    DownloadTempImages(pictures, successLoading, allContentLoad, notSuccessLoading);
                }
            },
            (resp, status) =>
            {
                Debug.LogError($"Not loading picture: {picture.Key}");
                pictures.RemoveAt(0);
                // On failure the key is tried once more under its decoded form. The URL gets the
                // decoded name in place of the key, and the new pair goes back to the head. If
                // decoding fails, the failure is reported and the chain stops.
                string newFilename = TryUnFilterPictureFilename(picture.Key);
                if (!string.IsNullOrEmpty(newFilename))
                {
                    string newValueUrl = picture.Value.Replace(picture.Key, newFilename);
                    pictures.Insert(0, new Pair(newFilename, newValueUrl));
                    DownloadTempImages(pictures, successLoading, allContentLoad, notSuccessLoading);

                }
                else
                {
                    LessonImageDownloaded.Invoke(picture.Key, false, pictures.Count);
                    notSuccessLoading?.Invoke();
                }
                
            }));
    }
    #endregion
    
    #region Custom pictures

    /// <summary>
    /// Copies pictures from a lesson (temp folder) or from existing custom files into the custom
    /// folder under new names. Both lists must have the same length. Each new name is paired with
    /// the first old name it contains, and the temp folder is emptied after the last copy.
    /// </summary>
    public void ReSaveLessonPicToCustomPic(List<string> newPicturesNames, List<string> oldPicturesNames)
    {
        if (newPicturesNames == null || newPicturesNames.Count < 1)
        {
            return;
        }

        if (newPicturesNames.Count != oldPicturesNames.Count)
        {
            Debug.LogError($"Impossible copy custom pictures. New and old pictures not equals");
            return;
        }
        
        for (int i = 0; i < newPicturesNames.Count; ++i)
        {
            int lastSlashIndex = newPicturesNames[i].LastIndexOfAny(SLASHES);
            // The subfolder is created only when the new name stays inside the custom folder.
            // SaveCustomFileToHdd repeats that check before writing.
            if (lastSlashIndex > 0 && IsPathInsideFolder(externalPathCustomImage, externalPathCustomImage + newPicturesNames[i]))
            {
                System.IO.Directory.CreateDirectory(externalPathCustomImage + newPicturesNames[i].Substring(0, lastSlashIndex));
            }

            string filename = FilterPictureFilename(oldPicturesNames
                            .Find(pic => newPicturesNames[i].Contains(pic)), -1);
            // The old file either came from the lesson and was saved in the temporary one, or copied from the Hdd
            if (!System.IO.File.Exists(_externalTempPath + filename)) // path in Hdd
            { 
                filename = externalPathCustomImage + filename;
            }
            else // path in temp
            {
                filename = _externalTempPath + filename;
            }
            
            SaveCustomFileToHdd(FilterPictureFilename(newPicturesNames[i], -1), System.IO.File.ReadAllBytes(filename));
            // The temp folder is emptied only after the last copy, so a later source file can
            // still be read from it.
            if (i == newPicturesNames.Count - 1) // when the last file has been written, delete all files from 'Temp'
            {
                DeleteAllTempImages();
            }
        }
    }
    
    /// <summary>
    /// Both paths go through GetFullPath, so ".." segments are resolved before the comparison. The
    /// trailing separator keeps a sibling such as "custom_image2" from matching "custom_image".
    /// Example: folder ".../image/facts", key "../x.png" → ".../image/x.png" does not start with
    /// ".../image/facts/", so the result is false. The comparison is ordinal and case-sensitive.
    /// </summary>
    private static bool IsPathInsideFolder(string folder, string path)
    {
        string fullFolder = System.IO.Path.GetFullPath(folder);
        if (!fullFolder.EndsWith("/") && !fullFolder.EndsWith("\\"))
        {
            fullFolder += System.IO.Path.DirectorySeparatorChar;
        }
        return System.IO.Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.Ordinal);
    }

    public List<string> GetCustomFilesInHdd() => GetCustomFiles(externalPathCustomImage);
    public List<string> CustomFilesInLessonHdd() => GetCustomFiles(_externalTempPath);
    /// <summary>
    /// Returns bare names for files directly in the folder. For files in subfolders it returns
    /// paths relative to the folder, with slashes converted by ChangeAllSlashToBackSlash. Example:
    /// ".../custom_image/a/b/c.png" becomes "a/b/c.png" before conversion, because dirName points
    /// just past the last slash of ".../custom_image".
    /// </summary>
    private List<string> GetCustomFiles(string path)
    {
        List<string> files = new List<string>(System.IO.Directory.GetFiles(path).Select(System.IO.Path.GetFileName));
        foreach (string dir in System.IO.Directory.GetDirectories(path))
        {
            // file = escape_folder/file
            int dirName = dir.LastIndexOfAny(SLASHES) + 1;
            var subfiles = System.IO.Directory.GetFiles(dir, "*.*", System.IO.SearchOption.AllDirectories)
                                              .Select(file => file.Substring(dirName).ChangeAllSlashToBackSlash());

            files.AddRange(subfiles);
        }

        return files;
    }
    /// <summary>
    /// These four lists each rescan the custom folder and keep the names that the matching
    /// FileExplorerManager predicate accepts.
    /// </summary>
    public List<string> GetCustomImagesOnHdd() => GetCustomFilesInHdd().Where(FileExplorerManager.IsImageFile).ToList();
    public List<string> GetCustomVideoOnHdd() => GetCustomFilesInHdd().Where(FileExplorerManager.IsVideoFile).ToList();
    public List<string> GetCustomSoundOnHdd() => GetCustomFilesInHdd().Where(FileExplorerManager.IsSoundFile).ToList();
    public List<string> GetCustomDocumentsOnHdd() => GetCustomFilesInHdd().Where(FileExplorerManager.IsDocumentFile).ToList();

    /// <summary>
    /// Any id absent from PictureList counts as custom, including ids that exist nowhere.
    /// </summary>
    public bool IsCustomImage(string image)
    {
        return !PictureList.Dictionary.ContainsKey(image);
    }

    /// <summary>
    /// Exact match against GetCustomFiles output. A name in a subfolder must therefore be given in
    /// its slash-converted form.
    /// </summary>
    public bool CheckCustomSoundOnHdd(string fileName)
    {
        return GetCustomFilesInHdd().Contains(fileName);
    }

    public string FullPathToCustomFile(string filename)
    {
        return LOCAL_PATH_EXTENSION + PathToCustomFile(filename);
    }
    public string FullPathToLessonFile(string filename)
    {
        return LOCAL_PATH_EXTENSION + PathToLessonFile(filename);
    }
    /// <summary>
    /// Falls back to the lesson path without checking that the file exists there.
    /// </summary>
    public string FoundFullPathToCustomFile(string filename)
    {
        string customFilePath = PathToCustomFile(filename);
        if(!System.IO.File.Exists(customFilePath))
        {
            return FullPathToLessonFile(filename);
        }
        else return (LOCAL_PATH_EXTENSION + customFilePath);
    }

    public string PathToCustomFile(string filename)
    {
        return externalPathCustomImage + filename;
    }

    public string PathToLessonFile(string filename)
    {
        return _externalTempPath + filename;
    }

    /// <summary>
    /// Fetches the user's custom files as id→URL and parses the body as a JSON object. The rest of
    /// the work runs through SafeTaskRunner, off the response callback. Ids not found on disk are
    /// queued and downloading starts.
    /// </summary>
    public void GetMyCustomFiles()
    {
        Statistics.statistics.SendInThreadPoolWithCustomParsing(new Statistics.ApiCall<BaseResponse<Dictionary<string, string>>>(
                GET_MY_CUSTOM_FILES, Statistics.HttpMethod.GET,
                (BaseResponse<Dictionary<string, string>> response) =>
                {
                    SafeTaskRunner.Run(() =>
                    {
                        if (response.data == null || response.data.Count == 0)
                        {
                            return;
                        }

                        // Slashes are stripped from both sides of the first comparison. "a/b.png"
                        // from the server and "a\b.png" on disk both become "ab.png" and match.
                        string[] files = GetCustomFilesInHdd().Select(file => StringExtension.RemoveChars(file, SLASHES)).ToArray();

                        foreach (var (pictureId, pictureFullLink) in response.data)
                        {
                            string safetyPictureId = StringExtension.RemoveChars(pictureId, SLASHES);
                            string safetyDirectoriesPictureId = FilterPictureFilename(pictureId);

                            // An id is queued only if neither its slash-stripped form nor its
                            // filtered form is already on disk.
                            if (!files.Contains(safetyPictureId) &&
                                !GetCustomFilesInHdd().Contains(safetyDirectoriesPictureId))
                            {
                                lock (WaitingForUpdateCustomFiles) WaitingForUpdateCustomFiles[pictureId] = pictureFullLink;
                            }
                        }
                        Debug.Log("Custom pictures count for loading: " + WaitingForUpdateCustomFiles.Count);
                        DownloadCustomPictures();
                    });
                }),
                resp => BaseResponse<Dictionary<string, string>>.WrapOk(((JObject)JsonConvert.DeserializeObject(resp))?.ToObject<Dictionary<string, string>>())
            );
    }

    /// <summary>
    /// Downloads queued custom files one by one until the dictionary is empty. Which entry First
    /// returns follows the dictionary's enumeration order. Each outcome, success or failure,
    /// removes the entry, raises CustomImageDownloaded with the remaining count and continues.
    /// There is no retry here.
    /// </summary>
    public void DownloadCustomPictures()
    {
        if (WaitingForUpdateCustomFiles.Count == 0)
        {
            return;
        }

        var (pictureId, pictureFullLink) = WaitingForUpdateCustomFiles.First();
        int lastSlashIndex = pictureId.LastIndexOfAny(SLASHES);

        // An id ending with a slash names a folder, not a file, so it is removed without a
        // request.
        if (lastSlashIndex == pictureId.Length - 1)
        {
            Debug.LogError($"Non-correct file. This is a folder: {pictureId}");
            lock (WaitingForUpdateCustomFiles) WaitingForUpdateCustomFiles.Remove(pictureId);
            DownloadCustomPictures();
            return;
        }

        Debug.Log($"Call for download custom picture: {pictureId}");
        // The file is stored under the filtered name, matching the filtered form GetMyCustomFiles
        // checks when deciding whether a file is already on disk.
        string externalPath = externalPathCustomImage + FilterPictureFilename(pictureId);
        if (!IsPathInsideFolder(externalPathCustomImage, externalPath))
        {
            Debug.LogError($"Custom picture path is outside of custom folder: {pictureId}");
            lock (WaitingForUpdateCustomFiles) WaitingForUpdateCustomFiles.Remove(pictureId);
            CustomImageDownloaded.Invoke(pictureId, false, WaitingForUpdateCustomFiles.Count);
            DownloadCustomPictures();
            return;
        }

        if (lastSlashIndex > 0)
        {
            System.IO.Directory.CreateDirectory(externalPathCustomImage + pictureId.Substring(0, lastSlashIndex));
        }
        Statistics.statistics.SendInThreadPool(new Statistics.ApiCall<BaseResponse>(pictureFullLink, Statistics.HttpMethod.GetResource, externalPath, new System.IO.FileStream(externalPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None),
            resOk =>
            {
                lock (WaitingForUpdateCustomFiles) WaitingForUpdateCustomFiles.Remove(pictureId);
                CustomImageDownloaded.Invoke(pictureId, true, WaitingForUpdateCustomFiles.Count);
                DownloadCustomPictures();
                Debug.Log($"Custom picture load success: {pictureId} remained pictures: {WaitingForUpdateCustomFiles.Count}");
            },
            (resp, status) =>
            {
                lock (WaitingForUpdateCustomFiles) WaitingForUpdateCustomFiles.Remove(pictureId);
                CustomImageDownloaded.Invoke(pictureId, false, WaitingForUpdateCustomFiles.Count);
                DownloadCustomPictures();
                Debug.Log($"Custom picture NOT loading: {pictureId} remained pictures: {WaitingForUpdateCustomFiles.Count}");
            }));
    }

    /// <summary>
    /// Writes bytes to the custom folder under id, replacing any existing file. An id that resolves
    /// outside the folder is logged and skipped without calling successSave.
    /// </summary>
    public void SaveCustomFileToHdd(string id, byte[] file, Action successSave = null)
    {
        string safetyId = externalPathCustomImage + id;

        if (!IsPathInsideFolder(externalPathCustomImage, safetyId))
        {
            Debug.LogError($"Custom file path is outside of custom folder: {id}");
            return;
        }

        // The search runs on the full path, so any id gets its parent folder created, including
        // nested ones.
        int lastSlashIndex = safetyId.LastIndexOfAny(SLASHES);
        if (lastSlashIndex > 0)
        {
            System.IO.Directory.CreateDirectory(safetyId.Substring(0, lastSlashIndex));
        }

        if (System.IO.File.Exists(safetyId))
        {
            System.IO.File.Delete(safetyId);
        }
        using (var stream = new System.IO.BufferedStream(new System.IO.MemoryStream(file)))
        {
            // The bytes are copied in 1000-byte chunks with FileMode.Append onto the freshly
            // deleted file. Example: 2500 bytes are written as 1000, 1000 and 500, and the next
            // read returns 0 and ends the loop.
            int chunkSize = 1000;

            byte[] bytes = new byte[chunkSize];
            System.IO.FileStream fileStream = new System.IO.FileStream(safetyId, System.IO.FileMode.Append);
            while (stream.CanRead)
            {
                int readBytes = stream.Read(bytes, 0, chunkSize);
                if (readBytes == 0)
                {
                    break;
                }
                else
                {
                    fileStream.Write(bytes, 0, readBytes);
                }
            }
            stream.Flush();
            stream.Close();
            fileStream.Flush();
            fileStream.Close();
        }
        
        successSave?.Invoke();
    }
    
    #endregion
    
    #region Json pictures

    public override string Path => PictureJsonPath;

    /// <summary>
    /// Resolves to persistentDataPath + "/image/pictures.json".
    /// </summary>
    protected string PictureJsonPath => GeneralPath + LIST_PATH_LIN;

    protected string PicturesPath => _externalPath;

    private string GeneralPath => _generalPath;

    /// <summary>
    /// Serializes the current PictureList into the base class's JSON field, which Save then writes.
    /// </summary>
    public override void SetJson()
    {
        _json = JsonConvert.SerializeObject(PictureList);
    }

    public override TextAsset TextAsset => _textAsset;

    /// <summary>
    /// On first run the bundled list is written to disk, loaded and saved. The bundled list is then
    /// always reparsed from _textAsset, and CheckActualAvailabilityPictures runs last.
    /// </summary>
    public override void Load()
    {
        if (System.IO.File.Exists(PictureJsonPath))
            base.Load();
        else
        {
            System.IO.File.WriteAllText(PictureJsonPath, TextAsset.text);
            base.Load();
            SaveObject();
        }

        ParseBasePicturesList(_textAsset.text);
        CheckActualAvailabilityPictures();
    }

    /// <summary>
    /// Any parse failure, or a list without its dictionary, leaves an empty list. Code that reads
    /// PictureList.Dictionary can therefore rely on it being non-null after Load.
    /// </summary>
    public override void Parse(string json)
    {
        base.Parse(json);
        try
        {
            PictureList = JsonConvert.DeserializeObject<ResourceStatusList>(json);
            if (PictureList?.Dictionary == null)
            {
                PictureList = ResourceStatusList.GetEmpty();
            }
        }
        catch(Exception)
        {
            PictureList = ResourceStatusList.GetEmpty();
        }
    }

    /// <summary>
    /// Same fallback as Parse: a broken or empty bundled list becomes an empty list, never null.
    /// </summary>
    protected void ParseBasePicturesList(string data)
    {
        try
        {
            FromResourcesPictureList = JsonConvert.DeserializeObject<ResourceStatusList>(data);
            if (FromResourcesPictureList?.Dictionary == null)
            {
                FromResourcesPictureList = ResourceStatusList.GetEmpty();
            }
        }
        catch(Exception)
        {
            FromResourcesPictureList = ResourceStatusList.GetEmpty();
        }
    }

    /// <summary>
    /// Empty hook that derived repositories can override. Load calls it after both lists are
    /// parsed.
    /// </summary>
    protected virtual void CheckActualAvailabilityPictures()
    {
    }

    /// <summary>
    /// Hands the serialized JSON, the target path and the bundled asset to JSONRepository.
    /// </summary>
    public override void Save()
    {
        JSONRepository.Instance.Save(Json, PictureJsonPath, TextAsset);
    }
    /// <summary>
    /// Getter-only auto-property. No constructor in this class assigns it, so it reads null.
    /// </summary>
    public override MongoDbData PersistentData
    {
        get;
    }
    public override string Url => IMAGE_LINK_URL_DEVICE;

    #endregion
    #region Other static functions
    /// <summary>
    /// Exact, case-sensitive comparison: "a.SVG" is not treated as SVG.
    /// </summary>
    public static bool CheckSvgExtension(string picture)
    {
        return GetExtension(picture) == SVG;
    }

    /// <summary>
    /// True only for the lowercase extensions "svg" and "png".
    /// </summary>
    public static bool CheckImageExtension(string picture)
    {
        var extension = GetExtension(picture);
        return extension == SVG || extension == PNG;
    }
    
    /// <summary>
    /// Cuts at the last dot, even when that dot lies in a folder name. A dot at index 0 is kept, so
    /// ".png" stays ".png". Example: "a.b.png" becomes "a.b", and "a" stays "a".
    /// </summary>
    public static string RemoveExtension(string path)
    {
        string result = path;

        foreach (var indexOf in ExtensionMarkers.Select(marker => result.LastIndexOf(marker, StringComparison.Ordinal)))
        {
            result = indexOf > 0 ? result.Substring(0, indexOf) : result;
        }

        return result;
    }

    /// <summary>
    /// Returns the text after the last dot without the dot, or "" when there is no dot. Example:
    /// "x/a.png" gives "png".
    /// </summary>
    public static string GetExtension(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return "";
        }
        
        int indexOf = path.LastIndexOf(".", StringComparison.Ordinal);
        return indexOf <= -1 ? "" : path.Substring(indexOf + 1);
    }

    /// <summary>
    /// "a.svg" becomes "a.png"; every other path is returned unchanged.
    /// </summary>
    public static string ChangeExtensionToPNG(string path)
    {
        return CheckSvgExtension(path) ? RemoveExtension(path) + POINT_PNG : path;
    }

    /// <summary>
    /// Always forces .svg. Example: "a.png" becomes "a.svg", and "a" becomes "a.svg".
    /// </summary>
    public static string ChangeExtensionToSVG(string path)
    {
        return RemoveExtension(path) + "." + SVG;
    }

    /// <summary>
    /// The path must contain a dot; with none, indexOf is -1 and Substring throws. Only the part
    /// from the last dot is lowercased: "A.PNG" becomes "A.png".
    /// </summary>
    public static string ChangeExtensionToLower(string path)
    {
        int indexOf = path.LastIndexOf(".", StringComparison.Ordinal);
        return path.Substring(0, indexOf) + path.Substring(indexOf).ToLower();
    }
    
    /// <summary>
    /// Mutates the given list in place and returns the same list. Example: "map.svg" not in the
    /// bundled list becomes "map.png", while a bundled "map.svg" stays as it is.
    /// </summary>
    public static List<string> UpdateImagesExtensions(List<string> inputImages)
    {
        for (int i = 0; i < inputImages.Count; i++)
        {
            string image = inputImages[i];
            if (// Не нашли в локальных файлах 
                !Instance.FromResourcesPictureList.Dictionary.ContainsKey(image) && 
                // и проверили, что у этого объекта разрешение соответствующее catalog.svg или picture.png
                CheckImageExtension(image))
            {
                inputImages[i] = ChangeExtensionToPNG(image);
            }
        }

        return inputImages;
    }
    #endregion
    #region Vitrine
    public static string GetNameFromURL(string url)
    {
        return (url.Remove(0, url.IndexOf(':') + 1)).RemoveChars('\\', '/');
    }

    public (bool, PictureCacheObject) GetFromCache(string id, MaskableGraphic maskableGraphic)
    {
        return cache.Get(id, maskableGraphic);
    }

    /// <summary>
    /// Entries without a sprite or id are not stored, so a failed load is attempted again on the
    /// next request.
    /// </summary>
    public void PutToCache(string id, PictureCacheObject obj, MaskableGraphic maskableGraphic)
    {
        if (obj.sprite != null && !string.IsNullOrEmpty(id))
        {
            cache.Put(id, obj, maskableGraphic);
        }
    }

    /// <summary>
    /// Always reads from the temp folder under the filtered name without checking the cache first.
    /// The result is cached under the original id.
    /// </summary>
    public async UniTask<PictureCacheObject> GetLessonPicture(string id, MaskableGraphic maskableGraphic)
    {
        string isSafetyFilename = FilterPictureFilename(id);
        string modifyId = isSafetyFilename;
        var pictureCacheObject = PictureCacheObject.FromHddPicture(modifyId, await GetSpriteFromHdd(_externalTempPath + isSafetyFilename), maskableGraphic);
        PutToCache(id, pictureCacheObject, maskableGraphic);
        return pictureCacheObject;
    }

    /// <summary>
    /// Tries the raw id first, then the filtered name, so custom files saved under either form are
    /// found.
    /// </summary>
    public async UniTask<PictureCacheObject> GetCustomPicture(string id, MaskableGraphic maskableGraphic)
    {
        string modifyId = id;
        var pictureCacheObject = PictureCacheObject.FromHddPicture(modifyId, await GetSpriteFromHdd(externalPathCustomImage + id), maskableGraphic);
        if (pictureCacheObject.sprite == null)
        {
            string newId = FilterPictureFilename(id);
            modifyId = newId;
            pictureCacheObject = PictureCacheObject.FromHddPicture(modifyId, await GetSpriteFromHdd(externalPathCustomImage + newId), maskableGraphic);
        }
        
        PutToCache(id, pictureCacheObject, maskableGraphic);
        return pictureCacheObject;
    }
    
    /// <summary>
    /// Order: cache, then Resources (path without extension), then persistentDataPath. The disk
    /// step runs only for non-SVG paths. An SVG missing from Resources yields an entry with a null
    /// sprite, which is not cached but is still passed to the callback. As an async void method,
    /// exceptions do not reach the caller.
    /// </summary>
    public async void TryGetAndPut(string id, string path, Action<PictureCacheObject> callback, MaskableGraphic maskableGraphic)
    {
        var (found, cachePicture) = GetFromCache(id, maskableGraphic);
        if (!found)
        {
            PictureCacheObject pictureCacheObject;
            Sprite sprite = await GetSpriteFromResources(RemoveExtension(path));
            if (sprite == null && !CheckSvgExtension(path))
            {
                string modifyId = id;
                pictureCacheObject = PictureCacheObject.FromHddPicture(modifyId, await GetSpriteFromHdd(_localLowPath + path), maskableGraphic);
            }
            else
            {
                pictureCacheObject = PictureCacheObject.FromResourcesPicture(id, sprite, maskableGraphic);
            }
            PutToCache(id, pictureCacheObject, maskableGraphic);
            
            callback?.Invoke(pictureCacheObject);
        }
        else
        {
            callback?.Invoke(cachePicture);
        }
    }

    /// <summary>
    /// Cache first, then the disk load of GetCustomPicture, which also caches its result.
    /// </summary>
    public async Task<PictureCacheObject> TryGetCustomImageAndPutToCache(string id, MaskableGraphic maskableGraphic)
    {
        var (found, cachePicture) = GetFromCache(id, maskableGraphic); // проверка в кеше
        if (found)
        {
            return cachePicture;
        }

        return await GetCustomPicture(id, maskableGraphic); // потом идем в асинхронный метод подгрузки
    }
    
    /// <summary>
    /// Resources paths carry no extension, so the extension is stripped again in case the caller
    /// left one.
    /// </summary>
    private async UniTask<Sprite> GetSpriteFromResources(string path)
    {
        var request = Resources.LoadAsync<Sprite>(RemoveExtension(path));
        await request.ToUniTask();
        return request.asset as Sprite;
    }
    
    /// <summary>
    /// Decodes the file into a texture. Unless both sides are multiples of 4, it is resized to
    /// RoundToMultiplicity's values; Compress uses block formats built on 4×4 blocks. The original
    /// texture and the active RenderTexture are destroyed after the resize. A missing file or any
    /// exception yields null.
    /// </summary>
    private async UniTask<Sprite> GetSpriteFromHdd(string path)
    {
        try
        {
            if (System.IO.File.Exists(path))
            {
                var imageBytes = await System.IO.File.ReadAllBytesAsync(path);
                Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                ImageConversion.LoadImage(tex, imageBytes);
                if (!tex.width.CheckMultiplicity(MULTIPLICITY_FOR_COMPRESS_TEXTURE) ||
                    !tex.height.CheckMultiplicity(MULTIPLICITY_FOR_COMPRESS_TEXTURE))
                {
                    var newTexture = tex.ResizeToRecommendedParameters(tex.width.RoundToMultiplicity(MULTIPLICITY_FOR_COMPRESS_TEXTURE), tex.height.RoundToMultiplicity(MULTIPLICITY_FOR_COMPRESS_TEXTURE));
                    GameObject.DestroyImmediate(tex);
                    GameObject.DestroyImmediate(RenderTexture.active);
                    tex = newTexture;
                }
                tex.Compress(false);
                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }

            return null;
        }
        catch (Exception e)
        {
            Debug.LogError("Get picture from hdd, path: " + path + " Return exception: " + e);
            return null;
        }
    }

    private uint MaxCacheSize => maxCacheSize;

    /// <summary>
    /// Replaces the sprite only for an id that is already cached. The new entry keeps the old
    /// entry's list of graphics and is marked as not from Resources. The 2×2 texture is a
    /// placeholder that LoadImage resizes to the image.
    /// </summary>
    public void UpdateSpriteInCache(string id, byte[] bytes)
    {
        var (result, pictureCacheObject) = GetFromCache(id, null);
        if (result)
        {
            Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            ImageConversion.LoadImage(texture, bytes);
            cache.UpdateObjectInCache(id, new PictureCacheObject(
                id,
                Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)),
                false,
                pictureCacheObject.UsingObjects));
        }
    }

    /// <summary>
    /// Textures from Resources must go through Resources.UnloadAsset, while textures created at
    /// runtime are destroyed directly. PictureFromResources chooses between the two.
    /// </summary>
    private static void DestroySpriteInCache(PictureCacheObject pictureCacheObject)
    {
        if (pictureCacheObject.PictureFromResources)
        {
            Resources.UnloadAsset(pictureCacheObject.sprite.texture);
        }
        else
        {
            GameObject.DestroyImmediate(pictureCacheObject.sprite.texture);
        }

        pictureCacheObject.NullifySprite();
    }

    public void ClearingCacheAllUnusedObjects()
    {
        cache.ClearingCacheAllUnusedObjects();
    }

    /// <summary>
    /// Both checks always run, because each result is computed before they are combined.
    /// </summary>
    public async Task<bool> HasMediaInResourcesOrOtherDirs(string dlc, long studyID, string id)
    {
        bool isFoundInCustomOrTempOrHddDir = HasMediaOnHddOrCustomOrTempDirs(id);
        bool isFoundInResourceDir = await IsStudyMediaExistsInResources(dlc, studyID, id);

        return isFoundInCustomOrTempOrHddDir || isFoundInResourceDir;
    }

    /// <summary>
    /// The purchased-media search overwrites the out path, but only the combined flag is returned.
    /// </summary>
    public bool HasMediaOnHddOrCustomOrTempDirs(string id)
    {
        bool isFoundInCustomOrTempOrHddDir = TryGetPathInCustomOrTempDirByName(id, out string pathToMediaFile);
        isFoundInCustomOrTempOrHddDir = TryFindPurchasedFileOnHDD(id, out pathToMediaFile) || isFoundInCustomOrTempOrHddDir;
        return isFoundInCustomOrTempOrHddDir;
    }
    
    /// <summary>
    /// Custom folder first, then temp. The returned path has no file URL prefix.
    /// </summary>
    public bool TryGetPathInCustomOrTempDirByName(string fileName, out string path)
    {
        if (CustomPictureExistHdd(fileName))
        {
            path = PathToCustomFile(fileName);
            return true;
        }

        if (TempImageExistHdd(fileName))
        {
            path = PathToLessonFile(fileName);
            return true;
        }

        path = "";
        return false;
    }

    public bool TryGetPathFromArchiveReportFolder(string fileName, out string path)
    {
        return TryFindFileInSubFolders(Assets.Scripts.CL.Reporter.PATH_TO_SAVED_REPORTS, fileName, out path);
    }

    /// <summary>
    /// A file that ValidationBrokenFiles still lists as being downloaded counts as absent. Its
    /// PictureList entry is removed, so the next GetPicturesForDownload fetches it again.
    /// </summary>
    public bool PictureExistHdd(string id)
    {
        bool result = System.IO.File.Exists(PicturesPath + id);
        if (result && ValidationBrokenFiles.Instance.ExistDownloadableFile(PicturesPath + id))
        {
            if (PictureList.Dictionary.ContainsKey(id))
            {
                Debug.Log($"{id} Found bad picture in Hdd. Delete him.");
                PictureList.Dictionary.Remove(id);
            }

            result = false;
        }
        return result;
    }

    /// <summary>
    /// Loads synchronously only to test existence, then unloads the sprite again.
    /// </summary>
    public bool PictureExistsOnResources(string id)
    {
        Sprite sprite = Resources.Load<Sprite>(RemoveExtension(FACTS_PATH_RES + id));
        bool isResult = sprite != null;
        if (isResult)
        {
            Resources.UnloadAsset(sprite);    
        }

        return isResult;
    }

    public bool TempImageExistHdd(string id)
    {
        return PictureExistOnHdd(_externalTempPath, id);
    }
    
    public bool CustomPictureExistHdd(string id)
    {
        return PictureExistOnHdd(externalPathCustomImage, id);
    }
    
    public bool TryFindPurchasedFileOnHDD(string id, out string path)
    {
        return TryFindFileInSubFolders(externalPathPurchasedMedia, id, out path);
    }
    
    /// <summary>
    /// Example: dlc "x", studyID 7, id "a.png" gives PUCHASED_MEDIA_PATH + "/x/7/a.png", a
    /// Resources path.
    /// </summary>
    public static string GetResourcePathForStudyInDLC(string dlc, long studyID, string id)
    {
        return $"{PUCHASED_MEDIA_PATH}/{dlc}/{studyID}/{id}";
    }

    /// <summary>
    /// An empty dlc means the media is not in Resources. The media type is chosen from the path by
    /// FileExplorerManager in the order image, sound, video; the first match decides, and an
    /// unknown type returns false.
    /// </summary>
    public async Task<bool> IsStudyMediaExistsInResources(string dlc, long studyID, string id)
    {
        if (String.IsNullOrEmpty(dlc))
        {
            return false;
        }

        string resourcesMediaPath = $"{PUCHASED_MEDIA_PATH}/{dlc}/{studyID}/{id}";
        
        if (FileExplorerManager.IsImageFile(resourcesMediaPath))
        {
            return (await TryGetImageFromResources(resourcesMediaPath)).Item1;
        }

        if (FileExplorerManager.IsSoundFile(resourcesMediaPath))
        {
            return (await SoundResourceLoader.Instance.TryGetAudioFromResources(resourcesMediaPath)).Item1;
        }

        if (FileExplorerManager.IsVideoFile(resourcesMediaPath))
        {
            return (await TryGetVideoFromResources(resourcesMediaPath)).Item1;
        }

        return false;
    }
    
    public async Task<(bool, Sprite)> TryGetImageFromResources(string path)
    {
        var request = Resources.LoadAsync<Sprite>(RemoveExtension(path));
        await request.ToUniTask();
        if (request.asset != null)
        {
            return (true, request.asset as Sprite);
        }
        else
        {
            return (false, null);
        }
    }

    /// <summary>
    /// Videos are stored in Resources as TextAssets. Their bytes are copied to the temp folder
    /// once, and deletion is registered on Statistics.OnDelayedQuitPressed. Awake also empties the
    /// temp folder.
    /// </summary>
    public async Task<(bool, string)> TryGetVideoFromResources(string path)
    {
        var request = Resources.LoadAsync<TextAsset>(RemoveExtension(path));
        await request.ToUniTask();
        
        if (request.asset != null)
        {
            if (request.asset is TextAsset videoTextAsset)
            {
                var filename = System.IO.Path.GetFileName(path);
                string videoPathInTemp = _externalTempPath + "/" + filename;

                if (!System.IO.File.Exists(videoPathInTemp))
                {
                    await System.IO.File.WriteAllBytesAsync(videoPathInTemp, videoTextAsset.bytes);
                    Statistics.OnDelayedQuitPressed += () => { System.IO.File.Delete(videoPathInTemp); };
                }

                return (true, videoPathInTemp);
            }
        }

        return (false, null);
    }

    /// <summary>
    /// Searches every subfolder of rootpath recursively, but not rootpath itself.
    /// Directory.GetDirectories throws if rootpath does not exist.
    /// </summary>
    private bool TryFindFileInSubFolders(string rootpath, string filename, out string path)
    {
        string[] subFolders = System.IO.Directory.GetDirectories(rootpath, "*", System.IO.SearchOption.AllDirectories);
        foreach (var folder in subFolders)
        {
            string searchingPath = System.IO.Path.Combine(folder, filename);

            if (System.IO.File.Exists(searchingPath))
            {
                path = searchingPath;
                return true;
            }
        }

        path = "";
        return false;
    }
    
    /// <summary>
    /// Same half-download check as PictureExistHdd, but it leaves PictureList untouched.
    /// </summary>
    public bool PictureExistOnHdd(string path, string id)
    {
        bool result = System.IO.File.Exists(path + id);
        if (result && ValidationBrokenFiles.Instance.ExistDownloadableFile(path + id))
        {
            Debug.Log($"{id} Found unloading picture in Hdd. Path: {path} him");
            result = false;
        }
        return result;
    }
    #endregion
    #region Public Link

    /// <summary>
    /// The whole link minus its extension is Base64-converted and the extension re-appended, so
    /// every URL maps to one flat file name in the general folder.
    /// </summary>
    private string LinkToFilename(string link)
    {
        string extension = GetExtension(link);
        return StringExtension.SafetyConvertToBase64(RemoveExtension(link)) + "." + extension;
    }

    /// <summary>
    /// Processes created links first, then deleted ones, then updated ones.
    /// </summary>
    public void UpDateLinks(SpamController.UpdateList changes)
    {
        CreateFromLinks(changes);
        DeleteFromLinks(changes);
        UpdateFromLinks(changes);
    }

    private void UpdateFromLinks(SpamController.UpdateList changes)
    {
        foreach (string link in changes.update)
        {
            UpdateFromLink(link);
        }
    }
    /// <summary>
    /// Downloads the link again into the general folder; FileMode.Create overwrites the old copy.
    /// UpdateFromLinkCallback fires only on success, because no failure handler is passed.
    /// </summary>
    private async void UpdateFromLink(string notConvertName)
    {
        string filename = LinkToFilename(notConvertName);
        await Task.Run(()=>System.IO.File.Delete(filename));
        string externalPath = _generalPath + filename;
        Statistics.statistics.SendInThreadPool(
            new Statistics.ApiCall<BaseResponse>(
                notConvertName, Statistics.HttpMethod.GetResource, externalPath,
                new System.IO.FileStream(externalPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None),
                resp => { UpdateFromLinkCallback?.Invoke(notConvertName); }));
    }

    private void DeleteFromLinks(SpamController.UpdateList changes)
    {
        foreach (string link in changes.delete)
        {
            // Each deletion is queued separately through SafeTaskRunner.
            SafeTaskRunner.Run(() => System.IO.File.Delete(_generalPath + LinkToFilename(link)));
        }
    }

    private void CreateFromLinks(SpamController.UpdateList changes)
    {
        foreach (string link in changes.create)
        {
            DownloadForLink(link);
        }
    }
    /// <summary>
    /// Downloads a new public-link picture under its LinkToFilename name. Only a successful
    /// response raises UpdateFromLinkCallback.
    /// </summary>
    private void DownloadForLink(string picName)
    {
        string externalPath = _generalPath + LinkToFilename(picName);
        Statistics.statistics.SendInThreadPool(
            new Statistics.ApiCall<BaseResponse>(picName, Statistics.HttpMethod.GetResource, externalPath,
                new System.IO.FileStream(externalPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None),
                resp => { UpdateFromLinkCallback?.Invoke(picName); }));
    }

    /// <summary>
    /// Loads a public-link picture from disk through UnityWebRequestTexture, polling every 100 ms
    /// independent of timeScale. On error the request is disposed and action is never called. The
    /// texture is requested non-readable, so its pixels are not kept for CPU access.
    /// </summary>
    public async void GetFromLink(string id, Action<Sprite> action)
    {
        string linkId = _generalPath + LinkToFilename(id);
        string path = linkId.Contains("file:") ? linkId : LOCAL_PATH_EXTENSION + linkId;

        var request = UnityWebRequestTexture.GetTexture(path, true).SendWebRequest();
        Debug.Log($"GetFromLink request: {request.webRequest.url}");
        
        while (!request.isDone)
        {
            await UniTask.Delay(100, true);
        }

        if (request.webRequest.error != null)
        {
            request.webRequest.Dispose();
            return;
        }
        
        Texture2D texture = DownloadHandlerTexture.GetContent(request.webRequest);
        action.Invoke(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
        request.webRequest.Dispose();
    }

    public bool VitrinePictureExistOnHdd(string id)
    {
        return System.IO.File.Exists(_generalPath + LinkToFilename(id));
    }
    #endregion
    #region CopyFiles
    /// <summary>
    /// Checks the connection first. Without one it shows an error message and calls failedCopy.
    /// Otherwise it sends the request as JSON with PUT, clears the progress flag and calls exactly
    /// one of the two callbacks.
    /// </summary>
    public void  CopyStudentFiles(CopyFilesRequest request, Action failedCopy, Action successCopy)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            if (!internetConnect)
            {
                Debug.LogError($"Not copy student files. Not internet connection. StudentId: {request.student}");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection") , null, 3f, true);
                failedCopy();
                return;
            }

            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPool(
                new Statistics.ApiCall<BaseResponse>(COPY_STUDENT_FILE, Statistics.HttpMethod.PUT, JsonUtility.ToJson(request),
                    response =>
                    {
                        LoadingProgress.isOn = false;
                        successCopy();
                    },
                    (resp, status) =>
                    {
                        LoadingProgress.isOn = false;
                        failedCopy();
                    })
            );
        }, null);
    }
    #endregion

    /// <summary>
    /// Both events start with an empty handler, so Invoke is never called on null. The arguments
    /// are the id, whether it succeeded, and how many items remain.
    /// </summary>
    public event Action<string, bool, int> CustomImageDownloaded = delegate { };
    public event Action<string, bool, int> LessonImageDownloaded = delegate { };

    #region Repository interface

    /// <summary>
    /// Null or empty queues both count as done, so before FillWaitingForUpdate the picture part
    /// reports true.
    /// </summary>
    public bool IsRepositoryUpdated()
    {
        bool isPictureUpdates = WaitingForUpdate == null || WaitingForUpdate.Count == 0;
        bool isCustomPictureUpdates = WaitingForUpdateCustomFiles == null || WaitingForUpdateCustomFiles.Count == 0;
        
        return isPictureUpdates && isCustomPictureUpdates;
    }
    #endregion

    /// <summary>
    /// Shape of the DownLoad response body: an "items" array of id/URL pairs.
    /// </summary>
    public class UrlItems
    {
        public List<Pair> items;
    }

    /// <summary>
    /// Value type, so copies share the usingObjects list but each has its own sprite field. The
    /// sprite is named after the id, and IsUsedNow relies on that name.
    /// </summary>
    public struct PictureCacheObject: ICacheObject<MaskableGraphic>
    {
        private readonly string id;
        private readonly List<MaskableGraphic> usingObjects;
        private readonly bool pictureFromResources;

        public Sprite sprite;

        public string Id => id;
        public List<MaskableGraphic> UsingObjects => usingObjects;
        public bool PictureFromResources => pictureFromResources;

        /// <summary>
        /// Prunes the shared list before answering. Destroyed graphics, and Image or SVGImage
        /// graphics whose sprite is gone or has another name, are removed. Graphics of other types
        /// are kept. Removal goes from the highest index down, so earlier indexes stay valid. The
        /// entry is in use while any graphic remains.
        /// </summary>
        public bool IsUsedNow
        {
            get
            {
                List<int> indexes = new List<int>();

                for (var i = 0; i < usingObjects.Count; i++)
                {
                    if (usingObjects[i] == null)
                    {
                        indexes.Add(i);
                        continue;
                    }

                    if (usingObjects[i] is Image usingImage)
                    {
                        if (usingImage.sprite == null || usingImage.sprite.name != sprite.name)
                        {
                            indexes.Add(i);
                        }
                    }
                    else if (usingObjects[i] is SVGImage svgImage)
                    {
                        if (svgImage.sprite == null || svgImage.sprite.name != sprite.name)
                        {
                            indexes.Add(i);
                        }
                    }
                }

                indexes.Reverse();
                foreach (int index in indexes)
                {
                    usingObjects.RemoveAt(index);
                }

                return usingObjects.Count > 0;
            }
        }
        
        /// <summary>
        /// Null graphics are ignored, and duplicates are detected by instance id, so one graphic is
        /// listed once.
        /// </summary>
        public void AddUsingObject(MaskableGraphic usingObject)
        {
            if (usingObject == null)
            {
                return;
            }

            if (usingObjects.All(obj => obj.GetInstanceID() != usingObject.GetInstanceID()))
            {
                usingObjects.Add(usingObject);
            }
        }

        public void NullifySprite()
        {
            sprite = null;
        }

        /// <summary>
        /// The sprite name is what IsUsedNow compares to decide whether a graphic still shows this
        /// picture.
        /// </summary>
        private void SetSpriteName()
        {
            if (sprite != null)
            {
                sprite.name = id;
            }
        }

        /// <summary>
        /// Starts the list with the one graphic, even a null one; IsUsedNow prunes nulls later.
        /// </summary>
        private PictureCacheObject(string id, Sprite sprite, bool fromResources, MaskableGraphic image)
        {
            this.id = id;
            this.sprite = sprite;
            this.pictureFromResources = fromResources;
            this.usingObjects = new List<MaskableGraphic> {image};
            SetSpriteName();
        }

        /// <summary>
        /// Copies the given list, so the new entry does not share it with the entry it replaces.
        /// </summary>
        public PictureCacheObject(string id, Sprite sprite, bool fromResources, List<MaskableGraphic> images)
        {
            this.id = id;
            this.sprite = sprite;
            this.pictureFromResources = fromResources;
            this.usingObjects = new List<MaskableGraphic>(images);
            SetSpriteName();
        }
        
        /// <summary>
        /// Marks the sprite as loaded from Resources, so DestroySpriteInCache unloads it rather
        /// than destroying it.
        /// </summary>
        public static PictureCacheObject FromResourcesPicture(string id, Sprite sprite, MaskableGraphic image)
        {
            return new PictureCacheObject(id, sprite, true, image);
        }

        /// <summary>
        /// Marks the sprite as created at runtime, so its texture is destroyed when the entry is
        /// released.
        /// </summary>
        public static PictureCacheObject FromHddPicture(string id, Sprite sprite, MaskableGraphic image)
        {
            return new PictureCacheObject(id, sprite, false, image);
        }
    }
}
