/*
 * Freezes the NPC on the first condition's item, using that condition's quantity converted to
 * float (e.g. 3 becomes 3f), and completes when the freeze ends.
 */
namespace Assets.Scripts.Quests
{
    public class ShowAnimationQuest : Quest
    {
        protected override void PreparePriorityQuest()
        {
            Npc.SetNpcQuest(this);
            StartRecordDetails();
            Npc.Freeze(Data.conditions[0].item, Data.conditions[0].quantity * 1f, ()=>
            {
                CompletePriorityQuest(null);
            });
        }
    }
}
