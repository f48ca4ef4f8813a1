/*
 * State quest that unfreezes every NPC on priority prepare, then freezes its own NPC using the
 * first condition's item.
 */
namespace Assets.Scripts.Quests
{
    public class FreezeStateQuest : StateQuest
    {
        private const string OutSideStartFalse = "noOutside";

        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();
            QuestController.Instance.UnFreezeNpcs();
            // The outside-start flag applies only once: rewriting the second condition's type
            // means any later prepare freezes without it.
            Npc.Freeze(Data.conditions[0].item, Data.conditions.Count > 1 && Data.conditions[1].type == OUTSIDE_START);
            if (Data.conditions.Count > 1)
            {
                Data.conditions[1].type = OutSideStartFalse;
            }
        }
    }
}
