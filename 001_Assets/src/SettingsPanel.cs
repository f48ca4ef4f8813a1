/*
 * Drives a settings window where the player chooses which tasks to run: by lesson number, by
 * task-type filter toggles, or by ticking single task boxes, plus a repeat count. Start waits
 * until the location's game data is ready, then builds one TaskBox per task, restores toggles from
 * PlayerSettings and skip flags, and applies the current lesson. Filter and task-box handlers
 * switch lesson selection off, recompute box states through UpdateCheck, and can put back the
 * earlier manual choice through the SetBoxesOn/GetBoxesOn snapshot. All changes stay in the panel
 * until Save writes toggles, skip flags, repeat count and lesson id back and persists settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : MonoBehaviour
{
    [SerializeField]
    private Toggle infoToggle, measureToggle, compareMeasureToggle,playMeasureToggle;
    [SerializeField]
    private GameObject settingsWindow, lessonToggle;
    [SerializeField]
    private ToggleGroup lessonsModeToggle, repeatModeToggle;

    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private Slider _slider;
    [SerializeField]
    private GameObject playtoggle;
    [SerializeField]
    private GameObject warningWindow;    
    [SerializeField]
    private Button saveSettings, cancelSettings;
    
    [Space]
    [SerializeField]
    protected GameObject taskBoxContent = null;
    [SerializeField]
    protected GameObject taskBoxPrefab = null;

    /// <summary>
    /// Working repeat count; it reaches TaskManager only when Save runs.
    /// </summary>
    private int repeatCount;
    /// <summary>
    /// One TaskBox per TaskManager task, rebuilt by SetTasks; boxes whose task is null or inactive
    /// stay in the list but are hidden.
    /// </summary>
    private List<TaskBox> tasks = new List<TaskBox>();
    /// <summary>
    /// Snapshot of boxes that were on, filled by SetBoxesOn and switched back on by GetBoxesOn.
    /// </summary>
    private readonly List<TaskBox> taskBoxesOn = new List<TaskBox>();
    /// <summary>
    /// Counts boxes left on during SetTasks; FindLessonAndRepeatToggle resets it to 0 so the next
    /// rebuild starts from zero.
    /// </summary>
    private int countTask = 0;

    public AudioSource source;
    /// <summary>
    /// Callbacks supplied through AddMethodsButtons; OnSave and OnCancel invoke them directly, so
    /// that call must come first.
    /// </summary>
    private Action saveSettingsAction, cancelSettingsAction;
    [HideInInspector]
    public bool IsFreeFormSelected = false;

    public static SettingsPanel settingsPanel { get; private set; }

    public bool StateWarningWindow => warningWindow.activeSelf;

    /// <summary>
    /// The first instance becomes the singleton and clears all four type toggles; any later
    /// instance destroys its own GameObject.
    /// </summary>
    private void Awake()
    {
        if (settingsPanel == null)
        {
            settingsPanel = this;
            DisableTypeToggle();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void DisableTypeToggle()
    {
        infoToggle.isOn = false;
        measureToggle.isOn = false;
        compareMeasureToggle.isOn = false;
        playMeasureToggle.isOn = false;
    }

    public void AddMethodsButtons(Action methodSave, Action methodCancel)
    {
        saveSettingsAction = methodSave;
        cancelSettingsAction = methodCancel;
    }

    public void OnSave() => saveSettingsAction();

    public void OnCancel() => cancelSettingsAction();

    //Показывает и скрывает окно предупреждения
    public void ShowWarningWindow(bool show) => warningWindow.SetActive(show);

    /// <summary>
    /// True when any box is on, whether or not it is visible.
    /// </summary>
    public bool CheckUnSkippingTasks() => tasks.Any(tb => tb.IsOn);

    /// <summary>
    /// Turns on every box that has a task and clears its skip flag, without touching filter or
    /// lesson toggles.
    /// </summary>
    public void StartStateTaskBoxes()
    {
        var taskboxes = tasks.Where(tb => tb.task != null);

        foreach (var taskbox in taskboxes)
        {
            taskbox.IsOn = true;

            if (taskbox.task.isSkip)
                taskbox.task.isSkip = false;
        }
    }

    //true если сработал один из тогглов фильтра
    private bool FilterToggleIsOn =>
        measureToggle.isOn || compareMeasureToggle.isOn || playMeasureToggle.isOn ||
        (!VersionController.Instance.RewardInLabs && infoToggle.isOn);

    /// <summary>
    /// True when PlayerSettings mark Measure, CompareMeasure or PlayMeasure as checked for the
    /// current sensor type; Info is added only in FiltersOn, and only when labs carry no reward.
    /// </summary>
    private bool BasicFilter =>
    PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.Measure) ||
    PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.CompareMeasure) ||
    PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.PlayMeasure);

    /// <summary>
    /// The getter merges saved and live filter state; the setter gives every type toggle the same
    /// value, leaving Info alone when RewardInLabs is set.
    /// </summary>
    public bool FiltersOn
    {
        get
        {
            if (!VersionController.Instance.RewardInLabs)
            {
                return PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.Info) ||
                       BasicFilter || FilterToggleIsOn || infoToggle.isOn;
            }
            else
            {
                return BasicFilter || FilterToggleIsOn;
            }
        }

        set
        {
            if (!VersionController.Instance.RewardInLabs)
            {
                infoToggle.isOn = value;
            }

            measureToggle.isOn = value;
            compareMeasureToggle.isOn = value;
            playMeasureToggle.isOn = value;
        }
    }

    /// <summary>
    /// Highest lessonId among boxes with a task, or 3 when none have one. Example: lessons 1, 2, 2,
    /// 4 give 4, so lesson toggles labelled 5 and above get hidden.
    /// </summary>
    private int MaxLessonId
    {
        get
        {
            List<int> lessonNumbers = tasks.Where(tb => tb.task != null).Select(tb => tb.task.lessonId).ToList();
            return lessonNumbers.Any() ? lessonNumbers.Max() : 3;
        }
    }

    /// <summary>
    /// Lesson chosen in the panel; 0 means no lesson, with the choice made by filters or by hand.
    /// </summary>
    public int _currentLessonId { get; private set; }

    public void StopSound()
    {
        source.Stop();
        source.clip = null;
    }

    /// <summary>
    /// Replaces the snapshot with the boxes on right now; handlers call it before UpdateCheck so
    /// the manual choice can be restored afterwards.
    /// </summary>
    private void SetBoxesOn()
    {
        taskBoxesOn.Clear();
        foreach (var taskBox in tasks.Where(box => box.IsOn))
            taskBoxesOn.Add(taskBox);
    }

    /// <summary>
    /// Restores the snapshot only in free mode: with any filter toggle on or a lesson chosen,
    /// UpdateCheck's result stands. It only turns boxes on and never off.
    /// </summary>
    private void GetBoxesOn()
    {
        if (FilterToggleIsOn || _currentLessonId > 0)
        {
            return;
        }

        foreach (var taskBox in taskBoxesOn)
        {
            taskBox.IsOn = true;
        }
    }

    //Задает массив tasks
    private void SetTasks(List<Task> _tasks)
    {
        // Destroys the boxes of an earlier build so repeated calls do not stack duplicates.
        if (tasks.Count != 0)
        {
            foreach (TaskBox tb in tasks)
                Destroy(tb.gameObject);

            tasks.Clear();
        }
        // Boxes are created in task order, so tasks[i] pairs with _tasks[i]; a null task still
        // gets a box.
        for (int i = 0; i < _tasks.Count; i++)
        {
            tasks.Add(Instantiate(taskBoxPrefab, taskBoxContent.transform).GetComponent<TaskBox>());
            tasks[i].task = _tasks[i];
        }

        // Every box is kept in the same order; only hidden ones change, by being deactivated.
        List<TaskBox> newTasks = new List<TaskBox>();
        foreach (var task in tasks)
        {
            if (task.task != null && task.task.gameObject.activeSelf) //Если задание есть и активно, то оставляем
            {
                newTasks.Add(task);
            }
            else //Иначе скрываем
            {
                task.gameObject.SetActive(false);
                newTasks.Add(task);
            }
        }
        tasks = newTasks;

        // The slider appears only with more than 10 boxes, hidden ones included.
        _slider.gameObject.SetActive(newTasks.Count > 10);

        // The Info toggle is read from settings only when labs carry no reward; otherwise it keeps
        // its current state.
        if (!VersionController.Instance.RewardInLabs)
        {
            infoToggle.isOn = PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.Info);
        }


        measureToggle.isOn = PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.Measure);
        compareMeasureToggle.isOn = PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.CompareMeasure);
        // For the four listed locations PlayMeasure is forced off and its toggle hidden;
        // UpdateCheck checks the same list.
        if (TaskManager.taskManager.Location != "electricity" && TaskManager.taskManager.Location != "ph" && TaskManager.taskManager.Location != "puls" && TaskManager.taskManager.Location != "power")
            playMeasureToggle.isOn = PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.PlayMeasure);
        else
        {
            playMeasureToggle.isOn = false;
            playtoggle.gameObject.SetActive(false);
        }

        // Each box follows its task's skip flag; a box without a task keeps its prefab state and
        // may still be counted.
        foreach (TaskBox tb in tasks)
        {
            if (tb.task != null)
                tb.IsOn = !tb.task.isSkip;

            if (tb.IsOn)
                countTask++;

            tb.ManageTaskBox();
        }

        // If every box ended up off, the saved skipped list is emptied and persisted, every box
        // turned on and every task's isSkip cleared, so the panel does not open with nothing
        // selected.
        if (countTask == 0)
        {
            SettingsController.GameSettings.scippedTasks = new List<string>();

            SettingsController.Instance.SaveObject();

            foreach (TaskBox tb in tasks)
                tb.IsOn = true;

            foreach (Task t in new List<Task>(TaskManager.taskManager.tasks))
            {
                if (t != null)
                {
                    t.isSkip = false;
                }
            }
        }

        // Snapshot the restored selection before the lesson toggles are applied.
        SetBoxesOn();

        // Working copies of repeat count and lesson; Save writes them back.
        repeatCount = TaskManager.taskManager.repeatCount;
        _currentLessonId = TaskManager.taskManager.currentLessonId;

        FindLessonAndRepeatToggle();
    }


    //Другие проверки
    private void FindLessonAndRepeatToggle()
    {
        //Проверяем каких тогглов нету и скрываем их
        foreach (Toggle lessonToggle in lessonsModeToggle.GetComponentsInChildren<Toggle>())
        {
            // Each lesson toggle's label must parse as an integer, or Convert.ToInt32 throws.
            // Lessons above MaxLessonId are hidden and the lessonToggle container resized to
            // 250x160; the rest are on only if they match the current lesson.
            int lesson = Convert.ToInt32(lessonToggle.GetComponentInChildren<Text>().text);
            if (lesson > MaxLessonId)
            {
                lessonToggle.gameObject.SetActive(false);
                ((RectTransform)this.lessonToggle.transform).sizeDelta = new Vector2(250f, 160f);
            }
            else
            {
                lessonToggle.isOn = lesson == TaskManager.taskManager.currentLessonId;
            }
        }

        // Applies the selected lesson; with no lesson toggle on, the lesson id becomes 0.
        LessonNumInc(TaskManager.taskManager.currentLessonId);

        foreach (Toggle rep in repeatModeToggle.GetComponentsInChildren<Toggle>())
        {
            // A repeat toggle is on when its label text equals the repeat count, e.g. label "3"
            // for a count of 3.
            rep.isOn = rep.GetComponentInChildren<Text>().text == TaskManager.taskManager.repeatCount.ToString();
        }

        countTask = 0;
    }

    private void Start()
    {
        // Initializes with an extra 2-second delay once the data is ready.
        StartCoroutine(this.Initing(2f));
    }

    /// <summary>
    /// Polls every 0.1 s of real time until the location's data controller reports ready, waits
    /// delay more seconds, then rebuilds boxes, applies lesson or filters and restores the snapshot
    /// before invoking callback. Real-time waits keep running when timeScale is 0.
    /// </summary>
    public System.Collections.IEnumerator Initing(float delay, Action callback = null)
    {
        while (!GameDataController.gameDataComtroller.ReadinessControllerById(TaskManager.taskManager.Location))
            yield return new WaitForSecondsRealtime(0.1f);

        yield return new WaitForSecondsRealtime(delay);

        _currentLessonId = TaskManager.taskManager.currentLessonId;
        SetTasks(TaskManager.taskManager.tasks);

        UpdateCheck();
        GetBoxesOn();
        callback?.Invoke();
    }

    //Функция скрывает и показывает настройки
    public void StateSettingsWindow(bool state) => settingsWindow.SetActive(state);

    //Сохраняем данные
    public void Save()
    {
        // The Info choice is stored only when labs carry no reward.
        if (!VersionController.Instance.RewardInLabs)
        {
            PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.Info, infoToggle.isOn);
        }

        PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.Measure, measureToggle.isOn);
        PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.CompareMeasure, compareMeasureToggle.isOn);
        PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.sensorType, Task.Type.PlayMeasure, playMeasureToggle.isOn);

        // A box that is off marks its task skipped; boxes without a task are ignored.
        var taskboxes = tasks.Where(tb => tb.task != null);

        foreach (var taskbox in taskboxes)
        {
            taskbox.task.isSkip = !taskbox.IsOn;
        }


        TaskManager.taskManager.repeatCount = repeatCount;
        TaskManager.taskManager.currentLessonId = _currentLessonId;
        // Persists settings only after the in-memory values are updated.
        SettingsController.Instance.SaveObject();
    }

    //Настройка количество повторов
    public void RepeatCountInc(int repeat)
    {
        // Logs the event, then takes the new count; if no repeat toggle is on afterwards, the
        // count becomes 0.
        MissionControl.missionControl.SettingsDetails.AddOccasion("repeat count +");
        repeatCount = repeat;

        if (repeatModeToggle.GetComponentsInChildren<Toggle>().Count(toggle => toggle.isOn) == 0)
        {
            repeatCount = 0;
        }
    }

    //Настройка уроков
    public void LessonNumInc(int lesson)
    {
        // With no lesson toggle on, the lesson drops to 0 and boxes are left as they are; the
        // sound plays only while the window is open.
        if (!lessonsModeToggle.GetComponentsInChildren<Toggle>().Any(les => les.isOn))
        {
            _currentLessonId = 0;

            if (settingsWindow.activeSelf)
            {
                PlaySoundLessonNumber();
            }
            return;
        }
        foreach (ToggleBroadCast broadCast in FindObjectsOfType<ToggleBroadCast>())
            broadCast.click = false;
        MissionControl.missionControl.SettingsDetails.AddOccasion("lesson number +");
        _currentLessonId = lesson;

        // Snapshot first, then UpdateCheck turns on only this lesson's boxes; GetBoxesOn is not
        // called, so the earlier manual choice does not override the lesson.
        SetBoxesOn();
        UpdateCheck();
        IsFreeFormSelected = false;

        if (settingsWindow.activeSelf)
        {
            PlaySoundLessonNumber();
        }
    }

    /// <summary>
    /// Turning lesson mode on picks lesson 1 if none was chosen and disables scrolling; turning it
    /// off returns to lesson 0, re-enables scrolling, and GetBoxesOn then restores the earlier
    /// manual choice.
    /// </summary>
    public void PressLessonsMode()
    {
        if (lessonsModeToggle.ActiveToggles().Any(t => t.isOn))
        {
            Debug.LogWarning("LessonMode");
            if (_currentLessonId == 0)
            {
                _currentLessonId = 1;
            }
            scrollRect.enabled = false;
        }
        else
        {
            _currentLessonId = 0;
            scrollRect.enabled = true;
        }

        if (lessonsModeToggle.ActiveToggles().Any(t => t.isOn))
        {
            PlaySoundLessonNumber();
        }


        SetBoxesOn();
        UpdateCheck();
        GetBoxesOn();
        IsFreeFormSelected = false;
    }

    //Звук при настройки уроков
    private void PlaySoundLessonNumber()
    {
        // Plays the clip for lessons 0 to 5; any other id plays nothing.
        switch (_currentLessonId)
        {
            case 0:
                SpeechCashe.speechCashe.Play("common_speech_53", false, false);
                break;

            case 1:
                SpeechCashe.speechCashe.Play("common_speech_48", false, false);
                break;

            case 2:
                SpeechCashe.speechCashe.Play("common_speech_49", false, false);
                break;

            case 3:
                SpeechCashe.speechCashe.Play("common_speech_50", false, false);
                break;

            case 4:
                SpeechCashe.speechCashe.Play("common_speech_51", false, false);
                break;

            case 5:
                SpeechCashe.speechCashe.Play("common_speech_52", false, false);
                break;
        }
    }

    /// <summary>
    /// Switches every lesson toggle off; used when the player picks tasks or filters by hand.
    /// </summary>
    private void ToggleLessonIsOnOff()
    {
        foreach (Toggle lessonToggle in lessonsModeToggle.GetComponentsInChildren<Toggle>())
            lessonToggle.isOn = false;
    }

    //Если в настройках нажали в задание
    public void ChangeTask(GameObject tb, bool value)
    {
        // Lesson toggles go off before the sender is checked, so even a sender without a TaskBox
        // clears lesson selection.
        ToggleLessonIsOnOff();



        var taskbox = tb.gameObject.GetComponent<TaskBox>();

        if (taskbox == null)
        {
            return;
        }

        // Reads taskbox.task.labelEn, so the clicked box must have a task.
        MissionControl.missionControl.SettingsDetails.AddOccasion((value ? "enable task: " : "disable task: ") + taskbox.task.labelEn);

        // The lesson-0 clip plays only when leaving a chosen lesson.
        if (_currentLessonId >= 1)
        {
            SpeechCashe.speechCashe.Play("common_speech_53", false, false);
        }


        // Snapshot holds the clicked box's new state; with lesson and filters cleared, UpdateCheck
        // turns typed boxes off and GetBoxesOn puts the snapshot back. Example: A on, player turns
        // C on; snapshot {A, C}, all off, then A and C on.
        SetBoxesOn();

        _currentLessonId = 0;

        FiltersOn = false;

        UpdateCheck();

        GetBoxesOn();
    }

    //Если в настройках нажали в инфо
    public void ToggleTypeInfo(bool value)
    {
        ChangeTaskTypeFilter(Task.Type.Info, value);
    }

    //Если в настройках нажали в замер
    public void ToggleTypeMeasure(bool value)
    {
        ChangeTaskTypeFilter(Task.Type.Measure, value);
    }

    //Если в настройках нажали в исследовать
    public void ToggleTypeCompareMeasure(bool value)
    {
        ChangeTaskTypeFilter(Task.Type.CompareMeasure, value);
    }

    public void ToggleTypePlayMeasure(bool value)
    {
        ChangeTaskTypeFilter(Task.Type.PlayMeasure, value);
    }

    /// <summary>
    /// Clears lesson selection, snapshots, then lets boxes follow the type toggles; once every
    /// filter toggle is off the snapshot comes back, so unchecking the last filter returns to the
    /// manual choice.
    /// </summary>
    private void ChangeTaskTypeFilter(Task.Type type, bool value)
    {
        ToggleLessonIsOnOff();


        MissionControl.missionControl.SettingsDetails.AddOccasion((value ? "enable type: " : "disable type: ") + type.ToString());

        _currentLessonId = 0;

        SetBoxesOn();

        UpdateCheck();

        if (!FilterToggleIsOn)
        {
            GetBoxesOn();
        }
    }

    /// <summary>
    /// With a lesson chosen, filters are cleared and each box is on only when its lessonId matches,
    /// e.g. lesson 2 turns on only lessonId 2 tasks. Otherwise each box follows its type's toggle,
    /// with Info off under RewardInLabs, PlayMeasure off at the four listed locations and other
    /// types off. Boxes with a null or inactive task are left untouched.
    /// </summary>
    private void UpdateCheck()
    {
        if (_currentLessonId > 0)
        {
            FiltersOn = false;
            foreach (TaskBox tb in tasks.Where(tb => tb.task != null && tb.task.gameObject.activeSelf))
            {
                tb.IsOn = tb.task.lessonId == _currentLessonId;
                tb.gameObject.SetActive(true);
            }
        }
        else
        {
            foreach (TaskBox tb in tasks.Where(tb => tb.task != null && tb.task.gameObject.activeSelf))
            {
                switch (tb.task.type)
                {
                    case Task.Type.Info:
                        if (!VersionController.Instance.RewardInLabs)
                            tb.IsOn = infoToggle.isOn;
                        else
                            tb.IsOn = false;
                        break;

                    case Task.Type.Measure:
                        tb.IsOn = measureToggle.isOn;
                        break;

                    case Task.Type.CompareMeasure:
                        tb.IsOn = compareMeasureToggle.isOn;
                        break;
                    case Task.Type.PlayMeasure:
                        if (TaskManager.taskManager.Location != "electricity" && TaskManager.taskManager.Location != "ph" && TaskManager.taskManager.Location != "puls" && TaskManager.taskManager.Location != "power")
                            tb.IsOn = playMeasureToggle.isOn;
                        else
                            tb.IsOn = false;
                        break;

                    default:
                        tb.IsOn = false;
                        break;
                }
                tb.gameObject.SetActive(true);
            }
        }
    }

    public void SlideUp()
    {
        _slider.value = 1;
    }
}
