/*
 * Runs in the startup scene. It quits if another copy of the program is already running, sets
 * frame rate, sleep and resolution, and writes errors to a log file. Start subscribes
 * OnInitialized to AuthModuleInitialized, and that handler asks SceneLoadController to load the
 * next scene. It passes a gate that runs the conditions from GetConditionsList in order and
 * reports the first failing one's message. outOfAccount, set through SetOutOfPreloader, lets this
 * scene load again without the duplicate-start check quitting.
 */
using UnityEngine;
using System.Threading;
using System;
using System.IO;
using System.Collections.Generic;
using Authorization;
using UnityEngine.SceneManagement;
using System.Globalization;

public class PreloaderContent : MonoBehaviour
{
    public string NextScene => _nextScene;
    public string NameAndroidNotPermissionWindow => androidNotPermissionWindow.name;
    [SerializeField] private string _nextScene;

    /// <summary>
    /// Static, so it keeps its value across scene loads.
    /// </summary>
    public static bool outOfAccount { get; private set; }
    private const string MUTEX_NAME = "GlobalMutexTaldania";

    public const string logDir = "/Taldania";
    public const string logName = "/Log.txt";

    [SerializeField] GameObject androidNotPermissionWindow;
    /// <summary>
    /// The static reference keeps the mutex handle open for the process. While it is open, later
    /// Awakes in this same process also find the mutex already existing.
    /// </summary>
    private static Mutex InstanceCheckMutex;
    public const string FIRST_SCENE_LOADING = "interface_label_403";

    private bool IsProgramAlreadyStarted()
    {
        bool doesNotExist;
        // doesNotExist comes back false when a mutex with this name already exists, whether from
        // another process or from an earlier Awake here.
        InstanceCheckMutex = new Mutex(true, MUTEX_NAME, out doesNotExist);
        return !doesNotExist;
    }
    void Awake()
    {
        SettingsController.DestroyObjectInOnDestroyList();
        if (IsProgramAlreadyStarted())
        {
            // Re-entering this scene in the same process also reports a started program, so
            // quitting is skipped when outOfAccount is set.
            if (!outOfAccount)
            {
                Debug.LogError("Повторный запуск");
                Statistics.Quit();

            }
        }
        Application.targetFrameRate = 30;
        Input.multiTouchEnabled = false;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 1;

        Resolution maxResolution = Screen.currentResolution;

        // Takes any entry wider or taller than the best so far, so the result depends on list
        // order. From 1920x1080, a list of 2560x1080 then 1920x1440 picks 2560x1080 first and then
        // 1920x1440, because 1440 > 1080.
        foreach (Resolution x in Screen.resolutions)
        {
            if (x.width > maxResolution.width || x.height > maxResolution.height)
            {
                maxResolution = x;
            }
        }
        // Calls SetResolution only when a different size was found or the window isn't fullscreen,
        // and the call always requests fullscreen.
        if (maxResolution.width != Screen.currentResolution.width || maxResolution.height != Screen.currentResolution.height || !Screen.fullScreen)
        {
            Screen.SetResolution(maxResolution.width, maxResolution.height, true);
        }
    }

    public static void SetOutOfPreloader(bool outOfAccount)
    {
        PreloaderContent.outOfAccount = outOfAccount;
    }


    void OnEnable()
    {
        Application.logMessageReceived += OnLogMessageReceived;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= OnLogMessageReceived;
    }

    void OnLogMessageReceived(string condition, string trace, LogType type)
    {
        // Built before the type filter, with the timestamp formatted in invariant culture.
        string logText = "\n" + DateTime.Now.ToString(CultureInfo.InvariantCulture) + " - " + type.ToString() + " > " + condition + "\n" + trace;
        try
        {
            // Only errors, asserts and exceptions get past here. Each goes both to the event
            // processor and to the file.
            if (type == LogType.Warning) return;
            if (type == LogType.Log) return;
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Log, SceneManager.GetActiveScene().name, new LogDetails(condition, trace, type));
            // The folder is logDir under the persistent data path and is created on first use.
            // Each entry is appended to logName inside it.
            string path = Application.persistentDataPath + logDir;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            File.AppendAllText(path + logName, logText);
        }
        catch (Exception e)
        {
            // This is logged as a warning, which this handler skips.
            Debug.LogWarning(e?.Message);
        }
    }

    void Start()
    {
        EventProcessor.Instance.InitializeGame();
        // Scene loading waits for this event; it is subscribed after InitializeGame.
        AuthorizationController.Instance.AuthModuleInitialized += OnInitialized;
    }

    private void OnInitialized()
    {
        List<Func<(bool,string)>> conditionsList = GetConditionsList();
        // The gate returns false with the failing condition's message. It returns true with an
        // empty message when all conditions pass, including when the list is empty.
        SceneLoadController.Instance.LoadScene(_nextScene, delegate (out string msg)
        {
            msg = string.Empty;
            foreach (Func<(bool, string)> condition in conditionsList)
            {
                var result = condition();
                if (!result.Item1)
                {
                    msg = result.Item2;
                    return false;
                }
            }
            return true;
        });
        ScreenShot.DeleteScreenShots();
    }

    private List<Func<(bool, string)>> GetConditionsList()
    {
        List<Func<(bool, string)>> conditionsList = new List<Func<(bool, string)>>();
        // Unauthorized users get an empty list, so the gate passes at once. Authorized users must
        // have up-to-date content.
        if (AuthorizationController.Instance.IsAuthorized)
            conditionsList.Add(GetContentUpdatedCondition());
        return conditionsList;
    }

    private Func<(bool, string)> GetUpdatedDictionaryCondition()
    {
        return () =>
        {
            var updatedDictionary = SoundResourceLoader.Instance.IsUpdatedDictionary;
            // The localized message is looked up only when the check fails.
            var msg = updatedDictionary ? string.Empty : LanguageControl.languagecontrol.GetbyIndex("interface_label_1");
            return (updatedDictionary, msg);
        };
    }

    private Func<(bool, string)> GetContentUpdatedCondition()
    {
        return () =>
        {
            var updatedDictionary = ContentVersionController.Instance.IsUpdated;
            var msg = updatedDictionary ? string.Empty : LanguageControl.languagecontrol.GetbyIndex("interface_label_2");
            return (updatedDictionary, msg);
        };
    }

    /// <summary>
    /// Replaces the serialized target scene. It must run before OnInitialized to affect the load
    /// started there.
    /// </summary>
    public void SetNextScene(string nextScene)
    {
        _nextScene = nextScene;
    }
}
