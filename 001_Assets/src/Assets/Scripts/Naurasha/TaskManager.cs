/*
 * Runs the ordered list of lesson tasks for one sensor scene. It builds the tasks once from
 * location data plus per-language custom tasks, filters them into actualTasks, and moves the index
 * actualPosition through that list, starting whichever task becomes currentTask. Two strategy
 * objects steer it: behaviour decides how next and previous act when the sensor is unplugged (info
 * tasks banned or not), and sensorBehaviour inserts calibration tasks in front of a task about to
 * start and rules whether the mode may change. Free mode clears the list and parks the current
 * task in savedActualTask so it can be resumed. Start must create sensorBehaviour before Init,
 * because building the tasks already calls into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static MissionBox;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha {
	public class TaskManager : SceneSensorConnector {
        [SerializeField]
        Mission mission;

        [SerializeField]
        GameObject nullTaskBlocker;

        /// <summary>
        /// The working pool: stableTasks followed by freshly created custom tasks. actualTasks is
        /// filtered from this.
        /// </summary>
        protected List<Task> tasks = new List<Task>();
        /// <summary>
        /// Tasks from location data other than Intro, FreeMode, Calibration and Tuning, which go to
        /// dedicated properties instead. Built only on first load and reused by every later Init.
        /// </summary>
        List<Task> stableTasks = new List<Task>();

        public Mission Mission { get {
                return mission;
            } }

        /// <summary>
        /// Throws NullReferenceException while no task has been made current yet.
        /// </summary>
        public string CurrentTaskId{ get { return currentTask.ID; } }

		/// <summary>
		/// Both check-mode tasks are created in InitServiceTasks. They are shared instances that
		/// get inserted into actualTasks when needed.
		/// </summary>
		public Task CheckModeTask { get; private set; }
		public FreeCheckMode FreeCheckModeTask { get; private set; }

		public AbstractFreeModeTask FreeMode { get; private set; }
		public Task IntroductionMode { get; private set; }
		/// <summary>
		/// Assigned only through TaskManagerSensorPh.SetCalibrationTask, so it stays null for other
		/// sensor types.
		/// </summary>
		public PhInfoTask PhCalibrationTask { get; private set; }
		/// <summary>
		/// Assigned only through TaskManagerSensorPower.SetCalibrationTask.
		/// </summary>
		public AtmospherePreasureTask PowerCalibrationTask { get; private set; }
		public Task SecondColibrationTask { get; private set; }

		/// <summary>
		/// Stored per sensor type in PlayerSettings. A task runs RepeatCount extra times before
		/// moving on (see TryRepeatTask).
		/// </summary>
		public int RepeatCount {
            get {
                return PlayerSettings.GetRepeatCount(SensorType);
            }
            set {
                PlayerSettings.SetRepeatCount(SensorType, value);
            }
        }
        public int CurrentLessonId {
            get {
                return PlayerSettings.GetCurrentLessonId(SensorType);
            }
            // Setting the lesson also makes the current task rebuild the actual list, so
            // currentTask must not be null at that point.
            set {
                PlayerSettings.SetCurrentLessonId(SensorType, value);

                currentTask.ResetActualTasks();
            }
        }
        public string Location {
            get {
                return MissionBox.GetLocation(Mission);
            }
        }

        /// <summary>
        /// Null if the shared SceneSensorConnector instance is not a TaskManager. The nested
        /// behaviour classes reach the manager only through this.
        /// </summary>
        public static TaskManager taskManager { get { return SceneSensorConnector.instance as TaskManager; } }

        protected override void Awake() {
            IsManualControl = false;
            base.Awake();
        }

        /// <summary>
        /// The sensor strategy is chosen first because Init(true) calls SetCalibrationTask and then
        /// starts the intro, which goes through TryAddCalibration.
        /// </summary>
        protected override void Start() {
            switch(SensorType) {
                case SensorType.Ph:
                    sensorBehaviour = new TaskManagerSensorPh();
                    break;
                case SensorType.Power:
                    sensorBehaviour = new TaskManagerSensorPower();
                    break;
                default:
                    sensorBehaviour = new TaskManagerSensorBase();
                    break;
            }

            Init(true);
            base.Start();

            TryBlockFreeModeButton();

            nullTaskBlocker.SetActive(false);
        }

        /// <summary>
        /// Sensors of any type other than the one currently used are passed to the base class and
        /// ignored here.
        /// </summary>
        protected override void OnSensorChangedState(ISensor sensor, bool state) {
            base.OnSensorChangedState(sensor, state);

            if(sensor.Type == SensorsController.TypedInstance.ActualSensorType) {
                TryBlockFreeModeButton();

                if(state) {
                    OnSensorConnected();
                } else {
                    OnSensorDisconnected();
                }
            }
        }

        /// <summary>
        /// Stops the running task and drops a service task (such as an inserted check mode) from
        /// the current slot. RemoveActualTask also moves the position back one. The current task
        /// then handles the check-mode start.
        /// </summary>
        public void OnSensorConnected() {
            if (!CanStartCheckMode()) {
                return;
            }

            BaseTaskBreaker.instance.Break();

            if(actualPosition >= 0 && actualTasks[actualPosition].IsServiceTask()) {
                RemoveActualTask();
            }

            currentTask.StartCheckMode();
        }

        /// <summary>
        /// Replaces every subscriber with an empty delegate, so Invoke never meets a null event.
        /// </summary>
        public void ClearSensorDisconnectedEvent() {
            SensorDisconnected = delegate { };
        }

		public event Action SensorDisconnected = delegate { };
        /// <summary>
        /// Subscribers are notified even when check mode cannot start. Otherwise the position moves
        /// back one: by removing the service task (which decrements it) or by decrementing it
        /// directly.
        /// </summary>
        public void OnSensorDisconnected() {
            SensorDisconnected.Invoke();

            if(!taskManager.CanStartCheckMode()) {
                return;
            }

            taskManager.behaviour.OnSensorDisconnected();

            if(taskManager.actualPosition >= 0) {
                if (taskManager.actualTasks[taskManager.actualPosition].IsServiceTask()) {
                    taskManager.RemoveActualTask();
                } else {
                    taskManager.actualPosition--;
                }
            }

            taskManager.currentTask.StartCheckMode();
        }

        bool CanStartCheckMode() {
            return currentTask.CanStartCheckMode();
        }

        /// <summary>
        /// A check mode goes in front of the next task if there is one. At the end of the list the
        /// current task inserts it itself.
        /// </summary>
        public void InsertCheckMode() {
            if(actualPosition < actualTasks.Count-1) {
                actualTasks[actualPosition+1].TryInsertCheckModeBeforeSelf();
            }
            else  {
                currentTask.InsertCheckMode(false, true);
            }
        }
        public bool IsTaskCurrent(Task task) {
            if(currentTask.Equals(task)){
                return true;
            }
            else {
               return false;
            }
        }
        /// <summary>
        /// Needs a valid actualPosition. With no explicit state, a paused game gets PausedTaskState
        /// and a running one gets InstructionTaskState. The task is restarted only when not paused,
        /// but its caption is always set.
        /// </summary>
        public void SetActualTaskAsCurrent(ITaskState targetState = null) {
            currentTask = actualTasks[actualPosition];

			if(targetState == null) {

                ITaskState state;

				if(PauseController.instance.isPaused) {
                    state = new PausedTaskState();
				}
                else {
                    state = new InstructionTaskState();
                }
                targetState = state;
            }
            
            currentTask.ChangeState(targetState);

            if(!PauseController.instance.isPaused) {
                currentTask.Restart();
            }

            currentTask.SetTaskCaption();
        }

        public void Pause() {
            currentTask.Pause();
        }

        public void RunNextTask() {
            currentTask.RunNextTask();
        }

        public void RunPreviousTask() {
            currentTask.RunPreviousTask();
        }

        public void EnableTaskModeButtons() {
            currentTask.EnableTaskModeButtons();
        }

        public void SwitchFreeModeButtons() {
            currentTask.SwitchFreeModeButtons();
        }

        /// <summary>
        /// tasksStarted counts non-service task starts. The pH sensor uses it to decide when to
        /// remind about calibration.
        /// </summary>
        void SetTasksStartedCounter(int count) {
            tasksStarted = count;
        }

        public void ExitReactionAfterSave() {
            currentTask.ExitReactionAfterSave();
        }

        public void OnSettingsSavedResetActualTasks() {
            SetTasksStartedCounter(1);
            currentTask.OnSettingsSavedResetActualTasks();
        }

        public void SetTaskCaption() {
            currentTask.SetTaskCaption();
        }

        /// <summary>
        /// When the current task is not free mode, free mode is located in actualTasks and made
        /// current in measurement state. If it is missing, the exception is caught and logged, and
        /// actualPosition is left at -1.
        /// </summary>
        public void TryFreeModeOff() {
            try {
                if(!currentTask.type.Equals(Task.Type.FreeMode)) {
                    actualPosition = actualTasks.FindIndex(t => t.type.Equals(Task.Type.FreeMode));
					if(actualPosition == -1) {
						throw new IllegalModeChangeException($"TryFreeModeOff(). Can't find FreeMode in actual tasks");
					}
					else {
						SetActualTaskAsCurrent(new MeasurementTaskState());
					}
                }

                FreeMode.StartTransitionToTaskMode();
            }
            catch(IllegalModeChangeException e) {
                Debug.LogError($"TryFreeModeOff(). Can't find FreeMode in actual tasks.\n{e}");
            }		
            catch(Exception e){
                Debug.LogError($"Error occured while trying to leave FreeMode:\n{e}");
            }
        }
        
        public void TryResetTaskBoxes(string id) {
            currentTask.TryResetTaskBoxes(id);
        }
        
        public void EnterSpecialAnimation() {
            currentTask.EnterSpecialAnimation();
        }
        
        /// <summary>
        /// Init(true) creates the info behaviour and service tasks, then builds and starts
        /// everything. Init(false) only rebuilds tasks from the cached stableTasks plus newly
        /// created custom tasks.
        /// </summary>
        public void Init(bool firstLoad) {
            if(firstLoad){
                CreateInfoBehaviour();
                InitServiceTasks();

                CreateAndFilterTasks();
            }
            else {
                tasks.Clear();
                FillAndFilterTasks();
            }
        }

        void CreateInfoBehaviour() {
            if(VersionController.Instance.BanInfoTasks){
                behaviour = new TaskManagerBannedInfo();
            }
            else {
                behaviour = new TaskManagerUnBannedInfo();
            }
        }

        /// <summary>
        /// Only custom tasks saved for this location and in the current language are kept. With
        /// filters on, all of them start skipped, so lesson 0 leaves them out unless the
        /// all-skipped fallback in FillActualTasks unskips them.
        /// </summary>
        private Task[] CreateCustomTasksFiltered() {
            Task[] customTasks = SettingsController.GameSettings.GetCustomTasksForLocation(Location)
                    .Where(task => task._language == SettingsController.GameSettings._language)
                    .Select( task => Task.Create(task.taskData, this) )
                    .ToArray();
                    
            if(SettingsPanel.settingsPanel.FiltersOn) {
                foreach(Task task in customTasks){
                    task.isSkip = true;
                }
            }

            return customTasks;
        }

        /// <summary>
        /// Special task types are captured and left out of stableTasks. A Calibration task goes to
        /// the sensor strategy, and the base strategy ignores it. The intro is started at the end,
        /// so a location without an Intro task makes StartAdditionalTask throw.
        /// </summary>
        void CreateAndFilterTasks() {
            DataContainer locationData = LocationRepository.Instance.GetLocationData(Location);
            Func<TaskData, bool> taskDataFilter = behaviour.TaskDataFilter();

            foreach(TaskData taskData in locationData.TaskDatas) {
                if(taskDataFilter(taskData)) {
                        Task task = Task.Create(taskData, this);

                        switch (task.type) {
                            case Task.Type.Intro:
                                IntroductionMode = task;
                                continue;
                            case Task.Type.FreeMode:
                                FreeMode = task as AbstractFreeModeTask;
                                continue;
                            case Task.Type.Calibration:
                                sensorBehaviour.SetCalibrationTask(task);
                                continue;
                            case Task.Type.Tuning:
                                SecondColibrationTask = task;
                                continue;
                        }

                        stableTasks.Add(task);
                }
            }
            FillAndFilterTasks();

            StartAdditionalTask(IntroductionMode);
        }
        /// <summary>
        /// Appends without clearing. The first load starts with an empty list, and Init(false)
        /// clears it beforehand.
        /// </summary>
        void FillAndFilterTasks() {
            tasks.AddRange(stableTasks);
            tasks.AddRange(CreateCustomTasksFiltered());

            FillActualTasks();
        }
        void InitServiceTasks() {
            CheckModeTask = Task.Create(CheckMode.CreateCheckModeTaskData("CheckMode"), this);
            FreeCheckModeTask = Task.Create(CheckMode.CreateCheckModeTaskData("FreeCheckMode"), this) as FreeCheckMode;
        }

        /// <summary>
        /// Clears the persisted skip list as well as the in-memory isSkip flags.
        /// </summary>
        void UnSkipAndReCreateTasks(){
            SettingsController.GameSettings.scippedTasks = new List<string>();
            UnSkipAllTasks();
        }

        public void SetSettingsPanelTasks() {
            SettingsPanel.settingsPanel.SetTasks(tasks);
        }

        public void UnSkipAllTasks(){
            foreach(Task task in tasks){
                task.isSkip = false;
            }
        }

        [ContextMenu("Print TaskList")]
        void PrintTaskList() {
            Debug.LogError($"ActualTasks length: {actualTasks.Count}");
            
            foreach(Task actTask in actualTasks) {
                Debug.LogError(actTask.type);
            }

            Debug.LogError($"---------------------------");
        }

        /// <summary>
        /// FillActualTasks may set the position to -1, but here it is forced to 0, so the first
        /// task is made current directly rather than by stepping forward.
        /// </summary>
        public void ResetActualTasks() {
            FillActualTasks();
            actualPosition = 0;

            SetActualTaskAsCurrent();

            if(!PauseController.instance.isPaused) {
                MissionControl.missionControl.SpeedUpOn();
            }
        }

        /// <summary>
        /// One-shot: savedActualTask is cleared whether or not it is found. currentRepeat = -1
        /// means a following TryRepeatTask gives 0, which is at most RepeatCount when that is not
        /// negative, so the task at the restored position starts instead of the list advancing.
        /// </summary>
        bool TryRetrieveSavedTask() {
            if(savedActualTask != null) {
                for (int i = 0; i < actualTasks.Count; i++)
                {
                    if(savedActualTask.Equals(actualTasks[i])){
                        actualPosition = i;
                        currentRepeat = -1;

                        savedActualTask = null;
                        return true;
                    }
                }
                savedActualTask = null;
            }

            return false; 
        }

        /// <summary>
        /// Requires a non-empty pool. Example: intro current, lesson 0, three unskipped tasks A, B,
        /// C gives [Intro, A, B, C] with position -1, so the next forward step lands on index 0.
        /// </summary>
        public void FillActualTasks() {
            if(tasks.Count < 1) {
                throw new Exception("tasks are empty in FillActualTasks");
            }

            actualTasks = new List<Task>();
            
            if(currentTask != null && currentTask.Equals(IntroductionMode)) {
                actualTasks.Add(IntroductionMode);
            }

            // Lesson 0 means all unskipped tasks. Any other value selects the tasks whose lessonId
            // matches.
            if(CurrentLessonId == 0) {
                actualTasks.AddRange(tasks.Where(task => !task.isSkip));
                // If nothing usable remains (empty, or only service or blocked tasks), every skip
                // flag is cleared and the list is refilled. This path returns before
                // actualPosition is reset.
                if(actualTasks.Count == 0 || actualTasks.All(task => {
                        return task.IsServiceTask() || MissionLoadingHolder.BlockedTasks.Any(t => t.Key.taskData._id.Equals(task.ID));
                    })
                ){
                    Debug.LogError("All task are marked as skipped!");
                    
                    UnSkipAndReCreateTasks();
                    
                    actualTasks.AddRange(tasks.Where(task => !task.isSkip));
                    return;
                }
            }
            else {
                actualTasks.AddRange(tasks.Where(task => task.lessonId == CurrentLessonId));
                // An empty lesson is only logged. The list stays empty or service-only, and
                // actualPosition keeps its old value.
                if(actualTasks.Count == 0 || actualTasks.All(task => task.IsServiceTask())) {
                    Debug.LogError($"No tasks found for lesson {CurrentLessonId}!");
                    return;
                }
            }
            
            actualPosition = -1;
        }

        /// <summary>
        /// The task goes right after the current slot and runs at once. Example: position 2 inserts
        /// at index 3, which becomes current.
        /// </summary>
        public void StartAdditionalTask(Task task) {
            if(task == null) {
                throw new NullReferenceException("Can't start additional task: it's null!");
            }

            actualPosition++;
            actualTasks.Insert(actualPosition, task);

            StartActualTask();
        }

        /// <summary>
        /// Three placements. With moveActualPosition the task goes after the current slot and the
        /// position moves onto it without starting it. With afterCurrentTask it goes at position+1
        /// and the position stays. Otherwise it goes at the current index, pushing the current task
        /// one later, so the position now points at the inserted task.
        /// </summary>
        public void InsertAdditionalTask(Task task, bool moveActualPosition = true, bool afterCurrentTask = true) {
            if(task == null) {
                throw new NullReferenceException("Can't insert additional task: it's null!");
            }

            if(moveActualPosition) {
                actualPosition++;
                actualTasks.Insert(actualPosition, task);
                return;
            } else if(afterCurrentTask) {
                actualTasks.Insert(actualPosition + 1, task);
                return;
            }

            actualTasks.Insert(actualPosition, task);
        }

        /// <summary>
        /// The position steps back so the next forward step reaches the element that slid into the
        /// freed slot. Example: [A, Check, B] at 1 becomes [A, B] at 0, and the next step gives B.
        /// </summary>
        public void RemoveActualTask() {
            actualTasks.RemoveAt(actualPosition);
            actualPosition--;
        }

        /// <summary>
        /// Puts free mode at index 0 and makes it current through a state change, without calling
        /// Start. StartFreeMode instead runs it through StartActualTask.
        /// </summary>
        public void SetupFreeMode() {
            ResetActualTasksBeforeFreeMode();
            actualPosition = 0;
            actualTasks.Insert(actualPosition, FreeMode);
            SetActualTaskAsCurrent();
        }

        public void StartFreeMode() {
            ResetActualTasksBeforeFreeMode();
            actualPosition = -1;

            StartAdditionalTask(FreeMode);
        }

        /// <summary>
        /// The current task is saved before the list is emptied, so FreeModeOff can return to it.
        /// </summary>
        void ResetActualTasksBeforeFreeMode() {
            TrySaveActualTask();
            SetTasksStartedCounter(0);
            actualTasks.Clear();
        }

        /// <summary>
        /// When the current task cannot be saved, an earlier saved task is kept as is.
        /// </summary>
        void TrySaveActualTask() {
            if(currentTask == null) {
                savedActualTask = null;
                return;
            }

            if(currentTask.CanSaveTask()) {
                savedActualTask = currentTask;
            }
        }

        public void TryBlockFreeModeButton() {
            MissionControl.missionControl.BlockedFreeMode(taskManager.CanChangeMode());
        }
        /// <summary>
        /// After StartFreeMode the current task may be a calibration task inserted by the sensor
        /// strategy. Speed-up is switched off only for a non-service task.
        /// </summary>
        public void FreeModeOn() {
            if(currentTask != null) {
                BaseTaskBreaker.instance.Break();
            }

            FreeMode.ResetIntroLaunched();
            StartFreeMode();
            
            if(!currentTask.IsServiceTask()) {
                MissionControl.missionControl.SpeedUpOff();
            }
        }

        public void FreeModeOff() {
            BreakAndRun();
            SetTasksStartedCounter(0);

            TryBlockFreeModeButton();
        }

        /// <summary>
        /// Rebuilds the list and resumes the saved task when it is still present. Otherwise, with
        /// position -1 and currentRepeat = RepeatCount, an automatic step calls TryRepeatTask,
        /// which gives RepeatCount+1 and declines, so the list advances to index 0 instead of
        /// repeating free mode.
        /// </summary>
        void BreakAndRun() {
            BaseTaskBreaker.instance.Break();

            FillActualTasks();

            if(!TryRetrieveSavedTask()) {
                actualPosition = -1;
                currentRepeat = RepeatCount;
            }

            GoToNextTask(true);
        }

        /// <summary>
        /// Only a manual jump stops the running task. Forward searches after the position and then
        /// wraps to the part before it; backward searches before it and then the tail. Example:
        /// [Info, A, Info, B] at 3 going forward finds nothing after, so it takes index 0. Take(-1)
        /// is empty, so a position of -1 searches only from index 0. With no info task it falls
        /// back to index 0.
        /// </summary>
        void StartInfoTask(bool forward, bool automatically) {
            if(!automatically) {
                BaseTaskBreaker.instance.Break();
            }

            Task task;
			if(forward) {
				task = actualTasks.Skip(actualPosition + 1).FirstOrDefault(t => t.type.Equals(Task.Type.Info));
				if(task == null) {
                    task = actualTasks.Take(actualPosition).FirstOrDefault(t => t.type.Equals(Task.Type.Info));
				}
			}
			else {
				task = actualTasks.Take(actualPosition).LastOrDefault(t => t.type.Equals(Task.Type.Info));
				if(task == null) {
					task = actualTasks.Skip(actualPosition + 1).LastOrDefault(t => t.type.Equals(Task.Type.Info));
				}
			}
            actualPosition = task == null ? 0 : actualTasks.IndexOf(task);
            StartActualTask();
        }

        /// <summary>
        /// A service task at the current slot is removed first, so the strategy steps from the real
        /// task before it.
        /// </summary>
        public void GoToNextTask(bool automatically) {
			if(actualPosition >= 0 && actualTasks[actualPosition].IsServiceTask()) {
                RemoveActualTask();
            }

            behaviour.GoToNextTask(automatically);
        }

        /// <summary>
        /// An automatic finish may repeat a repeatable task. A manual step stops the running task.
        /// Either way the repeat counter restarts at 0 for the task being moved to.
        /// </summary>
        void StartNextTask(bool automatically){
            if(automatically){
                if(currentTask.IsTaskRepeatable() && TryRepeatTask()){
                    return;
                }
            }else{
            	BaseTaskBreaker.instance.Break();
            }

            currentRepeat = 0;

            FindNewActualPosition(true);

            StartActualTask();
        }

        /// <summary>
        /// UpdatePosition wraps around. Forward from the last index of three goes to 0, and
        /// backward from 0 goes to 2.
        /// </summary>
        void FindNewActualPosition(bool forward) {
            if(MissionLoadingHolder.BlockedTasks.Count == 0) {
                UpdatePosition();
            }
            else {
                // Blocked tasks are skipped by stepping repeatedly with wrap-around. If every task
                // in actualTasks is blocked the loop stops after one full cycle.
                int steps = 0;
                do {
                    UpdatePosition();
                } while(++steps < actualTasks.Count && MissionLoadingHolder.BlockedTasks.Any(task => task.Key.taskData._id.Equals(actualTasks[actualPosition].ID)));
            }

            void UpdatePosition() {
                if(forward){
                    if(++actualPosition >= actualTasks.Count){
                        actualPosition = 0;
                    }
                }else{
                    if(--actualPosition < 0 ){
                        actualPosition = actualTasks.Count-1;
                    }
                }
            }
        }

        /// <summary>
        /// The counter is incremented before the check. With RepeatCount 2, StartNextTask sets it
        /// to 0, completions raise it to 1 and 2 (both repeat) and then to 3 (declined), so the
        /// task runs three times in all.
        /// </summary>
        public bool TryRepeatTask() {
            currentRepeat++;
            if(currentRepeat <= RepeatCount) {
                StartActualTask();

                return true;
            }
            return false;
        }

        public void GoToPreviousTask() {
            if(actualPosition >= 0 && actualTasks[actualPosition].IsServiceTask()) {
                RemoveActualTask();
            }

            behaviour.GoToPreviousTask();
        }

        void StartPreviousTask() {
            currentRepeat = 0;

            BaseTaskBreaker.instance.Break();

            FindNewActualPosition(false);

            StartActualTask();
        }

        /// <summary>
        /// The previous task's state is forced onto the found task. An unknown id is logged and
        /// leaves everything unchanged.
        /// </summary>
        public void SetCurrentTask(string id) {
			int index = actualTasks.FindIndex(task => task.ID.Equals(id));
            if(index < 0){
                Debug.LogError("Failed to SetCurrentTask(), task not found in actualTasks");
                index = 0;
                return;
            }
            ITaskState state = currentTask.State;
            currentTask = actualTasks[index];
            currentTask.ForceChangeState(state);
            actualPosition = index;
        }

        /// <summary>
        /// An out-of-range position is reset to 0 instead of throwing.
        /// </summary>
        void StartTaskAtActualPosition() {
            if(actualPosition < 0 || actualPosition >= actualTasks.Count ) {
                Debug.LogError("actualTasks: Index is out of Bounds!");
                actualPosition = 0;
            }

            StartActualTask();
        }

        /// <summary>
        /// Marks the previous task finished. The position must be a valid index. TryAddCalibration
        /// may insert a calibration task at actualPosition, which pushes the wanted task one later,
        /// so the task read afterwards is the calibration one and the wanted task follows it.
        /// </summary>
        public void StartActualTask() {
            if(currentTask != null){
                currentTask.ChangeState(new FinishedTaskState());
            }

			// With an empty list the previous task stays in currentTask, already in finished
			// state.
			if(actualTasks.Count == 0) {
				return;
			}

			if(actualTasks[actualPosition] == null) {
				actualPosition = 0;
			}
            
            sensorBehaviour.TryAddCalibration(actualTasks[actualPosition]);
			
			currentTask = actualTasks[actualPosition];
	        currentTask.Start(false);
        }

        public void StopQuest() {
            QuestController.Instance.FailRunningQuest();
        }

        public void Restart() {
            currentTask.Restart();
        }

        public void OnUnPause() {
            MissionControl.missionControl.BlockedFreeMode(CanChangeMode());
            currentTask.OnUnPause();
        }

        /// <summary>
        /// The same step as BreakAndRun without refilling: position -1 and a full repeat counter
        /// make the automatic step begin at the first task.
        /// </summary>
        public void RestartAfterSave() {
            BaseTaskBreaker.instance.Break();

            actualPosition = -1;
            currentRepeat = RepeatCount;
            GoToNextTask(true);
        }

        /// <summary>
        /// Puts actualPosition back in line with currentTask. A "CheckMode" check task resumes as a
        /// normal task, any other check-mode task means free mode, and calibration leaves
        /// everything as is.
        /// </summary>
        public void UpdateCurrentTask() {
            switch(currentTask.type) {
                case Task.Type.Intro:
                    actualPosition = 0;
                    break;
                case Task.Type.FreeMode:
                    RestoreFreeMode();
                    break;
                case Task.Type.CheckMode:
                    if(currentTask.TaskType.Equals("CheckMode")) {
                        RestoreTask();
                    } else {
                        RestoreFreeMode();
                    }
                    break;
                case Task.Type.Calibration:
                    break;
                default: 
                    RestoreTask();
                    break;
            }
        }

        /// <summary>
        /// If the current task is no longer listed, the first task not in BlockedTasks is taken.
        /// FindIndex returns -1 if every task is blocked. Unpause callbacks are replaced: the
        /// current task's own callback is added first, then the waiting-out animation.
        /// </summary>
        void RestoreTask() {
            actualPosition = actualTasks.FindIndex(task => task.ID == currentTask.ID);
            if(actualPosition < 0) {
                if(MissionLoadingHolder.BlockedTasks.Count < 0) {
                    actualPosition = 0;
                }
                else {
                    actualPosition = actualTasks.FindIndex(task => !MissionLoadingHolder.BlockedTasks.Any(t => t.Key.taskData._id.Equals(task.ID)));
                }
            }

            SetActualTaskAsCurrent(new PausedTaskState());

            MissionControl.missionControl.ClearTaskUnPause();
            AddUnPauseCallback();

			MissionControl.missionControl.AddToUnPause(() => { 
				Boy.Instance.PlayWaitingOut();
			});
        }

        /// <summary>
        /// Rebuilds a free-mode-only list: [FreeMode] at 0. Without a connected sensor
        /// FreeCheckModeTask is inserted after it and the position moves on, giving [FreeMode,
        /// FreeCheckMode] at 1, paused.
        /// </summary>
        void RestoreFreeMode() {
            actualTasks.Clear();
            actualPosition = -1;

            InsertAdditionalTask(FreeMode);

            if(!SensorsController.TypedInstance.IsCurrentSensorConnected()) {
                InsertAdditionalTask(FreeCheckModeTask);
            }

            SetActualTaskAsCurrent(new PausedTaskState());

            Boy.Instance.ShutUp();
            Boy.Instance.PlayWaitingIn();
        }

        public void AddUnPauseCallback() {
            currentTask.AddUnPauseCallback();
        }

        /// <summary>
        /// Setting CurrentLessonId also resets the actual tasks through the current task. The new
        /// task is unskipped before the current task navigates to it by id.
        /// </summary>
        public void CloseEditorWithNewTask(CustomTaskData customTask) {
            CurrentLessonId = 0;
            RepeatCount = 0;
            PlayerSettings.SetIsTaskSkip(customTask.taskData._id, false);

            currentTask.InitAndGoToNewTask(customTask.taskData._id);
        }

        /// <summary>
        /// Stops the current speech line before the task speeds up.
        /// </summary>
        public void SpeedUp() {
            Boy.Instance.StopCurrentSaying();
            currentTask.SpeedUp();
        }

        public bool CanChangeMode() {
            return sensorBehaviour.CanChangeMode();
        }

        public void RestartBehaviour() {
            sensorBehaviour.Restart();
        }

        /// <summary>
        /// Removes task data whose type is "InfoTask". While the sensor is disconnected, stepping
        /// forward offers check mode to the next task and starts that task itself only if it
        /// declines. At the end of the list the current task starts check mode.
        /// </summary>
        class TaskManagerBannedInfo : ITaskManagerBehaviour {
            public Func<TaskData, bool> TaskDataFilter() {
                return new Func<TaskData, bool>(taskData => !taskData.type.Equals("InfoTask"));
            }

            public void GoToNextTask(bool automatically) {
                if(!SensorsController.TypedInstance.IsCurrentSensorConnected()) {
                    if(taskManager.actualPosition + 1 < taskManager.actualTasks.Count) {
                        if(!taskManager.actualTasks[taskManager.actualPosition + 1].TryStartCheckMode()) {
                            ++taskManager.actualPosition;
                            taskManager.StartTaskAtActualPosition();
                        }
                    }
                    else {
                        taskManager.currentTask.StartCheckMode();
                    }
                }
                else {
                    taskManager.StartNextTask(automatically);
                }
            }
            /// <summary>
            /// Without a sensor, going back only restarts check mode. No earlier task is chosen.
            /// </summary>
            public void GoToPreviousTask() {
                if(!SensorsController.TypedInstance.IsCurrentSensorConnected()) {
                    taskManager.currentTask.StartCheckMode();
                }
                else {
                    taskManager.StartPreviousTask();
                }
            }

            public void OnSensorDisconnected() {
                BaseTaskBreaker.instance.Break();
            }
        }

        /// <summary>
        /// Keeps all task data. While disconnected, an automatic step first lets the current task
        /// enter check mode; otherwise it jumps to the nearest info task. While connected, a saved
        /// task takes priority over advancing.
        /// </summary>
        class TaskManagerUnBannedInfo : ITaskManagerBehaviour {
            public Func<TaskData, bool> TaskDataFilter() {
                return new Func<TaskData, bool>(_ => true);
            }

            public List<TaskData> FilterTaskData(DataContainer locationData) {
                return new List<TaskData>(locationData.TaskDatas);
            }

            public void GoToNextTask(bool automatically) {
                if(!SensorsController.TypedInstance.IsCurrentSensorConnected()) {
                    if(automatically && taskManager.currentTask.TryStartCheckMode()) {
                        return;
                    }
                    else {
                        taskManager.StartInfoTask(true, automatically);
                    }
                }
                else {
                    if(taskManager.TryRetrieveSavedTask()) {
                        taskManager.StartTaskAtActualPosition();
                    }
                    else {
                        taskManager.StartNextTask(automatically);
                    }
                }
            }
            public void GoToPreviousTask() {          
                if(!SensorsController.TypedInstance.IsCurrentSensorConnected()) {
                    taskManager.StartInfoTask(false, false);
                }
                else {
                    taskManager.StartPreviousTask();
                }

            }
            /// <summary>
            /// The current task is saved before it is stopped, so the next connected forward step
            /// can resume it.
            /// </summary>
            public void OnSensorDisconnected() {
                taskManager.TrySaveActualTask();
                BaseTaskBreaker.instance.Break();
            }
        }


        /// <summary>
        /// The power sensor's calibration state depends on the count of correct pressure points
        /// that CurrentPowerSensor reports.
        /// </summary>
        class TaskManagerSensorPower : TaskManagerSensorBase {
            /// <summary>
            /// Clears the power calibration's start state. Unlike the base version, it does not
            /// lower tasksStarted before starting again.
            /// </summary>
            public override void Restart() {
                BaseTaskBreaker.instance.Break();

                taskManager.PowerCalibrationTask.ClearStartState();
                taskManager.StartActualTask();
            }
            /// <summary>
            /// Changing mode also needs at least two correct calibration points.
            /// </summary>
            public override bool CanChangeMode() {
                return SensorsController.TypedInstance.IsCurrentSensorConnected() &&
                        SensorsController.TypedInstance.CurrentPowerSensor.GetCorrectCount() >= 2;
            }
            
            /// <summary>
            /// The base call still counts non-service starts. After an atmosphere-pressure check on
            /// the current reading: one correct point inserts the second calibration before any
            /// non-service, non-Tuning task; two only switch the task's control buttons; any other
            /// count inserts the full power calibration before non-service tasks. A true result
            /// means a task was inserted in front of the wanted one.
            /// </summary>
            public override bool TryAddCalibration(Task wantedTask) {
                base.TryAddCalibration(wantedTask);

                if(!SensorsController.TypedInstance.IsCurrentSensorConnected()) {
                    return false;
                } 
                
                SensorsController.TypedInstance.CurrentPowerSensor
                    .CheckAtmospherePressure(SensorsController.TypedInstance.CurrentSensor.CurrentValue);

                var correct = SensorsController.TypedInstance.CurrentPowerSensor.GetCorrectCount();
                switch(correct) {
                    case 1:             // 1 кор.
                        if(!wantedTask.IsServiceTask() && !wantedTask.type.Equals(Task.Type.Tuning)) { 
                            taskManager.actualTasks.Insert(taskManager.actualPosition, taskManager.SecondColibrationTask);  // 1 точка
                            return true;
                        }
                        break;
                    case 2:             // 2 кор.
                        wantedTask.SwitchTaskControlButtons();
                        return false;
                    default:            // 0 кор.
                        if(!wantedTask.IsServiceTask()) {
                            taskManager.actualTasks.Insert(taskManager.actualPosition, taskManager.PowerCalibrationTask);    // 0 точек
                            return true;
                        }
                        break;
                }

                return false;
            }

            public override void SetCalibrationTask(Task task) {
                taskManager.PowerCalibrationTask = (AtmospherePreasureTask)task;
            }
        }
        /// <summary>
        /// Every fifth non-service start inserts the pH calibration reminder in front of the wanted
        /// task. Example: the counter goes from 4 to 5, and 5 % 5 == 0 inserts it. Settings saves
        /// reset the counter to 1 and free mode to 0.
        /// </summary>
        class TaskManagerSensorPh : TaskManagerSensorBase {
            /// <summary>
            /// Does not call the base method, so the counter is incremented only here, before the
            /// modulo check.
            /// </summary>
            public override bool TryAddCalibration(Task wantedTask) {
                if(wantedTask.IsServiceTask())
                    return false;

                if(++taskManager.tasksStarted % PH_REMIND_FREQUENCY == 0) {
					taskManager.actualTasks.Insert(taskManager.actualPosition, taskManager.PhCalibrationTask);
					return true;
                }
                return false;
            }

            public override void SetCalibrationTask(Task task) {
                taskManager.PhCalibrationTask = (PhInfoTask)task;
            }
        }
        /// <summary>
        /// Restart lowers the counter for a non-service task because StartActualTask raises it
        /// again through TryAddCalibration, which leaves the net count unchanged.
        /// </summary>
        class TaskManagerSensorBase : ITaskSensorBehaviour {
            public virtual void Restart() {
                if(!taskManager.currentTask.IsServiceTask()) {
                    taskManager.SetTasksStartedCounter(taskManager.tasksStarted-1);
                }
                BaseTaskBreaker.instance.Break();
                taskManager.StartActualTask();
            }
            public virtual bool CanChangeMode() {
                return SensorsController.TypedInstance.IsCurrentSensorConnected();
            }

            public virtual bool TryAddCalibration(Task wantedTask) {
                if(!wantedTask.IsServiceTask()) {
                    taskManager.SetTasksStartedCounter(taskManager.tasksStarted+1);
                }
                return false;
            }

            public virtual void SetCalibrationTask(Task task) {}
        }

		/// <summary>
		/// Navigation strategy that depends on whether info tasks are banned.
		/// </summary>
		interface ITaskManagerBehaviour{
			void OnSensorDisconnected();
			void GoToNextTask(bool automatically);
			void GoToPreviousTask();
            Func<TaskData, bool> TaskDataFilter();
        }
        /// <summary>
        /// Chosen once in CreateInfoBehaviour from VersionController.BanInfoTasks.
        /// </summary>
        ITaskManagerBehaviour behaviour;

        /// <summary>
        /// Strategy that depends on the sensor type: calibration insertion, restart and whether the
        /// mode may change.
        /// </summary>
        interface ITaskSensorBehaviour {
            void Restart();
            bool TryAddCalibration(Task wantedTask);
            bool CanChangeMode();
            void SetCalibrationTask(Task task);
        }
        /// <summary>
        /// Assigned in Start from SensorType. Power and pH get their own classes; every other type
        /// uses the base.
        /// </summary>
        ITaskSensorBehaviour sensorBehaviour;

        int tasksStarted = 0;
        const int PH_REMIND_FREQUENCY = 5;
        protected Task currentTask;
        protected int currentRepeat = 0;
        /// <summary>
        /// Null until FillActualTasks first runs. It can hold service and calibration tasks
        /// inserted on the fly next to the filtered tasks.
        /// </summary>
        List<Task> actualTasks;
        /// <summary>
        /// -1 means "before the first task", so a forward step lands on index 0.
        /// </summary>
        int actualPosition = -1;
        /// <summary>
        /// Set when leaving for free mode or losing the sensor, and consumed by
        /// TryRetrieveSavedTask.
        /// </summary>
        Task savedActualTask = null;
    }
}
