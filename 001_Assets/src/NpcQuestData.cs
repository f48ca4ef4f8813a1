/// <summary>
/// Pairs an NPC id with its own copy of a quest made by the QuestData copy constructor, so adding
/// or removing list entries on the copy leaves the NPC's quest unchanged.
/// </summary>
public class NpcQuestData {
    public string NPC;
    public QuestData QuestData;

    public NpcQuestData(string npc, QuestData questData) {
        NPC = npc;
        this.QuestData = new QuestData(questData);
    }
}
