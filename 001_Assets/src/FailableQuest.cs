/// <summary>
/// Reports failure through OnFailQuest; the priority failure also clears the current quest label.
/// </summary>
public class FailableQuest : Quest
{
    protected override void FailPriorityQuest()
    {
        QuestGUI.Instance.SetCurrentQuestLabel(null);
        OnFailQuest(null, this, Npc);
    }

    protected override void FailQuest()
    {
        OnFailQuest(null, this, Npc);
    }
}
