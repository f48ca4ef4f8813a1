/*
 * Generic paused state: a check-mode request inserts and switches to check mode without starting
 * it, the next pause switch enters RestartingTaskState, and a break also resets animations.
 */
namespace Assets.Scripts.Naurasha {
    public class PausedTaskState : BaseTaskState {
        public override bool CanStartCheckMode(Task task) {
            task.InsertAndSwitchToCheckMode();
            return false;
        }


        public override ITaskState AfterSwitchPause() {
            return new RestartingTaskState();
        }

        public override void OnTaskBreak() {
            FreeModeBarController.instance.OnTaskBreakWithAnimationReset();
        }
    }
}
