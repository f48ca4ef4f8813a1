/*
 * Drives the balloon level's interface: the cards and pause buttons with the elevation indicator,
 * a tablet window with play, restart and close buttons, a ribbon showing the level title or a win
 * message, and a flight-time panel. Other code reaches the single kept instance through the static
 * Instance. Button handlers pass the real work on to the balloon controller's states, the level
 * controller and the scene loader. Closing the level resets quests and loads exitSceneName.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BaloonGUIControl : MonoBehaviour
{
    // Кнопки в нулевом интерфейсе
    [SerializeField] Button cardsButton;
    [SerializeField] Button pauseButton;
    [SerializeField] GameObject elevationIndikator;

    // Кнопки в интерфейсе на планшете
    [Header("Интерфейс планшет")]
    [SerializeField] Button playButton;
    [SerializeField] GameObject window;
    [SerializeField] Button closeButton;
    [SerializeField] Button restartButton;

    // Лента с названием уровня/победа
    [Header("Лента с названием уровня/победа")]
    [SerializeField] GameObject greetings;
    [SerializeField] Text winTxt;
    [SerializeField] Text levelText;

    [SerializeField] Item playButtonItem;

    // Интерфейс времени прохождения
    [Header("Интерфейс времени прохождения")]
    [SerializeField] GameObject timeWindow;
    [SerializeField] Text bestTime;
    [SerializeField] Text currentTime;

    [HideInInspector]
    public bool IsLevelComplete = false;

    public static BaloonGUIControl Instance { get; private set; }

    /// <summary>
    /// Reads the toggle of the linked item, so the play button can appear only while that item is
    /// on.
    /// </summary>
    public bool PlayButtonStatus { get { return playButtonItem.IsOn; } }

    public bool IndikatorActiveSelf
    {
        get
        {
            return elevationIndikator.activeSelf;
        }
        set
        {
            elevationIndikator.SetActive(value);
        }
    }

    public string exitSceneName;

    #region Awake
    void Awake()
    {
        // The first instance becomes Instance; any later one destroys its whole GameObject, not
        // just this component.
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); }
    }
    #endregion

    #region Setting state buttons
    public bool StatePauseButton
    {
        get { return pauseButton.interactable; }
        set { pauseButton.interactable = value; }
    }

    public bool StateCardsButton
    {
        get { return cardsButton.interactable; }
        set { cardsButton.interactable = value; }
    }

    public void SetStateButtons(bool state)
    {
        // Pause is interactable only when state is true and the tablet window is hidden. For
        // example, SetStateButtons(true) with the window open leaves pause disabled but cards
        // enabled.
        StatePauseButton = state && !IsVisible;
        StateCardsButton = state;
    }
    #endregion

    #region Play button

    /// <summary>
    /// Нажата кнопка "Play".
    /// </summary>
    public void PressPlay()
    {
        AudioManager.instance.Play("Click");
        // The window is hidden before unpausing, and then the balloon's current state decides what
        // a play press means for it.
        SetVisible(false);
        PauseController.instance.UnPauseAndSaveSpeechCashe(null);
        AirBaloonController.instance.currentState.ExecuteInBaloonGUI();
    }

    public void SetButtonPlay(bool state)
    {
        playButton.gameObject.SetActive(state && playButtonItem.IsOn);
    }
    #endregion

    #region Visible window
    /// <summary>
    /// Отображается ли окно.
    /// </summary>
    public bool IsVisible
    {
        get { return window.activeSelf; }
    }

    /// <summary>
    /// Показать/скрыть окно.
    /// </summary>
    public void SetVisible(bool b)
    {
        // Requests are ignored unless the scene is in the CantClickOnScene state, so both showing
        // and hiding can silently do nothing.
        if (QuestSceneClickController.Instance.SceneClickState != SceneFrozenState.CantClickOnScene) return;
        
        window.SetActive(b);
    }

    public void Show(bool showRestart, bool showPlay, bool showCancel)
    {
        SetVisible(true);
        restartButton.gameObject.SetActive(showRestart);
        // Play needs all three: the caller's flag, the linked item switched on and a connected
        // current sensor.
        playButton.gameObject.SetActive(showPlay && playButtonItem.IsOn && SensorsController.sensorsController.CurrentSensor.IsConnected);
        closeButton.gameObject.SetActive(showCancel);
    }

    void HideGreetings()
    {
        greetings.SetActive(false);
    }
    #endregion

    #region Level title/Game win
    /// <summary>
    /// Показать надпись с названием уровня.
    /// </summary> 
    public void ShowLevelTitle()
    {
        greetings.SetActive(true);
        levelText.gameObject.SetActive(true);
        winTxt.gameObject.SetActive(false);

        levelText.text = LanguageControl.languagecontrol.GetbyIndex(LevelController.Title);
        // Invoke looks the method up by its string name after 3.5 s of scaled time, so renaming
        // HideGreetings breaks the hide without a compile error.
        Invoke("HideGreetings", 3.5f);
    }

    public void ShowWin()
    {
        greetings.SetActive(true);
        levelText.gameObject.SetActive(false);
        winTxt.gameObject.SetActive(true);
    }

    public void ShowTimeFlight(bool active, string bestTime, string currentTime)
    {
        timeWindow.SetActive(active);
        this.bestTime.text = bestTime;
        this.currentTime.text = currentTime;
    }
    #endregion

    #region Window buttons
    public void ShowVictoryWindow()
    {
        // On the last level the close sequence runs first, and then the map is told to show its
        // finish button.
        PressClose();
        LevelMap.Instance.ShowFinishButton();
    }

    /// <summary>
    /// Нажата кнопка "Close".
    /// </summary>
    void PressClose()
    {
        closeButton.interactable = false;
        AudioManager.instance.Play("Click");
        HideGreetings();
        // Time.timeScale is global and survives scene loads, so it is set back to 1 before the
        // exit scene is loaded.
        Time.timeScale = 1;
        QuestGUI.Instance.Show(true);
        SceneSensorConnector.instance.ChangeScene();

        QuestController.Instance.ResetQuests();
        QuestController.Instance.LeaveScene();
        // The callback always puts the localized label interface_label_175 into msg and returns
        // true.
        SceneLoadController.Instance.LoadScene(exitSceneName, null, (out string msg) => {
            msg = LanguageControl.languagecontrol.GetbyIndex("interface_label_175");
            return true;
        });
        LevelMap.Instance.UpdateUserProgress();
        SensorEmulatorController.Instance.Hide();
        AirBaloonController.instance.ChangeState(new BaseAirBaloonState());
    }

    public void OnLevelReset()
    {
        SetButtonPlay(true);
        IsLevelComplete = false;
        HideGreetings();
    }

    public void PressRestart()
    {
        AudioManager.instance.Play("Click");

        RestartFunction();
        AirBaloonController.instance.Restart();
    }

    public void PressPause()
    {
        AudioManager.instance.Play("Click");
        AirBaloonController.instance.ChangeState(new PauseState());
    }

    public void RestartFunction()
    {
        // Collected quest data is cleared and frozen quests are released before the level
        // controller restarts the level.
        AirBaloonController.instance.CollectQuestData.Clear();
        QuestController.DisableAllFrozen();
        OnLevelReset();
        LevelController.Instance.Restart();
    }

    public void GoToNextLevel()
    {
        // Finishing the last level leaves the scene through ShowVictoryWindow; otherwise the
        // interface is reset and the next level is loaded.
        if (LevelController.Instance.IsCurrentLevelLast)
        {
            ShowVictoryWindow();
        }
        else
        {
            OnLevelReset();
            LevelController.Instance.LoadNextLevel();
        }
    }

    public void ShowCardsMenu()
    {
        AirBaloonController.instance.ChangeState(new CardsMenuState());
        CardsViewController.Instance.Show(true);
    }
    #endregion

    public void Feedback()
    {
        SendFeedbackHome.Instance.ShowSendWindow();
    }
}
