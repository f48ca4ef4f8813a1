/*
 * Default task-state behaviour: Enter and Exit do nothing, a pause switch leads to
 * PausedTaskState, check mode may start, speed-up turns on mission speed-up and tells the
 * free-mode bar, and a break notifies that bar.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public abstract class BaseTaskState : ITaskState {
        public virtual void Enter(Task task) {
        }

        public virtual void Exit() {
        }

        public virtual ITaskState AfterSwitchPause() {
            return new PausedTaskState();
        }

        public virtual bool CanStartCheckMode(Task task) {
            return true;
        }

        public virtual void SpeedUp() {
            MissionControl.missionControl.SpeedUpOn();
            FreeModeBarController.instance.OnTaskSpeedUp();
        }

        public virtual void OnTaskBreak() {
            FreeModeBarController.instance.OnTaskBreak();
        }
    }
}
