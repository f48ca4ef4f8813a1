/*
 * Extends the main-menu controller with school-specific buttons, idle speech, a language-dependent
 * background and settings sync. Start registers this instance as maincontrol and wires the
 * catalog, school data and teachers buttons. It then subscribes to SettingsController's received
 * and upload events, and OnDisable removes both handlers. Update counts idle and sync time only
 * while the user is authenticated and no window is open. In Slave sync it periodically requests
 * settings, and once the idle timer passes idleTime it plays the next idle speech unless an
 * editor, tutor help or tutor window is showing. Opening the catalog, authors or teacher register
 * moves the TaskEditor canvas to a lower sort order, and closing them restores it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

public class SchoolMainControl : MainControl
{
    [SerializeField] protected Button catalogBtn;
    [SerializeField] protected Button schoolDataBtn;
    [SerializeField] protected Button teachersAuthBtn;

    /// <summary>
    /// Only the length of idleClips is read here; it caps how many idleSpeeches entries PlayIdle
    /// cycles through.
    /// </summary>
    [SerializeField] protected AudioClip[] idleClips;
    [SerializeField] protected GameObject blockedWindow;
    [SerializeField] protected GameObject teacherRegister;
    [SerializeField] protected Image backgroundImage;

    /// <summary>
    /// Sort orders passed to TaskEditor.ChangeOrder: the default after a menu window closes, the
    /// special one while the catalog, authors or teacher register is open.
    /// </summary>
    private const int TASK_EDITOR_DEFAULT_LAYER = 15;
    private const int TASK_EDITOR_SPECIAL_LAYER = -5;
    /// <summary>
    /// Joined directly to the language enum name, with no separator, to form the Resources path of
    /// the background sprite.
    /// </summary>
    private const string PREFIX = "TranslateTextures/BgMain";
    /// <summary>
    /// Message keys handed to MasterSettings for a successful or failed settings upload.
    /// </summary>
    private const string SETTINGS_SENT = "interface_label_8";
    private const string SETTINGS_NOT_SENT = "interface_label_9";
    protected int idleClipIndex = 0;

    private string[] missonProjectItems = new string[12] { "book", "iron_bar", "book", "orifice", "book", "spyglass", "book", "burner", "book", "baloon_legs", "book", "fabric_orange" };
    /// <summary>
    /// Loaded into the speech cache on each language change and played in order by PlayIdle.
    /// </summary>
    protected readonly List<string> idleSpeeches = new List<string> { "interface_15", "common_speech_1", "interface_10", "common_speech_4", "interface_6", "interface_17" };

    /// <summary>
    /// Seconds between settings downloads in Slave sync, read from PlayerSettings during
    /// InitSettings.
    /// </summary>
    private float SyncDelay;
    /// <summary>
    /// Time accumulated since the last download request; reset to 0 after each DownloadSettings
    /// call.
    /// </summary>
    private float settingsUpdateTime = 0;

    /// <summary>
    /// The teacher register being active also counts as an open window, which pauses the idle and
    /// sync timers in Update.
    /// </summary>
    protected override bool isWindowOpen => base.isWindowOpen || teacherRegister != null && teacherRegister.activeSelf;

    private bool needCheckSettingsUpdates => VersionController.Instance.Build == Build.Naurasha && VersionController.Instance.Sync == Sync.Slave;

    /// <summary>
    /// Casts the shared maincontrol, giving null if it holds some other MainControl type.
    /// </summary>
    public static SchoolMainControl instance => maincontrol as SchoolMainControl;

    protected override void Start()
    {
        // Assigned before base.Start, so instance already resolves to this object for the rest of
        // startup.
        maincontrol = this;
        base.Start();
        ChangeStateTutorWindow();
        InitSchoolButtons();

        // The intro is delayed half a second through Invoke by method name, so PlayIntro must keep
        // that name.
        if (Statistics.statistics.IsAuthorized)
        {
            Invoke("PlayIntro", 0.5f);
        }

        // Settings that arrived before this scene are applied now; later arrivals are handled by
        // the subscription below.
        if (SettingsController.Instance.HasNewSettings)
        {
            SettingsController.Instance.UpdateDefferedSettings();
        }

        SettingsController.Instance.onSettingsRecieved += SettingsController.Instance.UpdateDefferedSettings;
        SettingsController.Instance.onSettingsUpload += OnSettingsUpload;
    }

    private void OnDisable()
    {
        // Removes both handlers added in Start; the upload handler may already have removed itself
        // after a successful Slave upload.
        SettingsController.Instance.onSettingsUpload -= OnSettingsUpload;
        SettingsController.Instance.onSettingsRecieved -= SettingsController.Instance.UpdateDefferedSettings;
    }

    public override void InitSettings()
    {
        // The flag stays set across the language switch and base initialization and is cleared
        // only after SyncDelay is read.
        isInitializing = true;
        Changelanguage();
        base.InitSettings();
        SyncDelay = PlayerSettings.GetSyncDelay();
        isInitializing = false;
    }

    protected override void InitButtons()
    {
        base.InitButtons();
    }

    /// <summary>
    /// Ends with the virtual InitButtons, so a subclass override decides which base buttons get
    /// wired.
    /// </summary>
    private void InitSchoolButtons()
    {
        catalogBtn.onClick.AddListener(CatalogShow);
        schoolDataBtn.onClick.AddListener(ShowSchoolDataWindow);
        teachersAuthBtn.onClick.AddListener(ShowTeachersWindow);
        InitButtons();
    }

    private IEnumerator LinkToFirebase()
    {
        yield return new CustomWaitForBoolean(() => !Statistics.statistics.TokensAvailable);

        FireBaseController.Instance.LinkToSettingsChanges();
    }

    private void OnSettingsUpload(string response)
    {
        // Success requires a non-empty response that is not the literal "null" and that decodes to
        // a "value" of "ok"; for example, "null" yields false without any decoding.
        var successful = !string.IsNullOrEmpty(response) && response != "null" && Statistics.DecodeResponse(response)["value"] as string == "ok";

        // On a master build, sync is recorded as Master and the sent or not-sent message is shown,
        // with MasterSettings buttons re-enabled in the callback.
        if (VersionController.Instance.IsMasterNaurasha)
        {
            SettingsController.GameSettings.sync = Sync.Master;
            StartCoroutine(MasterSettings.Instance.ShowMessageAndCallback(successful, SETTINGS_SENT, SETTINGS_NOT_SENT, () => { MasterSettings.Instance.SetButtonsInteractable(true); }, true));
        }

        if (!successful)
        {
            Debug.Log("Settings not uploaded " + response);
        }

        // A Slave unsubscribes after its first successful upload, so later uploads are no longer
        // handled here.
        if (successful && VersionController.Instance.Sync == Sync.Slave)
        {
            SettingsController.Instance.onSettingsUpload -= OnSettingsUpload;
        }
    }

    protected override void Update()
    {
        base.Update();

        // Neither timer advances before authentication or while a window is open, so that time is
        // not counted.
        if (!isAuthenticated)
            return;

        if (isWindowOpen)
            return;

        currentIdleTime += Time.deltaTime;
        settingsUpdateTime += Time.deltaTime;

        // Example: with SyncDelay 30, a download is requested on the first frame past 30
        // accumulated seconds if IsUpdated is true; otherwise the timer keeps growing and the
        // request fires as soon as IsUpdated turns true.
        if (VersionController.Instance.Sync == Sync.Slave && settingsUpdateTime > SyncDelay && SettingsController.Instance.IsUpdated)
        {
            SettingsController.Instance.DownloadSettings();
            settingsUpdateTime = 0;
        }

        if (currentIdleTime > idleTime)
        {
            // The timer resets even when the idle speech is suppressed below, so the next attempt
            // waits another full idleTime.
            currentIdleTime = 0f;

            if (TaskEditor.Instance != null)
            {
                // With a TaskEditor present, idle speech also requires no editor window, no tutor
                // help shown and no active tutor window; both branches need download to be set.
                if (!TaskEditor.Instance.ShowedAnyEditorWindow && (TutorHelp.Instance == null || !TutorHelp.Instance.TutorHelpShowed) &&
                    (!MasterSettings.Instance.activeSelfTutorWindow) && download)
                {
                    PlayIdle();
                }
            }
            else
            {
                if (download)
                {
                    PlayIdle();
                }
            }
        }
    }

    protected override void ChangeStateTutorWindow()
    {
        // Nothing happens without tutor or language UI; MasterSettings is opened globally only
        // while its _checkOpen flag is set.
        if (!VersionController.Instance.HasTutorOrLanguageUI)
            return;

        if (MasterSettings.Instance._checkOpen)
        {
            MasterSettings.Instance.GlobalOpen();
        }
    }

    public override void Changelanguage()
    {
        LanguageControl.languagecontrol.SetLanguage(SettingsController.GameSettings._language);

        SelectLanguageController.Instance.UpdateLanguage();

        // The cache is cleared and stopped before it is refilled with idleSpeeches, so speech
        // queued in the previous language is dropped.
        SpeechCashe.speechCashe.Clear();
        SpeechCashe.speechCashe.Stop();
        SpeechCashe.speechCashe.Put(idleSpeeches as IEnumerable<string>);
        SetMainMenuBackground();

        SceneLoadController.Instance.SetStyle(Style.classic, SettingsController.GameSettings._language.ToString());
        CaptionTranslateController.Instance.UpdateAllTexts();
    }

    private void SetMainMenuBackground()
    {
        backgroundImage.sprite = Resources.Load<Sprite>(PREFIX + SettingsController.GameSettings._language.ToString());
    }

    public override void StartMission(MissionBox.Mission mission)
    {
        base.StartMission(mission);

        if (!VersionController.Instance.HasTutorOrLanguageUI)
        {
            return;
        }

        MasterSettings.Instance.ChangeStateTutorPanel();
    }

    public override void ExitGame()
    {
        // Clearing _checkOpen keeps ChangeStateTutorWindow from opening MasterSettings on a later
        // Start.
        if (VersionController.Instance.HasTutorOrLanguageUI)
            MasterSettings.Instance._checkOpen = false;

        PlayOutro();
        base.ExitGame();
    }

    public override void PlayChangeVolume(bool louder)
    {
        // Volume changes when there is no tutor or language UI, when no editor window is showing,
        // or when tutor help exists but is hidden; && binds tighter than || here.
        if (!VersionController.Instance.HasTutorOrLanguageUI || !TaskEditor.Instance.ShowedAnyEditorWindow || TutorHelp.Instance != null && !TutorHelp.Instance.TutorHelpShowed)
        {
            base.PlayChangeVolume(louder);
            ChangeParamsSpeechPlay(louder, "common_speech_13", "common_speech_14");
        }
    }

    public override void PlayChangeMusic(bool louder)
    {
        if (!VersionController.Instance.HasTutorOrLanguageUI || !TaskEditor.Instance.ShowedAnyEditorWindow || TutorHelp.Instance != null && !TutorHelp.Instance.TutorHelpShowed)
        {
            base.PlayChangeMusic(louder);
            ChangeParamsSpeechPlay(louder, "interface_1", "interface_2");
        }
    }

    public override void MusicOn()
    {
        if (VersionController.Instance.HasTutorOrLanguageUI && (MasterSettings.Instance.activeSelfTutorWindow || TaskEditor.Instance.ShowedAnyEditorWindow ||
            TutorHelp.Instance != null && !TutorHelp.Instance.TutorHelpShowed))
        {
            // With tutor or language UI and a tutor window, an editor window or hidden tutor help,
            // a saved music value at or below this threshold forces music and its slider to zero
            // instead of calling the base.
            if (saveMusicVal <= 0.001848f)
            {
                musicVolume = 0f;
                musicSlider.value = 0f;
                return;
            }
        }

        base.MusicOn();
    }

    protected override void PlayIntro()
    {
        // The cache's _cashe collection is emptied before the intro line plays.
        SpeechCashe.speechCashe._cashe.Clear();
        SpeechCashe.speechCashe.Play("common_speech_1", false, false);
    }

    protected virtual void PlayOutro()
    {
        SpeechCashe.speechCashe.Play("common_speech_15", false, false);
    }

    protected override void PlayIdle()
    {
        // The wrap uses the smaller of the idleClips length and the idleSpeeches count, so the
        // index stays within idleSpeeches.
        if (idleClipIndex >= Mathf.Min(idleClips.Length, idleSpeeches.Count))
        {
            idleClipIndex = 0;
        }
        SpeechCashe.speechCashe.Play(idleSpeeches[idleClipIndex], false, false);

        // Example: with 4 idleClips and 6 speeches, indices 0 to 3 play, and the fifth call wraps
        // back to 0.
        idleClipIndex++;
    }

    /// <summary>
    /// Static so that other code can move the TaskEditor canvas; it does nothing without tutor or
    /// language UI.
    /// </summary>
    public static void ChangeTaskEditorCanvasLayer(bool show)
    {
        if(VersionController.Instance.HasTutorOrLanguageUI)
            TaskEditor.Instance.ChangeOrder(show ? TASK_EDITOR_DEFAULT_LAYER : TASK_EDITOR_SPECIAL_LAYER);
    }

    public override void CatalogShow()
    {
        // When blocked, the catalog does not open and the canvas order stays unchanged.
        if (blocked)
            return;

        ChangeTaskEditorCanvasLayer(false);
        base.CatalogShow();
    }
    public override void CatalogClose()
    {
        base.CatalogClose();
        ChangeTaskEditorCanvasLayer(true);
    }

    public override void AutorsShow()
    {
        if (blocked)
            return;
        // Unlike CatalogShow, the layer change comes after the base call here.
        base.AutorsShow();
        ChangeTaskEditorCanvasLayer(false);
    }
    public override void AutorsClose()
    {
        base.AutorsClose();
        ChangeTaskEditorCanvasLayer(true);
    }

    public virtual void TeacherRegisterShow()
    {
        if (blocked)
            return;
        // The teacher register is a plain object toggle; isWindowOpen watches its active state.
        teacherRegister.SetActive(true);
        ChangeTaskEditorCanvasLayer(false);
    }

    public virtual void TeacherRegisterClose()
    {
        teacherRegister.SetActive(false);
        ChangeTaskEditorCanvasLayer(true);
    }

    public void ShowTeachersWindow()
    {
        TeachersController.Instance.Show();
    }

    public void ShowSchoolDataWindow()
    {
        SchoolDataController.Instance.Show();
    }

    public void ShowBlockedWindow(bool state)
    {
        blockedWindow.SetActive(state);
    }
}
