/*
 * Drives the in-mission UI: pause and unpause, the help and settings windows, free mode, task
 * navigation, speed-up and leaving for another scene. Awake stores the instance in the static
 * missionControl field, and SetSpeedUpActive works through that field. Button interactability is
 * the main shared state, set by pausing, free mode and the delayed SimpleFreeModeOff coroutine;
 * isFreeMode, IsManualPaused and readyForQuit choose which path each close or navigation call
 * takes. Start hooks the help and settings close callbacks and subscribes to sensor events, which
 * DeleteSubscribeSensors removes before a scene change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using GreenHouse.Control;
using UnityEngine.EventSystems;

public class MissionControl : MonoBehaviour, IMission
{
    public static MissionControl missionControl;
    [SerializeField] protected Button freeModeOn, freeModeOff, nextTask, prevTask, restartTask, speedUpTask, speedUpMeasurement, pause, pcSettingsButton;
    [SerializeField] protected GameObject pausePanel;
    [SerializeField] protected Text taskCaption;
    [SerializeField] private GameObject selectionWindow;
    [SerializeField] private Button continueBtn;
    /// <summary>
    /// True from SimpleFreeModeOn until FreeModeOff; it picks which buttons UnPauseGame and the
    /// close handlers re-enable.
    /// </summary>
    protected bool isFreeMode;
    /// <summary>
    /// Mixer level saved by MuteMain for UnMuteMain to restore; 0 if the mixer parameter could not
    /// be read.
    /// </summary>
    private float mainVolume;
    public AudioSource source;
    public AudioMixer mainMixer;
    /// <summary>
    /// Set only by the pause and unpause buttons; while true, closing help or settings closes just
    /// the window and leaves the game paused.
    /// </summary>
    private bool IsManualPaused;

    private const string HELP_SPEECH = "interface_0";
    private const string SETTINGS_SPEECH = "common_speech_34";
    private const string SETTINGS_SAVED_SPEECH = "common_speech_39";
    private const string SETTINGS_CANCELED_SPEECH = "common_speech_40";
    private const string FREE_MODE_OFF_SPEECH = "common_speech_19";
    private const string LOADING_MESSAGE = "interface_label_193";

    private const string BOY_STRING = "Boy";
    private const string HELP_STRING = "help";
    private const string LABORATORY_STRING = "laboratory";

    /// <summary>
    /// True while a delayed settings close or a scene change is pending (readyForQuit false) or
    /// before the task breaker reports the initial lab; navigation, free mode, speed-up and scene
    /// changes return early on it.
    /// </summary>
    public bool IsNotReadyForExecution { get { return !readyForQuit || !BaseTaskBreaker.instance.InitialLab; } }
    /// <summary>
    /// True when already paused or the initial lab is unset; subclasses use it to skip pausing.
    /// </summary>
    protected bool PausePanelNotReady { get { return PauseController.instance.isPaused || !BaseTaskBreaker.instance.InitialLab; } }

    protected virtual void Awake()
    {
        missionControl = this;
    }
    protected virtual void Start()
    {
        // Passes the close handlers to the settings panel and the help window so their buttons
        // call back into this object.
        SettingsPanel.settingsPanel.AddMethodsButtons(SettingsCloseWithSave, SettingsCloseWithoutSave);
        Help.instance.AddMethodButton(HelpClose);
        SpeechCashe.speechCashe.PutMissionSettings();
        FateRobotSpeeches();
        SubscribeSensors();
    }
    public void ChangeSkipSpeedUpButtonSprite(bool measurement)
    {
        // Shows exactly one speed-up button: the measurement one when measurement is true.
        speedUpTask.gameObject.SetActive(!measurement);
        speedUpMeasurement.gameObject.SetActive(measurement);
    }
    /// <summary>
    /// Keeps robot speeches in the speech cache only when the mission's sensor is Sound; any other
    /// sensor removes them.
    /// </summary>
    private void FateRobotSpeeches()
    {
        if (TaskManager.taskManager.sensorType != SensorType.Sound)
        {
            SpeechCashe.speechCashe.RemoveRobotSpeeches();
            return;
        }

        SpeechCashe.speechCashe.PutRobotSpeeches();
    }
    public virtual void TaskCaptionChange(string caption)
    {
        taskCaption.text = caption;
    }
    private void SetSpeedUpActive(bool state)
    {
        // Acts on the static instance rather than this object, and does nothing before an instance
        // has registered.
        if (missionControl == null) return;
        missionControl.speedUpMeasurement.interactable = state;
        missionControl.speedUpTask.interactable = state;
    }

    /// <summary>
    /// Enables the speed-up buttons after a 0.5 s wait; a pending enable is cancelled first, so
    /// repeated calls restart the wait instead of stacking.
    /// </summary>
    public void SpeedUpOn()
    {
        StopSpeedUpCoroutine();
        speedUpOnCoroutine = StartCoroutine(DelayedSpeedUpOn());
    }
    public void SpeedUpOff()
    {
        // Cancelling first keeps a pending delayed enable from turning the buttons back on right
        // after they are disabled.
        StopSpeedUpCoroutine();
        SetSpeedUpActive(false);
    }
    private void StopSpeedUpCoroutine()
    {
        if (speedUpOnCoroutine != null)
            StopCoroutine(speedUpOnCoroutine);
    }
    private Coroutine speedUpOnCoroutine;
    private IEnumerator DelayedSpeedUpOn()
    {
        yield return new CustomWaitForSeconds(0.5f, delegate
        {
            SetSpeedUpActive(true);
        });
    }
    /// <summary>
    /// Marks the pause as user-made so that later help or settings closes keep the game paused.
    /// </summary>
    public void OnPauseClick()
    {
        IsManualPaused = true;
        PauseGame();
    }
    /// <summary>
    /// Does nothing if already paused; otherwise pauses the controller, the boy and the task timer,
    /// shows the panel and locks every navigation, free-mode and speed-up button.
    /// </summary>
    public virtual void PauseGame()
    {
        if (!PauseController.instance.isPaused)
        {
            PauseController.instance.Pause();
            Boy.boy.Pause();
            TaskTimer.taskTimer.PauseTimer();
            ShowPausePanel(true);
            pause.interactable = false;
            freeModeOff.interactable = false;
            freeModeOn.interactable = false;
            nextTask.interactable = false;
            prevTask.interactable = false;
            restartTask.interactable = false;
            SpeedUpOff();
        }
    }
    public static void CloseFact()
    {
        if (!FactGUI.Instance.FactShowed)
            return;

        FactGUI.Instance.Hide();
    }
    /// <summary>
    /// While a scene click state is active, this button replays the fact instead of restarting the
    /// task.
    /// </summary>
    public virtual void Restart()
    {
        if (IsNotReadyForExecution)
            return;
        if (QuestSceneClickController.Instance.SceneClickState != SceneClickState.None)
        {
            FactGUI.Instance.Replay();
            return;
        }

        TaskManager.taskManager.Restart();
    }
    /// <summary>
    /// The same button acts by priority: hide an active fact, else speed up the introduction, else
    /// go to the next task.
    /// </summary>
    public virtual void RunNextTask()
    {
        if (IsNotReadyForExecution)
            return;
        if (QuestSceneClickController.Instance.SceneClickState != SceneClickState.None)
        {
            FactGUI.Instance.Hide();
            return;
        }
        if (TaskManager.taskManager.isRunIntroductionMode)
        {
            SpeedUp();
            return;
        }

        TaskManager.taskManager.GoToNextTask();
    }
    /// <summary>
    /// Sets readyForQuit back to true after delay seconds; the caller must start it as a coroutine.
    /// </summary>
    public IEnumerator ResetChangeMission(float delay)
    {
        yield return new CustomWaitForSecondsRealtime(delay, delegate
        {
            readyForQuit = true;
        });
    }
    public void ShowPausePanel(bool state)
    {
        pausePanel.SetActive(state);
    }
    /// <summary>
    /// Mirrors RunNextTask but moves to the previous task.
    /// </summary>
    public virtual void RunPrevTask()
    {
        if (IsNotReadyForExecution)
            return;
        if (QuestSceneClickController.Instance.SceneClickState != SceneClickState.None)
        {
            FactGUI.Instance.Hide();
            return;
        }

        if (TaskManager.taskManager.isRunIntroductionMode)
        {
            SpeedUp();
            return;
        }

        TaskManager.taskManager.GoToPreviousTask();
    }

    public void OnUnPauseClick()
    {
        IsManualPaused = false;
        UnPauseGame();
    }
    /// <summary>
    /// Re-enables buttons and restarts the current task on every call, but lifts the pause only
    /// when it was not made by the pause button.
    /// </summary>
    public virtual void UnPauseGame()
    {
        if (!isFreeMode)
        {
            pause.interactable = true;
            // Free mode can only be entered while the current sensor is connected.
            freeModeOn.interactable = SensorsController.sensorsController.CurrentSensor.IsConnected;
            freeModeOff.interactable = false;
            nextTask.interactable = true;
            prevTask.interactable = true;
            restartTask.interactable = true;
        }
        else
            freeModeOff.interactable = true;
        SpeedUpOn();

        // OnUnPauseClick clears the manual flag first, so the unpause button always reaches this
        // branch; help and settings closes during a manual pause do not.
        if (!IsManualPaused)
        {
            Boy.boy.UnFreezeAnimationsAndParticles();
            PauseController.instance.UnPause();
            ShowPausePanel(false);
            pause.interactable = true;
        }
            
        // TaskManager.Restart runs whether or not the pause was lifted above.
        TaskManager.taskManager.Restart();
    }

    /// <summary>
    /// Created by each HelpShow and finalized into the Seen statistics event when help closes
    /// without a manual pause.
    /// </summary>
    public EventDetails HelpShowDetails { get; private set; }
    public virtual void HelpShow()
    {
        PauseGame();
        // Pausing comes first; StopAllCoroutines then cancels any pending speed-up enable, delayed
        // close or free-mode restore on this component.
        StopAllCoroutines();
        Help.instance.StateWindowHelp(true);
        HelpShowDetails = new EventDetails();
        MuteAnimationEffects(true);
        SpeechCashe.speechCashe.Play(HELP_SPEECH, false, false);
    }
    /// <summary>
    /// Without a manual pause it restores buttons, unpauses and logs the help event; during a
    /// manual pause it only stops the speech and closes the window through CloseWindowInPause.
    /// </summary>
    public virtual void HelpClose()
    {
        SubtitlesBox.ChangeStateSubs(false);
        if (!IsManualPaused)
        {
            // Outside free mode the navigation buttons come back through SimpleFreeModeOff with no
            // delay.
            if (!isFreeMode)
                StartCoroutine(SimpleFreeModeOff(0f));
            Help.instance.StateWindowHelp(false);
            MuteAnimationEffects(false);
            SpeechCashe.speechCashe.Stop();
            UnPauseGame();
            Statistics.statistics.AddEvent(UserEventType.EventType.Seen, HELP_STRING, HelpShowDetails.GetFinal(float.NaN));
        }
        else
        {
            SpeechCashe.speechCashe.Stop();
            CloseWindowInPause(delegate
            {
                Help.instance.StateWindowHelp(false);
            });
        }
    }

    /// <summary>
    /// Saves the current Boy mixer level before dropping it to -80; if the read fails, the saved
    /// level is 0, which UnMuteMain then restores.
    /// </summary>
    protected void MuteMain()
    {
        if (mainMixer.GetFloat(BOY_STRING, out float vol))
            mainVolume = vol;
        else
        {
            mainVolume = 0;
            Debug.Log("Can't get volume settings");
        } 
        mainMixer.SetFloat(BOY_STRING, -80f);
    }
    protected void UnMuteMain()
    {
        mainMixer.SetFloat(BOY_STRING, mainVolume);
    }

    /// <summary>
    /// Created in SettingsShow; both close handlers read it, so they rely on SettingsShow having
    /// run first.
    /// </summary>
    public EventDetails settingsDetails = null;
    public EventDetails SettingsDetails => settingsDetails;

    /// <summary>
    /// Cleared while a delayed settings close or a scene change is pending; it blocks guarded
    /// actions and repeated settings closes until a close callback or ResetChangeMission sets it
    /// again.
    /// </summary>
    public bool readyForQuit = true;
    /// <summary>
    /// Waits time seconds, the length of the confirmation speech, then closes settings, unpauses
    /// and, outside the introduction, restarts the task with the saved settings.
    /// </summary>
    protected virtual IEnumerator UnPauseAfterWithSave(float time)
    {
        readyForQuit = false;
        yield return new CustomWaitForSecondsRealtime(time, delegate
        {
            SettingsPanel.settingsPanel.StateSettingsWindow(false);
            UnPauseGame();
            if (!TaskManager.taskManager.isRunIntroductionMode)
                TaskManager.taskManager.RestartAfterSave();
            readyForQuit = true;
            SpeechCashe.speechCashe.Stop();
            MuteAnimationEffects(false);
        });
    }
    protected virtual IEnumerator UnPauseAfterWithoutSave(float time)
    {
        readyForQuit = false;
        yield return new CustomWaitForSecondsRealtime(time, delegate
        {
            SettingsPanel.settingsPanel.StateSettingsWindow(false);
            UnPauseGame();
            readyForQuit = true;
            SpeechCashe.speechCashe.Stop();
            MuteAnimationEffects(false);
        });
    }
    public virtual void SettingsShow()
    {
        // Records the active scene name for the settings statistics event.
        settingsDetails = new EventDetails() { location = SceneManager.GetActiveScene().name };
        PauseGame();
        MuteAnimationEffects(true);
        StopAllCoroutines();
        // The panel opens from the Initing callback after 0.01 s; StopAllCoroutines above cancels
        // any pending close left from an earlier window.
        StartCoroutine(SettingsPanel.settingsPanel.Initing(0.01f, delegate
        {
            SettingsPanel.settingsPanel.StateSettingsWindow(true);
            SpeechCashe.speechCashe.Play(SETTINGS_SPEECH, false, false);
            SettingsPanel.settingsPanel.SlideUp();
        }));
    }

    /// <summary>
    /// Stops statistics, then quits the application after 2 seconds.
    /// </summary>
    public virtual void ExitGame()
    {
        Statistics.statistics.Stop();
        StartCoroutine(nameof(Exit), 2.0f);
    }
    protected virtual IEnumerator Exit(float time)
    {
        yield return new CustomWaitForSecondsRealtime(time, () => Application.Quit());
    }

    /// <summary>
    /// Ignored while an earlier close is still pending. If the panel check fails, a warning is
    /// shown and the window stays open with nothing saved.
    /// </summary>
    public virtual void SettingsCloseWithSave()
    {
        if (!readyForQuit) return;

        if (!SettingsPanel.settingsPanel.CheckUnSkippingTasks())
        {
            SettingsPanel.settingsPanel.ShowWarningWindow(true);

            return;
        }
        Statistics.statistics.AddEvent(UserEventType.EventType.SettingsUsed, LABORATORY_STRING, settingsDetails.GetFinal(float.NaN));
        SettingsPanel.settingsPanel.StopSound();
        SettingsPanel.settingsPanel.Save();

        // Except in the introduction, check and first calibration tasks, the current task resets
        // to the first task not skipped; with tasks 0 and 1 skipped and task 2 not, CurrentTaskNum
        // becomes 2, so at least one task must stay unskipped.
        if (TaskManager.taskManager.currentTask != TaskManager.taskManager.introductionMode
            && TaskManager.taskManager.currentTask != TaskManager.taskManager.checkMode
            && TaskManager.taskManager.currentTask != TaskManager.taskManager.firstColibrationTask)
        {
            TaskManager.taskManager.CurrentTaskNum = TaskManager.taskManager.tasks.FindIndex(task => !task.isSkip);
            TaskManager.taskManager.currentTask = TaskManager.taskManager.tasks[TaskManager.taskManager.CurrentTaskNum];
        }

        SpeechCashe.speechCashe.Play(SETTINGS_SAVED_SPEECH, false, false);
        // During a manual pause the window just closes and the caption is refreshed for the
        // current mode; otherwise buttons are restored and the unpause waits for the saved speech.
        if (IsManualPaused)
            CloseWindowInPause(delegate
            {
                SettingsPanel.settingsPanel.StateSettingsWindow(false);
                TaskCaptionChange(isFreeMode ? TaskManager.taskManager.freeMode.label : TaskManager.taskManager.currentTask.label);
            });
        else
        {
            if (!isFreeMode)
                StartCoroutine(SimpleFreeModeOff(0f));
            // PlayTime is read after the saved speech starts, so the delay matches that speech.
            StartCoroutine(nameof(UnPauseAfterWithSave), SpeechCashe.speechCashe.PlayTime);
        }
    }
    public virtual void SettingsCloseWithoutSave()
    {
        if (!readyForQuit) return;
        // The cancelled close is logged as unsuccessful.
        settingsDetails.unsuccessful = true;
        Statistics.statistics.AddEvent(UserEventType.EventType.SettingsUsed, LABORATORY_STRING, settingsDetails.GetFinal(float.NaN));
        SettingsPanel.settingsPanel.StopSound();
        SpeechCashe.speechCashe.Play(SETTINGS_CANCELED_SPEECH, false, false);
        if (IsManualPaused)
            CloseWindowInPause(delegate
            {
                SettingsPanel.settingsPanel.StateSettingsWindow(false);
            });
        else
        {
            if (!isFreeMode)
                StartCoroutine(SimpleFreeModeOff(0f));
            StartCoroutine(nameof(UnPauseAfterWithoutSave), SpeechCashe.speechCashe.PlayTime);
        }
    }
    /// <summary>
    /// With no connected sensor, the current task switches to check mode before the window closes.
    /// </summary>
    protected virtual void CloseWindowInPause(Action stateWindow)
    {
        if (!SensorsController.sensorsController.CurrentSensor.IsConnected)
        {
            TaskManager.taskManager.currentTask = TaskManager.taskManager.checkMode;
        }

        stateWindow();
        MuteAnimationEffects(false);
    }

    /// <summary>
    /// Changes the free-mode button only while neither paused nor in free mode, so those states
    /// keep their own button settings.
    /// </summary>
    public virtual void BlockedFreeMode(bool state)
    {
        if (!PauseController.instance.isPaused && !isFreeMode)
            freeModeOn.interactable = state;
    }
    protected virtual void SimpleFreeModeOn()
    {
        freeModeOn.interactable = false;
        freeModeOff.interactable = true;
        nextTask.interactable = false;
        prevTask.interactable = false;
        restartTask.interactable = false;
        SpeedUpOff();
        pause.interactable = true;
        isFreeMode = true;
    }
    /// <summary>
    /// When the task manager is not ready for free mode, the button is disabled and nothing else
    /// changes.
    /// </summary>
    public virtual void FreeModeOn()
    {
        if (IsNotReadyForExecution)
            return;
        if (!TaskManager.taskManager.IsFreeModeReady)
        {
            BlockedFreeMode(false);
            return;
        }

        CloseFact();
        SimpleFreeModeOn();
        TaskManager.taskManager.FreeModeOn();
        FreeModeBarController.instance.FreeModeOn();
    }

    /// <summary>
    /// Acts only for the Power sensor type, locking navigation, free-mode and PC settings buttons;
    /// EnableTaskChange restores them from the task manager's free-mode state.
    /// </summary>
    public virtual void DisableTaskChange()
    {
        if (SceneSensorConnector.instance.sensorType != SensorType.Power)
            return;
        nextTask.interactable = false;
        prevTask.interactable = false;
        restartTask.interactable = false;
        freeModeOn.interactable = false;
        freeModeOff.interactable = false;
        pcSettingsButton.interactable = false;
    }
    public virtual void EnableTaskChange()
    {
        if (SceneSensorConnector.instance.sensorType != SensorType.Power)
            return;
        freeModeOn.interactable = !TaskManager.taskManager.isRunFreeMode;
        freeModeOff.interactable = TaskManager.taskManager.isRunFreeMode;
        nextTask.interactable = !TaskManager.taskManager.isRunFreeMode;
        prevTask.interactable = !TaskManager.taskManager.isRunFreeMode;
        restartTask.interactable = !TaskManager.taskManager.isRunFreeMode;
        pcSettingsButton.interactable = true;
    }

    /// <summary>
    /// With a connected sensor the off speech plays, and both the task manager's return and the
    /// button restore wait for its length; without one, buttons return after 0.2 s unless manually
    /// paused, and the task manager leaves free mode at once.
    /// </summary>
    public virtual void FreeModeOff()
    {
        FreeModeBarController.instance.FreeModeOff();
        freeModeOff.interactable = false;
        isFreeMode = false;
        if (SensorsController.sensorsController.CurrentSensor.IsConnected)
        {
            SpeechCashe.speechCashe.Play(FREE_MODE_OFF_SPEECH, false, true);
            if(Boy.boy.IsTalk)
                Boy.boy.HardPlayTalk();
            TaskManager.taskManager.FreeModeOff(SpeechCashe.speechCashe.PlayTime);
            StartCoroutine(SimpleFreeModeOff(SpeechCashe.speechCashe.PlayTime));
        }
        else
        {
            if (!IsManualPaused)
                StartCoroutine(SimpleFreeModeOff(0.2f));
            else
                isFreeMode = false;
            TaskManager.taskManager.FreeModeOff(0f);
        }
    }

    /// <summary>
    /// Re-enables navigation, free mode and speed-up after time seconds, except while either
    /// calibration task is current, when the buttons are left as they are.
    /// </summary>
    protected virtual IEnumerator SimpleFreeModeOff(float time)
    {
        yield return new CustomWaitForSecondsRealtime(time, delegate
        {
            if (TaskManager.taskManager.currentTask == TaskManager.taskManager.firstColibrationTask
                || TaskManager.taskManager.currentTask == TaskManager.taskManager.secondColibrationTask)
                return;
            freeModeOn.interactable = SensorsController.sensorsController.CurrentSensor.IsConnected;
            nextTask.interactable = true;
            prevTask.interactable = true;
            restartTask.interactable = true;
            SpeedUpOn();
            pause.interactable = true;
        });
    }

    /// <summary>
    /// Hides subtitles first; an active fact is hidden instead of speeding up. The speed-up buttons
    /// are disabled before the task manager speeds up, and only SpeedUpOn enables them again.
    /// </summary>
    public virtual void SpeedUp()
    {
        if (IsNotReadyForExecution)
            return;
        SubtitlesBox.ChangeStateSubs(false);
        if (QuestSceneClickController.Instance.SceneClickState != SceneClickState.None)
        {
            FactGUI.Instance.Hide();
            return;
        }

        SpeedUpOff();
        TaskManager.taskManager.SpeedUp();
    }
    /// <summary>
    /// Clearing readyForQuit blocks further guarded actions during the one-second wait before the
    /// scene loads; sensor events are unsubscribed before leaving.
    /// </summary>
    public virtual void Home()
    {
        if (IsNotReadyForExecution)
            return;
        readyForQuit = false;
        MainControl.maincontrol.download = true;
        UnPauseGame();
        DeleteSubscribeSensors();
        QuestController.Instance.LeaveScene();
        ChangeScene();
    }
    public virtual void StartMission(MissionBox.Mission mission)
    {
        if (IsNotReadyForExecution)
            return;
        readyForQuit = false;
        // Clears a manual pause so UnPauseGame fully unpauses before the scene changes.
        OnUnPauseClick();
        // The current mission location's tasks are destroyed and the new location prepared before
        // its name is stored for LoadNextScene.
        GameDataController.gameDataComtroller.GetController(MissionBox.GetLocation(TaskManager.taskManager.mission)).DestroyTasks();
        GameDataController.gameDataComtroller.PrepareLocation(MissionBox.GetLocation(mission));
        PlayerSettings.SetCurrentScene(mission.ToString());
        DeleteSubscribeSensors();
        QuestController.Instance.LeaveScene();
        ChangeScene();
    }
    /// <summary>
    /// Mutes or unmutes the energy and light panel sounds, whichever of the two sit on the free
    /// mode bar object.
    /// </summary>
    protected virtual void MuteAnimationEffects(bool state)
    {
        if (FreeModeBarController.instance.GetComponent<EnergoPanel>() != null)
            FreeModeBarController.instance.GetComponent<EnergoPanel>().MuteElectroAudio(state);
        if (FreeModeBarController.instance.GetComponent<LightPanel>() != null)
            FreeModeBarController.instance.GetComponent<LightPanel>().MuteSound(state);
    }
    protected virtual void ResetButtons()
    {
        SensorPanel.sensorPanel.ResetStateButton();
    }
    /// <summary>
    /// Resets the sensor panel buttons now and after each connected-sensor result or error; Home
    /// and StartMission pair it with DeleteSubscribeSensors.
    /// </summary>
    public virtual void SubscribeSensors()
    {
        ResetButtons();
        SensorsController.sensorsController.OnGetConnectedSensors += ResetButtons;
        SensorsController.sensorsController.OnGetConnectedSensorsError += ResetButtons;
    }
    public virtual void DeleteSubscribeSensors()
    {
        SensorsController.sensorsController.OnGetConnectedSensors -= ResetButtons;
        SensorsController.sensorsController.OnGetConnectedSensorsError -= ResetButtons;
    }

    /// <summary>
    /// Stops the quest and closes any fact, then loads the stored scene one second later through
    /// Invoke.
    /// </summary>
    protected virtual void ChangeScene()
    {
        TaskManager.taskManager.StopQuest();
        SceneSensorConnector.instance.ChangeScene();
        CloseFact();
        Invoke(nameof(LoadNextScene), 1f);
    }
    void LoadNextScene()
    {
        // The loading text comes from the language table, and the callback always returns true.
        SceneLoadController.Instance.LoadScene(PlayerSettings.GetCurrentScene(),
            (out string msg) =>
            {
                msg = LanguageControl.languagecontrol.GetbyIndex(LOADING_MESSAGE);
                return true;
            }, null);
    }

    public virtual void ShowCars(bool state)
    {
        if (IsNotReadyForExecution)
            return;
        CardsViewController.Instance.Show(state);
    }

    public void OnContinue()
    {
        UnPauseGame();
    }

    /// <summary>
    /// Shows the selection window, which OnHasConnected checks when opening sign-up.
    /// </summary>
    public void OnCancelAuth()
    {
        selectionWindow.SetActive(true);
    }

    /// <summary>
    /// On connection, pauses if not already paused and opens sign-up with its flag true only when
    /// the selection window is hidden; the continue button is enabled only while not connected.
    /// </summary>
    public void OnHasConnected(bool state)
    {
        if (state)
        {
            if (!PauseController.instance.isPaused)
                PauseGame();
            Statistics.SignUp.Show(!selectionWindow.activeSelf, "");
        }
        continueBtn.interactable = !state;
    }
}
