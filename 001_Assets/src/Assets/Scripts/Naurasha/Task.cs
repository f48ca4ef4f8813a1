/*
 * Abstract base for a lesson task described by TaskData. Create finds the concrete class by name
 * in this namespace, checks the label and speech keys and the number of speeches and borders, and
 * sets up a sensor value getter. sayCallbacks holds the action to run after each speech, indexed
 * by currentActionIndex; Resume moves the index on and speaks the next speech, and when speeches
 * or callbacks run out, StopTask reports the result and moves to the next task. Pause, measurement
 * and animation behaviour goes to the current ITaskState, which ChangeState swaps so that Exit and
 * Enter run in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public abstract class Task {
        /// <summary>
        /// The type property derives these values from the filterType string in the data.
        /// </summary>
        public enum Type {
            None,
            Info,
            Measure,
            CompareMeasure,
            PlayMeasure,
            CheckMode,
            FreeMode,

            Calibration,
            Tuning,
            Intro,
            Custom
        }

        #region public static field

        public const string TYPE_INFO = "InfoTask";
        public const string TYPE_INTRO = "IntroSpeech";
        public const string TYPE_OUTRO = "OutroMode";
        public const string TYPE_CHECK_MODE = "CheckMode";
        public const string TYPE_PHINFO = "PhInfoTask";

        #endregion

        /// <summary>
        /// The event record for the current run; Start creates a new one, except on restart, when
        /// it adds a Restart occasion to the existing one.
        /// </summary>
        public TaskDetails eventDatails;

        /// <summary>
        /// Entry i runs after the speech for step i. The default OnStart reads entry 0, so a
        /// subclass must fill this list before Start.
        /// </summary>
        protected readonly List<Action> sayCallbacks = new List<Action>();

        protected TaskData _taskData;
        /// <summary>
        /// The position in sayCallbacks; ClearActionsAndCallBacks resets it to 0.
        /// </summary>
        protected int currentActionIndex;
        protected double _value;
        /// <summary>
        /// Passed to Boy.Say by SayAndPlay and ResumeAndStop; Start resets it to 0 and SetValue
        /// sets it from the sensor.
        /// </summary>
        protected double _animationData;
        /// <summary>
        /// While this is Undefined, ReportOnResult sends a plain Done event instead of a success or
        /// failure event.
        /// </summary>
        protected BaseTaskBreaker.ExitType _exitType = BaseTaskBreaker.ExitType.Undefined;
        protected ITaskState state;

        /// <summary>
        /// A data type of InfoTask resolves to Assets.Scripts.Naurasha.InfoTask.
        /// </summary>
        private const string TASK_NAMESPACE = "Assets.Scripts.Naurasha.";
        /// <summary>
        /// Assigned only through SetCurrentValueGetter, which Create reaches via
        /// InitCurrentValueGetter.
        /// </summary>
        private Func<double> GetCurrentValue;
        public ITaskState State => state;
        public string ID => _taskData._id;

        public string labelId => _taskData.label;

        public string TaskType => _taskData.type;

        /// <summary>
        /// Custom tasks look up their label in the custom table and all other tasks in the main
        /// table.
        /// </summary>
        public string label => type == Type.Custom
            ? LanguageControl.languagecontrol.GetCustomByIndex(labelId)
            : LanguageControl.languagecontrol.GetbyIndex(labelId);

        public string labelEn => LanguageControl.languagecontrol.GetEnglish(labelId);

        public virtual int BordersCount => 0;

        protected abstract int resourceCount { get; }
        public abstract bool isSuccessfull { get; protected set; }

        public bool reversed => _taskData.reversed;

        public int lessonId => _taskData.lessonId;

        /// <summary>
        /// The match ignores case through ToUpper, so "Measurement" gives Measure, and any unknown
        /// value gives None.
        /// </summary>
        public virtual Type type {
            get {
                switch (_taskData.filterType.ToUpper()) {
                    case "INFO":
                        return Type.Info;
                    case "MEASUREMENT":
                        return Type.Measure;
                    case "GAME":
                        return Type.PlayMeasure;
                    case "COMPARE":
                        return Type.CompareMeasure;
                    case "CHECKMODE":
                        return Type.CheckMode;
                    case "FREEMODE":
                        return Type.FreeMode;
                    case "CALIBRATION":
                        return Type.Calibration;
                    case "TUNING":
                        return Type.Tuning;
                    case "INTRO":
                        return Type.Intro;
                    case "CUSTOM":
                        return Type.Custom;
                    default:
                        return Type.None;
                }
            }
        }

        /// <summary>
        /// Only these four types are offered to running AnyTaskQuest quests in StopTask.
        /// </summary>
        public bool IsSuitableForQuest => type == Type.Measure || type == Type.PlayMeasure ||
                                          type == Type.CompareMeasure || type == Type.Intro;

        protected virtual List<double> borders => _taskData.measurementBorders;

        /// <summary>
        /// Stored per task id in PlayerSettings, so the flag outlives this instance.
        /// </summary>
        public bool isSkip {
            get => PlayerSettings.GetIsTaskSkip(_taskData._id);
            set => PlayerSettings.SetIsTaskSkip(_taskData._id, value);
        }

        /// <summary>
        /// Activator.CreateInstance throws ArgumentNullException when no type matches the name.
        /// SetUp must run before CheckResourceNumber because the count checks and label read
        /// _taskData, and any failed check throws, so nothing is returned.
        /// </summary>
        public static Task Create(TaskData data, Component owner) {
            Task newTask =
                (Task) Activator.CreateInstance(GetTaskType(owner.GetType().Assembly, data.type));
            CheckData(data);
            newTask.SetUp(data);
            newTask.CheckResourceNumber();
            newTask.InitCurrentValueGetter();

            return newTask;
        }

        private static System.Type GetTaskType(Assembly assembly, string rawTaskType) {
            return assembly.GetType(TASK_NAMESPACE + rawTaskType);
        }

        /// <summary>
        /// Two tasks are equal when their TaskData are equal; null, a non-Task, or a task with no
        /// data gives false.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj != null) {
                Task objTask = obj as Task;
                if (objTask != null && objTask._taskData != null) {
                    return _taskData.Equals(objTask._taskData);
                }
            }

            return false;
        }

        public override int GetHashCode() {
            return _taskData.GetHashCode();
        }

        /// <summary>
        /// The label and every speech id must be found in at least one of the two language tables,
        /// where "key not found" is the lookup's miss result; otherwise KeyNotFoundException is
        /// thrown.
        /// </summary>
        static void CheckData(TaskData data) {
            CheckId(data.label);
            foreach (var speechId in data.speeches) {
                CheckId(speechId);
            }
        }

        private static void CheckId(string id) {
            if (LanguageControl.languagecontrol.GetbyIndex(id) == "key not found" &&
                LanguageControl.languagecontrol.GetCustomByIndex(id) == "key not found") {
                throw new KeyNotFoundException();
            }
        }

        /// <summary>
        /// Extra speeches are allowed but the border count must match exactly; for example,
        /// UndemandingMeasureTask needs at least 6 speeches and exactly 1 border.
        /// </summary>
        void CheckResourceNumber() {
            if (_taskData.speeches.Count < resourceCount) {
                throw new Exception("not enough speeches in task " + label);
            }

            if (_taskData.measurementBorders.Count != BordersCount) {
                throw new Exception("Wrong borders number " + label);
            }
        }

        public virtual void SetData(TaskData data) {
            _taskData = data;
        }

        public virtual void SetUp() {
        }

        /// <summary>
        /// The data is set before the virtual SetUp so that overrides can read it.
        /// </summary>
        public void SetUp(TaskData data) {
            SetData(data);
            SetUp();
        }

        /// <summary>
        /// BaseTaskBreaker.instance must already exist. A restart needs eventDatails from an
        /// earlier run. The state is set before OnStart so that the first speech begins in
        /// InstructionTaskState.
        /// </summary>
        public virtual void Start(bool isRestart = false) {
            DequeueBeforeTaskStart();
            Boy.Instance.ClearStartSayFromTimeline();
            SetTaskCaption();
            _animationData = 0;

            BaseTaskBreaker.instance.SetData(this);

            if (isRestart) {
                eventDatails.AddOccasion(TaskDetails.Occasions.Restart.ToString());
            }
            else {
                eventDatails = new TaskDetails(labelEn, Lab);
            }
            ChangeState(new InstructionTaskState());
            OnStart();
        }

        /// <summary>
        /// Exit on the old state runs before the new state is assigned. Enter may itself call
        /// ChangeState again, as InstructionTaskState does while paused, so state can end up
        /// different from nextState.
        /// </summary>
        public void ChangeState(ITaskState nextState) {
            if (state is null == false) {
                state.Exit();
            }
            state = nextState;
            state.Enter(this);
        }

        /// <summary>
        /// Replaces the state without running Exit on the old one or Enter on the new one.
        /// </summary>
        public void ForceChangeState(ITaskState state) {
            this.state = state;
        }

        protected virtual void DequeueBeforeTaskStart() {
            Boy.Instance.TalkingDequeue();
        }

        /// <summary>
        /// The sensor type name, passed to TaskDetails as its lab.
        /// </summary>
        protected string Lab => TaskManager.taskManager.SensorType.ToString();

        protected void ReportTaskStop() {
            if (eventDatails != null) {
                EventProcessor.Instance.AddEvent(UserEventType.EventType.Done, labelEn,
                    eventDatails.GetFinal());
            }
        }

        /// <summary>
        /// eventDatails must exist. The Done event with a Break occasion is sent before OnBreak
        /// clears the task.
        /// </summary>
        public void Break() {
            eventDatails.AddOccasion(TaskDetails.Occasions.Break.ToString());
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Done, labelEn, eventDatails.GetFinal());
            OnBreak();
        }

        protected virtual void OnStart() {
            // The third argument runs once the speech has loaded and the game is not paused, and
            // it turns speed-up on.
            Say(_taskData.speeches[0], sayCallbacks[0], () => { MissionControl.missionControl.SpeedUpOn(); });
        }

        /// <summary>
        /// The speech timer starts with the clip length only when the game is not paused at load
        /// time.
        /// </summary>
        public void Say(string speechId, Action callBack) {
            Boy.Instance.Say(speechId, _ => callBack(), cachedObj => {
                if (!PauseController.instance.isPaused)
                {
                    TaskTimer.taskTimer.StartTimer(cachedObj.clip.length, TaskTimer.Type.Speech);
                }
            });
        }

        public void Say(string speechId, Action afterSay, Action afterGetSpeech) {
            Boy.Instance.Say(speechId, _ => afterSay(), cachedObj => {
                if (!PauseController.instance.isPaused)
                {
                    afterGetSpeech?.Invoke();
                    TaskTimer.taskTimer.StartTimer(cachedObj.clip.length, TaskTimer.Type.Speech);
                }
            });
        }

        /// <summary>
        /// Unlike Say, this passes _animationData to the boy and starts the timer even while
        /// paused.
        /// </summary>
        public void SayAndPlay(string speechId, Action callBack) {
            Boy.Instance.Say(speechId, _animationData, _ => callBack(),
                cachedObj => TaskTimer.taskTimer.StartTimer(cachedObj.clip.length, TaskTimer.Type.Speech));
        }

        /// <summary>
        /// A hook that subclasses can override to play speeches differently; by default it only
        /// calls Say.
        /// </summary>
        protected virtual void SayOrPlay(string speechId, Action callBack) {
            Say(speechId, callBack);
        }

        /// <summary>
        /// With 6 speeches and 3 callbacks, moving from index 0 to 1 speaks speech 1 with callback
        /// 1, and reaching index 3 calls StopTask.
        /// </summary>
        protected virtual void Resume() {
            currentActionIndex++;

            if (currentActionIndex < _taskData.speeches.Count && currentActionIndex < sayCallbacks.Count) {
                SayOrPlay(_taskData.speeches[currentActionIndex], sayCallbacks[currentActionIndex]);
            }
            else {
                StopTask();
            }
        }

        /// <summary>
        /// The speech is chosen by resourceIndex but the callback by the next index. For example,
        /// from index 0, Resume(4) speaks speech 4 with callback 1.
        /// </summary>
        protected virtual void Resume(int resourceIndex) {
            if (resourceIndex >= _taskData.speeches.Count) {
                throw new Exception("Resource index out of boundes. Index is: " + resourceIndex +
                                    ", when number of resources is: " + _taskData.speeches.Count);
            }

            currentActionIndex++;

            if (currentActionIndex < sayCallbacks.Count) {
                SayOrPlay(_taskData.speeches[resourceIndex], sayCallbacks[currentActionIndex]);
            }
            else {
                StopTask();
            }
        }

        /// <summary>
        /// Marks the run as an unsuccessful FirstPhaseFail, speaks the chosen speech, and calls
        /// StopTask when it ends, without using any callback.
        /// </summary>
        protected virtual void ResumeAndStop(int resourceIndex) {
            if (resourceIndex >= _taskData.speeches.Count) {
                throw new Exception("Resource index out of boundes. Index is: " + resourceIndex +
                                    ", when number of resources is: " + _taskData.speeches.Count);
            }

            _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
            isSuccessfull = false;

            Boy.Instance.Say(_taskData.speeches[resourceIndex], _animationData, _ => StopTask());
        }

        #region Event functions

        /// <summary>
        /// Nothing is reported when eventDatails was never created.
        /// </summary>
        protected void OnResult(BaseTaskBreaker.ExitType exitType) {
            if (eventDatails is null == false) {
                eventDatails.unsuccessful = !isSuccessfull;
            }
            else {
                return;
            }

            EventProcessor.Instance.AddEvent(
                isSuccessfull ? UserEventType.EventType.Succeeded : UserEventType.EventType.Fail, labelEn,
                eventDatails.GetFinal(exitType.ToString()));
        }

        /// <summary>
        /// Reports first, then enters FinishedTaskState. When a running AnyTaskQuest accepts the
        /// task and TryExecuteInRunningQuests returns true, OnStop is not called here.
        /// </summary>
        public void StopTask() {
            ReportOnResult();
            ChangeState(new FinishedTaskState());
            if (!IsSuitableForQuest ||
                !QuestController.Instance.TryExecuteInRunningQuests<Quests.AnyTaskQuest>(quest => quest.Complete(this))) {
                OnStop();
            }
        }

        public virtual void OnStop() {
            Clear();
            TaskManager.taskManager.GoToNextTask(true);
        }

        /// <summary>
        /// Resets the exit type, step index, value and success flag so that the next run starts
        /// fresh.
        /// </summary>
        protected virtual void Clear() {
            Boy.Instance.ClearStartReactionFromTimeLine();
            _exitType = BaseTaskBreaker.ExitType.Undefined;
            ClearActionsAndCallBacks();
            _value = double.NaN;
            isSuccessfull = false;
        }

        protected void ClearActionsAndCallBacks() {
            currentActionIndex = 0;
            FreeModeBarController.instance.ClearCallbacks();
        }

        protected virtual void OnBreak() {
            Clear();
        }

        protected virtual void ReportOnResult() {
            if (_exitType != BaseTaskBreaker.ExitType.Undefined) {
                OnResult(_exitType);
            }
            else {
                ReportTaskStop();
            }
        }

        /// <summary>
        /// The value is stored for later reporting and for animation, and it is added to
        /// eventDatails, which must already exist.
        /// </summary>
        public virtual void SetValue() {
            _value = CurrentValue;
            _animationData = CurrentValue;
            eventDatails.AddValue(_value);
        }

        /// <summary>
        /// The sound sensor reports the index of the loudest equalizer band; the power sensor
        /// reports its maximum pressure, or its current pressure when simulated.
        /// </summary>
        protected virtual void InitCurrentValueGetter() {
            switch (SensorsController.TypedInstance.ActualSensorType) {
                case SensorType.Sound:
                    SetCurrentValueGetter(() => SensorsController.TypedInstance.CurrentSoundSensor.currentEqualizer
                        .maxVolumeIndex);
                    break;
                case SensorType.Power:
                    if (!SensorsController.TypedInstance.SensorSimulated) {
                        SetCurrentValueGetter(() =>
                            SensorsController.TypedInstance.CurrentPowerSensor.GetPressureMaxValue());
                    }
                    else {
                        SetCurrentValueGetter(() =>
                            SensorsController.TypedInstance.CurrentPowerSensor.GetPressureValue());
                    }

                    break;
                default:
                    SetCurrentValueGetter(() => SensorsController.TypedInstance.CurrentSensor.CurrentValue);
                    break;
            }
        }

        /// <summary>
        /// The wrapper returns 0 whenever the current sensor is disconnected, without calling the
        /// getter.
        /// </summary>
        protected void SetCurrentValueGetter(Func<double> NewValueGetter) {
            GetCurrentValue = () => {
                if (!SensorsController.TypedInstance.IsCurrentSensorConnected())
                    return 0;
                return NewValueGetter.Invoke();
            };
        }

        public double CurrentValue {
            get { return GetCurrentValue(); }
        }

        /// <summary>
        /// Switches state now and gives SwitchPause to MissionControl for the unpause. For example,
        /// Reaction becomes PausedReaction, and then Reaction again on unpause.
        /// </summary>
        public virtual void Pause() {
            SwitchPause();
            MissionControl.missionControl.ResetTaskUnPause(SwitchPause);
        }

        /// <summary>
        /// Used by InstructionTaskState when it is entered while paused.
        /// </summary>
        public void AddUnPauseCallback() {
            MissionControl.missionControl.AddToUnPause(SwitchPause);
        }

        /// <summary>
        /// Each call moves to whatever state the current one names; from PausedTaskState this is
        /// RestartingTaskState, which restarts the task.
        /// </summary>
        protected void SwitchPause() {
            ChangeState(state.AfterSwitchPause());
        }

        public virtual void OnUnPause() {
            EnableTaskChangeButtons();
        }

        public virtual void Restart() {
            if (SensorsController.TypedInstance.IsCurrentSensorConnected()) {
                TaskManager.taskManager.RestartBehaviour();
            }
            else {
                TaskManager.taskManager.OnSensorDisconnected();
            }
        }

        public virtual void RunNextTask() {
            TaskManager.taskManager.GoToNextTask(false);
        }

        public virtual void RunPreviousTask() {
            TaskManager.taskManager.GoToPreviousTask();
        }

        public virtual void InitAndGoToNewTask(string taskId) {
            TaskManager.taskManager.Init(false);
            TaskManager.taskManager.SetCurrentTask(taskId);
        }

        public virtual void SwitchTaskControlButtons() {
            MissionControl.missionControl.SwitchTaskControlButtons(false);
        }

        public virtual void ResetActualTasks() {
            TaskManager.taskManager.ResetActualTasks();
        }

        public virtual void OnSettingsSavedResetActualTasks() {
            ResetActualTasks();
        }

        /// <summary>
        /// Some states insert check mode as a side effect and return false.
        /// </summary>
        public virtual bool CanStartCheckMode() {
            return state.CanStartCheckMode(this);
        }

        public virtual Task CurrentCheckModeTask => TaskManager.taskManager.CheckModeTask;

        public void StartCheckMode() {
            TaskManager.taskManager.StartAdditionalTask(CurrentCheckModeTask);
        }

        public virtual bool TryStartCheckMode() {
            StartCheckMode();
            return true;
        }

        public void InsertCheckMode(bool moveActualPosition = true, bool afterCurrentTask = true)
        {
            TaskManager.taskManager.InsertAdditionalTask(CurrentCheckModeTask, moveActualPosition, afterCurrentTask);
        }

        /// <summary>
        /// Inserts check mode before the current task without moving the position, then a null
        /// argument makes the actual task current.
        /// </summary>
        public virtual void InsertAndSwitchToCheckMode()
        {
            InsertCheckMode(false, false);
            TaskManager.taskManager.SetActualTaskAsCurrent(null);
        }

        public virtual void TryInsertCheckModeBeforeSelf()
        {
            InsertCheckMode(false);
        }

        public virtual bool IsServiceTask() {
            return false;
        }

        public virtual bool CanSaveTask() {
            return !IsServiceTask();
        }

        public virtual bool IsTaskRepeatable() {
            return !IsServiceTask();
        }

        public virtual void TryResetTaskBoxes(string id) {
            if (id.Equals(_taskData._id)) {
                SettingsPanel.settingsPanel.ResetTaskBoxes();
            }
        }

        public virtual void EnableTaskModeButtons() {
            MissionControl.missionControl.EnableTaskModeButtons();
        }

        public virtual void EnableTaskChangeButtons() {
            MissionControl.missionControl.EnableTaskChangeButtons();
        }

        public virtual void SwitchFreeModeButtons() {
            MissionControl.missionControl.SetFreeModeButtons(false, false);
        }
        public virtual void EnterSpecialAnimation() {
            ChangeState(new SpecialAnimationTaskState());
        }

        public virtual void SetTaskCaption() {
            MissionControl.missionControl.TaskCaptionChange(label);
        }

        /// <summary>
        /// Only measurement tasks are expected to override this; the base version just logs an
        /// error.
        /// </summary>
        public virtual void OnMeasureComplete(BaseTaskBreaker.ExitType exitType) {
            Debug.LogError($"OnMeasureComplete call in non-measure task. That's not expected behaviour");
        }

        /// <summary>
        /// The value is captured before the state's SpeedUp, which in measurement ends the breaker
        /// phase, and eventDatails must already exist.
        /// </summary>
        public void SpeedUp() {
            SetValue();
            state.SpeedUp();
            eventDatails.AddOccasion(TaskDetails.Occasions.SpeedUp.ToString());
        }

        public virtual void ExitReactionAfterSave() {
            Boy.Instance.PlayWaitingOut();
            TaskManager.taskManager.RestartAfterSave();
            Boy.Instance.PlaySayAnimation();
        }

        #endregion

        
    }
}
