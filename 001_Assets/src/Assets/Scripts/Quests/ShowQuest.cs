/*
 * Registers as a terminator; after the NPC's speech a coroutine completes the quest after a delay
 * taken from the first condition's quantity. AttemptToTerminate ignores messages without a sender.
 */
using UnityEngine;

namespace Assets.Scripts.Quests
{
    public class ShowQuest : Quest
    {
        protected override void PreparePriorityQuest()
        {
            Npc.SetNpcQuest(this);

            QuestController.Instance.AddTerminators(this);

            StartRecordDetails();
            Npc.SayQuest(() =>
            {
                Npc.StartCoroutine(Npc.DelayedComplete(null, Data.conditions[0].quantity, this));
            });
        }

        protected override void CompletePriorityQuest(object result)
        {
            // The empty message has no sender, so this call returns false and the base call
            // completes the quest.
            AttemptToTerminate(new Message());
            base.CompletePriorityQuest(result);
        }

        public override bool AttemptToTerminate(Message message)
        {
            if (message.Sender == null)
            {
                return false;
            }
                

            QuestGUI.Instance.SetCurrentQuestLabel(null);
            QuestController.Instance.StopWaitingTerminators(this);
            OnComplete.Invoke(null, this);
            return true;
        }
    }
}
