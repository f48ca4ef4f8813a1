/*
 * Free-measurement mode built on the one-measurement task. OnStart records the first reading,
 * starts breaker 0 unless the game is paused, and plays the intro speech until introLaunched is
 * set. Results are reported as TimePassed, the normal task-mode buttons stay blocked and the task
 * is not saved. StartTransitionToTaskMode leaves the mode through a farewell speech. While that
 * transition runs, a pause or a check-mode request cuts it short and exits free mode directly. The
 * transitionToTaskModeStarted flag carries this state and is cleared on each OnStart through
 * TransitionSetup.
 */
using UnityEngine.Assertions;
using System;

namespace Assets.Scripts.Naurasha
{
    public abstract class AbstractFreeModeTask : AbstractOneMeasurementTask
    {
        protected double _lastValue;
        private bool transitionToTaskModeStarted;
        protected bool introLaunched;

        protected override void OnStart()
        {
            _lastValue = CurrentValue;
            eventDatails.AddValue(_lastValue);

            StartMeasure();
            TransitionSetup();
        }

        protected void StartMeasure()
        {   
            if (!PauseController.instance.isPaused)
            {
                Measure(0);
                if (Boy.Instance.IsTalkingNow)
                    MissionControl.missionControl.SpeedUpOff();
                else
                    MissionControl.missionControl.SpeedUpOn();
            }
        }

        protected void TransitionSetup()
        {
            transitionToTaskModeStarted = false;
            // introLaunched is set by Say's third callback and cleared only by ResetIntroLaunched,
            // so later starts skip speech 18 until a reset.
            if (!introLaunched)
            {
                Boy.Instance.Say("common_speech_18", (_) =>
                {
                    MissionControl.missionControl.SpeedUpOn();
                    MissionControl.missionControl.SetFreeModeButtons(true, false);
                }, (cacheObject) => introLaunched = true, null);
            }
        }

        public void ResetIntroLaunched() => introLaunched = false;

        protected override void ReportOnResult()
        {
            // The breaker's exit type is replaced, so a free-mode run always ends as TimePassed
            // here.
            _exitType = BaseTaskBreaker.ExitType.TimePassed;
            ReportTaskStop();
        }
        
        public override Task CurrentCheckModeTask => TaskManager.taskManager.FreeCheckModeTask;

        public override void ResetActualTasks() => TaskManager.taskManager.SetupFreeMode();

        public override bool CanSaveTask() => false;

        public override void SwitchTaskControlButtons()
        {
            MissionControl.missionControl.SwitchTaskControlButtons(true);
        }

        public override void EnableTaskModeButtons()
        {
            // blocked
        }

        public override void EnableTaskChangeButtons()
        {
            // blocked
        }

        public override void SwitchFreeModeButtons()
        {
            MissionControl.missionControl.SetFreeModeButtons(true, false);
        }

        public override void ExitReactionAfterSave()
        {
            FreeModeBarController.instance.ResetAnimation();
            Boy.Instance.StopCurrentSaying();
            Boy.Instance.PlayWaitingIn();
            TaskManager.taskManager.StartFreeMode();
        }

        protected override void DequeueBeforeTaskStart()
        {
            // When the loaded clip is speech 18, the talking queue is left untouched, so the intro
            // is not dequeued at task start.
            if (Boy.Instance.AudioSource.clip != null && Boy.Instance.AudioSource.clip.name.Equals("common_speech_18")) { }
            else Boy.Instance.TalkingDequeue();
        }

        public void StartTransitionToTaskMode()
        {
            transitionToTaskModeStarted = true;
            ChangeState(new MeasurementTaskState());
            FreeModeBarController.instance.ResetAnimation();
            MissionControl.missionControl.DisableFreeModeOffButton();
            MissionControl.missionControl.SpeedUpOff();
            // Breaking the breaker ends the running free measurement before speech 19 starts; that
            // speech's completion callback leaves free mode.
            BaseTaskBreaker.instance.Break();
            
            Boy.Instance.ResetBeforeFreeModeChanging();
            Boy.Instance.Say("common_speech_19", (_) => ExitFreeMode(), null, null);
        }

        public override void Pause()
        {
            if (transitionToTaskModeStarted)
                OnTransitionInterrupted();
            else
                base.Pause();
        }

        /// <summary>
        /// While a transition runs, this aborts it through OnTransitionInterrupted and answers
        /// false.
        /// </summary>
        public override bool CanStartCheckMode() => 
            transitionToTaskModeStarted ? OnTransitionInterrupted() : base.CanStartCheckMode();

        private void ExitFreeMode()
        {
            FreeModeBarController.instance.FreeModeOff();
            TaskManager.taskManager.FreeModeOff();
            MissionControl.missionControl.EnableTaskModeButtons();
        }

        /// <summary>
        /// Resets the boy's speech state and leaves free mode at once; the false result is what
        /// CanStartCheckMode returns during a transition.
        /// </summary>
        private bool OnTransitionInterrupted()
        {
            Boy.Instance.ResetBeforeFreeModeChanging();
            ExitFreeMode();
            return false;
        }
    }
}
