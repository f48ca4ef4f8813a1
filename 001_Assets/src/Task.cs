/*
 * Base for a spoken lesson step that pairs localized speeches with callbacks and reports its
 * outcome to Statistics. Create instantiates the subclass named in TaskData and validates ids and
 * counts; SetUp asks InfoLoader for the audio, which arrives later in SetInfos. StartTask binds
 * BaseTaskBreaker to this task, opens a TaskDetails record and lets OnStart speak the first Info.
 * Each Resume advances currentActionIndex to the next speech and callback, and when none is left,
 * StopTask reports through Result and hands the task to TaskManager. OnStop then clears state and
 * starts _nextTask or the next task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class Task : MonoBehaviour {
    public TaskData _taskData;
    /// <summary>
    /// Copy of the list that InfoLoader delivers, in the same order as _taskData.speeches, so
    /// speech indexes address it directly.
    /// </summary>
    public List<Info> _infos;

    [SerializeField]
    protected int currentActionIndex;
    /// <summary>
    /// Callback of the speech now playing. Resume and InterruptBoy unsubscribe it from
    /// Boy.boy.OnSayComplete so that it cannot fire after the task moves on.
    /// </summary>
    protected Action currentAction;
    protected readonly List<Action> sayCallbacks = new List<Action>();
    /// <summary>
    /// While this stays Undefined, Result reports a plain stop; any other value reports success or
    /// failure through OnResult.
    /// </summary>
    protected BaseTaskBreaker.ExitType _exitType = BaseTaskBreaker.ExitType.Undefined;
    protected double _value;
    protected double _secondValue;
    protected Boy.AnimationData _animationData;
    protected bool _showAnimOnResume = false;
    protected int _startSpeechIndex;
    protected int _startCallbackIndex;
    protected Task _nextTask;
    private const string DLC_FOR_MAGNET_FACT = "2. Naurasha (MPPP)";

    public abstract float taskTime { get; }
    public abstract float[] taskTimes { get; }
    protected abstract int resourceCount { get; }
    public bool isStarted { get; private set; }
    public abstract bool isSuccessfull { get; protected set; }

    /// <summary>
    /// False until InfoLoader has delivered at least resourceCount entries, each of them with a
    /// clip.
    /// </summary>
    protected bool isReady {
        get {
            if(_infos == null || _infos.Count < resourceCount)
                return false;
            return _infos.All(t => t != null && t.clip != null);
        }
    }
    public delegate void InfoDelegate(List<Info> infos);

    
    public virtual void SetData (TaskData data) {
        _taskData = data;
    }

    
    /// <summary>
    /// Loading is asynchronous, so isReady stays false until every clip has arrived.
    /// </summary>
    public virtual void SetUp () {
        ReloadResources();
    }

    
    public virtual void SetUp (TaskData data) {
        SetData(data);
        SetUp();
    }
        
    #region TaskData
    public string labelId
    {
        get { return _taskData.label; }
    }
    
    public string label
    {
        get { return LanguageControl.languagecontrol.GetbyIndex(labelId); }
    }
    
    public string labelEn
    {
        get { return LanguageControl.languagecontrol.GetEnglish(labelId); }
    }

    public virtual int BordersCount => 0;
    
    public bool reversed {
        get {return _taskData.reversed; }
    }
    
    public int lessonId {
        get { return _taskData.lessonId; }
    }

    public virtual Type type {
        get {
            // Matching ignores case: "Measurement" gives Measure, "game" gives PlayMeasure, and
            // any unlisted text gives None.
            switch(_taskData.filterType.ToUpper()) {
                case "INFO":
                    return Type.Info;
                case "MEASUREMENT":
                    return Type.Measure;
                case "GAME":
                    return Type.PlayMeasure;
                case "COMPARE":
                    return Type.CompareMeasure;
                case "CHECKMODE" :
                    return Type.CheckMode;
                case "FREEMODE" :
                    return Type.FreeMode;
                case "CALIBRATION":
                    return Type.Calibration;
                case "TUNING":
                    return Type.Tuning;
                case "INTRO":
                    return Type.Intro;
                case "CUSTOM":
                    return Type.Custom;
                    
                default :
                    return Type.None;
            }
        }
    }

    public bool IsSuitableForQuest =>
        type == Type.Measure || type == Type.PlayMeasure || type == Type.CompareMeasure ||
        type == Type.Intro;

    
    protected virtual void ClearActions () {
	    currentActionIndex = 0;
	    currentAction = null;
    }

    protected virtual List<double> borders {
        get { return _taskData.measurementBorders; }
    }
    
    public bool isSkip {
	    get => PlayerSettings.GetIsTaskSkip(_taskData._id);

	    set => PlayerSettings.SetIsTaskSkip(_taskData._id, value);
    }
    #endregion--------------------------------------
    
    
    /// <summary>
    /// If any clip is missing, the task ends at once through StopTask, which still reports and
    /// completes it. A restart keeps the existing TaskDetails and adds a Restart occasion, so it
    /// needs a previous start.
    /// </summary>
    public virtual void StartTask (Task nexTask = null, bool isRestart = false) {
        _nextTask = nexTask;

        if (!isReady)
        {
            StopTask();
            return;
        }
        
        _animationData = new Boy.AnimationData();
        isStarted = true;
        // Makes this task the breaker's client before OnStart, so that breaker exits record their
        // values on it.
        BaseTaskBreaker.instance.SetData(this);

        if (isRestart)
        {
            eventDatails.AddOccasion(TaskDetails.Occasions.Restart.ToString());
        }
        else
        {
            eventDatails = new TaskDetails(labelEn, Lab);
        }

        OnStart();
    }


    protected string Lab => TaskManager.taskManager.sensorType.ToString();


    protected virtual void ReportTaskStop() {
        // A task that never started has no details and sends no event.
        if (eventDatails == null)
        {
            return;
        }
        Statistics.statistics.AddEvent(UserEventType.EventType.Done, labelEn, eventDatails.GetFinal(float.NaN));
    }

    /// <summary>
    /// Requires a previous StartTask, since eventDatails is dereferenced here. The Done event is
    /// sent before OnBreak stops the speech and clears state.
    /// </summary>
    public virtual void Break() {
        eventDatails.AddOccasion(TaskDetails.Occasions.Break.ToString());
        Statistics.statistics.AddEvent(UserEventType.EventType.Done, labelEn, eventDatails.GetFinal(float.NaN));
        isStarted = false;
        OnBreak();
    }
	
    protected virtual void ReloadResources () {
        InfoLoader.infoLoader.GetInfoList(_taskData.speeches, SetInfos);
    }


    protected virtual void SetInfos (List<Info> infos) {
        _infos = new List<Info>(infos);
        // InfoLoader catches and logs this exception, so the task stays not ready instead of
        // crashing.
        if(_infos.Count < resourceCount)
            throw new Exception("Not enough resourses for task " + label + ", " + resourceCount + " needed and awailable only " + _infos.Count);
    }


    /// <summary>
    /// The base getter returns 0 whatever value was stored; overrides decide whether
    /// _startSpeechIndex is used.
    /// </summary>
    protected virtual int StartSpeechIndex {
        get {
            return 0;
        }
        set {
            _startSpeechIndex = value;
        }
    }

    protected virtual int StartCallbackIndex {
        get {
            return 0;
        }
        set {
            _startCallbackIndex = value;
        }
    }


    /// <summary>
    /// Captures the current reading into _value before restarting, and reuses the same _nextTask.
    /// </summary>
    protected virtual void RestartAt (int callBackIdx, int speechIdx) {
        ClearActions();
        ClearCallBacks();
        _startCallbackIndex = callBackIdx;
        _startSpeechIndex = speechIdx;
        _value = CurrentValue;
        StartTask(_nextTask, isRestart: true);
    }

    protected virtual void OnStart () {
        // A missing clip throws AudioClipMissedException, naming the first Info without one.
        if (_infos.Any(info => info.clip == null)) {
            foreach (Info info in _infos.Where(info => info.clip == null))
                throw new AudioClipMissedException("Boy audioClip null(not found in resources): " + info.id + ". In task: " + _taskData._id);
            return;
        }
        // sayCallbacks must already hold an entry at StartCallbackIndex, or the indexer throws
        // ArgumentOutOfRangeException.
        currentAction = sayCallbacks[StartCallbackIndex];
        Say(_infos[StartSpeechIndex], currentAction);
    }

    public virtual void ClearStartState() {
        StartCallbackIndex = 0;
        StartSpeechIndex = 0;
    }

    protected virtual void Say (Info info, Action callBack) {
        Boy.boy.Say(info, callBack);
        // While paused, the speech still starts but the speech timer does not.
        if (PauseController.instance.isPaused == false)
            TaskTimer.taskTimer.StartTimer(info.clip.length, TaskTimer.Type.Speech);
    }

    protected virtual void SayAndPlay (Info info, Action callBack) {
        Boy.boy.SayAndPlay(_animationData, info, callBack);
        TaskTimer.taskTimer.StartTimer(info.clip.length, TaskTimer.Type.Speech);
    }

    /// <summary>
    /// Advances to the next speech and callback together. With 4 infos and 3 callbacks, from index
    /// 1 it plays _infos[2] with sayCallbacks[2]. From index 2 it runs out, and the task stops,
    /// unless the magnet sensor is in introduction mode; then a fact is shown instead.
    /// </summary>
    protected virtual void Resume () {
        currentActionIndex++;
        if (_infos.Any(info => info.clip == null)) {
            foreach (Info info in _infos.Where(info => info.clip == null))
                throw new AudioClipMissedException("Boy audioClip null(not found in resources): " + info.id + ". In task: " + _taskData._id);
            return;
        }
        if (currentActionIndex < _infos.Count && currentActionIndex < sayCallbacks.Count) {
            Boy.boy.OnSayComplete -= currentAction;
            currentAction = sayCallbacks[currentActionIndex];
            if (_showAnimOnResume)
                SayAndPlay(_infos[currentActionIndex], currentAction);
            else
                Say(_infos[currentActionIndex], currentAction);

            // Resets the power sensor's peak so that each speech measures a fresh maximum, which
            // CurrentValue reads.
            if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Power)
                SensorsController.sensorsController.CurrentPowerSensor.pressue.MaxValue = 0;
        }
        else if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Magnet && TaskManager.taskManager.isRunIntroductionMode)
            FactGUINaurasha.Instance.SpecificFactShow("", DLC_FOR_MAGNET_FACT, "fact_speech_406");
        else
            StopTask();
    }

    /// <summary>
    /// Plays a chosen speech with the next callback in sequence. For example, after action 0,
    /// Resume(2) plays _infos[2] with sayCallbacks[1]. An index at or beyond _infos.Count throws.
    /// </summary>
    protected virtual void Resume (int resourceIndex) {
        if (resourceIndex >= _infos.Count)
            throw new Exception("Resource index out of boundes. Index is: " + resourceIndex + ", when number of resources is: " + _infos.Count);
        if (_infos.Any(info => info.clip == null)) {
            foreach (Info info in _infos.Where(info => info.clip == null))
                throw new AudioClipMissedException("Boy audioClip null(not found in resources): " + info.id + ". In task: " + _taskData._id);
            return;
        }
        currentActionIndex++;
        if (currentActionIndex < sayCallbacks.Count) {
            Boy.boy.OnSayComplete -= currentAction;
            currentAction = sayCallbacks[currentActionIndex];
            if (_showAnimOnResume)
                SayAndPlay(_infos[resourceIndex], currentAction);
            else
                Say(_infos [resourceIndex], currentAction);
            if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Power)
            {
                SensorsController.sensorsController.CurrentPowerSensor.pressue.MaxValue = 0;
            }
        }
        else
            StopTask();

    }

    /// <summary>
    /// Ends the task after one last speech: StopTask is the completion callback, and the
    /// FirstPhaseFail exit makes Result report a failure.
    /// </summary>
    protected virtual void ResumeAndStop (int resourceIndex) {
        if (resourceIndex >= _infos.Count)
            throw new Exception("Resource index out of boundes. Index is: " + resourceIndex + ", when number of resources is: " + _infos.Count);
        Boy.boy.OnSayComplete -= currentAction;
        _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
        isSuccessfull = false;
        Boy.boy.SayAndPlay(_animationData, _infos [resourceIndex], StopTask);
        TaskManager.taskManager.isRunSecondPhaseAtmTask = false;
    }

    protected virtual void OnResult (BaseTaskBreaker.ExitType exitType) {
        // No details means the task never started, so nothing is reported.
        if (eventDatails != null)
        {
            eventDatails.unsuccessful = !isSuccessfull;
        }
        else
        {
            return;
        }
        Statistics.statistics.AddEvent(
            isSuccessfull ? UserEventType.EventType.Solve : UserEventType.EventType.ErrorTask,
            labelEn, eventDatails.GetFinal(exitType.ToString(), float.NaN));
    }

    protected virtual void InterruptBoy () {
        Boy.boy.StopSaying();
        if (currentAction != null)
            Boy.boy.OnSayComplete -= currentAction;
    }

    public virtual void SpeedUp () {
        Boy.boy.SpeedUp();
        eventDatails.AddOccasion(TaskDetails.Occasions.SpeedUp.ToString());
    }

    public virtual void StopTask () {
        isStarted = false;
        // Result runs before CompleteTask so that the outcome is reported first.
        Result();
        TaskManager.taskManager.CompleteTask(this);
    }

    public virtual void OnStop () {
        // Read before Clear, because Clear nulls _nextTask.
        Task nexTask = _nextTask;
        Clear();
        if (nexTask == null)
            TaskManager.taskManager.RunNextTask();
        else
            TaskManager.taskManager.StartTask(nexTask);
    }

    protected virtual void Clear () {
        _exitType = BaseTaskBreaker.ExitType.Undefined;
        _nextTask = null;
        ClearActions();
        ClearCallBacks();
        _value = double.NaN;
        _secondValue = double.NaN;
        isSuccessfull = false;

        // The peak is reset only for a real power sensor outside free mode.
        if (TaskManager.taskManager.sensorType == SensorType.Power && !SensorsController.sensorsController.SensorSimulated && !TaskManager.taskManager.isRunFreeMode)
            SensorsController.sensorsController.CurrentPowerSensor.pressue.MaxValue = 0;
    }

    protected virtual void ClearCallBacks() {
	    Boy.boy.ClearCallBacks();
	    FreeModeBarController.instance.ClearCallbacks();
    }

    protected virtual void OnBreak () {
        InterruptBoy();
        Clear();
    }



    /// <summary>
    /// Resolves data.type by name in the owner's assembly, names the object after the label and
    /// parents it under owner. CheckData throws KeyNotFoundException for any label or speech id
    /// that the language table reports as "key not found". SetUp starts loading audio before
    /// CheckResourceNumber validates the counts.
    /// </summary>
    public static Task Create (TaskData data, Component owner) {
        System.Type taskType = owner.GetType().Assembly.GetType(data.type);
        var task = new GameObject {name = data.label};
        task.transform.SetParent(owner.transform);
        task.AddComponent(taskType);
        Task component = task.GetComponent<Task>();
        CheckData(data);
        component.SetUp(data);
        component.CheckResourceNumber();
        return component;
    }

    private static void CheckData (TaskData data) {
        CheckId(data.label);
        foreach (var speech in data.speeches)
        {
            CheckId(speech);
        }
    }

    private static void CheckId (string id) {
        if (LanguageControl.languagecontrol.GetbyIndex(id) == "key not found") {
            throw new KeyNotFoundException();
        }
    }

    private void CheckResourceNumber() {
        // Needs at least resourceCount speeches and exactly BordersCount borders;
        // UndemandingMeasureTask, for example, needs six speeches and one border.
        if (_taskData.speeches.Count < resourceCount)
            throw new Exception("not enough speeches in task " + label);
        if (this._taskData.measurementBorders.Count != this.BordersCount)
            throw new Exception("Wrong borders number " + this.label);
    }

    protected virtual void Result() {
        // Undefined means no measurement outcome was set, so only a Done event is sent.
        if (_exitType != BaseTaskBreaker.ExitType.Undefined) {
            OnResult(_exitType);
            return;
        }
        ReportTaskStop();
    }

    /// <summary>
    /// Requires StartTask to have run, since _animationData and eventDatails are used. For sound
    /// sensors, the max sound index is also kept as a second value.
    /// </summary>
    public virtual void SetValue() {
        if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Sound)
            _secondValue = SensorsController.sensorsController.CurrentSoundSensor.currentEqualizer.maxSoundIndex;

        _value = CurrentValue;

        _animationData.value = CurrentValue;
        eventDatails.AddValue(_value);
    }

    /// <summary>
    /// Sound sensors give the max volume index. Power sensors give the live pressure during either
    /// calibration task or when simulated, and otherwise the peak since the last reset. Other
    /// sensors give their own current value.
    /// </summary>
    public virtual double CurrentValue {
        get {
            if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Sound)
                return SensorsController.sensorsController.CurrentSoundSensor.currentEqualizer.maxVolumeIndex;
            if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Power)
            {
                if (TaskManager.taskManager.currentTask == TaskManager.taskManager.firstColibrationTask ||
                    TaskManager.taskManager.currentTask == TaskManager.taskManager.secondColibrationTask || SensorsController.sensorsController.SensorSimulated)
                {
                    return SensorsController.sensorsController.CurrentPowerSensor.pressue
                        .Value;
                }
                else
                    return SensorsController.sensorsController.CurrentPowerSensor.pressue
                        .MaxValue;
            }
                return SensorsController.sensorsController.CurrentSensor.CurrentValue;
        }
    }


    /// <summary>
    /// A speech entry. InfoLoader sets clip and isReady when the audio arrives, and the
    /// two-argument constructor leaves clip null.
    /// </summary>
    public class Info {
        public readonly string id;
        public AudioClip clip;
        public readonly string say;
        public bool isReady;

        public Info (string id, AudioClip clip, string say) {
            this.id = id;
            this.clip = clip;
            this.say = say;
        }

        public Info(string id, string say)
        {
            this.id = id;
            this.say = say;
        }
    }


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

    public const string TYPE_INFO = "InfoTask";
    public const string TYPE_INTRO = "IntroSpeech";
    public const string TYPE_OUTRO = "OutroMode";
    public const string TYPE_CHECK_MODE = "CheckMode";
    public const string TYPE_PHINFO = "PhInfoTask";

    /// <summary>
    /// Statistics record of the current run; it is null until the first StartTask.
    /// </summary>
    public TaskDetails eventDatails;
}
