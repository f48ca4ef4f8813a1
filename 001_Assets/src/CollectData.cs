/*
 * Record of one quest's collectable item that CollectGUIController stores and passes to CollectGUI
 * instances. Every field except collectGuiType is read-only. Equality and hashing use only the
 * quest id, so a newer record for the same quest replaces the older one in the controller's list.
 */
using UnityEngine;

public class CollectData
{
    public readonly string itemImagePath;
    public readonly int remainQuantity;
    public readonly int quantity;
    public readonly string quest;
    public readonly bool showQuantity;
    public CollectGuiType collectGuiType;

    /// <summary>
    /// Finds the quest among running quests. A quest that is not running yields index -1 and no
    /// priority.
    /// </summary>
    public PriorityAndQuestIndex GetPriorityData()
    {
        var index = QuestController.Instance.GetQuestIndexInRunning(quest);

        if (index <= -1)
        {
            return new PriorityAndQuestIndex(-1, false);
        }

        return new PriorityAndQuestIndex(index, QuestController.Instance.RunningQuests[index].HighPriority);
    }

    public CollectData(string itemImagePath, int remainQuantity, int quantity, string questId,
        CollectGuiType collectGuiType, bool showQuantity)
    {
        this.itemImagePath = itemImagePath;
        this.remainQuantity = remainQuantity;
        this.quantity = quantity;
        this.collectGuiType = collectGuiType;
        this.showQuantity = showQuantity;
        quest = questId;
    }

    /// <summary>
    /// Shortcut that targets the AnyItems GUI type and shows the quantity.
    /// </summary>
    public static CollectData CreateCollectData(string itemImagePath, int remainQuantity, int quantity,
        string questId)
    {
        return new CollectData(itemImagePath, remainQuantity, quantity, questId, CollectGuiType.AnyItems, true);
    }
    
    public struct PriorityAndQuestIndex
    {
        public int questIndex;
        public bool questPriority;


        public PriorityAndQuestIndex(int questIndex, bool questPriority)
        {
            this.questIndex = questIndex;
            this.questPriority = questPriority;
        }
    }

    /// <summary>
    /// Two records are equal whenever their quest ids match, whatever their item, counts or GUI
    /// type.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null) return false;

        var other = obj as CollectData;

        return other != null && quest == other.quest;
    }

    public override int GetHashCode()
    {
        return quest.GetHashCode();
    }
}
