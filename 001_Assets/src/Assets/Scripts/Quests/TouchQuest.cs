/*
 * Quest that registers itself as a terminator on either kind of preparation. It completes on the
 * first message it is offered, after both the sender and the quest controller stop waiting on it.
 */
namespace Assets.Scripts.Quests
{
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

        public override bool AttemptToTerminate(Message message)
        {
            message.Sender.StopWaiting(this);
            QuestController.Instance.StopWaitingTerminators(this);
            Complete();

            return true;
        }
    }
}
