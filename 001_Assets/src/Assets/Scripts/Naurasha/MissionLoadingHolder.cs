/*
 * Tracks which custom tasks for the current language still lack speech audio on disk, and counts
 * the missing files per mission. CheckMissionsToBlock rebuilds BlockedTasks and DownloadCounters
 * whenever the language's task set changes, then raises MissionsChecked. Each
 * CustomSpeechDownloaded callback from SoundResourceLoader then lowers the matching tasks' counts
 * and raises the mission's downloaded count. It raises CountersUpdated, and raises TaskUnBlocked
 * when a task has nothing left missing. Init must run before downloads arrive so that the handler
 * is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public static class MissionLoadingHolder {
        /// <summary>
        /// Speech names containing this text are never counted as missing, whatever is on disk.
        /// </summary>
        private const string DEFAULT_CUSTOM_SPEECH_PREFIX = "custom_speech";

        private static List<CustomTaskData> customTasks = new List<CustomTaskData>();

        /// <summary>
        /// Maps each task to the number of its distinct speeches not found on disk; an entry is
        /// removed when it reaches zero, so every stored value is positive.
        /// </summary>
        public static Dictionary<CustomTaskData, int> BlockedTasks { get; private set; } = new Dictionary<CustomTaskData, int>();

        /// <summary>
        /// Per mission, the total of missing speeches and how many have arrived since; stays null
        /// until a check finds a changed task set, and is null again after ResetCounters.
        /// </summary>
        public static Dictionary<MissionBox.Mission, (int toDownload, int downloaded)> DownloadCounters { get; private set; }

        public static event Action MissionsChecked = () => { };

        /// <summary>
        ///     Parameters - Mission, To Download, Downloaded
        /// </summary>
        public static event Action<MissionBox.Mission, int, int> CountersUpdated = (a, b, c) => { };

        public static event Action<string> TaskUnBlocked = (a) => { };

        public static void Init() {
            CheckMissionsToBlock();
            Subscribe();
        }

        public static void InitMaster() {
            Init();
            SubscribeToLanguage();
        }

        private static void Subscribe() {
            // Removing before adding keeps repeated Init calls from attaching the handler twice.
            SoundResourceLoader.Instance.CustomSpeechDownloaded -= SpeechDownloaded;
            SoundResourceLoader.Instance.CustomSpeechDownloaded += SpeechDownloaded;
        }

        private static void SubscribeToLanguage() {
            SelectLanguageController.LanguageChanged -= CheckMissionsToBlock;
            SelectLanguageController.LanguageChanged += CheckMissionsToBlock;
        }

        private static bool TryFillCustomTasks() {
            var currentLanguageTasks = GetCustomTasksForCurrentLanguage();
            // Equal counts and an equal intersection size mean the task set is unchanged; for
            // example 3 old, 3 new and 3 shared returns false and the check is skipped. On the
            // first call with no tasks for the language it also returns false, which leaves
            // DownloadCounters null.
            if (customTasks.Count == currentLanguageTasks.Count && customTasks.Count == Enumerable.ToList(Enumerable.Intersect(customTasks, currentLanguageTasks)).Count) {
                return false;
            }

            customTasks = currentLanguageTasks;
            return true;
        }

        private static List<CustomTaskData> GetCustomTasksForCurrentLanguage() => Enumerable.ToList(Enumerable.Where(SettingsController.Instance.GetCustomTasks(), t => t._language.Equals(LanguageControl.languagecontrol.Language)));

        private static void ClearDownloadCounters() {
            if (DownloadCounters == null) {
                InitDownloadCounters();
                return;
            }

            // The keys are copied first because assigning through the indexer while enumerating
            // the live key collection would invalidate the enumerator.
            foreach (var mission in Enumerable.ToArray(DownloadCounters.Keys)) {
                DownloadCounters[mission] = (0, 0);
            }
        }

        private static void InitDownloadCounters() {
            DownloadCounters = new Dictionary<MissionBox.Mission, (int toDownload, int downloaded)>();
            // One entry per Mission value, so later lookups by mission always find a key.
            foreach (MissionBox.Mission mission in Enum.GetValues(typeof(MissionBox.Mission))) {
                DownloadCounters.Add(mission, (0, 0));
            }
        }

        public static void CheckMissionsToBlock() {
            // When the task set is unchanged, nothing is recomputed and MissionsChecked is not
            // raised.
            if (!TryFillCustomTasks()) {
                return;
            }

            ClearDownloadCounters();
            BlockedTasks = new Dictionary<CustomTaskData, int>();

            foreach (var task in customTasks) {
                // Distinct makes a speech listed twice in one task count only once.
                foreach (var speech in Enumerable.Distinct(task.taskData.speeches)) {
                    if (!speech.Contains(DEFAULT_CUSTOM_SPEECH_PREFIX) &&
                        !SoundResourceLoader.Instance.CustomSpeechExistsOnHDD(speech, task._language)) {
                        if (BlockedTasks.ContainsKey(task)) {
                            BlockedTasks[task]++;
                        } else {
                            BlockedTasks.Add(task, 1);
                        }
                    }
                }
            }

            if (BlockedTasks.Count > 0) {
                SetCounters();
            }

            MissionsChecked();
        }

        /// <summary>
        /// The downloaded name is compared with its extension removed; a failed download unblocks
        /// nothing but still passes through AfterDownload with an empty list.
        /// </summary>
        private static void SpeechDownloaded(string speech, bool success, int downloadsInQueue) => AfterDownload(success ? Enumerable.ToList(Enumerable.Where(BlockedTasks.Keys, task => Enumerable.Any(task.taskData.speeches, spch => spch.Equals(PictureRepository.RemoveExtension(speech))))) : new List<CustomTaskData>());

        private static void AfterDownload(List<CustomTaskData> tasksToUnBlock) {
            if (DownloadCounters == null && tasksToUnBlock.Count > 0) {
                InitDownloadCounters();
                SetCounters();
            }

            foreach (var task in tasksToUnBlock) {
                var mission = MissionBox.TaskLocationToMission(task.location);
                (int toDownload, int downloaded) = DownloadCounters[mission];
                DownloadCounters[mission] = (toDownload, downloaded + 1);
                // Example: a task with two missing speeches on mission M starts at (2, 0). The
                // first download gives (2, 1) and a count of 1; the second gives (2, 2), raises
                // TaskUnBlocked and removes the task.
                BlockedTasks[task]--;

                if (BlockedTasks[task] == 0) {
                    Debug.Log("finished dl for task: " + task.taskData._id);
                    TaskUnBlocked(task.taskData._id);
                    BlockedTasks.Remove(task);
                }

                CountersUpdated(mission, toDownload, downloaded + 1);
            }
        }

        private static void SetCounters() {
            foreach (var task in BlockedTasks) {
                var mission = MissionBox.TaskLocationToMission(task.Key.location);
                (int toDownload, int downloaded) = DownloadCounters[mission];
                DownloadCounters[mission] = (toDownload + task.Value, downloaded);
            }
        }

        /// <summary>
        /// Once this is null, listeners skip their sync, and the next successful download rebuilds
        /// the counters.
        /// </summary>
        public static void ResetCounters() => DownloadCounters = null;
    }
}
