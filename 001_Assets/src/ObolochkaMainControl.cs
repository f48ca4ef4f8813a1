/*
 * Main control for the hub scene. The options window is an animator whose "Visible" bool is the
 * single source of truth for whether it is open; opening and closing it pauses or unpauses and
 * logs In/Out events. Subtitle and authors actions are ignored unless that window is open, and
 * most actions play a click sound. It shows the saved avatar, saves and leaves the quest scene
 * before loading another, and remembers whether to return to the space hub or the VR scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class ObolochkaMainControl : GameMainControl
{
    /// <summary>
    /// The parameter hash is computed once and used for every GetBool and SetBool on the options
    /// animator.
    /// </summary>
    private static readonly int Visible = Animator.StringToHash("Visible");
    
    public static new ObolochkaMainControl instance => MainControl.mainControl as ObolochkaMainControl;
    
    [SerializeField] private Animator optionsWindowAnimator;
    [SerializeField] protected AvatarsViewController avatarListView;
    [SerializeField] protected Image userAvatar;
    
    [SerializeField] private MainMenuController mainMenuController;

    private const string VR_SCENE = "VR";
    private const string SPACEHUB_SCENE = "spaceHub";

    public bool playerWarned { get; private set; }

    private bool needExitToSpaceHub = false;
    public virtual bool SettingsWindowIsShowed => optionsWindowAnimator.GetBool(Visible);

    protected override void Start()
    {
        // Registers this as the main control only when none is registered yet, then initializes
        // settings, which also sets the avatar.
        if (MainControl.mainControl == null) MainControl.mainControl = this;
        InitSettings();
    }

    public override void InitSettings()
    {
        base.InitSettings();
        SetAvatar();
    }

    public virtual void SetAvatar()
    {
        if (userAvatar == null)
            return;
        // Both branches index availableAvatars by the saved avatar, with the NotSelected entry
        // used when nothing is chosen. The dictionary must contain that key.
        userAvatar.sprite =
            SaveController.Instance.GameDataContainer.PlayerData.avatar == Avatar.NotSelected
                ? avatarListView.availableAvatars[Avatar.NotSelected].thisAvatar.sprite
                : avatarListView.availableAvatars[SaveController.Instance.GameDataContainer.PlayerData.avatar]
                    .thisAvatar.sprite;
    }

    public override void MusicOn()
    {
        base.MusicOn();
        AudioManager.ClickSound();
    }

    public override void MusicOff()
    {
        base.MusicOff();
        AudioManager.ClickSound();
    }

    public override void SubtitlesOn()
    {
		if(!SettingsWindowIsShowed) return;
		
        base.SubtitlesOn();
        AudioManager.ClickSound();
    }

    public override void SubtitlesOff()
    {
		if(!SettingsWindowIsShowed) return;
		
        base.SubtitlesOff();
        AudioManager.ClickSound();
    }

    public override void AutorsShow()
    {
		if(!SettingsWindowIsShowed) return;
		
        base.AutorsShow();
        AudioManager.ClickSound();
    }

    public override void AutorsClose()
    {
        AudioManager.ClickSound();

        base.AutorsClose();
    }

    public override void CatalogShow()
    {
        base.CatalogShow();
        AudioManager.ClickSound();
    }

    public override void CatalogClose()
    {
        base.CatalogClose();
        AudioManager.ClickSound();
    }

    protected override void ProcessSubsOnWindowClose()
    {
        // Subtitles are restored only when a subtitles box exists.
        if (SubtitlesBox.subtitlesBox != null)
            SubtitlesBox.subtitlesBox.RestoreSubs();
    }
    
    public virtual void ShowOptionsMenu(bool state)
    {
        // Acts only on a real change of state, so repeated calls neither pause twice nor log
        // duplicate events. The click and pop-up sounds still play on every call.
        if (optionsWindowAnimator != null && state != optionsWindowAnimator.GetBool(Visible))
        {
            if (state)
            {
            PauseController.instance.Pause();
            }
            else
            {
            PauseController.instance.UnPause();
            }

            EventProcessor.Instance.AddEvent(
                state ? UserEventType.EventType.In : UserEventType.EventType.Out,
                "OptionsMenu");
            optionsWindowAnimator.SetBool(Visible, state);
        }

        AudioManager.ClickSound();
        AudioManager.instance.Play("Pop up");
    }


    public void GoToSpaceHub()
    {
        AudioManager.ClickSound();
        // SceneManager.LoadScene completes on the next frame, so the cleanup calls that follow
        // still run in the current scene.
        SceneManager.LoadScene("SpaceHub");
        QuestController.Instance.LeaveScene();
        SpeechCashe.speechCashe.Stop();
        SubtitlesBox.ChangeStateSubs(false);
        ShowOptionsMenu(false);
    }

    public void SetPlayerWarned()
    {
        playerWarned = true;
    }

    public void SetSceneForExitFromLabs()
    {
        // Exit from a lab returns to the space hub only when it was entered from there;
        // GetPreviouseScene otherwise gives the VR scene.
        needExitToSpaceHub =
            QuestController.Instance.CurrentScene == SPACEHUB_SCENE;
    }

    public void LoadScene(string scene)
    {
        // Settings are saved before leaving so the next scene reads current values.
        SettingsController.Instance.SaveObject();
        QuestController.Instance.LeaveScene();
        SpeechCashe.speechCashe.Stop();
        SubtitlesBox.ChangeStateSubs(false);
        AudioManager.instance.Play("Scene transition");
        SceneLoadController.Instance.LoadScene(scene,
            (out string loadingError) =>
            {
                loadingError = LanguageControl.languagecontrol.GetbyIndex("interface_label_168");
                // Always returning true lets the load proceed with no extra wait condition. The
                // localized text is supplied as the loading error.
                return true; });
    }

    public string GetPreviouseScene()
    {
        if (!needExitToSpaceHub) return VR_SCENE;
        return SPACEHUB_SCENE;
    }

    public override void ExitGame()
    {
        // The options menu is closed, which unpauses if it was open, before the base exit runs.
        NPCAnimations.AllBy();
        ShowOptionsMenu(false);
        base.ExitGame();
    }

    public void ShowCars(bool state)
    {
        // Every voice is silenced first. Showing the cards also stops sound-loading coroutines,
        // while hiding them returns the quest to its previous scene. An open input window is
        // closed either way.
        QuestController.ShutUpEveryoneNPC();
        SpeechCashe.speechCashe.Stop();

        if (state)
        {
            SoundResourceLoader.Instance.StopAllCoroutines();
			CardsViewController.Instance.Show(true);
        }
        else
        {
            QuestController.Instance.LeaveScene();
            QuestController.Instance.SetCurrentScene(QuestController.Instance.PreviousScene);
        }

        if (QuestGUI.Instance.InputWindowShowed)
        {
            QuestGUI.Instance.ShowInput(false);
        }
            
    }

    public void SetMenuButtonsInteractable(bool state)
    {
        mainMenuController.ChangeButtonsInteractivity(state);
    }

    public void StartExit()
    {
        AudioManager.ClickSound();
        if (Assets.Scripts.Naurasha.SendFeedbackHome.sendFeedbackHome != null)
        {
            // ExitGame is passed as both callbacks, so the game exits whichever way the feedback
            // prompt ends. Without the feedback component it exits at once.
            Assets.Scripts.Naurasha.SendFeedbackHome.sendFeedbackHome.AskTest(ExitGame, ExitGame);
        }
        else
        {
            ExitGame();
        }
    }
}
