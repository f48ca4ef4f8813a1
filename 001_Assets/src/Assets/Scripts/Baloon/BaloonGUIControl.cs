/*
 * Runs the balloon level's on-screen controls as a scene singleton. It toggles the pause and cards
 * buttons, shows the tablet window with its restart, play and close buttons, and shows the
 * level-title or victory ribbon and the flight-time panel. Button handlers play a click sound and
 * then hand off to AirBaloonController, LevelController, QuestController and the scene loader, so
 * most gameplay effects happen outside this class. Both places that show the play button also
 * require playButtonItem.IsOn. Leaving the level goes through PressClose, which resets quests,
 * loads exitSceneName, saves progress and returns the balloon to its base state.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Baloon;

namespace Assets.Scripts.Baloon
{
    public class BaloonGUIControl : MonoBehaviour
    {
        [SerializeField]
        private Button cardsButton;

        [SerializeField]
        private Button pauseButton;

        [SerializeField]
        private GameObject elevationIndikator;

        [Header("Интерфейс планшет")]
        [SerializeField]
        private Button playButton;

        [SerializeField]
        private GameObject window;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Button restartButton;

        [Header("Лента с названием уровня/победа")]
        [SerializeField]
        private GameObject greetings;

        [SerializeField]
        private Text winTxt;

        [SerializeField]
        private Text levelText;

        [SerializeField]
        private Item playButtonItem;

        [Header("Интерфейс времени прохождения")]
        [SerializeField]
        private GameObject timeWindow;

        [SerializeField]
        private Text bestTime;

        [SerializeField]
        private Text currentTime;

        [HideInInspector]
        public bool IsLevelComplete = false;

        /// <summary>
        /// Scene passed to SceneLoadController by PressClose when the level is left.
        /// </summary>
        public string exitSceneName;

        public static BaloonGUIControl Instance { get; private set; }

        public bool PlayButtonStatus => playButtonItem.IsOn;

        public bool IndikatorActiveSelf
        {
            get => elevationIndikator.activeSelf;
            set => elevationIndikator.SetActive(value);
        }

        void Awake()
        {
            // The first instance becomes Instance, and any later copy destroys its whole
            // GameObject, so Instance keeps pointing at the first one.
            if (Instance == null)
                Instance = this;
            else
                Destroy(gameObject);
        }


        #region State
        public bool StatePauseButton
        {
            get => pauseButton.interactable; 
            set
            {
                pauseButton.interactable = value; 
            }
        }

        public bool StateCardsButton
        {
            get => cardsButton.interactable; 
            set
            {
                cardsButton.interactable = value; 
            }
        }

        public void SetStateButtons(bool state)
        { 
            // Pause stays disabled while the tablet window is open, even when state is true; for
            // example, state true with the window shown gives pause false and cards true.
            StatePauseButton = state && IsVisible == false; 
            StateCardsButton = state;
        }
        #endregion

        /// <summary>
        /// Обработчик нажатия кнопки play (камера переходит в интерфейс с кораблем)
        /// </summary>
        public void PressPlay()
        {
            AudioManager.ClickSound();
             
            // The window is hidden first, then a pending pause is lifted, and only then does the
            // current balloon state run its ExecuteInBaloonGUI step.
            SetVisible(false);

            if (PauseController.instance.isPaused)
                PauseController.instance.UnPauseAndSaveSpeechCashe(null);
            
            AirBaloonController.instance.currentState.ExecuteInBaloonGUI();
        }

        public void SetButtonPlay(bool state)
        {
            // Play shows only when the caller asks for it and playButtonItem is on; state true
            // with IsOn false still hides it.
            playButton.gameObject.SetActive(state && playButtonItem.IsOn);
        }

        public bool IsVisible => window.activeSelf;

        public void SetVisible(bool visible)
        {
            window.SetActive(visible);
        }

        public void Show(bool showRestart, bool showPlay, bool showCancel)
        {
            SetVisible(true);
            restartButton.gameObject.SetActive(showRestart);
            // Play also needs the current sensor to be connected here, a condition SetButtonPlay
            // does not check.
            playButton.gameObject.SetActive(showPlay && playButtonItem.IsOn && SensorsController.TypedInstance.IsCurrentSensorConnected());
            closeButton.gameObject.SetActive(showCancel);
        }

        private void HideGreetings()
        {
            greetings.SetActive(false);
        }

        /// <summary>
        /// Показать заголовок уровня
        /// </summary>
        public void ShowLevelTitle()
        {
            greetings.SetActive(true);
            levelText.gameObject.SetActive(true);
            winTxt.gameObject.SetActive(false);
            levelText.text = LanguageControl.languagecontrol.GetbyIndex(LevelController.Title);
            // Invoke finds HideGreetings by this string, so renaming that method stops the ribbon
            // from hiding without any compile error.
            Invoke("HideGreetings", 3.5f);// Скрыть через 3,5 секунды
        }

        /// <summary>
        /// Показать надпись "Победа"
        /// </summary>
        public void ShowWin()
        {
            // Unlike ShowLevelTitle, no timed hide is scheduled, so the ribbon stays until
            // HideGreetings runs from a reset or from PressClose.
            greetings.SetActive(true);
            levelText.gameObject.SetActive(false);
            winTxt.gameObject.SetActive(true);
        }

        /// <summary>
        /// Показать  таймер с временем пролета
        /// </summary>
        public void ShowTimeFlight(bool active, string bestTime, string currentTime)
        {
            timeWindow.SetActive(active);
            // The parameters shadow the Text fields of the same name, so the fields must be
            // reached through this.
            this.bestTime.text = bestTime;
            this.currentTime.text = currentTime;
        }

        /// <summary>
        /// Отображение финального окна
        /// </summary>
        public void ShowVictoryWindow()
        {
            // On victory the full level exit runs first, and then LevelMap is asked to show its
            // finish button.
            PressClose();
            LevelMap.Instance.ShowFinishButton();
        }

        /// <summary>
        /// Выход из уровня
        /// </summary>
        private void PressClose()
        {
            // Close is made non-interactable before the exit sequence so it cannot be clicked
            // again during it; nothing in this class turns it back on.
            closeButton.interactable = false;
            AudioManager.ClickSound();

            HideGreetings();

            QuestGUI.Instance.Show(true);
            SceneSensorConnector.instance.ChangeScene();

            // Удаляем из очереди на разговор всех NPCшек и бесконечные квесты
            QuestController.Instance.LeaveScene();
            QuestController.Instance.ClearEveryOneNPCTalkingQueue();
            QuestController.Instance.ResetRunningQuest();
            QuestController.Instance.ResetQuestController();
            LevelController.Instance.HideTerrain();
           
            // Выходим из сцены
            SceneLoadController.Instance.LoadScene(exitSceneName, null, (out string msg) =>
            {
                msg = LanguageControl.languagecontrol.GetbyIndex("interface_label_175");
                return true;
            });

            // Сохраняем прогресс
            LevelMap.Instance.UpdateUserProgress();

            SensorEmulatorController.Instance.Hide();

            // The balloon gets a fresh BaseAirBaloonState only after quests, scene loading and
            // progress saving have been started.
            AirBaloonController.instance.ChangeState(new BaseAirBaloonState());
        }

        #region Перезапуск уровня
        public void OnLevelReset()
        {
            // Shared by restart and next-level. It shows play again, still subject to IsOn, clears
            // completion and hides the ribbon.
            SetButtonPlay(true);
            IsLevelComplete = false;
            HideGreetings();
        }

        public void PressRestart()
        {
            AudioManager.ClickSound();

            // The GUI, NPCs and level are reset through RestartFunction before the balloon
            // controller's own Restart runs.
            RestartFunction();
            AirBaloonController.instance.Restart();
        }
        #endregion

        #region Пауза
        public void PressPause()
        {
            AudioManager.ClickSound();
            AirBaloonController.instance.ChangeState(new PauseState());
        }
        #endregion

        /// <summary>
        /// Перезапуск уровня
        /// </summary>
        public void RestartFunction()
        {
            QuestController.Instance.UnFreezeNpcs();
            OnLevelReset();
            LevelController.Instance.Restart();
        }

        /// <summary>
        /// Загрузка следующего уровня
        /// </summary>
        public void GoToNextLevel()
        {
            // On the last level no further level is loaded, and the victory path exits the level
            // instead.
            if (LevelController.Instance.IsCurrentLevelLast)
            {
                ShowVictoryWindow();
                return;
            }

            OnLevelReset();
            QuestController.Instance.UnFreezeNpcs();
            LevelController.Instance.LoadNextLevel();
        }

        public void ShowCardsMenu()
        {
            AirBaloonController.instance.ChangeState(new CardsMenuState());
            // The close callback puts the controller back into its previousState, and the cards
            // state is entered before the menu opens.
            CardsViewController.Instance.Show(true, null, () =>
            {
                AirBaloonController.instance.ChangeState(AirBaloonController.instance.previousState);
            });
        }

        public void Feedback()
        {
            SendFeedback.Instance.ShowSendWindow();
        }
    }
}
