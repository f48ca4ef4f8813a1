/// <summary>
/// Contract for a task's current state. AfterSwitchPause returns the state that follows a pause
/// switch.
/// </summary>
public interface ITaskState
{
    void Enter(Task task);
    void Exit();
    ITaskState AfterSwitchPause();
    bool CanStartCheckMode(Task task);

    void SpeedUp();

    void OnTaskBreak();
}
