/*
 * Reaction state: entering it turns speed-up off, pausing leads to PausedReactionTaskState so that
 * unpausing returns here, and a break resets animations.
 */
namespace Assets.Scripts.Naurasha {
    public class ReactionTaskState : BaseTaskState {

        public override void Enter(Task task) {
            base.Enter(task);
            MissionControl.missionControl.SpeedUpOff();
        }

        public override ITaskState AfterSwitchPause() {
            return new PausedReactionTaskState();
        }

        public override void OnTaskBreak() {
            FreeModeBarController.instance.OnTaskBreakWithAnimationReset();
        }
    }
}
