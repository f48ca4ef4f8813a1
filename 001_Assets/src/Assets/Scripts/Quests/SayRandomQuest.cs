
/*
 * Completes after the NPC's idle speech; preparing again while it is already the NPC's quest
 * returns early.
 */
namespace Assets.Scripts.Quests
{
    public class SayRandomQuest : Quest
    {
        protected override void PreparePriorityQuest()
        {
            if (Npc.Quest == this)
                return;
            StartRecordDetails();
            Npc.SetNpcQuest(this);
            Npc.SayIdle(() =>
            {
                CompletePriorityQuest(null);
            });
        }
    }
}
