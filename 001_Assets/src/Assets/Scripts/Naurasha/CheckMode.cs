/*
 * Service task that waits for the measuring sensor to be connected. If the sensor is already
 * connected when the task starts, speed-up is enabled and the confirmation speech plays at once,
 * followed by the next task. Otherwise the boy gives one of two prompts, alternating between them,
 * and after it ends a cancellable wait of waitTime moves on to the next task. Breaking the task
 * cancels that wait. FreeCheckMode reuses this flow with the free-mode task and buttons.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class CheckMode : Task
    {
        /// <summary>
        /// The result is set only in ReportOnResult: success means the current sensor is connected
        /// when the task reports.
        /// </summary>
        public override bool isSuccessfull { get; protected set; }

        private const int waitTime = 20000;
        /// <summary>
        /// Starts false, so the first prompt is speeches[2]. Each played prompt flips it, giving 2,
        /// 0, 2, and so on.
        /// </summary>
        private bool sayLong;
        private CancellationTokenSource cancellationTokenSource;

        protected override void ReportOnResult()
        {
            isSuccessfull = SensorsController.TypedInstance.IsCurrentSensorConnected();
            _exitType = BaseTaskBreaker.ExitType.TimePassed;
            base.ReportOnResult();
        }

        /// <summary>
        /// Matches the three speeches listed in CreateCheckModeTaskData.
        /// </summary>
        protected override int resourceCount => 3;

        /// <summary>
        /// Check-mode task data has no measurement borders and no breakers, only the caption and
        /// three speech keys.
        /// </summary>
        public static TaskData CreateCheckModeTaskData(string type)
        {
            return new TaskData(type,
                label: "common_caption_15",
                speeches: new[] { "temperature_speech_66", "temperature_speech_67", "temperature_speech_2" },
                filterType: Task.TYPE_CHECK_MODE,
                measurementBorders: new List<double>(),
                breakers: new List<TaskBreakerData>());
        }

        protected override void OnStart()
        {
            if (SensorsController.TypedInstance.IsCurrentSensorConnected())
            {
                MissionControl.missionControl.SpeedUpOn();
                OnStop();
                return;
            }

            Boy.Instance.Say(_taskData.speeches[sayLong ? 0 : 2],
                (fullListening) => { FinishClip1(); },
                (cachedObj) => { TaskTimer.taskTimer.StartTimer(cachedObj.clip.length, TaskTimer.Type.Speech); sayLong = !sayLong; });
        }

        /// <summary>
        /// Unsubscribes SwitchPause from the unpause callbacks and restarts the behaviour, rather
        /// than resuming mid-prompt.
        /// </summary>
        public override void OnUnPause()
        {
            base.OnUnPause();
            MissionControl.missionControl.RemoveFromUnPause(SwitchPause);
            Restart();
        }

        /// <summary>
        /// A fresh token source is made for each wait. The next task starts only if the delay
        /// finishes without being cancelled.
        /// </summary>
        private async void FinishClip1()
        {
            cancellationTokenSource = new CancellationTokenSource();

            if (await UniTaskExtension.DelayOrCancelling(waitTime, cancellationTokenSource))
            {
                boy_OnSayComplete();
            }
        }

        /// <summary>
        /// Cancels any pending wait and replaces the source, so a later Cancel does not hit an
        /// already cancelled one.
        /// </summary>
        public void CancelTokenizeTasks()
        {
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// The task timer is started only when the game is not paused; the next task follows the
        /// end of this speech.
        /// </summary>
        public override void OnStop()
        {
            QuestController.GetNPC("naurasha_school").Say(_taskData.speeches[1]
                , (fullListening) => { boy_OnSayComplete(); },
                (cachedObj) => { if (!PauseController.instance.isPaused) { TaskTimer.taskTimer.StartTimer(cachedObj.clip.length, TaskTimer.Type.Speech); } });
        }

        protected override void OnBreak()
        {
            CancelTokenizeTasks();
        }

        private void boy_OnSayComplete()
        {
            TaskManager.taskManager.GoToNextTask(true);
        }

        public override void Restart()
        {
            TaskManager.taskManager.RestartBehaviour();
        }

        public override bool TryStartCheckMode()
        {
            return false;
        }

        public override void OnSettingsSavedResetActualTasks()
        {
            TaskManager.taskManager.SetTaskCaption();
        }

        public override void InsertAndSwitchToCheckMode()
        {
        }

        public override void TryInsertCheckModeBeforeSelf()
        {
        }

        public override bool IsServiceTask()
        {
            return true;
        }

        /// <summary>
        /// Silences the boy before reinitialising the task manager and switching to the given task.
        /// </summary>
        public override void InitAndGoToNewTask(string taskId)
        {
            Boy.Instance.ShutUp();
            TaskManager.taskManager.Init(false);
            TaskManager.taskManager.SetCurrentTask(taskId);
            TaskManager.taskManager.UpdateCurrentTask();
        }
    }

    /// <summary>
    /// Check mode for free mode: it reports the free check-mode task and sets free-mode buttons,
    /// while the task-mode button hooks do nothing.
    /// </summary>
    public class FreeCheckMode : CheckMode
    {
        public override Task CurrentCheckModeTask => TaskManager.taskManager.FreeCheckModeTask;


        public override void ResetActualTasks()
        {

        }

        public override void SwitchTaskControlButtons()
        {
            MissionControl.missionControl.SwitchTaskControlButtons(true);
        }

        public override void EnableTaskModeButtons()
        {
        }

        public override void EnableTaskChangeButtons()
        {
        }

        public override void SwitchFreeModeButtons()
        {
            MissionControl.missionControl.SetFreeModeButtons(true, false);
        }
    }

}
