/// <summary>
/// Touch quest that skips the base preparation: it binds to the NPC, invokes StartQuestSilent after
/// WaitOnStart, freezes the NPC on the first condition's item and unfreezes it when terminated.
/// </summary>
public class FreezeUntilTouchQuest : TouchQuest
{
    protected override void PreparePriorityQuest()
    {
        Npc.SetNpcQuest(this);
        StartRecordDetails();
        Npc.Invoke("StartQuestSilent", WaitOnStart);
        QuestController.Instance.UnFreezeNpcs();
        Npc.Freeze(Data.conditions[0].item, false);
        QuestController.Instance.AddTerminators(this);
    }

    public override void OnTerminate(Message message)
    {
        Npc.UnFreeze();
        base.OnTerminate(message);
    }
}
