/*
 * Main menu controller with language switching that supplies its own idle speech keys and treats
 * only the authors box as blocking. Start runs the base setup, subscribes to the static
 * LanguageChanged event and registers this object as the shared main control. On every language
 * change it re-syncs the selector toggles. Exiting uploads first and then quits the application.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class JapanSchoolMasterMainControl : NaurashaMainControlWithLangSwitch
    {
        private readonly List<string> idleSpeechesJapan = new List<string> { "common_speech_1", "interface_10", "common_speech_4", "interface_6", "interface_17" };
        
        public static new JapanSchoolMasterMainControl instance => MainControl.mainControl as JapanSchoolMasterMainControl;
        protected override bool isBlockedByOtherWindow => autorsBox.activeSelf;
        protected override List<string> IdleSpeeches => idleSpeechesJapan;
        
        protected override void Start()
        {
            base.Start();
            Subscribe();
            MainControl.mainControl = this;
        }

        private void Subscribe()
        {
            // The event is static, so OnDestroy removes this handler; otherwise it would keep
            // calling into a destroyed object.
            SelectLanguageController.LanguageChanged += OnLanguageChanged;
        }

        private void UnSubscribe()
        {
            SelectLanguageController.LanguageChanged -= OnLanguageChanged;
        }

        private void OnDestroy()
        {
            UnSubscribe();
        }

        protected override void OnLanguageChanged()
        {
            base.OnLanguageChanged();
            // Pushes the language stored in settings back into the selector so its toggles match
            // it.
            SelectLanguageController.Instance.SetLanguageAndUpdateToggles(SettingsController.GameSettings._language);
        }

        public override void InitSettings()
        {
            SetMainMenuBackground();
            base.InitSettings();
        }

        public override void ExitGame()
        {
            UploadOnExit();
            Application.Quit();
        }
    }
}
