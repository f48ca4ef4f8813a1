

/*
 * Completes once the NPC finishes its quest speech. The speech is recorded as an occasion, which
 * starts the record on demand.
 */
namespace Assets.Scripts.Quests
{
    public class SayQuest : Quest
    {
        protected override void PreparePriorityQuest()
        {
            Npc.SetNpcQuest(this);
            AddOccasion("Say: " + Data.speeches.quest);
            ExecuteMoveNPCCondition();

            Npc.SayQuest(() =>
            {
                CompletePriorityQuest(null);
            });
        }
    }
}
