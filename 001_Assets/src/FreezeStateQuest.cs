/// <summary>
/// On priority start, unfreezes NPCs through the controller, then freezes this NPC on the first
/// condition's item, passing whether the second condition is OUTSIDE_START, and then overwrites
/// that type.
/// </summary>
public class FreezeStateQuest : StateQuest
{
    private const string OutSideStartFalse = "noOutside";

    protected override void PreparePriorityQuest()
    {
        base.PreparePriorityQuest();
        QuestController.Instance.UnFreezeNpcs();
        Npc.Freeze(Data.conditions[0].item, Data.conditions.Count > 1 && Data.conditions[1].type == OUTSIDE_START);
        if (Data.conditions.Count > 1)
        {
            Data.conditions[1].type = OutSideStartFalse;
        }

    }
}
