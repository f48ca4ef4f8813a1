/*
 * NPC definition whose quest list is indexed by id after Unity deserialization, with each quest
 * that has an EventSideQuest condition also kept as an NpcQuestData copy. SetupActiveQuests then
 * matches the player's quest progress against that index to build ActiveQuests with their priority
 * flags.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class NPCData : ItemData, ISerializationCallbackReceiver
{
    public List<QuestData> quests;

    public Dictionary<string,QuestData> Quests {get; private set;}

    public Dictionary<string, NpcQuestData> EventSideQuests {get; private set;}
    
    public readonly List<QuestDataWithPriority> ActiveQuests = new List<QuestDataWithPriority>();

    /// <summary>
    /// Quests must already be built by OnAfterDeserialize. Progress entries for quests this NPC
    /// does not own are skipped, and a repeated id is added once, keeping the priority of its first
    /// entry.
    /// </summary>
    public void SetupActiveQuests(List<QuestProgressData> questProgresDatas)
    {
        ActiveQuests.Clear();

        foreach (var questProgressData in questProgresDatas.Where(data => Quests.ContainsKey(data._id) && ActiveQuests.All(quest => quest.QuestData._id != data._id)))
        {
            ActiveQuests.Add(new QuestDataWithPriority(Quests[questProgressData._id], questProgressData.priorityQuest));
        }
    }

    public void OnBeforeSerialize() { }

    public void OnAfterDeserialize()
    {
        Quests = new Dictionary<string, QuestData>();
        EventSideQuests = new Dictionary<string, NpcQuestData>();

        // The where filter is evaluated lazily as the loop runs, so it sees quests added in
        // earlier iterations; only the first quest with a given _id enters either dictionary.
        foreach (var quest in from t in quests
                              where !Quests.ContainsKey(t._id)
                              select t)
        {
            if (quest.conditions.Any(cond => cond.type == "EventSideQuest")) {
                EventSideQuests.Add(quest._id, new NpcQuestData(_id, quest));
            }
            
            Quests.Add(quest._id, quest);
        }
    }
}

public class QuestDataWithPriority
{
    public QuestData QuestData;
    public bool highPriority;

    public QuestDataWithPriority(QuestData questData, bool highPriority)
    {
        this.QuestData = questData;
        this.highPriority = highPriority;
    }
}
