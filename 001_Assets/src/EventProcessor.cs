/*
 * Keeps the user events of one session in memory, writes them as JSON files in per-day folders
 * under persistent storage, and uploads those files through S3StatWriter. Awake fixes the folder
 * paths and creates today's folder. Start subscribes to TimeChecker.UpdatedTime; once the internet
 * is reachable and the clock is confirmed, every stored session file is sent in the background
 * with a callback that deletes the local copy. AddEvent keeps the first accepted event as the root
 * record and appends later ones to it. ExitGame closes the record and calls Save, which serializes
 * it, uploads it when the time is confirmed, writes it to disk and clears the record.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.Scripts.Quests;
using Ionic.Zip;
using Authorization;

public class EventProcessor : Persistable
{
    /// <summary>
    /// Awake sets this to the first instance. A later instance replaces it only when
    /// PreloaderContent.outOfAccount is true; otherwise the later one destroys its own game object.
    /// </summary>
    public static EventProcessor Instance
    {
        private set;
        get;
    }
    private string path;

    /// <summary>
    /// Root event of the current session. It is null before the first non-Out event and again after
    /// Save, and every later event is appended to it.
    /// </summary>
    private EventRecord record;
    private string url;
    private string externalPath;
    private string externalroot;
    /// <summary>
    /// Same folder as externalPath but without the trailing slash; Load creates it.
    /// </summary>
    private string todayDir;
    /// <summary>
    /// Time-of-day name in the HH_mm_ss format, chosen in Save. Path joins it to externalPath, so
    /// it must be set before the file is written.
    /// </summary>
    private String recordname;

    #region CONST
    private const string EVENT_DIR_WIN = "\\events\\";
    private const String EVENT_DIR_LIN = "/events/";
    private const string SLASH_LIN = "/";
    private const String SLASH_WIN = "\\";

    public const String UPDATES_BACKET = "drasavo-stat";
    public const String BUILDS_URL = "https://s3.eu-central-1.amazonaws.com/" + UPDATES_BACKET + "/";

    /// <summary>
    /// Формат отображения дат и времени в именах файлов,
    /// использующихся для хранения событий на HDD и сохранения их на сервере - 'yyyy-MM-dd'.
    /// Примеры: '2018-07-12', '2018-12-04'
    /// </summary>
    public const String CULTURE_TIME = "yyyy-MM-dd";

    /// <summary>
    /// Вemp директория в которой хранятся логи легаси приложений
    /// </summary>
    public const String DIR_NAME = "events";

    /// <summary>
    /// Target of the In/Out pair that brackets the whole game, as opposed to the per-scene targets.
    /// </summary>
    public const String GAME_ROOT_ID = "game";
    #endregion

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
        if (!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;



        // These paths are fixed from CurrentDate once, in Awake, so a session that runs past
        // midnight still saves into the folder of the day it started. For example, a date of
        // 2018-07-12 gives persistentDataPath + "/events/2018-07-12/".
        externalPath = Application.persistentDataPath + EVENT_DIR_LIN + CurrentDate + SLASH_LIN;

        externalroot = Application.persistentDataPath + EVENT_DIR_LIN;
        todayDir = Application.persistentDataPath + EVENT_DIR_LIN + CurrentDate;

        // Load only creates todayDir, so that File.WriteAllText in Save has an existing folder to
        // write into.
        Load();
    }

    void Start()
    {
        LinkSend();
    }

    /// <summary>
    /// Runs on each UpdatedTime notification. It starts the upload and unsubscribes only when the
    /// internet check passes and the clock is confirmed, so the upload is started at most once per
    /// subscription.
    /// </summary>
    private async void cuq()
    {
        var intChecker = await InternetChecker.CheckInternet();

        if (intChecker && TimeChecker.CurrentTimeCorrect)
        {
            SafeTaskRunner.Run(ShadowSend);
            TimeChecker.UpdatedTime -= cuq;
        }
    }
    private void LinkSend()
    {
        TimeChecker.UpdatedTime += cuq;
    }
    /// <summary>
    /// Visits every day folder under externalroot and sends each file in it. The folder name is
    /// used as the session date and the file name without its extension as the session name. Folder
    /// names must parse with CULTURE_TIME, because SendSession parses them.
    /// </summary>
    private void ShadowSend()
    {
        DirectoryInfo dir = new DirectoryInfo(externalroot);

        DirectoryInfo[] dirs = dir.GetDirectories();

        foreach (DirectoryInfo day in dirs)
        {
            FileInfo[] files = day.GetFiles();
            foreach (FileInfo session in files)
            {
                // запись данных в выбранном файле в перменную
                string sessionText = File.ReadAllText(session.FullName);
                string sessionName = System.IO.Path.GetFileNameWithoutExtension(session.FullName);
                string sessionDate = day.Name;
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(sessionText));

                SendSession(sessionName, sessionDate, stream);
            }
        }
    }

    /// <summary>
    /// Builds the remote key as hardwareId/product/date/name. A date earlier than the server's last
    /// known date is replaced by CurrentDate. For example, with a server date of 2018-07-12, a
    /// 2018-07-10 folder is uploaded under 2018-07-12, while a 2018-07-12 folder keeps its own
    /// date. The local path is rebuilt from the original date and name, so the callback can find
    /// the file.
    /// </summary>
    private void SendSession(String sessionName, String sessionDate, Stream stream)
    {
        string path = AuthorizationController.HardwareId + SLASH_LIN + Product + SLASH_LIN + ((DateTime.ParseExact(sessionDate, CULTURE_TIME, CultureInfo.InvariantCulture).Date >= TimeChecker.LastTimeFromServer.Date)
            ? sessionDate
            : CurrentDate) + SLASH_LIN + sessionName;
        String sessionRecordPath = externalroot + SLASH_LIN + sessionDate + SLASH_LIN + sessionName + JSON_EXTENSION;

        S3StatWriter.WriteSession(
            path,
            stream,
            () => RemoveSessionRecordAfterSend(sessionRecordPath));
    }

    /// <summary>
    /// Deleting only when the file exists makes the callback a no-op for a file that is already
    /// gone.
    /// </summary>
    private void RemoveSessionRecordAfterSend(String path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    public String Product
    {
        get
        {
            return AuthorizationController.Instance.GetLoggedProductOrDefault();
        }
    }

    public override void Load()
    {
        Directory.CreateDirectory(todayDir);
    }

    public void AddEvent(UserEventType.EventType type)
    {
        AddEvent(new EventRecord(type, null, null));
    }

    public void AddEvent(UserEventType.EventType type, String location)
    {
        AddEvent(new EventRecord(type, location, null));
    }

    public void AddEvent(UserEventType.EventType type, String location, SimpleEventDetails details)
    {
        AddEvent(new EventRecord(type, location, details));
    }

    /// <summary>
    /// A first event of type Out is dropped; any other first event becomes the root. An Out whose
    /// target matches the root In target (case-insensitive, current culture) turns the root into
    /// Used instead of being stored. Only the root is checked this way. Every other event is
    /// appended. Example: In "game" followed by Out "game" leaves a single Used record.
    /// </summary>
    protected void AddEvent(EventRecord eventRecord)
    {
        if (record == null)
        {
            if (eventRecord.Type == UserEventType.EventType.Out)
            {
                return;
            }

            record = eventRecord;
            return;
        }

        if (eventRecord.Type == UserEventType.EventType.Out)
        {
            if (record.Type == UserEventType.EventType.In)
            {
                if (string.Equals(eventRecord.Target, record.Target, StringComparison.CurrentCultureIgnoreCase))
                {
                    record.Type = UserEventType.EventType.Used;
                    return;
                }
            }
        }

        CloudLog(eventRecord.TypeString + "_" + eventRecord.Target);

        record.Add(eventRecord);
    }

    /// <summary>
    /// Данный метод необходимо вызывать при инициализации игры
    /// </summary>
    public void InitializeGame()
    {
        // The flag is cleared right after logging, so FirstGameRun is recorded only while the
        // stored setting says first run.
        if (PlayerSettings.GetIsFirstRun())
        {
            AddEvent(UserEventType.EventType.FirstGameRun);
            PlayerSettings.SetIsFirstRun(false);
        }

        // When no record exists and this is not a first run, In "game" is added first and becomes
        // the root, which a later Out "game" can fold into Used.
        AddEvent(UserEventType.EventType.In, GAME_ROOT_ID);
        AddEvent(UserEventType.EventType.In, SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Данный метод необходимо вызывать при выходе из игры
    /// </summary>
    public void ExitGame()
    {
        // The end time is stamped on the root before the Out events are appended to it or folded
        // into it.
        if (record != null)
            record.SetEndTime();

        // Out events run in the reverse order of InitializeGame: the scene first, then the game.
        AddEvent(UserEventType.EventType.Out, SceneManager.GetActiveScene().name);
        AddEvent(UserEventType.EventType.Out, GAME_ROOT_ID);

        Save();
    }

    private void OnApplicationQuit()
    {
        ExitGame();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
    }
    /// <summary>
    /// True ends the session through ExitGameMobile; false starts one through InitializeGameMobile.
    /// </summary>
    private void OnShowOrHideGame(bool pauseStatus)
    {
        if (pauseStatus)
        {
            ExitGameMobile();
        }
        else
        {
            InitializeGameMobile();
        }
    }

    /// <summary>
    /// Opens a session only when there is no root or the record holds no In "game" event, so
    /// resuming does not add a second game entry.
    /// </summary>
    public void InitializeGameMobile()
    {
        EventRecord db;

        if
        (
            record == null || !record.TryFindEvent(UserEventType.EventType.In, GAME_ROOT_ID, out db)
        )
        {
            EnterGameMobile();
        }
    }

    private void EnterGameMobile()
    {
        InitializeGame();
    }

    public void ExitGameMobile()
    {
        EventRecord db;

        if (record == null || !record.TryFindEvent(UserEventType.EventType.In, GAME_ROOT_ID, out db))//НЕ находит событие входа в игру
        {
            ExitGame();
        }
        else
        {
            ExitGame();
        }
    }

    private void CloudLog(String ev)
    {
    }

    /// <summary>
    /// Quest.AbandonAll runs before serialization. A null or empty JSON stops the save with no file
    /// and no upload. When the time is confirmed the file name comes from the server clock and the
    /// session is uploaded at once; otherwise UTC now is used and the file waits for ShadowSend.
    /// Setting record to null afterwards makes the next event start a new session.
    /// </summary>
    public override void Save()
    {
        Assets.Scripts.Quests.Quest.AbandonAll();

        SetJson();

        if (Json == null || Json == "")
        {
            return;
        }

        MemoryStream jsonStream = new MemoryStream(Encoding.UTF8.GetBytes(Json));


        if (TimeChecker.CurrentTimeCorrect)
        {
            recordname = TimeChecker.LastTimeFromServerWithTicks.ToString("HH_mm_ss");

            SendSession(recordname, CurrentDate, jsonStream);
        }
        else
        {
            recordname = DateTime.UtcNow.ToString("HH_mm_ss");
        }

        File.WriteAllText(Path, Json);
        record = null;

    }

    /// <summary>
    /// Returns the server time when it is confirmed, otherwise the local clock, formatted as
    /// yyyy-MM-dd.
    /// </summary>
    public string CurrentDate
    {
        get
        {
            if (!TimeChecker.CurrentTimeCorrect)
            {
                return DateTime.Now.ToString(CULTURE_TIME);
            }
            else
            {
                return TimeChecker.LastTimeFromServerWithTicks.ToString(CULTURE_TIME);
            }

        }
    }

    public override string Path
    {
        get
        {
            return externalPath + recordname + JSON_EXTENSION;
        }
    }

    public override TextAsset TextAsset
    {
        get
        {
            return null;
        }
    }

    public override void SetJson()
    {
        Json = JsonUtility.ToJson(record);
    }

    public override MongoDbData PersistentData
    {
        get
        {
            return record;
        }
    }

    public override string Url
    {
        get
        {
            return url;
        }
    }
}
