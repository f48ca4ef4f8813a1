/*
 * Completes a talking quest when a terminator message arrives whose data is null or equals the
 * quest's terminator string. Preparation registers the quest with the controller as a waiting
 * terminator.
 */
using UnityEngine;

public class GotoQuest : TalkingQuest
{
    protected override void PreparePriorityQuest()
    {
        base.PreparePriorityQuest();
        QuestController.Instance.AddTerminators(this);
    }

    public override void OnTerminate(Message message)
    {
        string terminator = message.Data as string;
        if (terminator == null || terminator == Data.terminator)
        {
            QuestGUI.Instance.SetCurrentQuestLabel();
            QuestController.Instance.StopWaitingTerminators(this);
            OnComplete(Npc);
        }
    }
}
