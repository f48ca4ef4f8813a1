using System.Linq;


namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Talking quest that completes when the item whose id equals Data.terminator is shown. Prepare
    /// completes at once if that item is already visible, otherwise the quest registers as a
    /// terminator; a message completes it only when sent by that item.
    /// </summary>
    public class OpenWindowQuest : TalkingQuest
    {
        protected override void PreparePriorityQuest()
        {
            if (CheckShowedWindow()) return;

            base.PreparePriorityQuest();
            QuestController.Instance.AddTerminators(this);
        }

        protected override void PrepareQuest()
        {
            if (CheckShowedWindow()) return;

            base.PrepareQuest();

            QuestController.Instance.AddTerminators(this);
        }

        private bool CheckShowedWindow()
        {
            // The item must be active both on its own and within its hierarchy, meaning its
            // parents are active too.
            if (QuestController.Instance.Items.Any(item => item.Id == Data.terminator && item.Model.activeSelf && item.Model.activeInHierarchy))
            {
                Complete();
                return true;
            }
            return false;
        }

        public override bool AttemptToTerminate(Message message)
        {
            // A null sender or a sender with any other id leaves the quest running.
            if (message.Sender == null || message.Sender.Id != Data.terminator) return false;
            
            Complete();
            return true;
        }
    }
}
