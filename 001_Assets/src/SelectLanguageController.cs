/*
 * Singleton that coordinates language switching. Each SelectLanguageGUI registers under its
 * language, and a clicked one records the chosen language while a warning panel asks for
 * confirmation. AcceptLanguage applies the recorded choice through its GUI, CancelLanguage
 * re-selects the toggle of the language in settings, and both hide the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectLanguageController : MonoBehaviour
{
    public bool LanguagePanelShowed => langPausePanel.activeSelf;

    [SerializeField] private GameObject langPausePanel;
    [SerializeField] private Text warning;
    private Language selectedLanguage;
    /// <summary>
    /// Keyed by language, so only the first GUI registered for a language is kept; AddLanguageGui
    /// ignores later ones.
    /// </summary>
    public readonly Dictionary<Language, SelectLanguageGUI> languageGuis = new Dictionary<Language, SelectLanguageGUI>();

    public static SelectLanguageController Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // When outOfAccount is set, a newer instance replaces the stored one without
            // destroying the old object; otherwise the newcomer is destroyed.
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
        UpdateLanguage();
    }

    public void AddLanguageGui(SelectLanguageGUI languageGui)
    {
        if (!languageGuis.ContainsKey(languageGui.Language))
        {
            languageGuis.Add(languageGui.Language, languageGui);
        }
    }

    public void RemoveLanguageGui(Language language)
    {
        if (languageGuis.ContainsKey(language))
        {
            languageGuis.Remove(language);
        }
    }

    public void ShowWarningWindow(bool show)
    {
        langPausePanel.SetActive(show);
    }

    public void SetWarningText()
    {
        // The caption chosen depends on whether a MissionControl instance exists.
        warning.text = LanguageControl.languagecontrol.GetbyIndex(MissionControl.missionControl != null ?
            "common_caption_23" : "common_caption_24");
    }

    public void SetSelectedLanguage(Language language)
    {
        selectedLanguage = language;
    }

    public void UpdateLanguage()
    {
        StartCoroutine(new CustomWaitForBoolean(() => SettingsController.GameSettings == null, () =>
        {
            SetSelectedLanguage(SettingsController.GameSettings._language);
            foreach (var languageGui in languageGuis)
            {
                languageGui.Value.UpdateToggle();
            }
        }));
    }

    public void AcceptLanguage()
    {
        // With no GUI registered for the selected language nothing is applied, but the panel still
        // closes.
        if(languageGuis.TryGetValue(selectedLanguage, out SelectLanguageGUI selectLanguageGUI))
        {
            selectLanguageGUI.SetLanguage();
        }
        ShowWarningWindow(false);
    }

    public void CancelLanguage()
    {
        if(languageGuis.TryGetValue(SettingsController.GameSettings._language, out SelectLanguageGUI selectLanguageGUI))
        {
            selectLanguageGUI.ChangeLanguageCancel();
        }
        ShowWarningWindow(false);
    }
}
