/// <summary>
/// Resuming from this pause returns to SpecialAnimationTaskState. Starting check mode switches the
/// task into it and queues a reset for unpause, which replays Boy's waiting and say animations.
/// </summary>
public class PausedSpecialAnimationTaskState : PausedTaskState
{
    public override ITaskState AfterSwitchPause()
    {
        return new SpecialAnimationTaskState();
    }

    public override bool CanStartCheckMode(Task task)
    {
        task.InsertAndSwitchToCheckMode();
        MissionControl.missionControl.AddToUnPause(ResetAnimations);
        return false;
    }

    private void ResetAnimations()
    {
        Boy.Instance.PlayWaitingIn();
        Boy.Instance.PlaySayAnimation();
    }
}
