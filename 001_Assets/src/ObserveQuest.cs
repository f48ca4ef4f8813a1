/// <summary>
/// Waits silently for a terminator message, then stops waiting, and after the NPC's reaction tells
/// the sender to stop waiting, clears the quest label and completes. Preparation replaces the base
/// setup and starts the NPC's silent quest after WaitOnStart.
/// </summary>
public class ObserveQuest : TouchQuest
{
    protected override void PreparePriorityQuest()
    {
        QuestController.Instance.AddTerminators(this);
        Npc.SetNpcQuest(this);
        StartRecordDetails();
        Npc.Invoke("StartQuestSilent", WaitOnStart);
    }

    public override void OnTerminate(Message message)
    {
        QuestController.Instance.StopWaitingTerminators(this);
        Npc.React(0, () =>
        {
            message.Sender.StopWaiting(this);
            QuestGUI.Instance.SetCurrentQuestLabel();
            OnComplete(Npc);
        });
    }
}
