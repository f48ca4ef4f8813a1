
/// <summary>
/// Check mode for free experiment, where there is no task list to manage.
/// </summary>
public class FreeCheckMode : CheckMode
{
    public override Task CurrentCheckModeTask => TaskManager.taskManager.FreeCheckModeTask;

    public override void ResetActualTasks()
    {
        //ничего не делаем, так как в режиме свободного эксперимента нет задач
    }

    public override void SwitchTaskControlButtons()
    {
        // Task control buttons are always switched on in this mode.
        MissionControl.missionControl.SwitchTaskControlButtons(true);
    }

    public override void EnableTaskModeButtons()
    {
        //ничего не делаем, в Свободном эксперименте ничего не делаем
    }
    
    public override void EnableTaskChangeButtons()
    {
        //ничего не делаем, в Свободном эксперименте ничего не делаем
    }

    public override void SwitchFreeModeButtons()
    {
        // Free mode buttons are set to true, false here; the meaning of each flag is set by
        // SetFreeModeButtons.
        MissionControl.missionControl.SetFreeModeButtons(true, false);
    }
}
