
/*
 * Start skips the label. Prepare has the NPC invoke StartQuestSilent by name after WaitOnStart;
 * completion only calls OnComplete, and failure does nothing.
 */
namespace Assets.Scripts.Quests
{
    public class StateQuest : Quest
    {
        public override void Start()
        {
        }

        protected override void PreparePriorityQuest()
        {
            Npc.SetNpcQuest(this);
            StartRecordDetails();
            Npc.Invoke("StartQuestSilent", WaitOnStart);
        }

        protected override void CompletePriorityQuest(object result)
        {
            OnComplete.Invoke(null, this);
        }

        protected override void FailPriorityQuest()
        {
        }
    }
}
