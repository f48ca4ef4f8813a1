/*
 * One language toggle in the language selector. On Start it registers with the controller, turns
 * itself on if it matches the current language and loads its icon and label. Clicking a different
 * language while nothing blocks the switch opens the warning panel and pauses a running mission.
 * Confirmation calls SetLanguage, which saves the setting and reloads either the mission or the
 * main screen texts. Cancel re-selects the current language's toggle and unpauses.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectLanguageGUI : MonoBehaviour
{
    [SerializeField] private Toggle _toggleLangauge;
    [SerializeField] private Text LanguageLabel;
    [SerializeField] private Image LanguageIcon;
    /// <summary>
    /// Этот язык соответствует данному объекту GUI
    /// </summary>
    [SerializeField] private Language languageInThisEntity;
    public Language Language => languageInThisEntity;
    private const string PicSuffix = "_icon";

    private void Start()
    {
        StartCoroutine(new CustomWaitForBoolean(() => SettingsController.GameSettings == null, UpdateToggle));
        // Registration happens in Start, so the controller's Instance must already be set by its
        // Awake.
        SelectLanguageController.Instance.AddLanguageGui(this);
    }

    public void UpdateToggle()
    {
        if (SettingsController.GameSettings._language == languageInThisEntity)
        {
            _toggleLangauge.isOn = true;
            ChangeMainLanguageImage();
        }
        // Icon and label load for every toggle, not only the active one; the icon path is the
        // language's icon path plus "_icon".
        InitImageToggle(languageInThisEntity);
    }

    public void ChangeLanguage()
    {
        SelectLanguageController.Instance.SetSelectedLanguage(languageInThisEntity);
        // The toggle is simply kept on when the language is already active, the main control is
        // blocked, or a mission runs and is not ready to quit; the selection is recorded first
        // either way.
        if (SettingsController.GameSettings._language == languageInThisEntity ||
            MainControl.maincontrol.blocked ||
            (MissionControl.missionControl != null && MissionControl.missionControl.readyForQuit==false))
        {
            _toggleLangauge.isOn = true;
        }
        else
        {
            UpdateNotificationControl.Instance.Show(false);
            SelectLanguageController.Instance.ShowWarningWindow(true);
            SelectLanguageController.Instance.SetWarningText();
            if (MissionControl.missionControl != null)
            {
                MissionControl.missionControl.PauseGame();
            }
        }
    }

    public void ChangeLanguageCancel()
    {
        _toggleLangauge.isOn = true;
        if (MissionControl.missionControl != null)
        {
            MissionControl.missionControl.UnPauseGame();
        }
    }

    public void SetLanguage()
    {
        SettingsController.GameSettings.ChangeLanguage(languageInThisEntity);
        LanguageControl.languagecontrol.SetLanguage(languageInThisEntity);
        Statistics.statistics.AddEvent(UserEventType.EventType.LanguageChanged, languageInThisEntity.ToString());
        SettingsController.Instance.SaveObject();
        if (MissionControl.missionControl != null)
        {
            // Inside a mission, the scene style, every caption and the mission itself are reloaded
            // for the new language.
            SceneLoadController.Instance.SetStyle(Style.classic, SettingsController.GameSettings._language.ToString());
            CaptionTranslateController.Instance.UpdateAllTexts();
            MissionControl.missionControl.StartMission(TaskManager.taskManager.mission);
        }
        else
        {
            MainControl.maincontrol.Changelanguage();
            MainControl.maincontrol.UpdateAppVersionText();
        }
        ImageFromLanguageController.Instance.AllImagesUpdate(languageInThisEntity);
        ChangeMainLanguageImage();
        ChooseLevelGUI.Instance.BuildDropdown();
        ChooseLevelGUI.Instance.UpdateLabel();
    }

    private void ChangeMainLanguageImage()
    {
        MasterSettings.Instance.ChangeImageForLanguageToggles(languageInThisEntity);
    }

    private void InitImageToggle(Language language)
    {
        LanguageIcon.sprite = Resources.Load<Sprite>(MasterSettings.Instance.PathIconImages(language) + PicSuffix);
        LanguageLabel.text = MasterSettings.Instance.LanguageLabel(language);
    }
}
