/*
 * Drives a step-by-step editor for user-made lab tasks. The user picks a scene (window 0), then a
 * task type (1), measurement borders (2), voiced speeches (3), breakers (4), and finally id, label
 * and publishing (5); the RightOrWrongCompareTask type skips straight from type choice to
 * speeches. The task being built is kept in customTask, and the On...Set and Save... methods fill
 * its taskData by reading the bound list views back, while currentLabel and currentTexts carry the
 * label text that is saved with it. Custom speeches are synthesized on a server, downloaded and
 * registered in the settings and in _localVoiceOver, which feeds the speech chooser. Saving hands
 * the task to SettingsController, and closing restarts the running lab through TaskManager once
 * its location data has loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.Scripts.Naurasha;

public class TaskEditor : MonoBehaviour
{
    /// <summary>
    /// Index order matters: every navigation call uses fixed indexes, 0 scene choice, 1 type
    /// choice, 2 borders, 3 speeches, 4 breakers, 5 saving.
    /// </summary>
    [Header("Окна")] [SerializeField] private List<GameObject> editorWindows;

    [Header("Выбор сцены")] 
    [SerializeField] private Button addTaskButton;
    [SerializeField] private ScrollTaskListView myTaskList;
    [SerializeField] private GameObject deleteTaskPanel;
    [SerializeField] private List<RadioButton> scenesButtons;
 
    
    [Header("Выбор типа задания")]
    [SerializeField] private Image labImage;
    [SerializeField] private ScrollListView taskDescriptorsView;
    [SerializeField] private Button choseTypeButton;
    [SerializeField] private Text descriptionText;
    [SerializeField] private GameObject flowChart;
    [SerializeField] private GameObject fullscreenFlowChart;
    [SerializeField] private GameObject nextButton;
    [SerializeField] private GameObject disabledNextButton;
    [SerializeField] private Toggle hint;
    [SerializeField] private GameObject hintobj;
    [SerializeField] private ToggleGroup taskTypeToggleGroup;
    
    [Header("Пороги")]
    [SerializeField] private Image labImage3;
    [SerializeField] private Text taskType;
    [SerializeField] private Text taskDescription;
    [SerializeField] private BorderScrollListView bordersList;
    [SerializeField] private GameObject disableNextThirdWin;
    [SerializeField] private GameObject nextThirdWin;
    [SerializeField] private Slider borderSlider;

    
    [Header("Озвучка")]
    [SerializeField] private Image labImage4;
    [SerializeField] private Text taskType4;
    [SerializeField] private Text taskDescription4;
    [SerializeField] private Button setSpeecesButton;
    [SerializeField] private GameObject disabledNextSpeeches;
 
    [SerializeField] private ListView taskSpeechesList;
    [SerializeField] private GameObject speechChooseWindow;
    [SerializeField] private StringSearchingListView speechChooseList;
    [SerializeField] private GameObject speechAddWindow;
    [SerializeField] private InputField inputTextId;
    [SerializeField] private InputField inputText;
    [SerializeField] private Button playButton;
    [SerializeField] private Button recordButton;
    [SerializeField] private Button saveSpeechButton;
    

    [Header("Прерыватели заданий")]
    [SerializeField] private Image labImage5;
    [SerializeField] private Text taskType5;
    [SerializeField] private Text taskDescription5;
    [SerializeField] private ListView breakerEditList;
    [SerializeField] private Button setBreakersButton;
    [SerializeField] private GameObject disableNextBreakerWindow;

    
    [Header("Сохранение")]
    [SerializeField] private GameObject publicationWindow;
    [SerializeField] private Image labImage6;
    [SerializeField] private Text taskType6;
    [SerializeField] private InputField inputId;
    [SerializeField] private Text textId;
    [SerializeField] private InputField inputLabel;
    [SerializeField] private Button saveButton;
    [SerializeField] private Toggle publicTask;
    [SerializeField] private GameObject gratzWindow;
    [SerializeField] private Text GratzText; 
    
    [Header("Вспомогательные и промежуточные окна")]
    [SerializeField] private GameObject DeletePanel;
    [SerializeField] private GameObject BackAddSpeechPanel;
    [SerializeField] private GameObject BackThirdWindow;
    [SerializeField] private GameObject BackFourthWindow;
    [SerializeField] private GameObject WarningChangeType;
    [SerializeField] private GameObject CancelPanel;

    /// <summary>
    /// Type-selection GUI whose ResetList is called whenever a new task starts or the editor
    /// closes; several paths skip their button resets when it is null.
    /// </summary>
    [HideInInspector] public TaskTypeGUI device;
    /// <summary>
    /// The task under edit. It is replaced by a fresh empty task on scene choice, on a new task and
    /// after saving.
    /// </summary>
    [HideInInspector] public CustomTaskData customTask;
    /// <summary>
    /// The speech row that the chooser or the add-speech window writes its selected id into via
    /// SetId.
    /// </summary>
    [HideInInspector] public SpeechEditGUI speechEditGui;
    DescriptionData _descriptionData;

    /// <summary>
    /// Set in Awake; the rest of the game reaches the editor through this.
    /// </summary>
    public static TaskEditor Instance { get; private set; }

    /// <summary>
    /// True while an existing task is being edited; it switches between update and add on save, and
    /// between confirm panels and direct navigation on back.
    /// </summary>
    public bool IsEditMode { get; private set; } = false;
    
    private const string TASK_EDITOR_EVENT = "TaskEditor";
    /// <summary>
    /// Suffixed with the window index for the In/Out events, e.g. "TaskEditorWindow_3".
    /// </summary>
    private const string WINDOW_EVENT = "TaskEditorWindow_";

    /// <summary>
    /// Prefixed to the task location for Resources.Load, e.g. "image/lab-icons/light".
    /// </summary>
    public const string ICONS_PATH = "image/lab-icons/";
    public const string DEVIDER = "_";
    /// <summary>
    /// Relative endpoint that RecordVoice posts synthesis requests to.
    /// </summary>
    public const string CREATE_VOICE_URL = "/game/speech";

    /// <summary>
    /// The member names are written into stored data through ToString ("label", "speech"), so
    /// renaming them changes the type strings saved and compared elsewhere.
    /// </summary>
    public enum TextType : int {
        label,
        speech
    }

    /// <summary>
    /// Localization key for the queue-position message shown in LoadVoice.
    /// </summary>
    public const string RECORD_VOICE_IN_QUEUE = "interface_label_760";
    /// <summary>
    /// Prefix for generated label ids only; speech ids get no prefix (see GetCustomExpression).
    /// </summary>
    public const string TEXT_PREFIX = "custom_";
    
    /// <summary>
    /// Localized lab name set by SwitchNameLabs and appended to the congratulation text.
    /// </summary>
    private string _laboratory;
    
    /// <summary>
    /// Ids of custom speeches available to the chooser; it stays null until SetCustomTaskBorders
    /// first loads it from the settings.
    /// </summary>
    private List<string> _localVoiceOver;
    /// <summary>
    /// Texts handed to AddCustomTask together with a new task; SaveTask appends a copy of the
    /// label, and it is cleared after saving or on restoring an edit.
    /// </summary>
    private readonly List<CustomExpressionData> currentTexts = new List<CustomExpressionData>();
    /// <summary>
    /// Saved tasks of the chosen scene, shown in myTaskList and scanned by NextTaskIndex.
    /// </summary>
    private List<CustomTaskData> currentLabCustomTasks;
    private CustomExpressionData currentLabel;
    private CustomExpressionData currentSpeech;
    /// <summary>
    /// Text of the last clip requested from the server; OnSpeechEdit compares it with the input to
    /// tell whether the clip still matches what is typed.
    /// </summary>
    private string recordedSpeechText;
    private List<DescriptionData> _descriptions;
    /// <summary>
    /// Guards OnBreakersSet so the location and index are appended to the id only once per task,
    /// even when the user goes back and returns to the save window.
    /// </summary>
    public bool _backs;

    /// <summary>
    /// Set when the user moves past type choice and cleared on closing or on AddTask.
    /// </summary>
    public bool changeTypeFlag;
    
    /// <summary>
    /// Переход в окно задачи из выбранной сцены
    /// </summary>
    public Transform SecondWindowTransform {
        get {
            return editorWindows[1].transform;
        }
    }

    /// <summary>
    /// Выбранная пользователем сцена
    /// </summary>
    public RadioButton ActiveSceneRadioButton {
        get {
            // Returns the first toggled scene button, or null when none is on.
            var activeButtonIndex = this.scenesButtons.FindIndex((RadioButton button) => {
                return button.IsOn;
            });
            if (activeButtonIndex <= -1) {
                return null;
            }
            return this.scenesButtons[activeButtonIndex];
        }
    }

    /// <summary>
    /// Лист со списком заданий для текущей сцены
    /// </summary>
    public ScrollTaskListView MyTaskList {
        get {
            return this.myTaskList;
        }
    }

    public ScrollListView TaskTypesList {
        get   {
            return this.taskDescriptorsView;
        }
    }

    public ListView TaskSpeechesList {
        get  {
            return this.taskSpeechesList;
        }
    }

    public List<GameObject> EditorWindows {
        get {
            return this.editorWindows;
        }
    }

    /// <summary>
    /// True if any editor window is active, i.e. the editor is open.
    /// </summary>
    public bool ShowedAnyEditorWindow {
        get {
            return this.editorWindows.Any((GameObject window) => window.activeSelf);
        }
    }

    public bool ShowedEditorWindowByIndex(int windowIndex) {
        // Out-of-range indexes yield false instead of throwing.
        return windowIndex >= 0 && windowIndex < this.editorWindows.Count && this.editorWindows[windowIndex].activeSelf;
    }

    public bool ChooseSpeechWindowShowed {
        get {
            return this.speechChooseWindow.activeSelf;
        }
    }

    public bool AddSpeechWindowShowed {
        get {
            return this.speechAddWindow.activeSelf;
        }
    }
    
    /// <summary>
    /// Измерение имеет принцип звукового сигнала
    /// </summary>
    /// <param name="label"></param>
    /// <returns></returns>
    public bool SoundBorder(string label) {
        // True only for a SoundTask whose border label equals the localized text of
        // borderSoundKey; the comparison is on displayed text, so it depends on the current
        // language.
        return (customTask.taskData.type == "SoundTask" && label == LanguageControl.languagecontrol.GetbyIndex(borderSoundKey));
    }
    
    public bool CustomTextContainsLocalList(string id) {
        return _localVoiceOver.Contains(id);
    }

    /// <summary>
    /// Перемещение по окнам
    /// </summary>
    /// <param name="showWindowIndex"></param>
    public void BrowsingEditorWindowByIndex(int showWindowIndex) {
        // Hides only the first active window found. It then shows the target, logging an Out and
        // an In event, and a negative or too-large index just hides the current one, which is how
        // RestartLab closes the editor.
        int activeWindowIndex = this.editorWindows.FindIndex((GameObject window) => {
            return window.activeSelf;
        });
        if (activeWindowIndex > -1) {
            this.editorWindows[activeWindowIndex].SetActive(false);
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, WINDOW_EVENT + activeWindowIndex.ToString());
        }
        if (showWindowIndex < 0 || showWindowIndex >= this.editorWindows.Count) {
            return;
        }
        this.editorWindows[showWindowIndex].SetActive(true);
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, WINDOW_EVENT + showWindowIndex.ToString());
    }

    /// <summary>
    /// Запуск редактора 
    /// </summary>
    public void StartEditing() {
        // Does nothing while the school UI is blocked.
        if (SchoolMainControl.instance.blocked) return;
        MissionControl.CloseFact();
        SettingsController.Instance.SaveObject();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, TASK_EDITOR_EVENT);
        addTaskButton.gameObject.SetActive(false);
        IsEditMode = false;
        BrowsingEditorWindowByIndex(0);
        SchoolMainControl.instance.SilentMuteSounds();
        // This also cancels a RestartLab still waiting from a previous close.
        StopAllCoroutines();
        // Inside a running lab the game is paused and the scene button matching the current scene
        // loads its tasks; First throws if no button's Value equals QuestController's current
        // scene. Outside a lab the "Robot" scene is chosen.
        if (MissionControl.missionControl != null) {
            MissionControl.missionControl.PauseGame();
            this.scenesButtons.First((RadioButton child) => child.Value == QuestController.Instance.CurrentScene).CurrentTasksForScene();
        } else {
            ChoseScene("Robot");
        }
    }

    /// <summary>
    /// Фильтрует список типов заданий
    /// </summary>
    public void FilterAndSortTaskTypes() {
        // No button on gives an empty scene value, which matches only types whose val is "all".
        var activeButton = this.ActiveSceneRadioButton;
        var currentSceneVal = activeButton == null ? "" : activeButton.Value;
        foreach (var taskType in this.TaskTypesList.TaskTypesList) {
            // && binds tighter than ||: a type shows if its val is the scene or "all" and it is
            // not in badTypes, or if the scene is in LowMeasureLab and the type is LowMeasureTask,
            // so that type is shown there even when badTypes lists it.
            taskType.gameObject.SetActive((taskType.Data.val == currentSceneVal || taskType.Data.val == "all") && !RadioButton.badTypes.Contains(taskType.Data.type) || (RadioButton.LowMeasureLab.Contains(currentSceneVal) && taskType.Data.type == "LowMeasureTask"));
        }
        
    }

    public DescriptionData DescriptionData {
        get {
            return this._descriptionData;
        }
        // Setting null stores it but leaves the UI untouched. A real value shows its localized
        // description, copies its type into customTask and enables the choose button.
        // TaskEditClick writes the field directly, which skips all three.
        set {
            this._descriptionData = value;
            if (this._descriptionData == null) {
                return;
            }
            this.descriptionText.text = LanguageControl.languagecontrol.GetbyIndex(this._descriptionData.description);
            customTask.taskData.type = this._descriptionData.type;
            choseTypeButton.interactable = true;
        }
    }

    public List<string> LocalVoiceOver {
        get  {
            return this._localVoiceOver;
        }
        set {
            // Assigning rebinds the speech chooser to the new id list; null leaves the chooser as
            // it was.
            this._localVoiceOver = value;
            if (this._localVoiceOver == null) {
                return;
            }
            this.speechChooseList.DataElements = this._localVoiceOver.Cast<object>().ToList();
        }
    }
    
    /// <summary>
    /// Needs _localVoiceOver already loaded, which SetCustomTaskBorders ensures before the speech
    /// window opens.
    /// </summary>
    private void AddToLocalVoiceOver(string id) {
        this._localVoiceOver.Add(id);
        this.speechChooseList.DataElements = this._localVoiceOver.Cast<object>().ToList();
    }

    /// <summary>
    /// Removes the id from the chooser and from the current task's speeches, then reopens the
    /// chooser via ChooseSpeechFor(null), which keeps the previously set speechEditGui.
    /// </summary>
    public void DeleteFromLocal(string id) {
        this._localVoiceOver.Remove(id);
        this.speechChooseList.DataElements = this._localVoiceOver.Cast<object>().ToList();
        ChooseSpeechFor(null);
        customTask.taskData.speeches.RemoveAll((string speech) => speech == id);
    }

    /// <summary>
    /// true shows the flow chart for the chosen type in both the small and fullscreen images and
    /// enables Next; false hides the chart, disables Next and clears the description.
    /// </summary>
    public void SetUpStateObjInWindow3(bool state, string type) {
        if (state) {
            if (nextButton != null) {
                disabledNextButton.SetActive(false);
                nextButton.SetActive(true);
                hintobj.SetActive(false);
                hint.isOn = false;
            }
            flowChart.SetActive(true);
            SetTaskTypeSprite(flowChart, type);
            SetTaskTypeSprite(fullscreenFlowChart, type);
        } else {
            flowChart.SetActive(false);
            nextButton.SetActive(false);
            disabledNextButton.SetActive(true);
            descriptionText.text = "";
        }
    }

    private void SetTaskTypeSprite(GameObject flowChartImage, string type) {
        // Loads from Resources by type name, e.g. "image/description_image/SoundTask"; a missing
        // asset gives a null sprite.
        flowChartImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("image/description_image/" + type);
    }
        
    /// <summary>
    /// Opens the chooser and sets up each saved custom speech. Its item is shown only when the
    /// speech's language matches the game language. Its delete button calls Warning if any saved
    /// task uses the speech and ActiveCaution otherwise.
    /// </summary>
    public void ChooseSpeechFor(SpeechEditGUI gui = null) {
        if (gui != null) this.speechEditGui = gui;
        this.speechChooseWindow.SetActive(true);
        ToggleHint.HideAll(null);
        foreach (var expression in SettingsController.GameSettings.customTexts.Where(expression => expression.type == TextType.speech.ToString()).ToList()) {
            foreach (var speechItem in this.speechChooseList.CurrentSpeeches.Where(speech => speech.Id == expression._id)) {
                // Only the first chooser item with this id is handled, whichever branch runs.
                if (expression.language != SettingsController.GameSettings._language.ToString()) {
                    speechItem.gameObject.SetActive(false);
                    break;
                }
                speechItem.gameObject.SetActive(true);
                speechItem.deleteSound.interactable = true;
                break;
            }
            // With no saved tasks, no speech can be in use, so every item gets the ActiveCaution
            // handler.
            if (SettingsController.GameSettings.customTasks.Count == 0) {
                foreach (var child in this.speechChooseList.CurrentSpeeches) {
                    child.deleteSound.onClick.RemoveAllListeners();
                    child.deleteSound.onClick.AddListener(child.ActiveCaution);
                }
                continue;
            }
            // Tasks not using the speech set ActiveCaution, and the first task using it overwrites
            // that with Warning and stops. The end result is Warning whenever any task uses the
            // speech. Items that are missing or hidden are skipped.
            foreach (var customTask in SettingsController.GameSettings.customTasks)
            {
                bool expres = customTask.taskData.speeches.Contains(expression._id);
                var child = this.speechChooseList.CurrentSpeeches.Find((SpeechChoseGUI prefab) => prefab.id == expression._id);
                if (expres)
                {
                    if (child == null || !child.gameObject.activeSelf) continue;
                    child.deleteSound.onClick.RemoveAllListeners();
                    child.deleteSound.onClick.AddListener(child.Warning);
                    break;
                }
                else
                {
                    if (child == null || !child.gameObject.activeSelf) continue;
                    child.deleteSound.onClick.RemoveAllListeners();
                    child.deleteSound.onClick.AddListener(child.ActiveCaution);
                }
            }
        }
    }

    private Action onDeleteTask;
    private Action onCancelDeleteTask;


    /// <summary>
    /// Shows the confirmation panel and keeps both callbacks until OkButt or NoButt is pressed; a
    /// later call replaces them, and an unset one is ignored.
    /// </summary>
    public void DeleteTask(Action yesCall, Action noCall) {
        ShowDeleteTaskPanel(true);
        this.onDeleteTask = yesCall;
        this.onCancelDeleteTask = noCall;
    }

    public void OkButt() {
        this.onDeleteTask?.Invoke();
    }

    public void NoButt() {
        this.onCancelDeleteTask?.Invoke();
    }

    private Action onDeleteSound;
    private Action onCancelDeleteSound;

    /// <summary>
    /// Same pattern as DeleteTask, for the sound-deletion panel answered by YesButton or NoButton.
    /// </summary>
    public void DeleteVoice(Action yesCallback, Action noCallback) {
        ShowDeleteSoundPanel(true);
        this.onDeleteSound = yesCallback;
        this.onCancelDeleteSound = noCallback;
    }

    public void YesButton() {
        this.onDeleteSound?.Invoke();
    }

    public void NoButton() {
        this.onCancelDeleteSound?.Invoke();
    }

    /// <summary>
    /// Opens the add-speech window with a freshly generated speech id and empty text; record, play
    /// and save stay disabled until OnSpeechEdit and a finished download enable them.
    /// </summary>
    public void AddSpeechFor(SpeechEditGUI gui) {
        this.speechEditGui = gui;
        // Stops any clip still playing before the new one is recorded.
        SpeechCashe.speechCashe.Stop();
        this.speechAddWindow.SetActive(true);
        this.currentSpeech = GetCustomExpression(TextType.speech);
        this.inputTextId.text = currentSpeech._id;
        this.inputText.text = "";
        recordButton.interactable = false;
        playButton.interactable = false;
        saveSpeechButton.interactable = false;
        ToggleHint.HideAll(null);
    }

    public void ChangeCurrentTask() {
        // Runs after the lab restarts: the lab goes back to all lessons with no repeats and moves
        // on to the edited task.
        CloseTaskEditorWithCallback(delegate {
            if (SettingsPanel.settingsPanel != null) {
                SettingsPanel.settingsPanel.FiltersOn = false;
            }
            TaskManager.taskManager.CloseEditorWithNewTask(customTask);
            SettingsController.Instance.SaveObject();
        });
    }

    /// <summary>
    /// Closes without running an extra action after the lab restarts.
    /// </summary>
    public void CloseTaskEditor() {
        CloseTaskEditorWithCallback();
    }

    /// <summary>
    /// Logs the exit, shows loading, restores the label when editing, unmutes music and starts
    /// RestartLab; the callback runs only after the lab has been reinitialized.
    /// </summary>
    private void CloseTaskEditorWithCallback(Action callback = null) {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, TASK_EDITOR_EVENT);
        LoadingProgress.isOn = true;
        changeTypeFlag = false;
        if (this.IsEditMode) {
            ClearInputField();
        }
        SchoolMainControl.instance.SilentUnMuteMusic();
        
        if(device != null) device.ResetList();

        StartCoroutine(RestartLab(callback));
        _backs = false;
        IsEditMode = false;
    }
    
    
    /// <summary>
    /// Without a TaskManager there is no lab to rebuild, so the editor just closes.
    /// </summary>
    private IEnumerator RestartLab(Action callback=null)
    {
        if (TaskManager.taskManager == null)
        {
            EnableSceneAfterTaskEditor();
            BrowsingEditorWindowByIndex(-1);
            yield break;
        }

        // Waits while the location repository has not loaded this location's data yet.
        // TaskManager.Init must not run on data that is still loading.
        yield return new CustomWaitForBoolean(() =>
        {
            return LocationRepository.Instance.CurrentController(TaskManager.taskManager.Location).LocationData == null;
        });
        MissionControl.missionControl.UnPauseGame();
        SpeechCashe.speechCashe.Stop();
        // Rebuilds the lab's tasks, the custom ones from the saved settings.
        TaskManager.taskManager.Init(false);
        // The callback runs before UpdateCurrentTask and Restart, so whatever it changes in
        // TaskManager is in place when the lab picks its task and restarts; 0.5 s of real time
        // passes first, which is unaffected by game pause.
        yield return new CustomWaitForSecondsRealtime(0.5f, delegate
        {
            if (callback != null)
            {
                callback();
            }
            EnableSceneAfterTaskEditor();
            BrowsingEditorWindowByIndex(-1);
            TaskManager.taskManager.UpdateCurrentTask();
            TaskManager.taskManager.Restart();
        });
    }
    
    /// <summary>
    /// Undoes the editor's effect on the scene: it refreshes the scale image, resets the slider,
    /// turns subtitles back on, hides loading and resets the scene toggle.
    /// </summary>
    private void EnableSceneAfterTaskEditor()
    {
        if (ScaleTypeImage.Instance != null)
        {
            ScaleTypeImage.Instance.ChangeScaleTypeImage();
        }

        SlideUp();
        SubtitlesBox.SetShowSubs(true);
        LoadingProgress.isOn = false;
        var currentSceneButton = ActiveSceneRadioButton;
        if (currentSceneButton != null)
        {
            currentSceneButton.ResetToggle();
        }
    }

    public void PlayCustomSpeech() {
        // Plays the clip under the id shown in the input, which LoadVoice sets to the server key.
        SpeechCashe.speechCashe.Play(this.inputTextId.text, null);
    }
    
    /// <summary>
    /// Shows either the enabled or the disabled Next object of the borders window, never both.
    /// </summary>
    public void ChangeStateButtonInThirdWin(bool state) {
        disableNextThirdWin.SetActive(!state);
        nextThirdWin.SetActive(state);
    }

    /// <summary>
    /// Registers the recorded speech under the id in the input field, assigns it to the row being
    /// edited and adds it to the chooser's list.
    /// </summary>
    public void SaveCustomSpeech() {
        this.currentSpeech._id = this.inputTextId.text;
        this.currentSpeech.label = this.inputText.text;
        SettingsController.Instance.AddCustomText(this.currentSpeech);
        this.speechEditGui.SetId(currentSpeech._id);
        AddToLocalVoiceOver(currentSpeech._id);
        SpeechCashe.speechCashe.Stop();
        this.speechAddWindow.SetActive(false);
    }

    /// <summary>
    /// Blocks the window and checks the connection first; with no connection a red message is
    /// shown, otherwise recording starts.
    /// </summary>
    public void RecordCustomSpeech() {
        LoadingProgress.isOn = true;
        MasterSettings.Instance.ShowBlockedWindow(true);
        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (!internetConnect)
            {
                LoadingProgress.instance.StaffRedMessageShow(false, null, MasterSettings.Instance.BlockedWindow, true);
                return;
            }
            LoadingProgress.instance.StaffGreenMessageShow(true, "common_caption_42", true);
            RecordVoice();
        }, SettingsController.Instance.NoInternetWindow);
        
    }

    /// <summary>
    /// Asks the server to synthesize the entered text, shows the queue position while the server
    /// works, then downloads the clip. The play and save buttons are enabled only when a clip
    /// arrives.
    /// </summary>
    private void RecordVoice()
    {
        LoadingProgress.isOn = true;
        var request = new CreateVoiceRequest
        {
            text = this.inputText.text,
            language = LanguageControl.languagecontrol.Language.ToString().ToLower(),
            female = false
        };
        // Serialized with Unity's JsonUtility, but the reply is parsed with Newtonsoft into
        // JobsPair and wrapped so the callback receives it as response.data.
        var json = JsonUtility.ToJson(request);
        var apiCall = new Statistics.ApiCall<JobsPairResponse>(CREATE_VOICE_URL, Statistics.HttpMethod.POST, json,
            response => LoadVoice(response.data),
            (response, status) =>
            {
                Debug.LogError("Not create voice: " + this.inputText.text + " " + status);
                ShowErrorMessage();
            });
        Statistics.statistics.SendInThreadPoolWithCustomParsing(apiCall, answer => new JobsPairResponse(JsonConvert.DeserializeObject<JobsPair>(answer)));
    }

    /// <summary>
    /// async void, so it runs on without the caller waiting and any exception is not returned to
    /// it. A reply missing Key or Value goes to the shared error path.
    /// </summary>
    private async void LoadVoice(JobsPair responseObj)
    {
        if (responseObj == null || string.IsNullOrEmpty(responseObj.Value) || string.IsNullOrEmpty(responseObj.Key))
        {
            Debug.LogError("Response obj key or value null: " + this.inputText.text);
            ShowErrorMessage();
            return;
        }
        Debug.Log("jobs: " + responseObj.Jobs);
        // Counts down Jobs, showing one message per 0.5 s. Example: Jobs = 3 shows "… 4", "…
        // 3", "… 2" over about 1.5 s. Jobs = 0 skips the loop.
        for (var count = responseObj.Jobs; count > 0; count--)
        {
            LoadingProgress.instance.RedProgramMessageShow(
                LanguageControl.languagecontrol.GetbyIndex(RECORD_VOICE_IN_QUEUE) + " " + (count + 1),
                null, 3, false);
            await UniTask.Delay(500);
        }
        LoadingProgress.instance.CloseMessage();
        LoadingProgress.instance.StaffGreenMessageShow(true, "common_caption_42", true);
        // Value and Key from the server are passed to the downloader; play and save are enabled
        // only in the success callback, which also unblocks the window.
        SoundResourceLoader.Instance.DownloadCustomClip(responseObj.Value, responseObj.Key, LanguageControl.languagecontrol.Language, () =>
        {
            playButton.interactable = true;
            saveSpeechButton.interactable = true;
            recordButton.interactable = false;
            MasterSettings.Instance.ShowBlockedWindow(false);
            LoadingProgress.instance.CloseMessage();
        }, () =>
        {
            Debug.LogError("Not create voice: " + this.inputText.text + " connection failed");
            ShowErrorMessage();
        }, this.inputText.text, 120);
        // Both lines run right after the download starts, not when it ends. The input id becomes
        // the server key, which SaveCustomSpeech later stores, and recordedSpeechText makes
        // OnSpeechEdit treat the current text as recorded.
        recordedSpeechText = this.inputText.text;
        this.inputTextId.text = responseObj.Key;
    }

    public void ExitAddSpeech()
    {
        // Stops every coroutine on the Statistics component, which cancels pending requests there,
        // not only the voice request.
        Statistics.statistics.StopAllCoroutines();
        SettingsController.Instance.NoInternetWindow.SetActive(false);
        LoadingProgress.instance.CloseMessage();
        // An enabled save button means a downloaded clip is not yet saved, so a confirmation panel
        // is shown instead of leaving at once.
        if (saveSpeechButton.interactable) {
            this.BackAddSpeechPanel.SetActive(true);
        } else {
            ExitWithoutSavingSpeech();
        }
    }

    /// <summary>
    /// Deletes the unsaved clip on the server and then its custom text; the window closes at once,
    /// not waiting for the result, and success and failure show the same message.
    /// </summary>
    public void ExitWithoutSavingSpeech()
    {
        LoadingProgress.isOn = true;
        LoadingProgress.instance.StaffRedMessageShow(true, "interface_label_316", MasterSettings.Instance.BlockedWindow, true);
        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (!internetConnect)
            {
                LoadingProgress.instance.StaffRedMessageShow(false, "interface_label_318", MasterSettings.Instance.BlockedWindow, true);
                return;
            }
            SoundResourceLoader.Instance.DeleteCustomClip(inputTextId.text, () =>
            {
                SettingsController.Instance.DeleteCustomText(inputTextId.text);
                LoadingProgress.isOn = false;
                LoadingProgress.instance.StaffRedMessageShow(false, "interface_label_318", MasterSettings.Instance.BlockedWindow, true);
            }, _ =>
            {
                LoadingProgress.isOn = false;
                LoadingProgress.instance.StaffRedMessageShow(false, "interface_label_318", MasterSettings.Instance.BlockedWindow, true);
            });

        }, SettingsController.Instance.NoInternetWindow);
        this.speechAddWindow.SetActive(false);
    }

    /// <summary>
    /// Writes the chosen id into the active row and closes the chooser.
    /// </summary>
    public void OnSpeechChoosen(string id) {
        this.speechEditGui.SetId(id);
        this.BackSpeechList();
    }

    /// <summary>
    /// Stores the descriptions for GetMyDescription and binds them to the task type list.
    /// </summary>
    public void SetDescriptions(List<DescriptionData> _list)
    {
        _descriptions = _list;
        this.taskDescriptorsView.DataElements = _list.Cast<object>().ToList();
    }

    public DescriptionData GetMyDescription(CustomTaskData data) {
        // Returns the first description whose type equals the task's type. Callers need a matching
        // description loaded, as indexing an empty result throws.
        return this._descriptions.Where(description => description.type == data.taskData.type).ToArray()[0];
    }

    /// <summary>
    /// A non-null task opens it for editing and a null one starts a new task at type choice. In
    /// both cases the label input is filled (edit) or cleared (new) and the publish toggle follows
    /// the task.
    /// </summary>
    public void TaskEditClick(CustomTaskData taskData, DescriptionData descriptionData) {
        _backs = false;
        if (taskData != null) {
            this.IsEditMode = true;
            // The editor works on new objects built from the arguments, and the field is set
            // directly so the DescriptionData setter's UI updates and type copy are skipped.
            this._descriptionData =  new DescriptionData(descriptionData);
            this.customTask = new CustomTaskData(taskData); 
            // Navigation waits for the lab icon to load. Then it goes to borders, and for
            // RightOrWrongCompareTask on to speeches via SetCustomTaskBorders, which moves to
            // window 3.
            this.StartCoroutine(GetLabImage(ICONS_PATH + customTask.location, delegate(Sprite sprite) {
                labImage3.sprite = sprite;
                SetUpWindow3();
                this.BrowsingEditorWindowByIndex(2);
                if (customTask.taskData.type == "RightOrWrongCompareTask") {
                    SetCustomTaskBorders();
                }
                SetUpUnitBorders();
            })); 
            // Runs before the icon callback, so the label and breakers are bound before the window
            // appears.
            this.currentLabel = SettingsController.GameSettings.GetMyTextData(this.customTask.taskData.label);
            this.breakerEditList.DataElements = customTask.taskData.breakers.Cast<object>().ToList();
        } else {
            // Keeps the chosen location but drops any previous type, borders, speeches and id
            // suffix.
            ResetCustomTask();
            
            if (device != null)
                device.ResetList();
            
            this.BrowsingEditorWindowByIndex(1);
            this.StartCoroutine(GetLabImage(ICONS_PATH + this.customTask.location, delegate(Sprite sprite) {
                labImage.sprite = sprite;
                
            }));
            this.currentLabel = GetCustomExpression(TextType.label);
            // Resets the borders slider so the next task starts at its top.
            TaskTypesList.SlideUp();
        }

        this.inputLabel.text = (this.IsEditMode ? this.currentLabel.label : "");
        SetUpPublicToggle();
    }

    /// <summary>
    /// Replaces the task with an empty one but keeps the location chosen on the first window.
    /// </summary>
    public void ResetCustomTask() {
        var location = this.customTask.location;
        this.customTask = CustomTaskData.GetEmpty();
        this.customTask.location = location;
    }

    /// <summary>
    /// Starts a fresh task for the scene and lists that scene's saved tasks; an empty scene
    /// disables the add button.
    /// </summary>
    public void ChoseScene(string scene) {
        IsEditMode = false;
        this.customTask = CustomTaskData.GetEmpty();
        addTaskButton.interactable = !string.IsNullOrEmpty(scene);
        this.customTask.location = scene;
        this.customTask.taskData._id += scene + "_";
        FillCurrentLabTasks(scene);
    }

    private void FillCurrentLabTasks(string scene)
    {
        // Copies the list, so NextTaskIndex works from a snapshot taken when the scene was chosen.
        currentLabCustomTasks = new List<CustomTaskData>(SettingsController.Instance.GetCustomTasksForScene(scene));
        myTaskList.DataElements = currentLabCustomTasks.Cast<object>().ToList();
        foreach (var task in MyTaskList.TasksList)
        {
            // Tasks saved in another language are hidden; rows with no data stay visible.
            task.gameObject.SetActive(task.Data == null || task.Data._language == SettingsController.GameSettings._language);
        }
    }

    /// <summary>
    /// One more than the largest number after the last '_' in the scene's task ids. For example,
    /// ids ending "_1" and "_4" give 5. Ids whose last part does not parse are skipped, and a null
    /// or empty list gives 1.
    /// </summary>
    private int NextTaskIndex {
        get {
            if (this.currentLabCustomTasks == null || this.currentLabCustomTasks.Count == 0) {
                return 1;
            } else {
                int maxIndex = 0;
                foreach (var splitId in this.currentLabCustomTasks.Select((CustomTaskData data) => {
                    return data.taskData._id.Split('_');
                })) {
                    try {
                        int currentIndex = Int32.Parse(splitId[splitId.Length - 1]);
                        if (currentIndex > maxIndex) {
                            maxIndex = currentIndex;
                        }
                    } catch (Exception) {
                    }
                }
                return ++maxIndex;
            }
        }
    }

    /// <summary>
    /// Builds an empty text in the current language with a generated id. Labels get
    /// "custom_label_N" and speeches "speech_N", where N comes from the settings' per-type index,
    /// e.g. N = 5 gives "custom_label_5".
    /// </summary>
    public CustomExpressionData GetCustomExpression(TextType _type) {
        var activeType = _type.ToString();
        var index = SettingsController.GameSettings.GetTextIndex(_type);
        return new CustomExpressionData(activeType, LanguageControl.languagecontrol.Language.ToString(), "", (_type == TextType.label ? TEXT_PREFIX + activeType + "_" + index : (activeType + "_" + index)));
    }

    /// <summary>
    /// Starts a new task; when device is null it returns before resetting the type window's Next
    /// buttons.
    /// </summary>
    public void AddTask() {
        IsEditMode = false;
        changeTypeFlag = false;
        TaskEditClick(null, null);
        if (this.device == null)
            return;
        this.disabledNextButton.SetActive(true);
        this.nextButton.SetActive(false);
    }

    private void StartGetLabImage() {
        StartCoroutine(GetLabImage(ICONS_PATH + customTask.location, delegate(Sprite sprite) {
            this.labImage.sprite = sprite;
        }));
    }

    /// <summary>
    /// Loads the sprite asynchronously and calls back once done; a missing asset or one that is not
    /// a Sprite gives null.
    /// </summary>
    private IEnumerator GetLabImage(string path, Action<Sprite> callback) {
        var request = Resources.LoadAsync<Sprite>(path);
        yield return new CustomWaitForBoolean(() => !request.isDone, () => {
            callback(request.asset as Sprite);
        });
    }

    private Action onTypeChange;
    private Action onCancelTypeChange;

    /// <summary>
    /// Shows the type-change warning and keeps the callbacks for YesBut and NoBut, replacing any
    /// earlier pair.
    /// </summary>
    public void ChangeType(Action YesCallBack, Action NoCallBack) {
        ShowWarningChangeTypePanel(true);
        this.onTypeChange = YesCallBack;
        this.onCancelTypeChange = NoCallBack;
    }

    public void YesBut() {
        this.onTypeChange?.Invoke();
    }

    public void NoBut() {
        this.onCancelTypeChange?.Invoke();
    }

    /// <summary>
    /// RightOrWrongCompareTask has no editable borders, so it goes straight to the speech window;
    /// other types open borders and copy units into them.
    /// </summary>
    public void ThirdWindowEnabled() {
        changeTypeFlag = true;
        if (this.customTask.taskData.type == "RightOrWrongCompareTask") {
            SetCustomTaskBorders();
        } else {
            this.BrowsingEditorWindowByIndex(2);
            SetUpUnitBorders();
        }
    }

    void SetUpNextButtonsThirdWindow() {
        // The first sound border found decides: Next is enabled only if its sound text differs
        // from the localized "interface_label_283" text. With no sound border, Next is enabled.
        foreach (var border in this.bordersList.TaskBordersList.Where(border => this.SoundBorder(border._borderData.label))) {
            ChangeStateButtonInThirdWin(border.SoundText.text != LanguageControl.languagecontrol.GetbyIndex("interface_label_283"));
            return;
        }
        ChangeStateButtonInThirdWin(true);
    }

    public void SetTaskTypeToggleGroup(Toggle taskTypeToggle) {
        taskTypeToggle.group = taskTypeToggleGroup;
    }

    /// <summary>
    /// Called when the type is confirmed. It sets the type's default breakers, reuses the type
    /// window's icon and prepares the borders window.
    /// </summary>
    public void TaskTypeChoosen() {
        this.customTask.SetBreakerOfType();
        labImage3.sprite = labImage.sprite;
        SetUpWindow3();
        this.breakerEditList.DataElements = customTask.taskData.breakers.Cast<object>().ToList();
    }

    private void SetUpWindow3() {
        this.taskType.text = LanguageControl.languagecontrol.GetbyIndex(this._descriptionData.label);
        this.taskDescription.text = LanguageControl.languagecontrol.GetbyIndex(this._descriptionData.description);
        // GetCurrentBordersData indexes measurementBorders by the description's border index, so
        // if the counts differ the list is rebuilt as one zero per border. For example, a
        // description with 2 borders and a task with none gives [0, 0].
        if(customTask.taskData.measurementBorders.Count == 0 || customTask.taskData.measurementBorders.Count != _descriptionData.borders.Count) {
            bordersList.DataElements = _descriptionData.borders.Select(s => {
                return new MeasurementBorderGUI.BorderData() {
                    label = LanguageControl.languagecontrol.GetbyIndex(s),
                    value = 0,
                };
            }).Cast<object>().ToList();
            SaveBorders();
        }
        this.bordersList.DataElements = GetCurrentBordersData().Cast<object>().ToList();
        this.SetUpNextButtonsThirdWindow();
    }

    /// <summary>
    /// Every breaker editor selects its unit, and the first one's SensitivityStart1 text is copied
    /// as the unit of each active MeasurementBorderGUI, since FindObjectsOfType skips inactive
    /// objects.
    /// </summary>
    private void SetUpUnitBorders() {
        var count = 0;
        foreach (var breakerEdit in this.breakerEditList.ViewElements.Cast<BorderEditGUI>()) {
            breakerEdit.SelectUnit();
            if (count == 0) {
                foreach (var border in FindObjectsOfType<MeasurementBorderGUI>()) {
                    border.Unit.text = breakerEdit.SensitivityStart1.text;
                }
            }
            count ++;
        }
    }

    /// <summary>
    /// Pairs each localized border label with the stored value at the same index; needs
    /// measurementBorders at least as long as the description's borders.
    /// </summary>
    private List<MeasurementBorderGUI.BorderData> GetCurrentBordersData() {
        List<MeasurementBorderGUI.BorderData> bordersData = new List<MeasurementBorderGUI.BorderData>();
        for (int i = 0; i < this._descriptionData.borders.Count; i++) {
            bordersData.Add(new MeasurementBorderGUI.BorderData() {
                label = LanguageControl.languagecontrol.GetbyIndex(this._descriptionData.borders[i]),
                value = customTask.taskData.measurementBorders[i],
            });
        }
        return bordersData;
    }


    /// <summary>
    /// Same index pairing for speeches: the label comes from the description, the id and its
    /// localized text from the task, so the task's speech list must be at least as long.
    /// </summary>
    private List<SpeechEditGUI.SpeechData> GetCurrentTaskSpeechData() {
        List<SpeechEditGUI.SpeechData> speechesData = new List<SpeechEditGUI.SpeechData>();
        for (int i = 0; i < this._descriptionData.speeches.Count; i++)
        {
            speechesData.Add(new SpeechEditGUI.SpeechData()
            {
                label = LanguageControl.languagecontrol.GetbyIndex(this._descriptionData.speeches[i]),
                id = customTask.taskData.speeches[i],
                value = LanguageControl.languagecontrol.GetbyIndex(customTask.taskData.speeches[i]),
            });
        }
        return speechesData;
    }
    
    /// <summary>
    /// Reads the values back from the bound list, in display order, into the task.
    /// </summary>
    public void SaveBorders() {
        customTask.taskData.measurementBorders = this.bordersList.DataElements
            .Cast<MeasurementBorderGUI.BorderData>().Select(data => data.value).ToList();
    }

    /// <summary>
    /// Leaves the borders step. It saves the values, copies the header into the speech window,
    /// rebuilds mismatched speeches, sets Next from whether every speech has an id, and opens
    /// window 3.
    /// </summary>
    public void SetCustomTaskBorders() {
        SaveBorders();
        labImage4.sprite = labImage3.sprite;
        taskType4.text = taskType.text;
        taskDescription4.text = taskDescription.text;
        SetSpeechesButtonShowed(IsEditMode);
        DisableButtonSpeechesWindowShowed(!IsEditMode);
        // On a count mismatch, blank rows are bound and SetSpeech(false) turns them into one empty
        // id per description speech, so the indexing in GetCurrentTaskSpeechData holds.
        if (customTask.taskData.speeches.Count == 0 || customTask.taskData.speeches.Count != _descriptionData.speeches.Count)
        {
            taskSpeechesList.DataElements = _descriptionData.speeches.Select(s => new SpeechEditGUI.SpeechData()
            {
                label = LanguageControl.languagecontrol.GetbyIndex(s), id = "", value = ""
            }).Cast<object>().ToList();
            SetSpeech(false);
        }

        taskSpeechesList.DataElements = GetCurrentTaskSpeechData().Cast<object>().ToList();

        // Next is enabled only when no speech id is empty; the loop stops at the first empty one.
        // With no speeches at all, the state set from IsEditMode above stays.
        if (taskSpeechesList.DataElements.Count == customTask.taskData.speeches.Count)
        {
            foreach (string speech in customTask.taskData.speeches)
            {
                if (speech != "")
                {
                    SetSpeechesButtonShowed(true);
                    DisableButtonSpeechesWindowShowed(false);
                }
                else
                {
                    SetSpeechesButtonShowed(false);
                    DisableButtonSpeechesWindowShowed(true);
                    break;
                }
            }

            
        }
        else
        {
            
            DisableButtonSpeechesWindowShowed(true);
            SetSpeechesButtonShowed(false);
        }

        // Loaded once, on the first visit to the speech window, so the chooser has its list before
        // AddToLocalVoiceOver needs it.
        if (_localVoiceOver == null)
        {
            LocalVoiceOver = SettingsController.Instance.GetLocalVoiceOver();
        }
        
        CloseSoundWindow();

        BrowsingEditorWindowByIndex(3);
    }

    /// <summary>
    /// закрывает окно звука
    /// </summary>
    public void CloseSoundWindow() {
        // Only active border rows are found and have their sound lists closed.
        var borders = FindObjectsOfType<MeasurementBorderGUI>();
        foreach (var border in borders) {
            border.CloseSoundList(false);
        }
    }

    /// <summary>
    /// Saves the speeches so far, then goes back. An edited RightOrWrongCompareTask asks for
    /// confirmation and a new one returns to type choice; other types are sent back to borders by
    /// SetSpeech.
    /// </summary>
    public void BackFromFourthWindow() {
        this.SetSpeech(false);
        if (this.customTask.taskData.type == "RightOrWrongCompareTask" && this.IsEditMode) {
            this.BackFourthWindow.SetActive(true);
        }
        if (this.customTask.taskData.type != "RightOrWrongCompareTask" || this.IsEditMode) return;
        this.BrowsingEditorWindowByIndex(1);
    }
    
    /// <summary>
    /// Rebuilds the task's speech ids from the rows. With EndOfEdit set, a row without an id
    /// disables Next and stops, leaving only the ids collected before it.
    /// </summary>
    public void SetSpeech(bool EndOfEdit)
   {
        customTask.taskData.speeches = new List<string>();
        foreach (var value in this.taskSpeechesList.DataElements.Select(dataElement => dataElement as SpeechEditGUI.SpeechData))
        {
            if (EndOfEdit)
            {
                if (value == null || string.IsNullOrEmpty(value.id))
                {
                    SetSpeechesButtonShowed(false);
                    DisableButtonSpeechesWindowShowed(true);
                    return;
                }
            }

            if (value != null) customTask.taskData.speeches.Add(value.id);
        }
        // For types other than RightOrWrongCompareTask this goes back to borders unless a speech
        // subwindow is open.
        if (customTask.taskData.type != "RightOrWrongCompareTask" && !speechChooseWindow.activeSelf && !speechAddWindow.activeSelf) {
            BrowsingEditorWindowByIndex(2);
        }
        if (!EndOfEdit)
        {
            return;
        }
        SetSpeechesButtonShowed(true);
        DisableButtonSpeechesWindowShowed(false);
    }

    /// <summary>
    /// Opens the breakers window, copies the header from the borders window and sets its Next
    /// state.
    /// </summary>
    public void OnSpeechesSet() {
        BrowsingEditorWindowByIndex(4);
        ToggleHint.HideAll(null);
        labImage5.sprite = labImage3.sprite;
        taskType5.text = taskType.text;
        taskDescription5.text = taskDescription.text;
        ChangeBreakers();
    }

    public void CloseSpeechWindow() {
        // A recorded but unsaved clip asks for confirmation; otherwise both speech subwindows
        // close.
        if (this.AddSpeechWindowShowed && this.saveSpeechButton.interactable) {
            this.BackAddSpeechPanel.SetActive(true);
        } else {
            this.BackSpeechList();
            this.speechAddWindow.SetActive(false);
            this.speechChooseWindow.SetActive(false);
        }
    }

    public void ClearInputFieldEditMode() {
        this.ClearInputField();
        this.IsEditMode = false;
    }
    
    /// <summary>
    /// For a new task it just clears the label input. When editing, it puts back the localized
    /// stored label, passes currentLabel to UpdateCustomText and drops queued texts.
    /// </summary>
    public void ClearInputField() {
        if(!this.IsEditMode) {
            inputLabel.text = "";
            return;
        }
        this.inputLabel.text = LanguageControl.languagecontrol.GetbyIndex(customTask.taskData.label);
        SettingsController.Instance.UpdateCustomText(this.currentLabel);
        currentTexts.Clear();
    }

    public void OnBreakersSet() {
        BrowsingEditorWindowByIndex(5);
        ToggleHint.HideAll(null);
        if(_backs) {
            return;
        }
        labImage6.sprite = labImage3.sprite;
        taskType6.text = taskType.text;
        // New tasks get the location and next index appended to the id, e.g. the empty task's id
        // followed by "light_5".
        if (!this.IsEditMode) {
            this.customTask.taskData._id += this.customTask.location + "_";
            this.customTask.taskData._id += NextTaskIndex;
        }
        Debug.Log(customTask.taskData._id);
        inputId.text = customTask.taskData._id;
        textId.text = customTask.taskData._id;
        _backs = true;
    }

    /// <summary>
    /// Next is enabled only when every breaker editor passes CheckBreaker; an empty list also
    /// enables it.
    /// </summary>
    public void ChangeBreakers() {
        if (this.breakerEditList.ViewElements.Cast<BorderEditGUI>().Any((BorderEditGUI breakerEdit) => !breakerEdit.CheckBreaker())) {
            BreakerButtonShowed(false);
            DisableButtonBreakerWindowShowed(true);
        } else {
            BreakerButtonShowed(true);
            DisableButtonBreakerWindowShowed(false);
        }
    }

    public void OnTaskIdEdit() {
        customTask.taskData._id = inputId.text;
        // Only the label input decides whether saving is allowed; the id can be anything.
        saveButton.interactable = AreIdAndLabelSet;
        SaveTaskButtonTextColor(AreIdAndLabelSet);
    }

    void SaveTaskButtonTextColor(bool state)
    {
        // White text when saving is allowed, a muted grey-green otherwise.
        this.saveButton.GetComponentInChildren<Text>().color = state ? new Color32(255, 255, 255, 255) : new Color32(179, 196, 180, 255);
    }
    
    public void OnTaskLabelEdit() {
        // Keeps the label's text and links the task to the label's id, not to the text itself.
        this.currentLabel.label = inputLabel.text;
        this.customTask.taskData.label = this.currentLabel._id;
        this.saveButton.interactable = AreIdAndLabelSet;
        SaveTaskButtonTextColor(AreIdAndLabelSet);
    }

    private bool AreIdAndLabelSet {
        get {
            return !(string.IsNullOrEmpty(inputLabel.text));
        }
    }

    /// <summary>
    /// Record needs text and an id, and text that differs from the last recorded text. Save needs
    /// the text to equal the recorded text and no loading in progress. Recording "Hello" then
    /// typing "Hello!" enables record and disables save, and typing "Hello" again enables save.
    /// </summary>
    public void OnSpeechEdit() {
        this.recordButton.interactable = !string.IsNullOrEmpty(this.inputText.text) && !string.IsNullOrEmpty(this.inputTextId.text) && this.recordedSpeechText != inputText.text;
        this.saveSpeechButton.interactable = !string.IsNullOrEmpty(this.inputText.text) && recordedSpeechText == inputText.text && !(LoadingProgress.isOn);
    }

    /// <summary>
    /// Every view element must be a BorderEditGUI, or the cast throws.
    /// </summary>
    public void SaveBreakers() {
        foreach (var dataBinded in this.breakerEditList.ViewElements) {
            ((BorderEditGUI) dataBinded).SaveBreaker();
        }
    }

    public void BackSpeechList() {
        if (!this.ChooseSpeechWindowShowed) {
            return;
        }
        // Hides any delete warnings left open so they do not show when the chooser reopens.
        foreach (var speechItem in this.speechChooseList.CurrentSpeeches.Where(speechItem => speechItem.warning.activeSelf)) {
            speechItem.warning.SetActive(false);
        }
        this.speechChooseWindow.SetActive(false);
    }

    /// <summary>
    /// When editing, a confirmation is shown instead of leaving; a new task goes back to type
    /// choice with the slider reset.
    /// </summary>
    public void BackFunction() {
        CloseSoundWindow();
        if (this.IsEditMode) {
           this.BackThirdWindow.SetActive(true);
        } else {
            BrowsingEditorWindowByIndex(1);
            SlideUp();
        }
    }

    public void BackToFirstWindow() {
        BrowsingEditorWindowByIndex(0);
        if (this.device != null)
        {
            this.device.ResetList();
            nextButton.SetActive(false);
            disabledNextButton.SetActive(true);
        }
    }
    
    /// <summary>
    /// Saves only when editing an existing task; for a new task it does nothing.
    /// </summary>
    public void SaveFlag()
    {
        if (IsEditMode)
        {
            SaveTask();
        }
    }

    /// <summary>
    /// Finalizes the task. New tasks are added with their queued texts; edits update the task and
    /// label and save the settings. An event is logged and the result window is chosen.
    /// </summary>
    public void SaveTask() {
        SwitchNameLabs();
        this.currentTexts.Add(new CustomExpressionData(this.currentLabel));
        SaveBreakers();
        if (!this.IsEditMode) {
            SettingsController.Instance.AddCustomTask(this.customTask, this.currentTexts);
        } else {
            SettingsController.Instance.UpdateCustomTask(this.customTask);
            SettingsController.Instance.UpdateCustomText(this.currentLabel);
            SettingsController.Instance.SaveObject();
        }
        // Uses the first speech id, so the task needs at least one speech by now.
        EventProcessor.Instance.AddEvent(IsEditMode ? UserEventType.EventType.EditTask : UserEventType.EventType.CreateTask, customTask.taskData.type, new TextsEventDetails(LanguageControl.languagecontrol.GetbyIndex(customTask.taskData.speeches[0]), LanguageControl.languagecontrol.GetbyIndex(customTask.taskData.label)));
        string beginGratz = IsEditMode ? LanguageControl.languagecontrol.GetbyIndex("common_caption_52") : LanguageControl.languagecontrol.GetbyIndex("common_caption_49");
        GratzText.text = beginGratz + "\r\n" + _laboratory;
        
        // A published task for the lab that is running opens the publication window and leaves the
        // editor state as it is; any other save resets the editor and congratulates.
        if (TaskManager.taskManager != null && customTask.isPublished && customTask.location == TaskManager.taskManager.Location) {
            publicationWindow.SetActive(true);
        } else {
            ReturnAfterSave();
            gratzWindow.SetActive(true);
        }
    }

    public void ReturnAfterSave() {
        // Refreshes the scene's list before the task is reset, while the location is still known.
        FillCurrentLabTasks(this.customTask.location);
        this.BrowsingEditorWindowByIndex(0);
        this.customTask = CustomTaskData.GetEmpty();
        this.currentTexts.Clear();
        _backs = false;
        if (!this.IsEditMode) {
            // Only new tasks reset the type list here; device must be set on that path.
            this.device.ResetList();
        }
        var currentSceneButton = this.ActiveSceneRadioButton;
        if (currentSceneButton != null) {
            currentSceneButton.CurrentTasksForScene();
        }
        IsEditMode = false;
    }
    
    private void SetUpPublicToggle() {
        this.publicTask.isOn = customTask.isPublished;
    }
    
    public void OnClickPublichingTask() {
        customTask.isPublished = publicTask.isOn;
    }

    /// <summary>
    /// Also closes the fullscreen flow chart so it does not cover the exit panel.
    /// </summary>
    public void ShowExitEditorPanel(bool show) {
        fullscreenFlowChart.SetActive(false);
        this.CancelPanel.SetActive(show);
    }
    
    public void ShowDeleteTaskPanel(bool show) {
        this.deleteTaskPanel.SetActive(show);
    }
    
    public void ShowDeleteSoundPanel(bool show) {
        this.DeletePanel.SetActive(show);
    }

    public void ShowWarningChangeTypePanel(bool show) {
        this.WarningChangeType.SetActive(show);
    }

    public void SetAddTaskButtonShowed(bool showed) {
        addTaskButton.gameObject.SetActive(showed);
    }

    public void BreakerButtonShowed(bool showed) {
        setBreakersButton.gameObject.SetActive(showed);
        setBreakersButton.interactable = showed;
    }

    public void SetSpeechesButtonShowed(bool showed) {
        setSpeecesButton.gameObject.SetActive(showed);
        setSpeecesButton.interactable = showed;
    }

    public void DisableButtonBreakerWindowShowed(bool showed) {
        disableNextBreakerWindow.SetActive(showed);
    }

    public void DisableButtonSpeechesWindowShowed(bool showed) {
        disabledNextSpeeches.SetActive(showed);
    }

    /// <summary>
    /// Sets the sorting order of the Canvas on this GameObject to put the editor above or below
    /// other canvases.
    /// </summary>
    public void ChangeOrder(int order) {
        this.GetComponent<Canvas>().sortingOrder = order;
    }

    public void SlideUp() {
        // A value of 1 scrolls the borders list back to its start.
        this.borderSlider.value = 1;
    }

    /// <summary>
    /// Maps the task location to its localized lab caption; an unlisted location leaves _laboratory
    /// as the previous save set it, or null.
    /// </summary>
    void SwitchNameLabs()
    {
        switch (this.customTask.location)
        {
            case "temperature":
                this._laboratory = LanguageControl.languagecontrol.GetbyIndex("scene_caption_1");
                break;
            case "light":
                this._laboratory = LanguageControl.languagecontrol.GetbyIndex("scene_caption_2");
                break;
            case "sound":
                this._laboratory = LanguageControl.languagecontrol.GetbyIndex("scene_caption_3");
                break;
            case "magnet":
                this._laboratory = LanguageControl.languagecontrol.GetbyIndex("scene_caption_4");
                break;
            case "electricity":
                this._laboratory = LanguageControl.languagecontrol.GetbyIndex("scene_caption_5");
                break;
            case "ph":
                this._laboratory = LanguageControl.languagecontrol.GetbyIndex("scene_caption_6");
                break;
            case "puls":
                this._laboratory = LanguageControl.languagecontrol.GetbyIndex("scene_caption_7");
                break;
            case "power":
                this._laboratory = LanguageControl.languagecontrol.GetbyIndex("scene_caption_8");
                break;
        }
    }

    /// <summary>
    /// Localization key whose translated text marks the sound border in SoundBorder.
    /// </summary>
    private const string borderSoundKey = "description-border_label_19";

    /// <summary>
    /// Singleton setup: the first instance wins and later ones destroy their own GameObject, except
    /// when PreloaderContent.outOfAccount is set, where the newest instance replaces Instance and
    /// stays alive. The custom speeches are brought up to date by SoundResourceLoader once the user
    /// is authorised.
    /// </summary>
    private void Awake() {
        if (Instance == null) {
            Instance = this;
        } else {
            if (PreloaderContent.outOfAccount) {
                Instance = this;
            } else {
                Destroy(this.gameObject);
                return;
            }
        }
    }

    /// <summary>
    /// Shared failure path for voice creation: it unblocks the window, replaces any message with a
    /// red error and clears the loading flag.
    /// </summary>
    static void ShowErrorMessage()
    {
        MasterSettings.Instance.ShowBlockedWindow(false);
        LoadingProgress.instance.CloseMessage();
        LoadingProgress.instance.RedProgramMessageShow("common_caption_44", null, 3, true);
        LoadingProgress.isOn = false;
    }
}
