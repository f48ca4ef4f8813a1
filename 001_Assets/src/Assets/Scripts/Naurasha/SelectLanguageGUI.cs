/*
 * Represents one language toggle, which registers with SelectLanguageController in Start and
 * receives its language and label through InitToggle. ChangeLanguage asks the controller to switch
 * and opens the warning panel, and ChangeLanguageCancel re-checks this toggle. SetLanguage applies
 * this entity's language across settings, text dictionaries, speech and visuals, then saves.
 * LanguageWindowShown reports when the warning opens or is cancelled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class SelectLanguageGUI : MonoBehaviour
    {
        [SerializeField] private Toggle _toggleLangauge;
        [SerializeField] private Text LanguageLabel;
        [SerializeField] private Image LanguageIcon;

        [Range(0, 10)] [SerializeField] private int toggleIndex;

        private Language languageInThisEntity;

        public Language Language => languageInThisEntity;

        private const string PicSuffix = "_icon";

        public static event Action<bool> LanguageWindowShown;

        void Start()
        {
            SelectLanguageController.Instance.AddLanguageGui(this, toggleIndex);
        }

        /// <summary>
        /// Only ever switches the toggle on, and does nothing for a language other than this one.
        /// </summary>
        public void UpdateToggle(Language languageInSettings)
        {
            if (languageInSettings == languageInThisEntity)
            {
                _toggleLangauge.isOn = true;
                LanguageSettings.languageSettings.ChangeImageForLanguageToggles(languageInThisEntity);
            }
        }

        public void ChangeLanguage()
        {
            if (!SelectLanguageController.Instance.TrySetLanguageToSwitchTo(languageInThisEntity))
            {
                // Picking the language already in use just re-checks this toggle, with no warning
                // shown.
                _toggleLangauge.isOn = true;
                return;
            }
            UpdateNotificationControl.Instance.Show(false);
            SelectLanguageController.Instance.ShowWarningWindow(true);
            SelectLanguageController.Instance.SetWarningText();
            LanguageWindowShown?.Invoke(true);
        }

        public void ChangeLanguageCancel()
        {
            _toggleLangauge.isOn = true;
            LanguageWindowShown?.Invoke(false);
        }

        public void SetLanguage()
        {
            SettingsController.GameSettings.ChangeLanguage(languageInThisEntity);
            LanguageControl.languagecontrol.SetLanguageAndRebuildDictionaries(languageInThisEntity);
                
            EventProcessor.Instance.AddEvent(UserEventType.EventType.LanguageChanged, languageInThisEntity.ToString());
                
            // Speech is stopped and its cache cleared before the texts are rebuilt, so no clip
            // from the old language keeps playing.
            SpeechCashe.speechCashe.Stop();
            SpeechCashe.speechCashe.ClearCache();
            //Обновляем фон и тексты в зависимости от выбранного языка
            SceneLoadController.Instance.UpdateBackGround(languageInThisEntity);
            CaptionTranslateController.Instance.UpdateAllTexts();
            ImageFromLanguageController.Instance.AllImagesUpdate(languageInThisEntity);          
            //Сохраняем его
            SettingsController.Instance.SaveObject();
        }

        public void InitToggle(Language language, string languageLabel)
        {
            languageInThisEntity = language;
            // The icon path is LanguageSettings' path for the language followed by _icon. The
            // toggle is then checked if this is the current language.
            LanguageIcon.sprite = Resources.Load<Sprite>($"{LanguageSettings.languageSettings.PathIconImages(language)}{PicSuffix}");
            LanguageLabel.text = languageLabel;
            UpdateToggle(SettingsController.GameSettings._language);
        }
    }
}
