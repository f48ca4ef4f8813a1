/*
 * Main menu control for the slave build, which polls for settings. Update adds the frame time to a
 * counter and calls SettingsController.DownLoad whenever it passes syncDelay. The counter then
 * restarts from 0. syncDelay is read from PlayerSettings in InitSettings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// All methods connected with buttons and so must be public,
    /// methods only for scripts should be protected and virtual if it can be overrided
    /// 
    /// </summary>
    public class SchoolSlaveMainControl : SchoolMainControl
    {



        #region Data
        /// <summary>
        /// Stays 0 until InitSettings runs; at 0, any positive frame time passes the check, so
        /// settings download every frame.
        /// </summary>
        float syncDelay;
        #endregion

        #region Singleton

        public static new SchoolSlaveMainControl instance { get { return MainControl.mainControl as SchoolSlaveMainControl; } }

        #endregion

        protected override bool isBlockedByOtherWindow => SpamController.Instance.SpamWindowShowed || autorsBox.activeSelf || TeachersController.Instance.Showed || SchoolDataController.Instance.Showed;

        #region Unity
        protected override void Start()
        {
            base.Start();
            MainControl.mainControl = this;
        }

        #endregion

        #region DesktopSync

        /// <summary>
        /// Seconds since the last download request.
        /// </summary>
        float settingsUpdateTime;

        protected override void Update()
        {
            base.Update();
            DownloadSettingsDesktop();
        }

        /// <summary>
        /// With syncDelay 5 at about 60 fps, the download fires roughly every 301 frames; resetting
        /// to 0 drops any time past the threshold.
        /// </summary>
        void DownloadSettingsDesktop()
        {
            settingsUpdateTime += Time.deltaTime;
            if (settingsUpdateTime > syncDelay)
            {
                SettingsController.Instance.DownLoad();
                settingsUpdateTime = 0;
            }
        }
       
        #endregion

        public override void InitSettings()
        {
            base.InitSettings();
            syncDelay = PlayerSettings.GetSyncDelay();
        }
    }
}
