using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Naurasha;

/// <summary>
/// The user's settings, saved by SettingsController (the first item of its file) and synced with
/// the server: language, sound, window mode, licence agreement, custom texts and tasks, per-lab
/// progress and the last server sync time.
/// </summary>
[Serializable]
public class GameSettings
{
    /// <summary>
    /// The language new settings start with; SettingsController sets it before loading.
    /// </summary>
    public static Language InitialLanguage { get; private set; } = Language.Russian;

    public Language _language;
    public List<CustomExpressionData> customTexts = new List<CustomExpressionData>();
    public List<CustomTaskData> customTasks = new List<CustomTaskData>();
    public List<string> scippedTasks = new List<string>();
    public List<Pair> usersSpeech = new List<Pair>();
    public List<SensorInfo> sensorsInfo = new List<SensorInfo>();
    public List<LabSettings> labsSettings = new List<LabSettings>();
    public MarkupObject customMarkup;
    public FolderNodeSnapshot customFoldersRoot;
    public Versions.Version appVersion;
    public Sync sync = Sync.Independent;
    public float syncDelay = 5f;
    /// <summary>
    /// Server time of the last sync plus one; 0 while this device never synced.
    /// </summary>
    public long serverTime;
    public bool licenseAgreementAccepted;
    public bool feedbackSent;
    public bool windowMode;
    public bool firstRun = true;
    public string scene = "";
    public bool showSubtitles = true;
    public float volume = 1f;
    public float musicVolume = 1f;
    public bool rateUsShowed;

    [Serializable]
    public class LabSettings
    {
        public string _id;
        public bool wasVideoWathced;
        public int repeatCount;
        public int currentLesson;
        public List<string> checkedTypes = new List<string>();
    }

    public static void ChangeInitalLanguage(Language language)
    {
        InitialLanguage = language;
    }

    public static GameSettings GetEmpty()
    {
        return new GameSettings
        {
            _language = InitialLanguage,
            appVersion = Statistics.statistics != null ? Statistics.statistics.AppVersion : null
        };
    }

    public void ChangeLanguage(Language language)
    {
        _language = language;
    }

    /// <summary>
    /// The settings of one lab (by sensor name), added on first use.
    /// </summary>
    public LabSettings GetLabSettings(string lab)
    {
        var settings = labsSettings.Find(labSettings => labSettings._id == lab);
        if (settings == null)
        {
            settings = new LabSettings { _id = lab };
            labsSettings.Add(settings);
        }

        return settings;
    }

    public IEnumerable<CustomTaskData> GetCustomTasksForLocation(string location)
    {
        return customTasks.Where(task => task.location == location);
    }

    public MarkupObject GetCustomMarkup()
    {
        if (customMarkup == null)
        {
            customMarkup = MarkupObject.GetDefault();
        }

        return customMarkup;
    }

    /// <summary>
    /// The custom text with this id, or null.
    /// </summary>
    public CustomExpressionData GetMyTextData(string id)
    {
        return customTexts.Find(text => text._id == id);
    }

    /// <summary>
    /// One more than the highest number ending the ids of the custom texts of this type, so a new
    /// id never repeats an old one ("custom_label_4" gives 5; none gives 1).
    /// </summary>
    public int GetTextIndex(Enum type)
    {
        int max = 0;
        foreach (var text in customTexts.Where(text => text.type == type.ToString() && text._id != null))
        {
            if (int.TryParse(text._id.Substring(text._id.LastIndexOf('_') + 1), out int index) && index > max)
            {
                max = index;
            }
        }

        return max + 1;
    }
}
