/// <summary>
/// While paused, check mode is switched to directly. Leaving the pause restarts the task, and a
/// break also resets the animations.
/// </summary>
public class PausedTaskState : BaseTaskState
{
    public override bool CanStartCheckMode(Task task)
    {
        task.InsertAndSwitchToCheckMode();
        return false;
    }

    public override ITaskState AfterSwitchPause()
    {
        return new RestartingTaskState();
    }

    public override void OnTaskBreak()
    {
        FreeModeBarController.instance.OnTaskBreakWithAnimationReset();
    }
}
