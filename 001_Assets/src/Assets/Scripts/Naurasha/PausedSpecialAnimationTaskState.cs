/*
 * Paused state for the special animation. A pause switch resumes SpecialAnimationTaskState. A
 * check-mode request inserts check mode, switches to it, and registers ResetAnimations with
 * MissionControl to run on unpause, which replays the boy's waiting-in and say animations.
 */
using System;

namespace Assets.Scripts.Naurasha {
    public class PausedSpecialAnimationTaskState : PausedTaskState {
        public override ITaskState AfterSwitchPause() {
            return new SpecialAnimationTaskState();
        }

        public override bool CanStartCheckMode(Task task) {
            task.InsertAndSwitchToCheckMode();
            MissionControl.missionControl.AddToUnPause(new Action(ResetAnimations));
            return false;
        }

        private void ResetAnimations()
        {
            Boy.Instance.PlayWaitingIn();
            Boy.Instance.PlaySayAnimation();
        }
    }
}
