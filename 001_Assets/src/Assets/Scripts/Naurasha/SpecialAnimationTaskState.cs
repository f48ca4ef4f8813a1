/*
 * State for a special animation on the boy. Enter subscribes to the timeline reaction event so
 * that the task moves to ReactionTaskState when the animation reaches it. Exit removes that
 * subscription and runs stopAnimationOnInterruption, which stops speech and plays waiting-out
 * unless it was replaced by a no-op, either because the animation ended on its own or because a
 * pause took over.
 */
using System;

namespace Assets.Scripts.Naurasha {
    public class SpecialAnimationTaskState : BaseTaskState {
        private Action stopAnimationOnInterruption;
        private Action onAnimationExit;

        public override void Enter(Task task) {
            base.Enter(task);

            onAnimationExit = new Action(() => {
                // The handler becomes a no-op before ChangeState because ChangeState calls Exit on
                // this state, and a natural end must not stop the animation.
                stopAnimationOnInterruption = new Action(() => { });
                task.ChangeState(new ReactionTaskState());
            });


            // Earlier subscribers are cleared first so that no stale handler also fires on the
            // reaction event.
            Boy.Instance.ClearStartReactionFromTimeLine();
            Boy.Instance.StartReactionFromTimeLine += onAnimationExit;
            stopAnimationOnInterruption = new Action(() => {
                Boy.Instance.StopCurrentSaying();
                Boy.Instance.PlayWaitingOut();
            });
        }

        public override ITaskState AfterSwitchPause() {
            // Exit runs while pausing, and the no-op leaves the animation playing for the paused
            // state.
            stopAnimationOnInterruption = new Action(() => { });
            return new PausedSpecialAnimationTaskState();
        }

        public override void Exit() {
            Boy.Instance.ClearStartReactionFromTimeLine();
            stopAnimationOnInterruption();
        }
    }
}
