using UnityEngine;


namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Touch quest that keeps its NPC frozen until a terminating message arrives, then unfreezes it
    /// and completes through the touch termination.
    /// </summary>
    public class FreezeUntilTouchQuest : TouchQuest
    {
        protected override void PreparePriorityQuest()
        {
            Npc.SetNpcQuest(this);
            StartRecordDetails();
            // StartQuestSilent is invoked by name after WaitOnStart seconds, so it runs after the
            // freeze and the terminator registration below.
            Npc.Invoke("StartQuestSilent", WaitOnStart);
            QuestController.Instance.UnFreezeNpcs();
            Npc.Freeze(Data.conditions[0].item);
            QuestController.Instance.AddTerminators(this);
        }

        public override bool AttemptToTerminate(Message message)
        {
            Npc.UnFreeze();
            base.AttemptToTerminate(message);
            return true;
        }
    }
}
