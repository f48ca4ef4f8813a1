/// <summary>
/// On entering, if the game is already paused, the task moves straight to PausedTaskState with an
/// unpause callback added. Otherwise speed-up is switched off.
/// </summary>
public class InstructionTaskState : BaseTaskState
{
    public override void Enter(Task task)
    {
        base.Enter(task);

        if (PauseController.instance.isPaused)
        {
            task.ChangeState(new PausedTaskState());
            task.AddUnPauseCallback();
        }
        else
        {
            MissionControl.missionControl.SpeedUpOff();
        }
    }
}
