/*
 * Shows MissionLoadingHolder's per-mission download progress on a list of MissionLoadingGUI boxes.
 * A subclass fills buttonBoxes in InitButtonBoxes. Start then syncs every box with the current
 * counters and subscribes to the holder's static events. OnDestroy detaches those events so that a
 * destroyed object is not called back.
 */
using Assets.Scripts.Naurasha;
using System;

namespace Assets.Scripts.Naurasha {
    public abstract class NaurashaMissionLoader : UnityEngine.MonoBehaviour {
        /// <summary>
        /// Must contain a box for every Mission value, because each Find result is used directly.
        /// </summary>
        protected System.Collections.Generic.List<MissionLoadingGUI> buttonBoxes;

        protected abstract void InitButtonBoxes();

        protected virtual void Start() {
            InitButtonBoxes();
            CheckLoadingState();
            Subscribe();
        }

        private void OnDestroy() {
            Unsubscribe();
        }

        private void Subscribe() {
            MissionLoadingHolder.MissionsChecked += CheckLoadingState;
            MissionLoadingHolder.CountersUpdated += AfterDownload;
        }

        private void Unsubscribe() {
            MissionLoadingHolder.MissionsChecked -= CheckLoadingState;
            MissionLoadingHolder.CountersUpdated -= AfterDownload;
        }

        protected virtual void CheckLoadingState() {
            // Null counters mean nothing is being tracked, so every box keeps its present state.
            if (MissionLoadingHolder.DownloadCounters == null) {
                return;
            }

            foreach (var missionLoading in MissionLoadingHolder.DownloadCounters) {
                // A mission shows loading only while speeches remain; for example (3, 1) starts
                // loading at 1 of 3, while (0, 0) or (3, 3) finishes.
                if (missionLoading.Value.toDownload > 0 &&
                    missionLoading.Value.toDownload > missionLoading.Value.downloaded) {
                    buttonBoxes.Find(box => box.CurrentMission.Equals(missionLoading.Key))
                        .StartLoading(missionLoading.Value.toDownload, missionLoading.Value.downloaded);
                } else {
                    buttonBoxes.Find(box => box.CurrentMission.Equals(missionLoading.Key)).FinishLoading();
                }
            }
        }

        private void RecheckDownloaded() {
            // Runs each time a mission completes, and asks for the custom speech list only when
            // the loader's update queue is empty and its local check returns false.
            if (SoundResourceLoader.Instance.WaitingForUpdateCustomSpeeches.Count == 0 &&
                !SoundResourceLoader.Instance.CheckLocalCustomSpeeches()) {
                SoundResourceLoader.Instance.GetMyCustomSpeeches();
            }
        }

        private void AfterDownload(MissionBox.Mission currentMission, int toDownload, int downloaded) {
            if (toDownload > downloaded) {
                buttonBoxes.Find(box => box.CurrentMission.Equals(currentMission)).SetBarValue(downloaded);
            } else {
                buttonBoxes.Find(box => box.CurrentMission.Equals(currentMission)).FinishLoading();
                RecheckDownloaded();
            }
        }
    }
}
