/*
 * Drives the in-mission control bar. It turns the task navigation, speed-up, pause, free mode and
 * settings buttons on and off, and sends clicks on to the TaskManager, PauseController, Help and
 * SettingsPanel singletons. Awake publishes the instance through the static missionControl field.
 * Start registers the settings and help close callbacks, subscribes to sensor, reward and
 * authorization events, and then puts the buttons into their starting state. Two pause states are
 * kept: PauseController.isPaused covers any pause, while IsUserPaused marks a pause from the pause
 * button, and help and settings closing branch on it. Callbacks queued through AddToUnPause run
 * once, on the next UnPauseGame.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class MissionControl : MonoBehaviour, IMission
    {
        /// <summary>
        /// Starts as an empty delegate, so ContinueSimulation can raise it without a null check
        /// while nothing listens.
        /// </summary>
        public static event Action OnContinueSimulation = () => { };
        /// <summary>
        /// Shared instance assigned in Awake, including each subclass's Awake override;
        /// SensorButton and the subclasses' Instance properties read it.
        /// </summary>
        public static MissionControl missionControl;

        [SerializeField] protected Button freeModeOn;

        [SerializeField] protected Button freeModeOff;

        [SerializeField] protected Button nextTask;

        [SerializeField] protected Button prevTask;

        [SerializeField] protected Button restartTask;

        [SerializeField] protected Button speedUpTask;

        [SerializeField] protected Button speedUpMeasurement;

        [SerializeField] protected Button pause;

        [SerializeField] protected Button pcSettingsButton;

        [SerializeField] protected GameObject pausePanel;

        [SerializeField] protected Text taskCaption;

        [SerializeField] private GameObject selectionWindow;

        [SerializeField] private Button continueBtn;

        [SerializeField] MissionControlKeyboardListener keyboardListener;

        /// <summary>
        /// Mixer level saved by MuteMain for UnMuteMain to restore; it is set to 0 when the mixer
        /// parameter can't be read.
        /// </summary>
        private float mainVolume;

        public AudioMixer mainMixer;

        /// <summary>
        /// Keys passed to SpeechCashe, LanguageControl and EventProcessor; BOY_STRING is also the
        /// exposed AudioMixer parameter that MuteMain and UnMuteMain use, and MAIN is the scene
        /// name stored by Home.
        /// </summary>
        protected const string HELP_SPEECH = "interface_0";
        public const string SETTINGS_SPEECH = "common_speech_34";
        protected const string SETTINGS_SAVED_SPEECH = "common_speech_39";
        protected const string SETTINGS_CANCELED_SPEECH = "common_speech_40";
        public const string FREE_MODE_ON = "common_speech_18";
        public const string FREE_MODE_OFF_SPEECH = "common_speech_19";
        protected const string LOADING_MESSAGE = "interface_label_193";
        protected const string BOY_STRING = "Boy";
        protected const string HELP_STRING = "help";
        protected const string MAIN = "Main";
        protected const string LABORATORY_STRING = "laboratory";

        /// <summary>
        /// Set only by OnPauseClick and cleared only by OnUnPauseClick; pauses from help, settings
        /// or other windows leave it alone, which is how the close handlers know whether to resume
        /// play.
        /// </summary>
        public bool IsUserPaused { get; private set; }
        /// <summary>
        /// Rebuilt on every SettingsShow, so the settings close handlers, which call GetFinal on
        /// it, expect SettingsShow to have run first.
        /// </summary>
        public EventDetails settingsDetails;

        protected virtual void Awake()
        {
            missionControl = this;
        }

        /// <summary>
        /// The close callbacks are registered before Subscribe, and Init then leaves task change
        /// and speed-up disabled until OnIntroStarted enables them.
        /// </summary>
        protected virtual void Start()
        {
            SettingsPanel.settingsPanel.AddMethodsButtons(SettingsCloseWithSave, SettingsCloseWithoutSave);
            Help.instance.AddMethodButton(HelpClose);
            Subscribe();
            Init();
        }

        #region UI changing

        /// <summary>
        /// Shows exactly one of the two speed-up buttons: true shows the measurement one and hides
        /// the task one.
        /// </summary>
        public void ChangeSkipSpeedUpButtonSprite(bool measurement)
        {
            speedUpTask.gameObject.SetActive(!measurement);
            speedUpMeasurement.gameObject.SetActive(measurement);
        }

        public void TaskCaptionChange(string caption)
        {
            taskCaption.text = caption;
        }

        public void Init()
        {
            SpeedUpOff();
            SetTaskChangeButtons(false);
            EnableKeyboardListener();
        }

        public void OnIntroStarted()
        {
            SpeedUpOn();
            SetTaskChangeButtons(true);
        }
        #endregion

        #region speedUp
        /// <summary>
        /// Changes only whether the buttons can be pressed; ChangeSkipSpeedUpButtonSprite decides
        /// which one is visible.
        /// </summary>
        private void SetSpeedUpActive(bool state)
        {
            speedUpMeasurement.interactable = state;
            speedUpTask.interactable = state;
        }

        /// <summary>
        /// PauseGame disables speed-up, so this keeps a caller from turning it back on while the
        /// game is paused.
        /// </summary>
        public void SpeedUpOnWithPauseCheck()
        {
            if (!PauseController.instance.isPaused)
                SpeedUpOn();
        }

        public void SpeedUpOn()
        {
            SetSpeedUpActive(true);
        }
        public void SpeedUpOff()
        {
            SetSpeedUpActive(false);
        }
        #endregion

        #region MenuControll
        /// <summary>
        /// If the game is already paused, for example with help open, PauseGame does nothing but
        /// the flag is still set, so the later close takes the user-pause path and the game stays
        /// paused.
        /// </summary>
        public void OnPauseClick()
        {
            PauseGame();
            this.IsUserPaused = true;
        }

        /// <summary>
        /// Does nothing when already paused, so the button state is not applied twice;
        /// SetFreeModeButtons(false, true) disables both free mode buttons.
        /// </summary>
        public virtual void PauseGame()
        {
            if (!PauseController.instance.isPaused)
            {
                PauseController.instance.Pause();
                TaskManager.taskManager.Pause();
                ShowPausePanel(true);
                SetPauseButton(false);
                SetFreeModeButtons(false, true);
                SetTaskChangeButtons(false);
                SpeedUpOff();
            }
        }

        void SetTaskChangeButtons(bool interactable)
        {
            nextTask.interactable = interactable;
            prevTask.interactable = interactable;
            restartTask.interactable = interactable;
        }

        /// <summary>
        /// With isFreeModeOnSame true, both buttons get freeModeOffState; with false they are
        /// opposite, so (true, false) enables the off button and disables the on button.
        /// </summary>
        public void SetFreeModeButtons(bool freeModeOffState, bool isFreeModeOnSame = true)
        {
            freeModeOff.interactable = freeModeOffState;
            freeModeOn.interactable = isFreeModeOnSame ? freeModeOffState : !freeModeOffState;
        }

        public void DisableFreeModeOffButton()
        {
            freeModeOff.interactable = false;
        }

        void SetPauseButton(bool interactable)
        {
            pause.interactable = interactable;
        }

        void SetPcSettingsButton(bool interactable)
        {
            pcSettingsButton.interactable = interactable;
        }

        /// <summary>
        /// Static, so scene-change and auth handlers can call it; it returns at once when no fact
        /// is shown.
        /// </summary>
        public static void CloseFact()
        {
            if (!FactGUI.Instance.FactShowed)
                return;
            FactGUI.Instance.OnClickHide();
        }

        public void Restart()
        {
            TaskManager.taskManager.Restart();
        }

        public void RunNextTask()
        {
            TaskManager.taskManager.RunNextTask();
        }

        public void ShowPausePanel(bool state)
        {
            pausePanel.SetActive(state);
        }

        public void RunPrevTask()
        {
            TaskManager.taskManager.RunPreviousTask();
        }



        public void OnUnPauseClick()
        {
            UnPauseGame();
            this.IsUserPaused = false;
        }

        /// <summary>
        /// Used when a window closes: if the player paused with the pause button, the game stays
        /// paused after the window goes away.
        /// </summary>
        public void TryUnPauseOnSettingsClose()
        {
            if (!IsUserPaused)
                UnPauseGame();
        }

        public void EnableTaskChangeButtons()
        {
            SetPauseButton(true);
            SetTaskChangeButtons(true);
        }


        /// <summary>
        /// Does not check isPaused first. The queued task callbacks run last, after
        /// TaskManager.OnUnPause, and only the pause button is re-enabled here; task change and
        /// speed-up buttons need their own calls.
        /// </summary>
        public void UnPauseGame()
        {
            PauseController.instance.UnPause();
            ShowPausePanel(false);
            SetPauseButton(true);
            TaskManager.taskManager.OnUnPause();
            ExecuteTaskUnPause();
        }
        #endregion

        #region HelpControll

        /// <summary>
        /// Created fresh on each HelpShow and finalised into the Seen event only when help closes
        /// from a window pause.
        /// </summary>
        public EventDetails HelpShowDetails { get; private set; }


        /// <summary>
        /// The game is paused before the help window opens, and animation sounds are muted before
        /// the help speech starts, so they don't overlap.
        /// </summary>
        public virtual void HelpShow()
        {
            PauseGame();
            Help.instance.StateWindowHelp(true);
            HelpShowDetails = new EventDetails();
            MuteAnimationEffects(true);
            SpeechCashe.speechCashe.Play(HELP_SPEECH, null);
        }

        /// <summary>
        /// When the player paused by hand, the game stays paused and no event is logged; otherwise
        /// TaskManager re-enables the task buttons, the game resumes, and a Seen event for help is
        /// recorded.
        /// </summary>
        public void HelpClose()
        {
            SubtitlesBox.ChangeStateSubs(false);
            if (IsUserPaused)
                HelpCloseUserPause();
            else
                HelpCloseWindowPause();
        }

        void HelpCloseUserPause()
        {
            SpeechCashe.speechCashe.Stop();
            Help.instance.StateWindowHelp(false);
            MuteAnimationEffects(false);
        }

        void HelpCloseWindowPause()
        {
            TaskManager.taskManager.EnableTaskModeButtons();
            Help.instance.StateWindowHelp(false);
            MuteAnimationEffects(false);
            SpeechCashe.speechCashe.Stop();
            UnPauseGame();
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Seen, HELP_STRING,
                HelpShowDetails.GetFinal());
        }
        #endregion

        #region MuteSounds

        /// <summary>
        /// Saves the current level and drops the parameter to -80 dB, the mixer's floor; if
        /// GetFloat fails, 0 is saved, so UnMuteMain later sets 0 dB.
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
            mainMixer.SetFloat(BOY_STRING, -80);
        }

        protected void UnMuteMain()
        {
            mainMixer.SetFloat(BOY_STRING, mainVolume);
        }
        #endregion

        #region Settings

        public EventDetails SettingsDetails => settingsDetails;
        /// <summary>
        /// The details are created before pausing so they record the scene that was active when
        /// settings opened.
        /// </summary>
        public virtual void SettingsShow()
        {
            settingsDetails = new EventDetails() { location = SceneManager.GetActiveScene().name };
            PauseGame();
            MuteAnimationEffects(true);
            SettingsPanel.settingsPanel.Init();
        }

        /// <summary>
        /// Runs when the confirmation speech ends; false means the speech was cut off and the
        /// window stays open. With save, the unpause queue is replaced so ExitReactionAfterSave
        /// runs during the UnPauseGame below, after the actual tasks have already been reset.
        /// </summary>
        protected void SettingsClosed(bool fullListenedNaurashaSpeech, bool withSave)
        {
            if (!fullListenedNaurashaSpeech)
                return;

            if (withSave)
            {
                ResetTaskUnPause(TaskManager.taskManager.ExitReactionAfterSave);
                TaskManager.taskManager.OnSettingsSavedResetActualTasks();
            }

            SettingsPanel.settingsPanel.StateSettingsWindow(false);
            SpeechCashe.speechCashe.Stop();

            UnPauseGame();
            MuteAnimationEffects(false);
        }

        /// <summary>
        /// If CheckUnSkippingTasks fails, only the warning window is shown: nothing is saved or
        /// logged, and settings stay open.
        /// </summary>
        public virtual void SettingsCloseWithSave()
        {
            if (!SettingsPanel.settingsPanel.CheckUnSkippingTasks())
            {
                SettingsPanel.settingsPanel.ShowWarningWindow(true);
                return;
            }

            EventProcessor.Instance.AddEvent(UserEventType.EventType.SettingsUsed, LABORATORY_STRING, settingsDetails.GetFinal());
            SettingsPanel.settingsPanel.StopSound();
            SettingsPanel.settingsPanel.Save();
            SettingsCloseCheckPause(true);
        }

        /// <summary>
        /// Marks the details unsuccessful before logging, so the SettingsUsed event tells a cancel
        /// from a save.
        /// </summary>
        public void SettingsCloseWithoutSave()
        {
            settingsDetails.unsuccessful = true;
            EventProcessor.Instance.AddEvent(UserEventType.EventType.SettingsUsed, LABORATORY_STRING, settingsDetails.GetFinal());
            SettingsPanel.settingsPanel.StopSound();
            SettingsCloseCheckPause(false);
        }

        void SettingsCloseCheckPause(bool withSave)
        {
            if (IsUserPaused)
                SettingsCloseUserPause(withSave);
            else
                SettingsCloseWindowPause(withSave);
        }

        /// <summary>
        /// The window closes at once while the confirmation plays, and the game stays paused; with
        /// save, both TaskManager calls wait in the unpause queue until the player presses unpause.
        /// </summary>
        void SettingsCloseUserPause(bool withSave)
        {
            if (withSave)
            {
                SpeechCashe.speechCashe.Play(SETTINGS_SAVED_SPEECH, null);
                SettingsPanel.settingsPanel.StateSettingsWindow(false);
                ResetTaskUnPause(() =>
                {
                    TaskManager.taskManager.ExitReactionAfterSave();
                    TaskManager.taskManager.OnSettingsSavedResetActualTasks();
                });
                MuteAnimationEffects(false);
            }
            else
            {
                SpeechCashe.speechCashe.Play(SETTINGS_CANCELED_SPEECH, null);
                SettingsPanel.settingsPanel.StateSettingsWindow(false);
                MuteAnimationEffects(false);
            }
        }

        /// <summary>
        /// Plays the saved or canceled confirmation and closes settings when it finishes; pressing
        /// again while that same clip is still playing stops it and closes at once.
        /// </summary>
        void SettingsCloseWindowPause(bool withSave)
        {
            string clipName = withSave? SETTINGS_SAVED_SPEECH : SETTINGS_CANCELED_SPEECH;
            var (isThisClipPlaying, currentClip) = SpeechCashe.speechCashe.PlayingClip;
            if (isThisClipPlaying && currentClip.Equals(clipName))
            {
                SpeechCashe.speechCashe.Stop();
                SettingsClosed(true, withSave);
                return;
            }

            SpeechCashe.speechCashe.Play( clipName, null,
                fullListenedNaurashaSpeech => SettingsClosed(fullListenedNaurashaSpeech, withSave));
        }
        #endregion

        #region FreeMode

        /// <summary>
        /// False disables both free mode buttons; true lets TaskManager pick their state, but only
        /// while the game isn't paused.
        /// </summary>
        public virtual void BlockedFreeMode(bool state)
        {
            if (!state)
            {
                SetFreeModeButtons(false, true);
                return;
            }
            if (!PauseController.instance.isPaused)
                TaskManager.taskManager.SwitchFreeModeButtons();
        }

        protected void SimpleFreeModeOn()
        {
            SetFreeModeButtons(false, true);
            SetTaskChangeButtons(false);
            SpeedUpOff();
            SetPauseButton(true);
        }
        /// <summary>
        /// The fact is closed and Boy is reset before the buttons change and before the bar and
        /// TaskManager switch into free mode.
        /// </summary>
        public virtual void FreeModeOn()
        {
            CloseFact();
            Boy.Instance.ResetBeforeFreeModeChanging();
            SimpleFreeModeOn();
            FreeModeBarController.instance.FreeModeOn();
            TaskManager.taskManager.FreeModeOn();
        }

        public virtual void DisableTaskChange()
        {
            SetTaskChangeButtons(false);
            SetFreeModeButtons(false, true);
            SetPcSettingsButton(false);
        }

        /// <summary>
        /// For true, the off button is enabled and the on button and task change buttons are
        /// disabled; false gives the reverse. The settings button is enabled in both cases.
        /// </summary>
        public virtual void SwitchTaskControlButtons(bool freeModeActive)
        {
            SetFreeModeButtons(freeModeActive, false);
            SetTaskChangeButtons(!freeModeActive);
            SetPcSettingsButton(true);
        }

        public virtual void FreeModeOff()
        {
            TaskManager.taskManager.TryFreeModeOff();
        }

        public virtual void EnableTaskModeButtons()
        {
            SetTaskChangeButtons(true);
            SpeedUpOn();
            SetPauseButton(true);
        }
        #endregion

        #region Scenes

        /// <summary>
        /// Speed-up is disabled before TaskManager.SpeedUp so it can't be triggered twice; the
        /// ShowReward subscription turns it back on.
        /// </summary>
        public void SpeedUp()
        {
            SubtitlesBox.ChangeStateSubs(false);
            SpeedUpOff();
            TaskManager.taskManager.SpeedUp();
        }
        /// <summary>
        /// Unsubscribes before ChangeScene, and hooks PauseController.UnPause to OnSceneLoaded, so
        /// the game resumes only after the Main scene has loaded.
        /// </summary>
        public virtual void Home()
        {
            Boy.Instance.PauseTalking();
            BaseTaskBreaker.instance.Break();
            ShowPausePanel(false);
            PlayerSettings.SetCurrentScene(MAIN);
            UnSubscribe();
            ChangeScene();
            SceneLoadController.Instance.OnSceneLoaded += PauseController.instance.UnPause;
        }

        /// <summary>
        /// Same flow as Home, with Boy silenced first and the scene name taken from
        /// mission.ToString().
        /// </summary>
        public virtual void StartMission(MissionBox.Mission mission)
        {
            Boy.Instance.ShutUp();
            Boy.Instance.PauseTalking();
            BaseTaskBreaker.instance.Break();
            PlayerSettings.SetCurrentScene(mission.ToString());
            UnSubscribe();
            ChangeScene();
            SceneLoadController.Instance.OnSceneLoaded += PauseController.instance.UnPause;
        }

        /// <summary>
        /// Each panel is optional on the FreeModeBarController object and is muted only if present.
        /// </summary>
        protected virtual void MuteAnimationEffects(bool state)
        {
            if (FreeModeBarController.instance.GetComponent<EnergoPanel>() != null)
                FreeModeBarController.instance.GetComponent<EnergoPanel>().MuteElectroAudio(state);
            if (FreeModeBarController.instance.GetComponent<LightPanel>() != null)
                FreeModeBarController.instance.GetComponent<LightPanel>().MuteSound(state);
        }
        #endregion

        #region Subscribe


        /// <summary>
        /// Overload matching the OnSensorStateChanged event, which updates the button for that
        /// sensor's type.
        /// </summary>
        protected void ResetButtons(ISensor sensor, bool state)
        {
            SensorPanel.sensorPanel.ResetStateButton(sensor.Type, state);
        }

        protected virtual void ResetButtons()
        {
            SensorPanel.sensorPanel.ResetStateButton();
        }

        /// <summary>
        /// Buttons are reset first so they match the sensors before change events arrive; each
        /// handler added here is removed in UnSubscribe, which runs before a scene change.
        /// </summary>
        public virtual void Subscribe()
        {
            ResetButtons();
            SensorsController.Instance.OnSensorStateChanged += ResetButtons;
            Rewards.Instance.ShowReward += SpeedUpOn;
            Authorization.AuthorizationController.Instance.AuthorizeCompleted += TryCloseFactOnAuth;
            Authorization.AuthorizationController.Instance.AuthorizeCompleted += DisableSelectionWindow;
        }

        public virtual void UnSubscribe()
        {
            TaskManager.taskManager.UnSubscribeSensor();
            SensorsController.Instance.OnSensorStateChanged -= ResetButtons;
            Rewards.Instance.ShowReward -= SpeedUpOn;
            Authorization.AuthorizationController.Instance.AuthorizeCompleted -= TryCloseFactOnAuth;
            Authorization.AuthorizationController.Instance.AuthorizeCompleted -= DisableSelectionWindow;
        }

        /// <summary>
        /// The quest is stopped and sensors and quests leave the scene before the next scene loads;
        /// the scene name comes from PlayerSettings, set just before by Home or StartMission.
        /// </summary>
        protected virtual void ChangeScene()
        {
            TaskManager.taskManager.StopQuest();
            SceneSensorConnector.instance.ChangeScene();
            QuestController.Instance.LeaveScene();
            CloseFact();
            LoadNextScene();
        }

        /// <summary>
        /// The callback fills in the localized loading message and reports true to
        /// SceneLoadController.
        /// </summary>
        void LoadNextScene()
        {
            SceneLoadController.Instance.LoadScene(PlayerSettings.GetCurrentScene(),
                (out string msg) => {
                    msg = LanguageControl.languagecontrol.GetbyIndex(LOADING_MESSAGE);
                    return true;
                  });
        }

        #endregion


        #region cars-book
        /// <summary>
        /// The first callback, on show, closes any fact, selects the theme and deck for the current
        /// location from Resources under image/decks/, and pauses; the second, on close, resumes
        /// unless the player paused by hand.
        /// </summary>
        public void ShowCars()
        {
            CardsViewController.Instance.Show(true, () =>
            {
                CloseFact();
                CardsViewController.Instance.SelectTheme(TaskManager.taskManager.Location, Resources.Load<Sprite>("image/decks/" + TaskManager.taskManager.Location), null);

                DeckSelector.SelectDeck(TaskManager.taskManager.Location, true);

                PauseGame();
            }, () => {
                CloseFact();
                TryUnPauseOnSettingsClose();
            });
        }
        #endregion

        public void ContinueSimulation()
        {
            UnPauseGame();
            CloseFact();
            OnContinueSimulation();
        }

        /// <summary>
        /// Runs when authorization completes; resumes and closes the fact only if one is showing.
        /// </summary>
        void TryCloseFactOnAuth()
        {
            if (FactGUI.Instance.FactShowed)
            {
                UnPauseGame();
                CloseFact();
            }
        }

        /// <summary>
        /// True pauses if needed, opens the selection and sign-up windows unless already open, and
        /// disables continue; false only re-enables continue.
        /// </summary>
        public void OnHasConnected(bool state)
        {
            if (state)
            {
                if (!PauseController.instance.isPaused)
                    PauseGame();
                if (!selectionWindow.activeSelf)
                {
                    selectionWindow.SetActive(true);
                    ISignUP.Instance.Show(true);
                }
            }
            continueBtn.interactable = !state;
        }

        void DisableSelectionWindow()
        {
            selectionWindow.SetActive(false);
        }

        public void EnableKeyboardListener()
        {
            keyboardListener.enabled = true;
        }

        #region UnPause
        /// <summary>
        /// Starts as an empty delegate so ExecuteTaskUnPause can invoke it without a null check.
        /// </summary>
        Action taskUnPause = () => { };

        //if a task has done something that can't be done in pause mode it add some callback to  execute on unPause.
        //It can't has parameters, so it must add and remove respectively
        public void AddToUnPause(Action callback)
        {
            // Removing before adding keeps a single copy: adding the same callback twice still
            // runs it once.
            taskUnPause -= callback;
            taskUnPause += callback;
        }

        public void RemoveFromUnPause(Action callback)
        {
            taskUnPause -= callback;
        }

        public void ClearTaskUnPause()
        {
            taskUnPause = () => { };
        }

        /// <summary>
        /// Drops every queued callback, so only this one runs on the next unpause.
        /// </summary>
        public void ResetTaskUnPause(Action callback)
        {
            ClearTaskUnPause();
            AddToUnPause(callback);
        }

        /// <summary>
        /// Runs the queued callbacks in the order they were added, then empties the queue, so each
        /// runs on one unpause only.
        /// </summary>
        void ExecuteTaskUnPause()
        {
            taskUnPause();
            taskUnPause = () => { };
        }
        #endregion
    }
}
