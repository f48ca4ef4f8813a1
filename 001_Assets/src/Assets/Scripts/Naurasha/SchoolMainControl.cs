/*
 * Shared base for the school main menu controls. Start runs the base start, registers the instance
 * as MainControl.mainControl and initialises MissionLoadingHolder through a virtual step that
 * subclasses can replace. Settings upload and deferred-settings handlers are added in
 * SettingsUpdateSetup and removed in OnDisable. The school data and teachers buttons are wired in
 * InitButtons.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public abstract class SchoolMainControl : NaurashaMainControlWithLangSwitch
    {
        #region UI
        [SerializeField] protected Button schoolDataBtn;
        [SerializeField] protected Button teachersAuthBtn;
        #endregion

        #region Singleton

        /// <summary>
        /// Null whenever the shared main control is not a SchoolMainControl.
        /// </summary>
        public static SchoolMainControl instance { get { return MainControl.mainControl as SchoolMainControl; } }

        #endregion
        #region Units

        /// <summary>
        /// mainControl is assigned after base.Start; InitMissionLoadingHolder is virtual so the
        /// master build can use its own init.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            MainControl.mainControl = this;
            InitMissionLoadingHolder();
        }

        protected override void SettingsUpdateSetup()
        {
            base.SettingsUpdateSetup();
            SettingsController.Instance.OnDefferSettings += SettingsController.Instance.UpdateDefferedSettings;
            SettingsController.Instance.OnSettingsUpload += OnSettingsUpload;
        }

        void OnDisable()
        {
            SettingsController.Instance.OnSettingsUpload -= OnSettingsUpload;
            SettingsController.Instance.OnDefferSettings -= SettingsController.Instance.UpdateDefferedSettings;
        }

        #endregion

        #region Settings

        public override void InitSettings()
        {
            SetMainMenuBackground();
            base.InitSettings();
        }

        protected override void InitButtons()
        {
            base.InitButtons();
            schoolDataBtn.onClick.AddListener(ShowSchoolDataWindow);
            teachersAuthBtn.onClick.AddListener(ShowTeachersWindow);
        }
        

        /// <summary>
        /// After a successful upload the handler unsubscribes itself; a failure keeps it subscribed
        /// so the next result is handled too.
        /// </summary>
        protected virtual void OnSettingsUpload(bool successUploadSettings)
        {
            if (successUploadSettings)
                SettingsController.Instance.OnSettingsUpload -= OnSettingsUpload;
        }


        /// <summary>
        /// Loading counters are reset before the base stop logic runs.
        /// </summary>
        protected override void StopGame()
        {
            MissionLoadingHolder.ResetCounters();
            base.StopGame();
        }

        /// <summary>
        /// Application.Quit has no effect in the Unity editor.
        /// </summary>
        public override void ExitGame()
        {
            Application.Quit();
        }
        #endregion

        protected virtual void InitMissionLoadingHolder()
        {
            MissionLoadingHolder.Init();
        }
    }
}
