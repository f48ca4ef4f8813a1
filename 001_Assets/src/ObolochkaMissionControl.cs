/*
 * Mission-scene control that adds video help. If the mission's help video is not yet recorded as
 * played, Start opens it after a short delay. VideoHelpShow switches to free mode without the NPC
 * line, mutes the scene and starts the HelpPlayer. VideoHelpClose logs the view and marks the
 * video played once at least half of its elements were reached, then restores task flow and sound.
 * Pausing, help, settings, Home and mission changes first close any open fact. Home and
 * StartMission also hide the spam window.
 */
using System.Collections;
using Assets.Scripts.Naurasha;
using UnityEngine;
using UnityEngine.UI;

public class ObolochkaMissionControl : MissionControl
{
    public static new ObolochkaMissionControl instance => missionControl as ObolochkaMissionControl;

    [SerializeField] protected Button videoHelpButton;
    [SerializeField] protected GameObject videohelp;
    [SerializeField] protected HelpPlayer videoplayer;
    
    private const float delayAfterStartVideoHelp = 0.25f;

    public bool isVideoHelp;
    public bool wasFreeMode;

    private System.Action SceneChange;
    private SimpleEventDetails videoHelpShow;
    
    /// <summary>
    /// A persisted per-mission flag, kept only for missions 1, 2, 3 and 5. Other missions read as
    /// already played, so they never auto-open, and writes for them are ignored.
    /// </summary>
    protected bool wasVideoPlayed
    {
        get
        {
            switch (TaskManager.taskManager.Mission)
            {
                case MissionBox.Mission.Mission1:
                    return PlayerSettings.wasTemperatureVideoPlayed();
                case MissionBox.Mission.Mission2:
                    return PlayerSettings.wasLightVideoPlayed();
                case MissionBox.Mission.Mission3:
                    return PlayerSettings.wasSoundVideoPlayed();
                case MissionBox.Mission.Mission5:
                    return PlayerSettings.wasElectricVideoPlayed();
                default:
                    return true;
            }
        }
        set
        {
            switch (TaskManager.taskManager.Mission)
            {
                case MissionBox.Mission.Mission1:
                    PlayerSettings.SetTemperatureVideoPlayed(value);
                    break;
                case MissionBox.Mission.Mission2:
                    PlayerSettings.SetLightVideoPlayed(value);
                    break;
                case MissionBox.Mission.Mission3:
                    PlayerSettings.SetSoundVideoPlayed(value);
                    break;
                case MissionBox.Mission.Mission5:
                    PlayerSettings.SetElectricVideoPlayed(value);
                    break;
            }
        }
    }

    protected override void Awake()
    {
        // Only registers this as the mission control.
        missionControl = this;
    }

    protected override void Start()
    {
        base.Start();

        if (!wasVideoPlayed)
            StartCoroutine(AutoOpenVideoHelp());

        // Hides the spam window if one exists. It is invoked from Home and StartMission.
        SceneChange = delegate
        {
            if (SpamController.Instance != null)
            {
                SpamController.Instance.Hide();
            }
        };
    }

    private IEnumerator AutoOpenVideoHelp()
    {
        // Passes the 0.25 s delay and VideoHelpShow to CustomWaitForSeconds.
        yield return new CustomWaitForSeconds(delayAfterStartVideoHelp, VideoHelpShow);
    }

    public override void BlockedFreeMode(bool state)
    {
        base.BlockedFreeMode(state);
        videoHelpButton.interactable = state;
    }

    public override void PauseGame()
    {
        // Returns early when already paused, so a repeated pause neither closes the fact nor
        // pauses again.
        if (PauseController.instance.isPaused)
        {
            return;
        }

        CloseFact();
        base.PauseGame();
    }

    public override void HelpShow()
    {
        CloseFact();
        base.HelpShow();
    }

    public override void SettingsShow()
    {
        CloseFact();
        base.SettingsShow();
    }
    
    public override void FreeModeOn()
    {
        CloseFact();
        SimpleFreeModeOn();
        FreeModeBarController.instance.FreeModeOn();

        // During video help, free mode starts directly; otherwise it starts after the NPC's line
        // finishes.
        if (!isVideoHelp)
            QuestController.GetNPC("naurasha_school").Say(FREE_MODE_ON, _ => TaskManager.taskManager.FreeModeOn());
        else
            TaskManager.taskManager.FreeModeOn();
    }

    public override void FreeModeOff()
    {
    }

    public override void EnableTaskModeButtons()
    {
        base.EnableTaskModeButtons();
        wasFreeMode = false;
        // Video help is available in task mode only while the current sensor is connected.
        videoHelpButton.interactable = SensorsController.TypedInstance.IsCurrentSensorConnected();
    }

    public override void Home()
    {
        // Records the scene to return to before the fact closes and the base Home runs.
        PlayerSettings.SetCurrentScene(ObolochkaMainControl.instance.GetPreviouseScene());
        CloseFact();
        SceneChange?.Invoke();
        base.Home();
    }

    public override void StartMission(MissionBox.Mission mission)
    {
        base.StartMission(mission);
        CloseFact();
        SceneChange?.Invoke();
    }

    public void VideoHelpShow()
    {
        isVideoHelp = true;
        UnPauseGame();
        FreeModeOn();

        SubtitlesBox.ChangeStateSubs(false);
        SubtitlesBox.subtitlesBox.ChangeOrderSubs(false);

        // VideoHelpClose reads this object, so Close must follow a Show.
        videoHelpShow = new SimpleEventDetails();

        MuteMain();
        MuteAnimationEffects(true);
        // Clears any pause left on the help player before Play, restoring the time scale and
        // buttons.
        videoplayer.UnPause();
        videohelp.SetActive(true);

        videoplayer.Play();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "VideoHelpShow");
    }

    public void VideoHelpClose()
    {
        SubtitlesBox.subtitlesBox.ChangeOrderSubs(true);

        EventProcessor.Instance.AddEvent(UserEventType.EventType.Seen, "video help", videoHelpShow.GetFinal());
        // For example, 4 elements with currentElement 2 gives 0.5, which marks the video played.
        // An empty element list gives 1.
        if (videoplayer.progress >= 0.5f) wasVideoPlayed = true;

        if (!wasFreeMode) FreeModeOff();
        else TaskManager.taskManager.OnUnPause();

        UnMuteMain();
        videoplayer.Stop();
        // Stop runs first, then UnPause restores the time scale if the help was closed while
        // paused; UnPause returns at once when not paused.
        videoplayer.UnPause();
    }

    public void Feedback()
    {
        SendFeedbackHome.sendFeedbackHome.ShowSendWindow();
    }
}
