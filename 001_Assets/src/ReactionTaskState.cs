/// <summary>
/// Entering a reaction turns speed-up off. Pausing moves to PausedReactionTaskState so the reaction
/// can resume, and a break resets the animations.
/// </summary>
public class ReactionTaskState : BaseTaskState
{
    public override void Enter(Task task)
    {
        base.Enter(task);
        MissionControl.missionControl.SpeedUpOff();
    }
    
    public override ITaskState AfterSwitchPause()
    {
        return new PausedReactionTaskState();
    }

    public override void OnTaskBreak()
    {
        FreeModeBarController.instance.OnTaskBreakWithAnimationReset();
    }
}
