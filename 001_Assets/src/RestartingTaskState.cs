/// <summary>
/// Entering this state restarts the task. It is the state that PausedTaskState leads to.
/// </summary>
public class RestartingTaskState : BaseTaskState
{
    public override void Enter(Task task)
    {
        task.Restart();
    }
}
