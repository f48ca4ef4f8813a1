/*
 * Main menu control for the master build. Each settings upload marks sync as Master and shows a
 * sent or not-sent message, then re-enables the settings buttons. Volume, music and idle sounds
 * are held back while task editor windows or tutor help are open. When the language changes, the
 * language toggles are updated from the saved settings, and loading counters use the master init
 * of MissionLoadingHolder.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class SchoolMasterMainControl : SchoolMainControl
    {



        #region Units

        /// <summary>
        /// Localization keys for the upload result message.
        /// </summary>
        const string SETTINGS_SENT = "common_label_1026";
        const string SETTINGS_NOT_SENT = "interface_label_9";



        /// <summary>
        /// True while any one of the four windows is shown.
        /// </summary>
        protected override bool isBlockedByOtherWindow => SpamController.Instance.SpamWindowShowed || autorsBox.activeSelf || TeachersController.Instance.Showed || SchoolDataController.Instance.Showed;

        #endregion
        #region Singleton

        public static new SchoolMasterMainControl instance { get { return MainControl.mainControl as SchoolMasterMainControl; } }

        #endregion
        #region Unity
        /// <summary>
        /// The language handler added here is removed in OnDestroy.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            Subscribe();
            MainControl.mainControl = this;
        }

        void Subscribe()
        {
            SelectLanguageController.LanguageChanged += OnLanguageChanged;
        }

        void UnSubscribe()
        {
            SelectLanguageController.LanguageChanged -= OnLanguageChanged;
        }

        void OnDestroy()
        {
            UnSubscribe();
        }

        #endregion        
        #region  Settings and sound

        /// <summary>
        /// Overrides the base without unsubscribing, so this runs on every upload result, success
        /// or failure.
        /// </summary>
        protected override void OnSettingsUpload(bool successUploadSettings)
        {
            
            SettingsController.GameSettings.sync = Sync.Master;
            StartCoroutine(MasterSettings.Instance.ShowMessageAndCallback(successUploadSettings, SETTINGS_SENT, SETTINGS_NOT_SENT
                , ()=> { MasterSettings.Instance.SetButtonsInteractable(true); } ));        //Asynchronously upload settings doesn't provide 100% receiving of settings on desktops, so try it some times
        }

        

        /// <summary>
        /// The volume sound plays only when no editor window and no tutor help is shown.
        /// </summary>
        public override void PlayChangeVolume(bool louder)
        {
            if (!TaskEditor.Instance.ShowedAnyEditorWindow && !TutorHelp.Instance.TutorHelpShowed)
                base.PlayChangeVolume(louder);
        }

        public override void PlayChangeMusic(bool louder)
        {
            if (!TaskEditor.Instance.ShowedAnyEditorWindow && !TutorHelp.Instance.TutorHelpShowed)
                base.PlayChangeMusic(louder);
        }

        /// <summary>
        /// With the tutor window, an editor window or tutor help open and saveMusicVal at or below
        /// 0.001848, music is forced to 0 and the base is skipped; for example 0.001 with tutor
        /// help open gives 0. Otherwise the base runs.
        /// </summary>
        public override void MusicOn()
        {
            if (MasterSettings.Instance.activeSelfTutorWindow || TaskEditor.Instance.ShowedAnyEditorWindow || TutorHelp.Instance.TutorHelpShowed)
                if (GameMainControl.saveMusicVal <= 0.001848f)
                {
                    musicVolume = 0;
                    musicSliderController.SetSliderValue(0);
                    return;
                }
            base.MusicOn();
        }

        /// <summary>
        /// Idle sound is skipped while any editor, tutor help or tutor window is shown.
        /// </summary>
        protected override void PlayIdle()
        {
            if (!TaskEditor.Instance.ShowedAnyEditorWindow && !TutorHelp.Instance.TutorHelpShowed && !MasterSettings.Instance.activeSelfTutorWindow)
                base.PlayIdle();
        }
        /// <summary>
        /// The base handler runs first, then the toggles are set from the language saved in
        /// GameSettings.
        /// </summary>
        protected override void OnLanguageChanged()
        {
            base.OnLanguageChanged();
            SelectLanguageController.Instance.SetLanguageAndUpdateToggles(SettingsController.GameSettings._language);
        }

        #endregion

        protected override void InitMissionLoadingHolder()
        {
            MissionLoadingHolder.InitMaster();
        }
    }
}
