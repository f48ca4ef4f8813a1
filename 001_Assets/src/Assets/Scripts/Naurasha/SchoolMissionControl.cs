/*
 * Shows a settings-update notification while SettingsController reports new settings; it is
 * refreshed at start and on every deferred-settings event until the control is disabled.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class SchoolMissionControl : NaurashaMissionControl //child for master/slave similar funcs
    {
        #region UI
        [SerializeField] GameObject settingsUpdateNotification;
        #endregion

        protected override void Awake()
        {
            missionControl = this;
        }

        #region UnityActions
        /// <summary>
        /// Sets the notification once after base start, then follows deferred-settings events.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            UpdateNotification();
            SettingsController.Instance.OnDefferSettings += UpdateNotification;
        }

        /// <summary>
        /// Removes the handler added in Start.
        /// </summary>
        protected void OnDisable()
        {
            SettingsController.Instance.OnDefferSettings -= UpdateNotification;
        }
        #endregion

        #region UI
        public void UpdateNotification()
        {
            settingsUpdateNotification.SetActive(SettingsController.Instance.HasNewSettings);
        }
        #endregion
    }
}
