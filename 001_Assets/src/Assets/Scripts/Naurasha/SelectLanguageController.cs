/*
 * Coordinates language switching between the settings and a set of SelectLanguageGUI toggles. Each
 * toggle registers itself by index into VersionController's available languages and gets its label
 * from names read in Start. A change takes two steps: TrySetLanguageToSwitchTo remembers the
 * requested language while the warning panel is shown, then AcceptLanguage applies it through that
 * language's GUI, resyncs every toggle and raises LanguageChanged. CancelLanguage instead
 * re-checks the toggle of the language still in settings, and both end by hiding the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class SelectLanguageController : MonoBehaviour
    {
        [SerializeField] private GameObject langPausePanel;
        [SerializeField] private Text warning;
        
        public readonly Dictionary<Language, SelectLanguageGUI> languageGuis = new Dictionary<Language, SelectLanguageGUI>();
        private Dictionary<Language, string> languageNames = new Dictionary<Language, string>();
        
        private const string LANGUAGE_NAMES_TAG = "language_names";
        private const string LANGUAGE_NAMES_DELIMITER = ":";
        private const string English = "English";
        
        
        private Language languageToSet;

        public bool LanguagePanelShowed => langPausePanel.activeSelf;

        public static SelectLanguageController Instance { get; private set; }

        public static event Action LanguageChanged; 
        
        /// <summary>
        /// A second instance normally destroys itself, but while PreloaderContent.outOfAccount is
        /// set it takes over Instance instead and leaves the earlier object alive.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {

                if (PreloaderContent.outOfAccount)
                {
                    Instance = this;

                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }

        private void Start()
        {
            // Each tag has the form "A:B", where A must parse as a Language name and B becomes its
            // label. Every tag needs the delimiter, a name that does not parse is only logged, and
            // a repeated language makes Add throw.
            foreach (string tag in TagRepository.Instance.TagById(LANGUAGE_NAMES_TAG).tags)
            {
                if (Enum.TryParse(tag.Split(LANGUAGE_NAMES_DELIMITER)[0], out Language language))
                {
                    languageNames.Add(language, tag.Split(LANGUAGE_NAMES_DELIMITER)[1]);
                }
                else
                {
                    Debug.Log($"В текущем Language нету данного языка: {tag}");
                }
                
            }
        }

        /// <summary>
        /// toggleIndex picks the language, so an index at or past the available count throws, and
        /// two GUIs with the same index make Add throw. The label is looked up now, so it falls
        /// back to English if Start has not filled languageNames yet.
        /// </summary>
        public void AddLanguageGui(SelectLanguageGUI languageGui, int toggleIndex)
        {
            if (toggleIndex >= VersionController.Instance.availableLanguages.Length)
            {
                Debug.LogError("Set proper language toggle indexes!");
                throw new ArgumentOutOfRangeException();
            }
            var language = VersionController.Instance.availableLanguages[toggleIndex];
            languageGuis.Add(language, languageGui);
            languageGui.InitToggle(language, LanguageLabel(language));
            ContentVersionController.Instance.CheckUpdatedOtherLink(()
                => { languageGui.UpdateToggle(SettingsController.GameSettings._language); });
        }

        public void ShowWarningWindow(bool show)
        {
            langPausePanel.SetActive(show);
        }
        
        public void SetWarningText()
        {
            warning.text = (MissionControl.missionControl != null) ?
                LanguageControl.languagecontrol.GetbyIndex("common_caption_23") :
                LanguageControl.languagecontrol.GetbyIndex("common_caption_24");
        }

        public bool TrySetLanguageToSwitchTo(Language language)
        {
            // Returning false means the choice is already in effect, and languageToSet is left
            // unchanged.
            if (SettingsController.GameSettings._language == language)
            {
                return false;
            }

            languageToSet = language;
            return true;
        }

        public void UpdateLanguage(Language chosenLanguage)
        {
            SetLanguageAndUpdateToggles(chosenLanguage);
        }

        public void SetLanguageAndUpdateToggles(Language language)
        {
            UpdateLanguageToggles(language);
        }
        
        private void UpdateLanguageToggles(Language languageInSettings)
        {
            foreach (var gui in languageGuis)
            {
                gui.Value.UpdateToggle(languageInSettings);
            }
        }

        /// <summary>
        /// languageToSet must have a registered GUI. The toggles are then resynced from settings,
        /// which SetLanguage has just changed.
        /// </summary>
        public void AcceptLanguage()
        {
            languageGuis[languageToSet].SetLanguage();
            UpdateLanguage(SettingsController.GameSettings._language);
            LanguageChanged?.Invoke();
            ShowWarningWindow(false);
        }

        public void CancelLanguage()
        {
            languageGuis[SettingsController.GameSettings._language].ChangeLanguageCancel();
            ShowWarningWindow(false);
        }

        private string LanguageLabel(Language language)
        {
            if (languageNames.TryGetValue(language, out string name))
            {
                return name;
            }

            return English;
        }
    }
}
