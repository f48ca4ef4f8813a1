/// <summary>
/// A finished task inserts check mode through TaskManager and refuses to start it for the task
/// itself.
/// </summary>
public class FinishedTaskState : BaseTaskState
{
    public override bool CanStartCheckMode(Task task)
    {
        TaskManager.taskManager.InsertCheckMode();
        return false;
    }
}
