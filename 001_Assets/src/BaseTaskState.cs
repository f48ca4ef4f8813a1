/// <summary>
/// Default task-state behaviour. Enter and Exit do nothing, and pausing leads to PausedTaskState.
/// Check mode may start. Speeding up notifies MissionControl and the free-mode bar, and a break is
/// passed to the bar.
/// </summary>
public abstract class BaseTaskState : ITaskState
{
    public virtual void Enter(Task task)
    {
    }

    public virtual void Exit()
    {
    }

    public virtual ITaskState AfterSwitchPause()
    {
        return new PausedTaskState();
    }

    public virtual bool CanStartCheckMode(Task task)
    {
        return true;
    }

    public virtual void SpeedUp()
    {
        MissionControl.missionControl.SpeedUpOn();
        FreeModeBarController.instance.OnTaskSpeedUp();
    }

    public virtual void OnTaskBreak()
    {
        FreeModeBarController.instance.OnTaskBreak();
    }
}
