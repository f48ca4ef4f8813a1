/*
 * Runs a special animation until Boy's StartReactionFromTimeLine fires, then switches the task to
 * ReactionTaskState. Exit stops the animation only when the task leaves for another reason. Both
 * the timeline handler and AfterSwitchPause first replace the stop action with a no-op.
 */
using System;

public class SpecialAnimationTaskState : BaseTaskState
{
    private Action stopAnimationOnInterruption;
    private Action onAnimationExit;

    public override void Enter(Task task)
    {
        base.Enter(task);
        onAnimationExit = () =>
        {
            stopAnimationOnInterruption = () => { };
            task.ChangeState(new ReactionTaskState());
        };

        // Clearing before subscribing keeps handlers added earlier from also firing.
        Boy.Instance.ClearStartReactionFromTimeLine();
        Boy.Instance.StartReactionFromTimeLine += onAnimationExit;

        stopAnimationOnInterruption = () =>
        {
            Boy.Instance.StopCurrentSaying();
            Boy.Instance.PlayWaitingOut();
        };
    }

    public override ITaskState AfterSwitchPause()
    {
        stopAnimationOnInterruption = () => { };
        return new PausedSpecialAnimationTaskState();
    }

    public override void Exit()
    {
        Boy.Instance.ClearStartReactionFromTimeLine();

        stopAnimationOnInterruption.Invoke();
    }
}
