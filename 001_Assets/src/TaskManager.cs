/*
 * Drives the sequence of sensor tasks in a scene. Tasks are loaded for the mission location;
 * intro, free mode, both calibration tasks and check mode live in fields, apart from the ordinary
 * list in tasks. Update watches the sensor connection every frame, switching to check mode when it
 * drops and back when it returns, and holds off while intro, facts, rewards, pause or video help
 * are up. StartTask(Task) makes the final choice and may divert power and pH sensors into
 * calibration, keeping a displaced task in savecurrentTask. RunNextTask, GoToNextTask and
 * GoToPreviousTask move currentTaskNum through the list, repeating up to repeatCount and, when a
 * lesson id is stored, staying within that lesson.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Random = UnityEngine.Random;

public class TaskManager : SceneSensorConnector
{
    /// <summary>
    /// Casts the shared base-class instance; yields null when that instance is not a TaskManager.
    /// </summary>
    public static TaskManager taskManager
    {
        get { return instance as TaskManager; }
    }

    /// <summary>
    /// Ordinary tasks only, in play order: OnGetTasks keeps intro, free mode and both calibration
    /// tasks out, and drops custom tasks whose settings language differs from the game's.
    /// </summary>
    public List<Task> tasks = new List<Task>();

    public MissionBox.Mission mission;

    /// <summary>
    /// Built in InitServiceTasks from CheckMode's static data instead of being loaded with the
    /// others; it runs while the sensor is disconnected.
    /// </summary>
    [HideInInspector] public Task checkMode;

    [HideInInspector] public Task freeMode;

    [HideInInspector] public Task introductionMode;

    /// <summary>
    /// The task a calibration diversion in StartTask pushed aside. Only the first displaced task is
    /// kept until cleared, and Restart resumes it.
    /// </summary>
    [HideInInspector] private Task savecurrentTask;

    [HideInInspector] public Task firstColibrationTask;

    [HideInInspector] public Task secondColibrationTask;

    /// <summary>
    /// Delay in seconds FreeModeOff uses when no explicit delay is passed.
    /// </summary>
    public float runNextTaskTime = 1;

    /// <summary>
    /// Index into tasks of the current ordinary task; -1 means before the first, so the next
    /// forward step lands on index 0.
    /// </summary>
    protected int currentTaskNum = -1;

    /// <summary>
    /// Position in tasks of the info task browsed while the sensor is disconnected; Update seeds it
    /// from currentTaskNum when the connection drops.
    /// </summary>
    protected int checkModeInfoTaskNum = -1;

    public Action ShowVideoHelp;

    /// <summary>
    /// Counts StartTask calls that reach the pH check; every fourth becomes a calibration.
    /// </summary>
    private int _phTaskCount;

    public bool isRunFreeMode;

    public bool isRunIntroductionMode;

    public bool isRunSecondPhaseAtmTask;

    /// <summary>
    /// Lets OnGetTasks auto-start the intro only once per instance, even when Init reloads the
    /// tasks.
    /// </summary>
    private bool isIntroShowed;

    protected override void Awake()
    {
        // Set before base.Awake, so anything running during it already sees false.
        isManualControl = false;
        base.Awake();
    }

    public void CompleteTask(Task task)
    {
        // When the task can count toward a quest and TryExecuteInRunningQuests returns true, the
        // quest's Complete handles it and OnStop is skipped; otherwise, including every task not
        // suitable for quests because && short-circuits, the task is just stopped.
        if (task.IsSuitableForQuest && QuestController.Instance.TryExecuteInRunningQuests(delegate(AnyTaskQuest quest)
            {
                quest.Complete(task);
            })) return;
        task.OnStop();
    }

    public void UpdateCurrentTask()
    {
        // Re-points currentTask at the object this manager now holds: service types map to their
        // fields, other types are looked up in tasks by task data id.
        switch (currentTask.type)
        {
            case Task.Type.Intro:
                currentTask = introductionMode;
                break;
            case Task.Type.FreeMode:
                currentTask = freeMode;
                break;
            case Task.Type.Calibration:
                currentTask = firstColibrationTask;
                break;
            case Task.Type.Tuning:
                currentTask = secondColibrationTask;
                break;
            case Task.Type.CheckMode:
                currentTask = checkMode;
                break;
            default:
                // With no current task, or one gone from the reloaded list, this picks the first
                // unskipped task; FindIndex returns -1 when nothing matches, and indexing with -1
                // then throws.
                if (currentTask == null) currentTaskNum = tasks.FindIndex(task => task != null && !task.isSkip);
                else currentTaskNum = tasks.FindIndex(task => task._taskData._id == currentTask._taskData._id);
                if (currentTaskNum < 0) currentTaskNum = tasks.FindIndex(task => task != null && !task.isSkip);
                currentTask = tasks[currentTaskNum];
                break;
        }
    }

    public void StopQuest()
    {
        QuestController.Instance.FailRunningQuest();
    }

    /// <summary>
    /// Stored per sensor type in PlayerSettings. RunNextTask repeats a non-info task while
    /// currentRepeat stays at or below it.
    /// </summary>
    public int repeatCount
    {
        get
        {
            return PlayerSettings.GetRepeatCount(sensorType);
        }
        set
        {
            PlayerSettings.SetRepeatCount(sensorType, value);
        }
    }

    /// <summary>
    /// Persisted per sensor type. 0 means lessons are ignored and navigation walks every unskipped
    /// task; any other value limits navigation to tasks with that lessonId. Each change writes
    /// PlayerSettings.
    /// </summary>
    public int currentLessonId
    {
        get
        {
            return PlayerSettings.GetCurrentLessonId(sensorType);
        }
        set
        {
            PlayerSettings.SetCurrentLessonId(sensorType, value);
        }
    }

    public int CurrentTaskNum
    {
        get
        {
            return currentTaskNum;
        }
        set
        {
            currentTaskNum = value;
        }
    }

    protected Task _currentTask;

    protected int currentRepeat;

    /// <summary>
    /// Assigning through this setter also pushes the task's label to the mission caption; writing
    /// _currentTask directly would leave the caption unchanged.
    /// </summary>
    public Task currentTask
    {
        get
        {
            return _currentTask;
        }
        set
        {
            {
                _currentTask = value;
                MissionControl.missionControl.TaskCaptionChange(_currentTask.label);
            }
        }
    }

    protected virtual IEnumerator Start()
    {
        // Init runs from the callback of a 0.2 second wait, not during Start itself.
        yield return new CustomWaitForSecondsRealtime(0.2f, () =>
        {
            Init();
        });
    }

    public void Init(Action callback = null)
    {
        // Zeroing both correction counters makes StartTask and IsFreeModeReady treat the power
        // sensor as uncalibrated, so the next start goes through calibration.
        if (sensorType == SensorType.Power)
        {
            SensorsController.sensorsController.CurrentPowerSensor.pressue.GetCorrectCount = 0;
            SensorsController.sensorsController.CurrentPowerSensor.pressue.correctionNeeded = 0;
        }
        // checkMode is rebuilt before the request so it exists whenever OnGetTasks or Update start
        // it; OnGetTasks receives the loaded list, and callback is passed on to GetTasks.
        InitServiceTasks();
        GameDataController.gameDataComtroller.GetTasks(Location, OnGetTasks, callback);
    }

    private void OnGetTasks(List<Task> _tasks)
    {
        var taskList = new List<Task>();
        foreach (var task in _tasks)
        {
            // Service tasks go into fields and never enter tasks, so list indexes count only
            // ordinary tasks.
            switch (task.type)
            {
                case Task.Type.Intro:
                    introductionMode = task;
                    break;
                case Task.Type.FreeMode:
                    freeMode = task;
                    break;
                case Task.Type.Calibration:
                    firstColibrationTask = task;
                    break;
                case Task.Type.Tuning:
                    secondColibrationTask = task;
                    break;
                case Task.Type.Custom:
                    // With filters on, custom tasks are marked skipped but still added, so they
                    // keep their index while navigation passes over them.
                    if (SettingsPanel.settingsPanel.FiltersOn)
                        {
                            task.isSkip = true;
                        }
                    // The custom task's settings are found by label; a language mismatch drops the
                    // task through continue.
                    var customTaskData =
                        SettingsController.GameSettings.customTasks.Find(
                            (CustomTaskData customTask) => customTask.taskData.label == task._taskData.label);
                    if (customTaskData._language != SettingsController.GameSettings._language)
                        continue;
                    taskList.Add(task);
                    break;
                default:
                    taskList.Add(task);
                    break;
            }
        }

        // The list is replaced wholesale, so currentTaskNum and checkModeInfoTaskNum now index the
        // new list.
        tasks = taskList;

        if (VersionController.Instance.HasTutorOrLanguageUI) 
        {
            if (MasterSettings.Instance._checkOpen)
            {
                if (VersionController.Instance.Version == Version.School)
                    MasterSettings.Instance.GlobalOpen();
                else
                    MasterSettings.Instance.OpenOrCloseWindowJapan(true);
            }
        }

        // The intro starts on its own only when no task has been picked yet and it has not run
        // before on this instance.
        if (currentTaskNum <= -1 && !isIntroShowed)
        {
            isIntroShowed = true;
            isRunIntroductionMode = true;
            StartTask(introductionMode);
        }
    }

    private void InitServiceTasks()
    {
        checkMode = Task.Create(CheckMode.GetStaticData(), this);
    }

    public string Location
    {
        get
        {
            return MissionBox.GetLocation(mission);
        }
    }

    private void Update()
    {

        // Video help or pause ends the frame here after passing the connection state to
        // BlockedFreeMode, so connection changes are acted on only once both are over.
        if ((ObolochkaMissionControl.instance != null &&
             ObolochkaMissionControl.instance.isVideoHelp) || PauseController.instance.isPaused)
        {
            MissionControl.missionControl.BlockedFreeMode(SensorsController.sensorsController.CurrentSensor.IsConnected);
            return;
        }

        // Same early exit while the intro runs outside free mode, the current task is the intro, a
        // fact is showing or a reward is pending.
        if ((isRunIntroductionMode && isRunFreeMode == false) || 
            (currentTask != null && currentTask.type == Task.Type.Intro) || FactGUI.Instance.FactShowed || Rewards.Instance.rewardFlag)
        {
            MissionControl.missionControl.BlockedFreeMode(SensorsController.sensorsController.CurrentSensor.IsConnected);
            return;
        }

        // Runs once per disconnect, guarded by isSensorDisconnect. currentTaskNum is lowered
        // because RunNextTask raises it when leaving check mode: a drop during task 3 leaves 2,
        // and the later step returns to 3. The old index also seeds info-task browsing.
        if (!SensorsController.sensorsController.CurrentSensor.IsConnected && !isSensorDisconnect)
        {
            MissionControl.missionControl.BlockedFreeMode(false);
            isSensorDisconnect = true;
            if (currentTask != null)
            {
                checkModeInfoTaskNum = currentTaskNum;
                BaseTaskBreaker.instance.Break();
                currentTaskNum--;
            }
            StartTask(checkMode);
        }

        // Runs once per reconnect; for a power sensor the correction parameters and calibration
        // start state are reset, so the next StartTask sends it through calibration again.
        if (SensorsController.sensorsController.CurrentSensor.IsConnected && isSensorDisconnect)
        {
            MissionControl.missionControl.BlockedFreeMode(true);
            if (taskManager.sensorType == SensorType.Power)
            {
                SensorsController.sensorsController.CurrentPowerSensor.pressue.ResetCorrectParams();
                firstColibrationTask.ClearStartState();
            }
            isSensorDisconnect = false;
            if (currentTask != null)
            {
                // A running first calibration is left alone; any other task is broken off.
                if (currentTask != firstColibrationTask)
                    BaseTaskBreaker.instance.Break();

                if (currentTask == tasks.First(task => !task.isSkip))
                {
                    currentTaskNum--;
                }
            }

            // A pending video help is shown once and VideoHelpShow is then unsubscribed; otherwise
            // check mode starts, from which RunNextTask goes back to the ordinary list.
            if (ShowVideoHelp != null)
                {
                    ShowVideoHelp();
                    ShowVideoHelp -= ObolochkaMissionControl.instance.VideoHelpShow;

                }
                else
                {
                    StartTask(checkMode);
                }
            }
    }

    public void SpeedUp()
    {
        // With no current task there is nothing to speed up.
        if (currentTask == null)
            return;
        BaseTaskBreaker.instance.SpeedUp();
    }

    public void FreeModeOn()
    {
        // Repeated calls are ignored; the running task is broken off before free mode starts.
        if (isRunFreeMode)
            return; 
        isRunFreeMode = true;
        if (currentTask != null)
            BaseTaskBreaker.instance.Break();
        StartTask(freeMode);
    }

    public void FreeModeOff(float runAfter = float.NaN)
    {
        if (isRunFreeMode == false)
            return; 

        // NaN marks "no delay given" and is replaced by runNextTaskTime; 0 is a real delay and is
        // kept.
        StartCoroutine(BreakAndRun(float.IsNaN(runAfter) ? runNextTaskTime : runAfter));
    }

    private IEnumerator BreakAndRun(float time)
    {
        // The flag drops before the wait, so FreeModeOff calls during the delay return early
        // instead of starting another coroutine.
        isRunFreeMode = false;

        yield return new CustomWaitForSecondsRealtime(time, () =>
        {
            BaseTaskBreaker.instance.Break();

            // An unfinished intro resumes after a further 0.1 second wait instead of advancing the
            // list.
            if (isRunIntroductionMode)
            {
                StartCoroutine(StartTask(introductionMode, 0.1f));
                return;
            }

            RunNextTask();
        });
    }

    /// <summary>
    /// Delayed form of StartTask for coroutines; the start happens in the wait's callback.
    /// </summary>
    private IEnumerator StartTask(Task task, float delay)
    {
        yield return new CustomWaitForSecondsRealtime(delay, () =>
        {
            StartTask(task);
        });
    }

    public void Restart()
    {
        BaseTaskBreaker.instance.Break();
        // A task displaced by calibration takes priority over the calibration task that is
        // current.
        if (savecurrentTask != null)
        {
            currentTask = savecurrentTask;
            savecurrentTask = null;
        }
        // Clearing the calibration start state makes a restart that lands in calibration begin it
        // afresh.
        if (taskManager.sensorType == SensorType.Power)
        {
            firstColibrationTask.ClearStartState();
        }
        StartTask(currentTask);
    }

    public void RestartAfterSave()
    {
        if (isRunFreeMode)
        {
            StartTask(freeMode);
        }
        else
        {
            isRunIntroductionMode = false;
            BaseTaskBreaker.instance.Break();
            currentTaskNum = -1;
            // Setting currentRepeat to repeatCount makes RunNextTask's increment exceed it and
            // advance instead of repeat: with repeatCount 2 it becomes 3, is reset to 0, and the
            // step from -1 lands on the first unskipped task, or the first of the stored lesson.
            currentRepeat = repeatCount;
            RunNextTask();
        }
    }

    public bool IsFreeModeReady
    {
        get
        {
            if (!SensorsController.sensorsController.CurrentSensor.IsConnected)
                return false;
            if (sensorType != SensorType.Power)
                return true;
            // A power sensor needs two corrections, one per calibration phase; other types only
            // need a connection.
            return SensorsController.sensorsController.CurrentPowerSensor.pressue.GetCorrectCount >= 2;
        }
    }

    public void StartTask(Task task)
    {
        if (PauseController.instance.isPaused == false)
        {
            MissionControl.missionControl.SpeedUpOn();
        }

        // Cancels any pending Invoke calls on this component so a scheduled start cannot fire over
        // the new task.
        CancelInvoke();

        // Power gate, bypassed by the intro and a disconnected sensor. After
        // CheckAtmospherePressure, a count below 1 (or the second-phase flag) runs first
        // calibration, exactly 1 runs second calibration, and 2 or more clears savecurrentTask,
        // re-enables task changes and lets the task start.
        if (sensorType == SensorType.Power && task != introductionMode &&
            SensorsController.sensorsController.CurrentSensor.IsConnected)
        {
            SensorsController.sensorsController.CurrentPowerSensor.pressue.CheckAtmospherePressure(
                SensorsController.sensorsController.CurrentSensor.CurrentValue);

            if (SensorsController.sensorsController.CurrentPowerSensor.pressue.GetCorrectCount < 1 || isRunSecondPhaseAtmTask)
            {
                // Only the first displaced task is remembered, and first calibration is handed
                // that saved task rather than the one just passed.
                if (savecurrentTask == null)
                {
                    savecurrentTask = task;
                }

                SensorsController.sensorsController.CurrentPowerSensor.pressue.ResetCorrect();

                currentTask = firstColibrationTask;
                firstColibrationTask.StartTask(savecurrentTask, false);

                // Task changes stay disabled until a later start passes the gate.
                MissionControl.missionControl.DisableTaskChange();

                return;
            }
            if (SensorsController.sensorsController.CurrentPowerSensor.pressue.GetCorrectCount == 1)
            {
                if (savecurrentTask == null)
                {
                    savecurrentTask = task;
                }

                currentTask = secondColibrationTask;
                // Second calibration is handed the task passed in, while savecurrentTask may still
                // hold an earlier one.
                secondColibrationTask.StartTask(task, false);

                MissionControl.missionControl.DisableTaskChange();

                return;
            }

            savecurrentTask = null;
            MissionControl.missionControl.EnableTaskChange();
        }

        if (sensorType == SensorType.Ph)
        {
            // The counter rises on every pH start that gets here, so starts 4, 8, 12 run first
            // calibration with the requested task instead.
            if (++_phTaskCount % 4 == 0)
            {
                currentTask = firstColibrationTask;
                firstColibrationTask.StartTask(task, false);
                return;
            }
        }

        // With an empty list nothing starts, not even a service task passed in.
        if (tasks.Count == 0)
            return;

        // Null means the first unskipped task, or the first task when all are skipped.
        if (task == null)
            task = tasks.Count(_task => !_task.isSkip) == 0 ? tasks[0] : tasks.First(_task => !_task.isSkip);

        currentTask = task;
        currentTask.StartTask(null, false);
    }

    public void StopIntroductionMode()
    {
        isRunIntroductionMode = false;
    }

    public void RunNextTask()
    {
        // No step is taken while a fact is displayed.
        if (FactGUI.Instance.FactShowed)
        {
            return;
        }

        // When every task is skipped, scippedTasks in settings is emptied and the index restarts.
        if (tasks.Count(task => !task.isSkip) == 0)
        {
            SettingsController.GameSettings.scippedTasks = new List<string>();
            currentTaskNum = -1;
        }

        // In free mode with a connected sensor, free mode simply restarts.
        if (isRunFreeMode && SensorsController.sensorsController.CurrentSensor.IsConnected)
        {
            StartTask(freeMode);
            return;
        }

        // Disconnected: the first call switches to check mode, and later calls while check mode is
        // current cycle through info tasks; with BanInfoTasks only check mode is allowed.
        if (!SensorsController.sensorsController.CurrentSensor.IsConnected)
        {
            if (VersionController.Instance.BanInfoTasks)
            {
                if (currentTask != checkMode)
                    StartTask(checkMode);
                return;
            }

            if (currentTask != checkMode)
            {
                StartTask(checkMode);
            }
            else
            {
                if (checkModeInfoTaskNum < -1)
                {
                    checkModeInfoTaskNum = -1;
                }

                var find = false;
                // Steps forward up to tasks.Count times with wraparound to a task whose type
                // string is InfoTask: from 3 in five tasks it tries 4, 0, 1, 2, 3. If none matches
                // it falls back to index 0.
                for (var i = 0; i < tasks.Count; i++)
                {
                    checkModeInfoTaskNum++;
                    if (checkModeInfoTaskNum >= tasks.Count)
                    {
                        checkModeInfoTaskNum = 0;
                    }

                    if (tasks[checkModeInfoTaskNum]._taskData.type == "InfoTask")
                    {
                        find = true;
                        break;
                    }
                }

                if (!find)
                {
                    checkModeInfoTaskNum = 0;
                }

                StartTask(tasks[checkModeInfoTaskNum]);
            }
        }
        else
        {
            // Info and intro tasks never repeat. For others, with repeatCount 2 the calls raising
            // currentRepeat to 1 and 2 start tasks[currentTaskNum] again, and the one raising it
            // to 3 falls through, resets it to 0 and advances.
            if (currentTask.type != Task.Type.Info && currentTask.type != Task.Type.Intro)
            {
                currentRepeat++;
                if (currentRepeat <= repeatCount)
                {
                    // An out-of-range index restarts at 0; after check mode the index Update
                    // lowered is raised again, so the interrupted task runs. A skipped entry is
                    // replaced by the first unskipped task.
                    if (currentTaskNum < 0 || currentTaskNum >= tasks.Count)
                    {
                        currentTaskNum = 0;
                    }
                    else
                    {
                        if (currentTask == checkMode)
                        {
                            currentTaskNum++;
                        }
                    }
                    StartTask(!tasks[currentTaskNum].isSkip
                        ? tasks[currentTaskNum]
                        : tasks.First(task => !task.isSkip));
                    return;
                }
            }

            currentRepeat = 0;

            // Indexes below -1 are clamped so the forward step starts at 0.
            if (currentTaskNum < -1)
            {
                currentTaskNum = -1;
            }

            if (savecurrentTask != null)
            {
                for (var i = 0; i < tasks.Count; i++)
                {
                    if (tasks[i]._taskData.label == savecurrentTask._taskData.label)
                    {
                        currentTaskNum = i;
                        savecurrentTask = null;
                        break;
                    }
                }

                if (savecurrentTask == checkMode)
                {
                    savecurrentTask = null;
                }
                else
                {
                    StartTask(savecurrentTask);
                    savecurrentTask = null;
                    return;
                }
            }

            // Without a lesson, steps forward with wraparound over at most tasks.Count entries to
            // the next unskipped task; from the last index it wraps to 0, and with all skipped it
            // lands on 0.
            if (currentLessonId == 0)
            {
                var find = false;
                for (var i = 0; i < tasks.Count; i++)
                {
                    currentTaskNum++;
                    if (currentTaskNum >= tasks.Count)
                    {
                        currentTaskNum = 0;
                    }

                    if (!tasks[currentTaskNum].isSkip)
                    {
                        find = true;
                        break;
                    }
                }

                if (!find)
                {
                    currentTaskNum = 0;
                }
                StartTask(tasks[currentTaskNum]);
                return;
            }

            // Concat with 0 keeps Max from throwing on an empty list and makes 0 the floor.
            var maxLesson = Enumerable.Max(tasks.Select(t => t.lessonId).Concat(new[] { 0 }));
            // If the current task, or the first task when the index is -1, is outside the stored
            // lesson, the search restarts from the top.
            if (currentTaskNum < 0 && tasks[0].lessonId != currentLessonId || currentTaskNum >= 0 && tasks[currentTaskNum].lessonId != currentLessonId)
                currentTaskNum = -1;

            // Finds the next task of the stored lesson after currentTaskNum; lesson mode ignores
            // isSkip. The end of a lesson wraps to its start: with lesson 2 at indexes 4 and 5 and
            // currentTaskNum 5, the pass fails, the index becomes -1 and the next pass finds 4.
            // Only a full pass from -1 with no match moves to the next lesson id, and past
            // maxLesson the loop ends without starting a task.
            while (currentLessonId <= maxLesson)
            {
                var find = false;
                for (var i = currentTaskNum + 1; i < tasks.Count; i++)
                {
                    if (tasks[i].lessonId == currentLessonId)
                    {
                        find = true;
                        currentTaskNum = i;
                        break;
                    }
                }

                if (find)
                {
                    StartTask(tasks[currentTaskNum]);
                    return;
                }

                if (currentTaskNum == -1)
                    currentLessonId++;
                currentTaskNum = -1;
                currentLessonId--;
                currentLessonId++;
            }
        }
    }

    /// <summary>
    /// Manual forward step: the same choice as RunNextTask's advance, without repeat counting or
    /// the free-mode branch, breaking the running task before starting the next.
    /// </summary>
    public void GoToNextTask()
    {
        if (VersionController.Instance.BanInfoTasks && !SensorsController.sensorsController.CurrentSensor.IsConnected)
        {
            StartTask(checkMode);
        }
        else
        {
            // Disconnected: moves straight to the next task of type Info with wraparound, without
            // first switching to check mode.
            if (!SensorsController.sensorsController.CurrentSensor.IsConnected)
            {
                if (checkModeInfoTaskNum < -1)
                {
                    checkModeInfoTaskNum = -1;
                }

                var find = false;
                for (var i = 0; i < tasks.Count; i++)
                {
                    checkModeInfoTaskNum++;
                    if (checkModeInfoTaskNum >= tasks.Count)
                    {
                        checkModeInfoTaskNum = 0;
                    }

                    if (tasks[checkModeInfoTaskNum].type == Task.Type.Info)
                    {
                        find = true;
                        break;
                    }
                }

                if (!find)
                {
                    checkModeInfoTaskNum = 0;
                }

                BaseTaskBreaker.instance.Break();
                StartTask(tasks[checkModeInfoTaskNum]);
            }
            else
            {
                // Repeat counting restarts for whatever task is chosen.
                currentRepeat = 0;

                if (currentTaskNum < -1)
                {
                    currentTaskNum = -1;
                }

                if (savecurrentTask != null)
                {
                    // A task saved by calibration is found by label and the index set one before
                    // it, so the forward step lands on it: a match at 4 sets 3, and the step gives
                    // 4 if that task is unskipped.
                    for (var i = 0; i < tasks.Count; i++)
                    {
                        if (tasks[i]._taskData.label == savecurrentTask._taskData.label)
                        {
                            currentTaskNum = i - 1;
                            savecurrentTask = null;
                            break;
                        }
                    }
                }

                if (currentLessonId == 0)
                {
                    var find = false;
                    for (var i = 0; i < tasks.Count; i++)
                    {
                        currentTaskNum++;
                        if (currentTaskNum >= tasks.Count)
                        {
                            currentTaskNum = 0;
                        }

                        if (!tasks[currentTaskNum].isSkip)
                        {
                            find = true;
                            break;
                        }
                    }

                    if (!find)
                    {
                        currentTaskNum = 0;
                    }
                    BaseTaskBreaker.instance.Break();
                    StartTask(tasks[currentTaskNum]);
                    return;
                }

                // Same lesson search as in RunNextTask, breaking the running task before starting
                // the one found.
                var maxLesson = Enumerable.Max(tasks.Select(t => t.lessonId).Concat(new[] { 0 }));
                if (currentTaskNum < 0 && tasks[0].lessonId != currentLessonId || currentTaskNum >= 0 && tasks[currentTaskNum].lessonId != currentLessonId)
                    currentTaskNum = -1;

                while (currentLessonId <= maxLesson)
                {
                    var find = false;
                    for (var i = currentTaskNum + 1; i < tasks.Count; i++)
                    {
                        if (tasks[i].lessonId == currentLessonId)
                        {
                            find = true;
                            currentTaskNum = i;
                            break;
                        }
                    }

                    if (find)
                    {
                        BaseTaskBreaker.instance.Break();
                        StartTask(tasks[currentTaskNum]);
                        return;
                    }

                    if (currentTaskNum == -1)
                        currentLessonId++;
                    currentTaskNum = -1;
                    currentLessonId--;
                    currentLessonId++;
                }
            }
        }
    }

    public void GoToPreviousTask()
    {
        // Disconnected: with BanInfoTasks only check mode; otherwise steps back to the previous
        // Info task.
        if (!SensorsController.sensorsController.CurrentSensor.IsConnected)
        {
            if (VersionController.Instance.BanInfoTasks)
            {
                StartTask(checkMode);
                return;
            }

            // An index past the end is clamped to the last entry before stepping back.
            if (checkModeInfoTaskNum >= tasks.Count)
            {
                checkModeInfoTaskNum = tasks.Count - 1;
            }

            var find = false;
            // Steps back up to tasks.Count - 1 times, wrapping from 0 to the last index: from 1 in
            // five tasks it tries 0, 4, 3, 2. If no Info task is found it falls back to 0.
            for (var i = tasks.Count - 1; i > 0; i--)
            {
                checkModeInfoTaskNum--;
                if (checkModeInfoTaskNum < 0)
                {
                    checkModeInfoTaskNum = tasks.Count - 1;
                }

                if (tasks[checkModeInfoTaskNum].type == Task.Type.Info)
                {
                    find = true;
                    break;
                }
            }

            if (!find)
            {
                checkModeInfoTaskNum = 0;
            }
            BaseTaskBreaker.instance.Break();
            StartTask(tasks[checkModeInfoTaskNum]);
        }
        else
        {
            currentRepeat = 0;

            // Clamped so the backward step starts inside the list.
            if (currentTaskNum >= tasks.Count)
            {
                currentTaskNum = tasks.Count - 1;
            }

            if (currentLessonId == 0)
            {
                var find = false;
                // Steps back with wraparound over at most tasks.Count entries to the previous
                // unskipped task; from 0 it wraps to the last index.
                for (var i = tasks.Count - 1; i >= 0; i--)
                {
                    currentTaskNum--;
                    if (currentTaskNum < 0)
                    {
                        currentTaskNum = tasks.Count - 1;
                    }

                    if (!tasks[currentTaskNum].isSkip)
                    {
                        find = true;
                        break;
                    }
                }

                if (!find)
                {
                    currentTaskNum = 0;
                }
                BaseTaskBreaker.instance.Break();
                StartTask(tasks[currentTaskNum]);
                return;
            }

            // Lesson mode ignores isSkip, as in the forward lesson search.
            var maxLesson = Enumerable.Max(tasks.Select(t => t.lessonId).Concat(new[] { 0 }));
            while (currentLessonId <= maxLesson)
            {
                var find = false;
                // Searches backwards within the current lesson, then wraps to the last task of
                // that lesson; the wrap loop includes index 0.
                for (var i = currentTaskNum - 1; i > -1; i--)
                {
                    if (tasks[i].lessonId == currentLessonId)
                    {
                        find = true;
                        currentTaskNum = i;
                        break;
                    }
                }

                if (find)
                {
                    BaseTaskBreaker.instance.Break();
                    StartTask(tasks[currentTaskNum]);
                    return;
                }

                for (var i = tasks.Count - 1; i >= 0; i--)
                {
                    if (tasks[i].lessonId == currentLessonId)
                    {
                        currentTaskNum = i;
                        BaseTaskBreaker.instance.Break();
                        StartTask(tasks[currentTaskNum]);
                        return;
                    }
                }

                // Reached only when the lesson has no tasks; the three steps leave currentLessonId
                // one higher, so the search moves to the next lesson id, and past maxLesson the
                // loop ends without starting anything.
                currentLessonId--;
                currentLessonId++;
                currentLessonId++;
            }
        }
    }
}
