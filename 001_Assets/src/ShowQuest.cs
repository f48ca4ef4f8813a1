/// <summary>
/// Registers as a terminator, has the NPC say the quest, then schedules a delayed completion using
/// the first condition's quantity. On completion, OnTerminate receives a message with a null
/// Sender, so it only cleans up and completion runs once through the base path. A message that has
/// a sender completes the quest directly.
/// </summary>
public class ShowQuest : Quest {
    protected override void PreparePriorityQuest() {
        Npc.SetNpcQuest(this);
        QuestController.Instance.AddTerminators(this);
        StartRecordDetails();

        Npc.SayQuest(() => {
            Npc.StartCoroutine(Npc.DelayedComplete(null, Data.conditions[0].quantity, this));
        });
    }

    protected override void CompletePriorityQuest(object result) {
        OnTerminate(default);
        base.CompletePriorityQuest(result);
    }

    public override void OnTerminate(Message message) {
        QuestGUI.Instance.SetCurrentQuestLabel(null);
        QuestController.Instance.StopWaitingTerminators(this);
        if (message.Sender == null) return;
        OnComplete(null, this, Npc);
    }
}
