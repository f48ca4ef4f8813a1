/*
 * Runs the task-selection settings window for the current sensor. SetTasks fills a pooled list of
 * TaskBox rows from a task list and loads the type toggles from PlayerSettings; Init then fades
 * rows whose download is blocked, applies UpdateCheck and shows the window. Which rows are on is
 * decided either by a lesson (_currentLessonId above 0 picks rows with that lessonId) or by the
 * four type toggles. SetBoxesOn snapshots the on rows, and GetBoxesOn restores them when neither a
 * toggle nor a lesson applies. Save writes the toggles, skip flags, repeat count and lesson back
 * to PlayerSettings and the task manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class SettingsPanel : MonoBehaviour
    {
        #region PublicProperties
        /// <summary>
        /// Set in Awake by the first instance; any later instance destroys its own GameObject.
        /// </summary>
        public static SettingsPanel settingsPanel { get; private set; }
        public bool StateWarningWindow { get { return warningWindow.activeSelf; } }
        #endregion

        #region PublicFields
        /// <summary>
        /// Pending lesson, where 0 means no lesson and rows follow the type toggles; only Save
        /// copies it back to the task manager.
        /// </summary>
        public int _currentLessonId { get; private set; }
        public AudioSource source;
        /// <summary>
        /// Cleared whenever a lesson is applied through LessonNumInc or lessons mode is pressed.
        /// </summary>
        [HideInInspector]
        public bool IsFreeFormSelected;
        #endregion

        #region Private serialize field
        //Настройки
        [SerializeField]
        private Toggle infoToggle;
        [SerializeField]
        private Toggle measureToggle;
        [SerializeField]
        private Toggle compareMeasureToggle;
        [SerializeField]
        private Toggle playMeasureToggle;
        [SerializeField]
        private GameObject settingsWindow;          //Окно настройки режимов отображения задач
        [SerializeField]
        private GameObject lessonToggle;
        [SerializeField]
        private ToggleGroup lessonsModeToggle;
        [SerializeField]
        private ToggleGroup repeatModeToggle;
        [SerializeField]
        private ScrollRect scrollRect;              //Скролл для Task Box`ов
        [SerializeField]
        private Slider _slider;
        [SerializeField]
        private GameObject playtoggle;
        [SerializeField]
        private GameObject warningWindow;

        [SerializeField]
        private Button saveSettings;
        [SerializeField]
        private Button cancelSettings;

        //Task Box
        [Space]
        [SerializeField]
        protected GameObject taskBoxContent;
        [SerializeField]
        protected GameObject taskBoxPrefab;
        #endregion

        #region Private fields
        /// <summary>
        /// Rows currently bound to tasks, in the same order as the list passed to SetTasks.
        /// </summary>
        private List<TaskBox> taskBoxes = new List<TaskBox>();
        /// <summary>
        /// Deactivated rows kept for reuse instead of being destroyed.
        /// </summary>
        private List<TaskBox> taskBoxesPool = new List<TaskBox>();
        /// <summary>
        /// Snapshot of the rows that were on when SetBoxesOn last ran.
        /// </summary>
        private readonly List<TaskBox> taskBoxesOn = new List<TaskBox>();

        /// <summary>
        /// Pending repeat count, loaded in SetTasks and written back only by Save.
        /// </summary>
        private int repeatCount;
        /// <summary>
        /// Counts on rows during SetTasks; FindLessonAndRepeatToggle resets it to 0 at the end of
        /// each SetTasks call.
        /// </summary>
        private int countTask;

        private Action saveSettingsAction;
        private Action cancelSettingsAction;
        #endregion

        #region Private properties
        /// <summary>
        /// True if any type toggle on the panel is checked; the info toggle counts only when
        /// RewardInLabs is off.
        /// </summary>
        private bool FilterToggleIsOn
        {
            get
            {
                return measureToggle.isOn || compareMeasureToggle.isOn ||
                       playMeasureToggle.isOn || (!VersionController.Instance.RewardInLabs && infoToggle.isOn);
            }
        }

        private bool BasicFilter
        {
            get
            {
                // Reads only the saved per-sensor flags for the three measure types and ignores
                // Info.
                return PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.Measure) || 
                    PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.CompareMeasure) || 
                    PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.PlayMeasure);
            }
        }

        /// <summary>
        /// Включены ли фильтры
        /// </summary>
        public bool FiltersOn
        {
            get
            {
                // Combines the saved flags with the live toggles. Under RewardInLabs the info type
                // is left out; otherwise the saved Info flag and the info toggle also count.
                // Example: with only the saved Measure flag set, both branches return true.
                return VersionController.Instance.RewardInLabs ? BasicFilter || FilterToggleIsOn : PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.Info) || BasicFilter || FilterToggleIsOn || infoToggle.isOn;
            }
            set
            {
                // Setting writes one value into the toggles and into the saved flags for the
                // current sensor; the info toggle and its flag are touched only when RewardInLabs
                // is off.
                if (!VersionController.Instance.RewardInLabs)
                {
                    infoToggle.isOn = value;
                    PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.Info, value);
                }
                measureToggle.isOn = value;
                compareMeasureToggle.isOn = value;
                playMeasureToggle.isOn = value;

                PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.Measure, value);
                PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.CompareMeasure, value);
                PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.PlayMeasure, value);

            }
        }

        private int MaxLessonId
        {
            get
            {
                // Gives the highest lessonId among rows that have a task, or 3 when there are
                // none. Example: rows with lessons 1, 2 and 2 give 2, so FindLessonAndRepeatToggle
                // hides toggle 3.
                var lessonIds = taskBoxes.Where(tb => tb.task != null).Select(tb => tb.task.lessonId).ToList();

                if (!lessonIds.Any())
                    return 3;

                return lessonIds.Max();
            }
        }
        #endregion

        #region Unity methods
        private void Awake()
        {
            if (settingsPanel == null)
            {
                settingsPanel = this;
                // All four type toggles start cleared; SetTasks later loads their saved values.
                DisableTypeToggle();
            }                
            else
                Destroy(gameObject);
        }

        private void OnEnable()
        {
            // The unblock handler is added only if something was blocked at enable time; OnDisable
            // removes it unconditionally, which does nothing for C# events when it was never
            // added.
            if (MissionLoadingHolder.BlockedTasks.Count > 0)
            {
                MissionLoadingHolder.TaskUnBlocked += OnTaskUnBlocked;
            }
        }

        private void OnDisable()
        {
            MissionLoadingHolder.TaskUnBlocked -= OnTaskUnBlocked;
        }
        #endregion

        private void DisableTypeToggle()
        {
            infoToggle.isOn = false;
            measureToggle.isOn = false;
            compareMeasureToggle.isOn = false;
            playMeasureToggle.isOn = false;
        }

        public void AddMethodsButtons(Action methodSave, Action methodCancel)
        {
            // OnSave and OnCancel invoke these delegates without a null check, so this must be
            // called before either button is pressed.
            saveSettingsAction = methodSave;
            cancelSettingsAction = methodCancel;
        }

        public void OnSave()
        {
            saveSettingsAction();
        }

        public void OnCancel()
        {
            cancelSettingsAction();
        }

        public void ShowWarningWindow(bool show)
        {
            warningWindow.SetActive(show);
        }

        public bool CheckUnSkippingTasks()
        {
            // Returns true when at least one on row is not blocked. It returns false when no row
            // is on, and true when nothing is blocked at all. Otherwise it counts the on rows and
            // those whose task ID is a blocked key. Example: 3 on rows with 2 blocked gives 3 !=
            // 2, so true; 2 on rows with both blocked gives false.
            if (!taskBoxes.Any(tb => tb.IsOn))
                return false;

            if (MissionLoadingHolder.BlockedTasks.Count > 0)
            {
                int taskBoxOnCount = 0;
                int blockTaskCount = 0;
                foreach (var tb in taskBoxes)
                {
                    if (tb.IsOn)
                    {
                        taskBoxOnCount++;

                        if (MissionLoadingHolder.BlockedTasks.Any(bt => bt.Key.taskData._id.Equals(tb.task.ID)))
                        {
                            blockTaskCount++;
                        }
                    }
                }

                return taskBoxOnCount != blockTaskCount;
            }
            else
            {
                return true;
            }
        }

        public void ResetTaskBoxes()
        {
            // Only rows with a task are turned on and unskipped; rows without one keep their
            // state.
            foreach (var tb in taskBoxes.Where(tb => tb.task != null))
            {
                tb.IsOn = true;

                if (tb.task.isSkip)
                    tb.task.isSkip = false;
            }
        }

        /// <summary>
        /// Очистить звук, который проигрывается в панели выбора задач
        /// </summary>
        public void StopSound()
        {
            source.Stop();
            source.clip = null;
        }

        private void SetBoxesOn()
        {
            // Replaces the previous snapshot rather than adding to it.
            taskBoxesOn.Clear();
            foreach (var box in taskBoxes.Where(box => box.IsOn))
            {
                taskBoxesOn.Add(box);
            }
        }

        private void GetBoxesOn()
        {
            // Restores the snapshot only in free selection, when no type toggle is checked and no
            // lesson is chosen; otherwise the filter or lesson has already decided the rows.
            if (FilterToggleIsOn || _currentLessonId > 0)
                return;

            foreach (var taskBox in taskBoxesOn)
            {
                taskBox.IsOn = true;
            }
        }

        private TaskBox GetTaskBoxFromPool()
        {
            // The first pooled row is reactivated and reused before any new row is instantiated
            // under taskBoxContent.
            if(taskBoxesPool.Count > 0)
            {
                var result = taskBoxesPool[0];
                taskBoxesPool.Remove(result);
                result.gameObject.SetActive(true);
                return result;
            }
            else
            {
                return Instantiate(taskBoxPrefab, taskBoxContent.transform).GetComponent<TaskBox>();
            }
        }

        private void ReturnTaskBoxToPool(TaskBox taskBox)
        {
            // The row leaves the active list and is hidden, but it is kept for reuse.
            taskBoxes.Remove(taskBox);
            taskBox.gameObject.SetActive(false);
            taskBoxesPool.Add(taskBox);
        }

        //Заполнение содержимого окна выбора задач
        public void SetTasks(List<Task> _tasks)
        {
            //Обеспечиваем необходимое количество боксов
            if (taskBoxes.Count < _tasks.Count)
            {
                // Rows grow or shrink to exactly one per task. Shrinking always returns index 0,
                // so the remaining rows shift down. Example: 7 rows and 5 tasks return two rows
                // and leave 5.
                for (int i = 0, delta = _tasks.Count - taskBoxes.Count; i < delta; i++)
                {
                    taskBoxes.Add(GetTaskBoxFromPool());
                }
            }
            else
            {
                for (int i = 0, delta = taskBoxes.Count - _tasks.Count; i < delta; i++)
                {
                    ReturnTaskBoxToPool(taskBoxes[0]);
                }                
            }

            //Устанавливаем параметры для каждой задачи
            
            for (int i = 0; i < _tasks.Count; i++)
            {
                //Peремещаем объект в конец иерархии
                taskBoxes[i].transform.SetAsLastSibling();
                // Row i takes task i, and moving each row to the end in turn makes the hierarchy
                // order match the task list.
                taskBoxes[i].gameObject.SetActive(true);
                //Задаем задачу
                taskBoxes[i].task = _tasks[i];
            }


            // The slider appears only when more than 10 rows are active.
            _slider.gameObject.SetActive(taskBoxes.Count(tb => tb.gameObject.activeSelf) > 10);

            if (!VersionController.Instance.RewardInLabs)
            {
                infoToggle.isOn = PlayerSettings.GetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.Info);
            }
            measureToggle.isOn = PlayerSettings.GetIsTaskTypeCheck(
                TaskManager.taskManager.SensorType, Task.Type.Measure);
            compareMeasureToggle.isOn = PlayerSettings.GetIsTaskTypeCheck(
                TaskManager.taskManager.SensorType, Task.Type.CompareMeasure);
            // For the locations electricity, ph, puls and power, the play-measure toggle is forced
            // off and its GameObject hidden; UpdateCheck keeps those tasks off as well.
            if (TaskManager.taskManager.Location != "electricity" && TaskManager.taskManager.Location != "ph" && TaskManager.taskManager.Location != "puls" && TaskManager.taskManager.Location != "power")
            {
                playMeasureToggle.isOn = PlayerSettings.GetIsTaskTypeCheck(
                    TaskManager.taskManager.SensorType, Task.Type.PlayMeasure);
            }
            else
            {
                playMeasureToggle.isOn = false;
                playtoggle.gameObject.SetActive(false);
            }


            foreach (var tb in taskBoxes)
            {
                if (tb.task != null)
                {
                    // A row with a task is on unless its task is skipped; ManageTaskBox runs for
                    // every row after its state is set.
                    tb.IsOn = !tb.task.isSkip;
                }

                //считаем количество включенных задач
                if (tb.IsOn)
                    countTask++;

                tb.ManageTaskBox();
            }
            //Проверка на отключенность всех задач
            if (countTask == 0)
            {
                //очистка массива скипнутых заданий в настройках 
                SettingsController.GameSettings.scippedTasks = new List<string>();
                // If every row would be off, the saved skip list is emptied and saved, all rows
                // are turned on, and the task manager unskips its tasks, so the list does not open
                // with nothing selected.
                SettingsController.Instance.SaveObject();
                //включаем таски в панели настроек
                foreach (var taskBox in taskBoxes)
                {
                    taskBox.IsOn = true;
                }
                // включаем таски в панели выбора задач
                TaskManager.taskManager.UnSkipAllTasks();
            }

            // The snapshot is taken after skip flags are applied, so GetBoxesOn in Init restores
            // the saved selection.
            SetBoxesOn();

            // The pending repeat count and lesson are reloaded from the task manager, which
            // discards any unsaved edits.
            repeatCount = TaskManager.taskManager.RepeatCount;
            _currentLessonId = TaskManager.taskManager.CurrentLessonId;

            FindLessonAndRepeatToggle();
        }

        private void FindLessonAndRepeatToggle()
        {
            // Each lesson toggle's number comes from its child Text, and text that is not an
            // integer makes Convert.ToInt32 throw. Toggles above MaxLessonId are hidden; the
            // others are checked only if they match the current lesson.
            var lessonToggles = lessonsModeToggle.GetComponentsInChildren<Toggle>();

            foreach (var lessonToggle in lessonToggles)
            {
                int number = System.Convert.ToInt32(lessonToggle.GetComponentInChildren<Text>().text);
                if (number > MaxLessonId)
                {
                    lessonToggle.gameObject.SetActive(false);
                    // The container gets the same fixed size each time, so hiding several toggles
                    // has the same effect as hiding one.
                    this.lessonToggle.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(250, 160);
                    continue;
                }
                lessonToggle.isOn = number == TaskManager.taskManager.CurrentLessonId;
            }

            LessonNumInc(TaskManager.taskManager.CurrentLessonId);

            var modeToggles = repeatModeToggle.GetComponentsInChildren<Toggle>();
            foreach (var modeToggle in modeToggles)
            {
                // A repeat toggle is checked only when its label text equals the current repeat
                // count as a string.
                modeToggle.isOn = modeToggle.GetComponentInChildren<Text>().text == TaskManager.taskManager.RepeatCount.ToString() ? true : false;
            }
            // This resets the counter that SetTasks increments, so the next SetTasks counts from
            // 0.
            countTask = 0;
        }

        //Инициализация окна задач
        public void Init()
        {
            // The lesson is read before the task manager refreshes the panel's tasks. Rows are
            // then faded for blocked downloads, UpdateCheck applies the lesson or type filter, and
            // GetBoxesOn restores the snapshot only when neither applies.
            _currentLessonId = TaskManager.taskManager.CurrentLessonId;

            TaskManager.taskManager.SetSettingsPanelTasks();

            MarkDownloadingTasks();

            UpdateCheck();

            GetBoxesOn();

            StateSettingsWindow(true);

            SpeechCashe.speechCashe.Play("common_speech_34");

            SlideUp();
        }

        private void MarkDownloadingTasks()
        {
            if (MissionLoadingHolder.BlockedTasks.Count > 0)
            {
                foreach (var tb in taskBoxes)
                {
                    // Rows whose task ID matches a blocked key get faded text; OnTaskUnBlocked
                    // reverses this for one task at a time.
                    if (MissionLoadingHolder.BlockedTasks.Any(t => t.Key.taskData._id.Equals(tb.task.ID)))
                    {
                        tb.ChangeTextTransparency(true);
                    }
                }
            }
        }

        private void OnTaskUnBlocked(string taskID)
        {
            // FindIndex returns -1 when no row has that ID, and then nothing changes.
            int index = taskBoxes.FindIndex(tb => tb.task.ID.Equals(taskID));
            if (index >= 0)
            {
                taskBoxes[index].ChangeTextTransparency(false);
            }
        }

        //Включить/выключить отображение окна выбора задач
        public void StateSettingsWindow(bool state)
        {
            settingsWindow.SetActive(state);
        }

        //Сохранение настроек
        public void Save()
        {
            if (!VersionController.Instance.RewardInLabs)
            {
                // Each saved type flag is keyed by the current sensor, so every sensor keeps its
                // own filter settings.
                PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.Info, infoToggle.isOn);
            }
            PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.Measure, measureToggle.isOn);
            PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.CompareMeasure, compareMeasureToggle.isOn);
            PlayerSettings.SetIsTaskTypeCheck(TaskManager.taskManager.SensorType, Task.Type.PlayMeasure, playMeasureToggle.isOn);

            foreach (var tb in taskBoxes.Where(tb => tb.task != null))
            {
                // A row with a task becomes skipped exactly when it is off.
                tb.task.isSkip = !tb.IsOn;
            }

            TaskManager.taskManager.RepeatCount = repeatCount;
            TaskManager.taskManager.CurrentLessonId = _currentLessonId;

            SettingsController.Instance.SaveObject();
        }


        //Увеличение количества повторений задачи
        public void RepeatCountInc(int repeat)
        {
            SpeechCashe.speechCashe.Stop();
            MissionControl.missionControl.SettingsDetails.AddOccasion("repeat count +");

            // Takes the clicked toggle's value, but if no repeat toggle is checked afterwards the
            // count falls back to 0. Example: unchecking the only checked toggle while passing 2
            // leaves repeatCount at 0.
            repeatCount = repeat;

            var countSelected = repeatModeToggle.GetComponentsInChildren<Toggle>().Count(toggle => toggle.isOn);
            if (countSelected == 0)
            {
                repeatCount = 0;
            }
        }

        /// <summary>
        /// Режим назначения урока с номером LESSON
        /// </summary>
        /// <param name="lesson"></param>
        public void LessonNumInc(int lesson)
        {
            // With no lesson toggle checked, the lesson becomes 0 and only the lesson-0 clip plays
            // when the window is open; rows are not recalculated on that path.
            if (!lessonsModeToggle.GetComponentsInChildren<Toggle>().Any(les => les.isOn))
            {
                _currentLessonId = 0;

                if (settingsWindow.activeSelf == true)
                {
                    PlaySoundLessonNumber();
                }

                return;
            }
            // Clears the click flag on every ToggleBroadCast in the scene before the lesson is
            // applied.
            foreach (var button in FindObjectsOfType<ToggleBroadCast>())
            {
                button.click = false;
            }

            MissionControl.missionControl.SettingsDetails.AddOccasion("lesson number +");

            _currentLessonId = lesson;
            // The snapshot is taken before UpdateCheck turns on just the rows of this lesson.
            SetBoxesOn();

            UpdateCheck();
            IsFreeFormSelected = false;

            if (settingsWindow.activeSelf == true)
            {
                PlaySoundLessonNumber();
            }
        }

        public void PressLessonsMode()
        {
            //если мы включаем Lessons мод
            if (lessonsModeToggle.ActiveToggles().Any(t => t.isOn))
            {
                Debug.LogWarning("LessonMode");
                // Turning lessons on defaults an unset lesson to 1 and disables scrolling; turning
                // them off sets the lesson to 0 and re-enables scrolling.
                if (_currentLessonId == 0)
                {
                    _currentLessonId = 1;
                }

                scrollRect.enabled = false;
            }
            else  //ежели мы его отключаем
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
            // When no type toggle is checked and the lesson is 0, this restores the rows that were
            // on before UpdateCheck.
            GetBoxesOn();
            IsFreeFormSelected = false;
        }

        private void PlaySoundLessonNumber()
        {
            SpeechCashe.speechCashe.Stop();
            // Stops the current speech, then plays one clip per lesson from 0 to 5; any other
            // lesson plays nothing.
            switch (_currentLessonId)
            {
                case 0:
                    SpeechCashe.speechCashe.Play("common_speech_53");
                    break;
                case 1:
                    SpeechCashe.speechCashe.Play("common_speech_48");
                    break;
                case 2:
                    SpeechCashe.speechCashe.Play("common_speech_49");
                    break;
                case 3:
                    SpeechCashe.speechCashe.Play("common_speech_50");
                    break;
                case 4:
                    SpeechCashe.speechCashe.Play("common_speech_51");
                    break;
                case 5:
                    SpeechCashe.speechCashe.Play("common_speech_52");
                    break;
            }
        }

        private void ToggleLessonIsOnOff()
        {
            foreach (var toggle in lessonsModeToggle.GetComponentsInChildren<Toggle>())
            {
                toggle.isOn = false;
            }
        }
        //Изменить состояние задачи
        public void ChangeTask(GameObject taskObject, bool value)
        {
            // A manual row change leaves lesson mode. Lesson toggles are cleared and the current
            // rows are snapshotted. The lesson is then set to 0 and FiltersOn = false clears every
            // type toggle and saved flag, so UpdateCheck turns all rows off. GetBoxesOn then
            // restores the snapshot, which carries the user's manual choice.
            ToggleLessonIsOnOff();
            var taskBox = taskObject.gameObject.GetComponent<TaskBox>();
            if (taskBox == null)
            {
                return;
            }
            MissionControl.missionControl.SettingsDetails.AddOccasion((value ? "enable task: " : "disable task: ") + taskBox.task.labelEn);
            // The lesson-0 clip plays only when a lesson was active before this change.
            if (_currentLessonId >= 1)
                SpeechCashe.speechCashe.Play("common_speech_53");
            SetBoxesOn();
            _currentLessonId = 0;
            FiltersOn = false;
            UpdateCheck();
            GetBoxesOn();
        }

        public void ToggleTypeInfo(bool value)
        {
            ChangeTaskTypeFilter(Task.Type.Info, value);
        }

        public void ToggleTypeMeasure(bool value)
        {
            ChangeTaskTypeFilter(Task.Type.Measure, value);
        }
        public void ToggleTypeCompareMeasure(bool value)
        {
            ChangeTaskTypeFilter(Task.Type.CompareMeasure, value);
        }
        public void ToggleTypePlayMeasure(bool value)
        {
            ChangeTaskTypeFilter(Task.Type.PlayMeasure, value);      
        }

        private void ChangeTaskTypeFilter(Task.Type type, bool value)
        {
            // Changing a type filter leaves lesson mode and snapshots the rows before UpdateCheck
            // sets them by type. Only when every type toggle is now off does GetBoxesOn bring back
            // the snapshot. Example: unchecking Measure as the last checked type first turns every
            // row off, and then the rows that were on before are turned back on.
            SpeechCashe.speechCashe.Stop();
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

        private void UpdateCheck()
        {
            if (_currentLessonId > 0)
            {
                // With a lesson chosen, FiltersOn = false clears every type toggle and saved flag,
                // and a row is on only when its lessonId equals the lesson.
                FiltersOn = false;

                foreach (var tb in taskBoxes.Where(tb => tb.task != null))
                {
                    tb.IsOn = (tb.task.lessonId == _currentLessonId);
                    tb.gameObject.SetActive(true);
                }
            }
            else
            {
                foreach (var tb in taskBoxes.Where(tb => tb.task != null))
                {
                    // Without a lesson, each row follows its type's toggle. Info is off under
                    // RewardInLabs, PlayMeasure is off at the four listed locations, and any other
                    // type is off. Every row with a task is reactivated either way.
                    switch (tb.task.type)
                    {
                        case Task.Type.Info:
                            if (!VersionController.Instance.RewardInLabs)
                            {
                                tb.IsOn = infoToggle.isOn;
                            }
                            else
                            {
                                tb.IsOn = false;
                            }
                            break;
                        case Task.Type.Measure:
                            tb.IsOn = measureToggle.isOn;
                            break;
                        case Task.Type.CompareMeasure:
                            tb.IsOn = compareMeasureToggle.isOn;
                            break;
                        case Task.Type.PlayMeasure:
                            if (TaskManager.taskManager.Location != "electricity" && TaskManager.taskManager.Location != "ph" && TaskManager.taskManager.Location != "puls" && TaskManager.taskManager.Location != "power")
                            {
                                tb.IsOn = playMeasureToggle.isOn;
                            }
                            else
                            {
                                tb.IsOn = false;
                            }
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
}
