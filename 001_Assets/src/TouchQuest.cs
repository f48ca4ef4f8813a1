/*
 * Completes a talking quest when a terminating message arrives: preparation registers the quest as
 * a terminator, and OnTerminate stops the sender and controller waiting on it before calling
 * Complete.
 */
using System;
using CollectGuiType = GUIController.CollectGuiType;
using CollectData = GUIRedactor.CollectData;
using Random = UnityEngine.Random;

public class TouchQuest : TalkingQuest
{
    protected override void PreparePriorityQuest()
    {
        base.PreparePriorityQuest();
        QuestController.Instance.AddTerminators(this);
    }

    protected override void PrepareQuest()
    {
        base.PrepareQuest();
        QuestController.Instance.AddTerminators(this);
    }

    public override  void OnTerminate(Message message)
    {
        message.Sender.StopWaiting(this);
        QuestController.Instance.StopWaitingTerminators(this);
        Complete();
    }
}
