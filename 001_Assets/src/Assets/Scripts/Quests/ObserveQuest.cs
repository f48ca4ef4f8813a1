using UnityEngine;


namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Touch quest that starts its NPC silently after WaitOnStart and completes on any terminating
    /// message.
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

        public override bool AttemptToTerminate(Message message)
        {
            // Terminators are released at once, but releasing the sender, resetting the label and
            // completing all wait for the NPC reaction to finish.
            QuestController.Instance.StopWaitingTerminators(this);
            Npc.React(0, () =>
            {
                message.Sender.StopWaiting(this);
                QuestGUI.Instance.SetCurrentQuestLabel();
                OnComplete(null, this);
            });
            return true;
        }
    }
}
