/*
 * Entering the instruction state while paused moves the task straight to PausedTaskState and
 * registers the unpause callback; when not paused it only turns speed-up off.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class InstructionTaskState : BaseTaskState {

        public override void Enter(Task task) {
            base.Enter(task);
            if (PauseController.instance.isPaused) {
                task.ChangeState(new PausedTaskState());
                task.AddUnPauseCallback();
            } else {
                MissionControl.missionControl.SpeedUpOff();
            }
        }
    }
}
