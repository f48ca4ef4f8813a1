/*
 * Mission control for the master build. Master settings windows are hidden before any scene
 * change, and the game pauses while the language window is open. A language change restarts the
 * current mission. Its event handlers are added and removed alongside the base subscriptions.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class SchoolMasterMissionControl : SchoolMissionControl
    {
        public static new SchoolMasterMissionControl Instance => missionControl as SchoolMasterMissionControl;

        protected override void Awake()
        {
            missionControl = this;
        }

        protected override void ChangeScene()
        {
            MasterSettings.Instance.ShowWindows(false);
            base.ChangeScene();
        }

        /// <summary>
        /// Tied to the base Subscribe and UnSubscribe, so the UnSubscribe in Home and StartMission
        /// removes these handlers too.
        /// </summary>
        public override void Subscribe()
        {
            base.Subscribe();
            SelectLanguageGUI.LanguageWindowShown += OnLanguageWindowShown;
            SelectLanguageController.LanguageChanged += OnLanguageChanged;
        }

        public override void UnSubscribe()
        {
            base.UnSubscribe();
            SelectLanguageGUI.LanguageWindowShown -= OnLanguageWindowShown;
            SelectLanguageController.LanguageChanged -= OnLanguageChanged;
        }

        /// <summary>
        /// Closing the window resumes play unless the player paused with the pause button.
        /// </summary>
        private void OnLanguageWindowShown(bool newState)
        {
            if (newState)
                PauseGame();
            else
                TryUnPauseOnSettingsClose();
        }

        /// <summary>
        /// Reloads the current mission through StartMission, which unsubscribes and changes scene.
        /// </summary>
        private void OnLanguageChanged()
        {
            StartMission(TaskManager.taskManager.Mission);
        }
    }
}
