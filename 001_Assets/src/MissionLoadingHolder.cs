/*
 * Tracks, for each mission, how many custom speeches its custom tasks are waiting for and how many
 * have arrived. Counters are rebuilt on the first check or on the sound loader's loading-started
 * event. Each finished speech download increments them. Listeners hear of a full check through
 * MissionsChecked and of each increment through CountersUpdated. Init performs the first check and
 * subscribes to the loader. ResetCounters drops the counters so the next check rebuilds them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

public static class MissionLoadingHolder {
    private static List<CustomTaskData> customTasks;

    public static Dictionary<MissionBox.Mission, (int toDownload, int downloaded)> DownloadCounters
    {
        get;
        private set;
    }

    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check.
    /// </summary>
    public static event Action MissionsChecked = () => { };
    public static event Action<MissionBox.Mission, int, int> CountersUpdated = (a, b, c) => { };


    public static void Init()
    {
        CheckMissionsToBlock(false);

        Subscribe();
    }

    private static void Subscribe()
    {
        // Removing before adding keeps repeated Init calls from attaching each handler twice.
        SoundResourceLoader.Instance.CustomSpeechDownloaded -= SpeechDownloaded;
        SoundResourceLoader.Instance.CustomSpeechesLoadingStarted -= CheckMissionsToBlock;

        SoundResourceLoader.Instance.CustomSpeechDownloaded += SpeechDownloaded;
        SoundResourceLoader.Instance.CustomSpeechesLoadingStarted += CheckMissionsToBlock;
    }

    private static void FillCustomTasks() {
        customTasks = SettingsController.Instance.GetCustomTasks();
    }

    /// <summary>
    /// Zeroes each existing entry instead of replacing the dictionary. Keys are copied to an array
    /// first so the loop does not enumerate the dictionary it writes to.
    /// </summary>
    private static void ClearDownloadCounters()
    {
        if (DownloadCounters == null)
        {
            InitDownloadCounters();
            return;
        }

        foreach (MissionBox.Mission mission in DownloadCounters.Keys.ToArray())
        {
            DownloadCounters[mission] = (0, 0);
        }
    }

    private static void InitDownloadCounters()
    {
        DownloadCounters = new Dictionary<MissionBox.Mission, (int, int)>();
        foreach (MissionBox.Mission mission in Enum.GetValues(typeof(MissionBox.Mission)).Cast<MissionBox.Mission>())
        {
            DownloadCounters.Add(mission, (0, 0));
        }
    }

    private static void CheckMissionsToBlock(bool byEvent)
    {
        if (SoundResourceLoader.Instance.WaitingForUpdateCustomSpeeches.Count < 1)
        {
            return;
        }

        if (byEvent || DownloadCounters == null)
        {
            ClearDownloadCounters();
            FillCustomTasks();
            foreach (var waitingForUpdateSpeech in SoundResourceLoader.Instance.WaitingForUpdateCustomSpeeches)
            {
                SetCounters(customTasks.Where(task => task.taskData.speeches.Any(speech => speech.Equals(PictureRepository.RemoveExtension(waitingForUpdateSpeech.Key.id)))).ToList());
            }
        }
        MissionsChecked();
    }

    /// <summary>
    /// Matches the finished speech name, extension removed, against the task list captured at the
    /// last rebuild. The success flag is not read.
    /// </summary>
    private static void SpeechDownloaded(string speech, bool success)
    {
        AfterDownload(customTasks.Where(task => task.taskData.speeches.Any(spch => spch.Equals(PictureRepository.RemoveExtension(speech)))).ToList());
    }

    /// <summary>
    /// Each matching task adds one to downloaded for its mission and raises CountersUpdated with
    /// the new pair; (3, 1) becomes (3, 2).
    /// </summary>
    private static void AfterDownload(List<CustomTaskData> tasksToUnBlock)
    {
        foreach (CustomTaskData customTask in tasksToUnBlock)
        {
            MissionBox.Mission mission = MissionBox.TaskLocationToMission(customTask.location);
            (int toDownload, int downloaded) = DownloadCounters[mission];
            DownloadCounters[mission] = (toDownload, downloaded + 1);

            CountersUpdated(mission, toDownload, downloaded+1);
        }
    }

    private static void SetCounters(List<CustomTaskData> tasksToBlock)
    {
        foreach (CustomTaskData customTask in tasksToBlock)
        {
            MissionBox.Mission mission = MissionBox.TaskLocationToMission(customTask.location);
            (int toDownload, int downloaded) = DownloadCounters[mission];
            DownloadCounters[mission] = (toDownload + 1, downloaded);
        }
    }

    /// <summary>
    /// With the counters null, loaders skip their state check, and the next check rebuilds the
    /// counters even when it was not triggered by an event.
    /// </summary>
    public static void ResetCounters()
    {
        DownloadCounters = null;
    }
}
