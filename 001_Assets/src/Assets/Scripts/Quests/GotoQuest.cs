namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Talking quest that registers as a terminator and completes on a message unless that message
    /// names a different target.
    /// </summary>
    public class GotoQuest : TalkingQuest
    {
        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();
            QuestController.Instance.AddTerminators(this);
        }

        public override bool AttemptToTerminate(Message message)
        {
            // Only string data naming another target is rejected; null or non-string data still
            // completes the quest.
            if (message.Data is string name && name != Data.terminator)
            {
                return false;
            }

            QuestGUI.Instance.SetCurrentQuestLabel();
            QuestController.Instance.StopWaitingTerminators(this);
            OnComplete(null, this);
            return true;
        }
    }
}
