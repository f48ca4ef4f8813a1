/// <summary>
/// Leaving this pause returns to ReactionTaskState instead of restarting the task.
/// </summary>
public class PausedReactionTaskState : PausedTaskState
{
    public override ITaskState AfterSwitchPause()
    {
        return new ReactionTaskState();
    }
}
