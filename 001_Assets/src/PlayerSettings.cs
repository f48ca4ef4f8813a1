/*
 * Static facade over the GameSettings object held by the SettingsController singleton: each getter
 * reads one field of SettingsController.GameSettings and each setter writes one. Per-lab values
 * such as video flags, repeat counts, lesson ids and checked task types are stored under a lab
 * key, either a fixed string or a SensorType name, and fetched through GetLabSettings. Some
 * setters call SettingsController.Instance.SaveObject right away, while others change memory only
 * and leave the value for a later save. Every call needs a SettingsController to have run Awake,
 * since GameSettings is null before that and any member access on it would throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Naurasha;

public class PlayerSettings
{
    public static bool GetIsFirstRun() { return SettingsController.GameSettings.firstRun; }

    public static void SetIsFirstRun(bool val)
    {
        SettingsController.GameSettings.firstRun = val;
        SettingsController.Instance.SaveObject();
    }

    public static string GetCurrentScene() { return SettingsController.GameSettings.scene; }

    /// <summary>
    /// No SaveObject call here: the scene name stays in memory until another setter or the
    /// controller saves the settings.
    /// </summary>
    public static void SetCurrentScene(string scene) { SettingsController.GameSettings.scene = scene; }

    public static bool GetSubtitlesState() { return SettingsController.GameSettings.showSubtitles; }

    public static void SetSubtitlesState(bool state)
    {
        SettingsController.GameSettings.showSubtitles = state;
        SettingsController.Instance.SaveObject();
    }

    public static bool GetWindowModeState() { return SettingsController.GameSettings.windowMode; }

    public static void SetWindowModeState(bool state)
    {
        SettingsController.GameSettings.windowMode = state;
        SettingsController.Instance.SaveObject();
    }

    public static float GetVolume() { return SettingsController.GameSettings.volume; }

    /// <summary>
    /// Passing withSave as false leaves the new volume in memory only, until some later save writes
    /// it.
    /// </summary>
    public static void SetVolume(float val, bool withSave = true)
    {
        SettingsController.GameSettings.volume = val;
        if (withSave)
            SettingsController.Instance.SaveObject();
    }

    public static void SetMusicVolume(float val, bool withSave = true)
    {
        SettingsController.GameSettings.musicVolume = val;
        if (withSave)
            SettingsController.Instance.SaveObject();
    }

    public static float GetMusicVolume() { return SettingsController.GameSettings.musicVolume; }

    /// <summary>
    /// Each video flag pair uses a fixed lab key string passed verbatim to GetLabSettings, whereas
    /// the methods from GetRepeatCount on build the key with sensorType.ToString().
    /// </summary>
    public static bool wasTemperatureVideoPlayed()
    {
        return SettingsController.GameSettings.GetLabSettings("Temperature").wasVideoWathced;
    }

    public static void SetTemperatureVideoPlayed(bool state)
    {
        SettingsController.GameSettings.GetLabSettings("Temperature").wasVideoWathced = state;
        SettingsController.Instance.SaveObject();
    }

    public static bool wasLightVideoPlayed() { return SettingsController.GameSettings.GetLabSettings("Light").wasVideoWathced; }

    public static void SetLightVideoPlayed(bool state)
    {
        SettingsController.GameSettings.GetLabSettings("Light").wasVideoWathced = state;
        SettingsController.Instance.SaveObject();
    }

    public static bool wasSoundVideoPlayed() { return SettingsController.GameSettings.GetLabSettings("Sound").wasVideoWathced; }

    public static void SetSoundVideoPlayed(bool state)
    {
        SettingsController.GameSettings.GetLabSettings("Sound").wasVideoWathced = state;
        SettingsController.Instance.SaveObject();
    }

    public static bool wasElectricVideoPlayed()
    {
        return SettingsController.GameSettings.GetLabSettings("Electricity").wasVideoWathced;
    }

    public static void SetElectricVideoPlayed(bool state)
    {
        SettingsController.GameSettings.GetLabSettings("Electricity").wasVideoWathced = state;
        SettingsController.Instance.SaveObject();
    }

    /// <summary>
    /// Skipped tasks are kept as a collection of task names, checked here with Contains.
    /// </summary>
    public static bool GetIsTaskSkip(string taskName) { return SettingsController.GameSettings.scippedTasks.Contains(taskName); }

    /// <summary>
    /// Setting true checks for the name first, so setting it twice leaves one entry; setting false
    /// removes the name. Nothing is saved here.
    /// </summary>
    public static void SetIsTaskSkip(string taskName, bool state)
    {
        if (state)
        {
            if (!SettingsController.GameSettings.scippedTasks.Contains(taskName))
                SettingsController.GameSettings.scippedTasks.Add(taskName);
        }
        else
        {
            SettingsController.GameSettings.scippedTasks.Remove(taskName);
        }
    }

    /// <summary>
    /// Repeat count and current lesson are read and written on the lab settings keyed by the enum
    /// member's name; their setters do not save.
    /// </summary>
    public static int GetRepeatCount(SensorType sensorType)
    {
        return SettingsController.GameSettings.GetLabSettings(sensorType.ToString()).repeatCount;
    }

    public static void SetRepeatCount(SensorType sensorType, int val)
    {
        SettingsController.GameSettings.GetLabSettings(sensorType.ToString()).repeatCount = val;
    }

    public static int GetCurrentLessonId(SensorType sensorType)
    {
        return SettingsController.GameSettings.GetLabSettings(sensorType.ToString()).currentLesson;
    }

    public static void SetCurrentLessonId(SensorType sensorType, int val)
    {
        SettingsController.GameSettings.GetLabSettings(sensorType.ToString()).currentLesson = val;
    }

    /// <summary>
    /// Task types are stored as their enum names in the lab's checkedTypes list.
    /// </summary>
    public static bool GetIsTaskTypeCheck(SensorType sensorType, Assets.Scripts.Naurasha.Task.Type type)
    {
        return SettingsController.GameSettings.GetLabSettings(sensorType.ToString()).checkedTypes.Contains(type.ToString());
    }

    /// <summary>
    /// Same add-once, remove-otherwise pattern as SetIsTaskSkip; GetLabSettings is looked up again
    /// for each step on the same key, and no save follows.
    /// </summary>
    public static void SetIsTaskTypeCheck(SensorType sensorType, Assets.Scripts.Naurasha.Task.Type type, bool state)
    {
        if (state)
        {
            if (!SettingsController.GameSettings.GetLabSettings(sensorType.ToString()).checkedTypes.Contains(type.ToString()))
                SettingsController.GameSettings.GetLabSettings(sensorType.ToString()).checkedTypes.Add(type.ToString());
        }
        else
        {
            SettingsController.GameSettings.GetLabSettings(sensorType.ToString()).checkedTypes.Remove(type.ToString());
        }
    }

    public static void SetLicenseAgreementAccepted(bool state)
    {
        SettingsController.GameSettings.licenseAgreementAccepted = state;
        SettingsController.Instance.SaveObject();
    }

    public static bool GetLicenseAgreementAccepted() { return SettingsController.GameSettings.licenseAgreementAccepted; }

    /// <summary>
    /// Clamps to a minimum of 5: a request of 3 stores 5, while 12 stores 12. No save follows.
    /// </summary>
    public static void SetSyncDelay(float val)
    {
        if (val < 5f)
            SettingsController.GameSettings.syncDelay = 5f;
        else
            SettingsController.GameSettings.syncDelay = val;
    }

    public static float GetSyncDelay() { return SettingsController.GameSettings.syncDelay; }

    public static bool GetRateUsShowed() { return SettingsController.GameSettings.rateUsShowed; }

    /// <summary>
    /// One-way flag: nothing in this class clears it, and it is saved at once.
    /// </summary>
    public static void ShowedRateUsWindow()
    {
        SettingsController.GameSettings.rateUsShowed = true;
        SettingsController.Instance.SaveObject();
    }

    /// <summary>
    /// Stores the snapshot reference as given, without saving.
    /// </summary>
    public static void SetCustomFoldersRoot(FolderNodeSnapshot folders)
    {
        SettingsController.GameSettings.customFoldersRoot = folders;
    }

    public static FolderNodeSnapshot GetCustomFoldersRoot()
    {
        return SettingsController.GameSettings.customFoldersRoot;
    }

    public static void AddUserSpeech(Pair userSpeech)
    {
        SettingsController.GameSettings.usersSpeech.Add(userSpeech);
        SettingsController.Instance.SaveObject();
    }

    /// <summary>
    /// Finds the entry through TryGetUserSpeech, so the same substring match applies; it saves only
    /// when a match was found, and returns false without saving otherwise.
    /// </summary>
    public static bool RemoveUserSpeech(string id)
    {
        Pair userSpeech;
        if (!TryGetUserSpeech(id, out userSpeech))
        {
            return false;
        }

        var removed = SettingsController.GameSettings.usersSpeech.Remove(userSpeech);
        SettingsController.Instance.SaveObject();
        return removed;
    }

    public static bool TryGetUserSpeech(string id, out Pair userSpeech)
    {
        userSpeech = null;
        var userSpeeches = GetUsersSpeeches();
        if (userSpeeches.Count == 0)
        {
            return false;
        }

        // Key.Contains(id) is a substring test, so an id of "ab" matches a key "xab1", and the
        // first such entry in list order is returned.
        userSpeech = userSpeeches.FirstOrDefault(speech => speech.Key.Contains(id));
        return userSpeech != null;
    }

    /// <summary>
    /// Returns the Key of every user speech whose Value, lowercased, equals the lowercased type
    /// name; a Value of "ABC" is selected for a type named "Abc". The anonymous-type steps only
    /// carry the pair and its lowercased value along.
    /// </summary>
    public static IEnumerable<string> GetUsersSpeechByType(SoundType type)
    {
        return GetUsersSpeeches()
                .Select(sound => new
                {
                    sound,
                    speechType = sound.Key
                })
                .Select(t => new
                {
                    t,
                    speech = t.sound.Value.ToLower()
                })
                .Where(v => v.speech == type.ToString().ToLower())
                .Select(a => a.t.speechType);
    }

    /// <summary>
    /// Returns the stored list under a read-only type; it is the same list that AddUserSpeech and
    /// RemoveUserSpeech change.
    /// </summary>
    public static IReadOnlyList<Pair> GetUsersSpeeches()
    {
        return SettingsController.GameSettings.usersSpeech;
    }
}
