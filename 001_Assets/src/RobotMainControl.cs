/// <summary>
/// Main control of the robot programming app (build Robot): the station shell's controls, plus a
/// quest speech that waits while the options window is open.
/// </summary>
public class RobotMainControl : ObolochkaMainControl
{
    public static new RobotMainControl instance => mainControl as RobotMainControl;

    private bool repeatQuestOnOptionsClose;

    /// <summary>
    /// The running quest is spoken again once the options window closes.
    /// </summary>
    public void RestartAfterOptionsClose()
    {
        repeatQuestOnOptionsClose = true;
    }

    public override void ShowOptionsMenu(bool state)
    {
        base.ShowOptionsMenu(state);
        if (!state && repeatQuestOnOptionsClose)
        {
            repeatQuestOnOptionsClose = false;
            QuestController.Instance.RepeatTaskQuest();
        }
    }
}
