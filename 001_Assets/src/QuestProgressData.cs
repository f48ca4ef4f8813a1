/*
 * Player's progress on one quest: _id names the quest, version holds an item quantity (-1 from the
 * id-only constructor), progressData holds per-item ThingData, and priorityQuest marks it as high
 * priority. Equality compares _id only.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class QuestProgressData : MongoDbData
{
    public List<ThingData> progressData;
    public bool priorityQuest;

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        // Returns false for null or any other type; _id must be non-null.
        return obj is QuestProgressData other && _id.Equals(other._id);
    }

    public QuestProgressData(string id)
    {
        _id = id;
        version = -1;
        dlc = "";
        progressData = new List<ThingData>();
        priorityQuest = false;
    }

    /// <summary>
    /// Newtonsoft fills these parameters by name, and a missing progressData becomes an empty list.
    /// </summary>
    [JsonConstructor]
    public QuestProgressData(string id, int itemQuantity, bool priorityQuest = false, List<ThingData> progressData = null)
    {
        _id = id;
        version = itemQuantity;
        this.progressData = progressData ?? new List<ThingData>();
        this.priorityQuest = priorityQuest;
        dlc = "";
    }

    public void SetQuestPriority(bool priority)
    {
        priorityQuest = priority;
    }

    /// <summary>
    /// Replaces the entry with the same itemId or appends one, so entries added only through here
    /// stay one per itemId.
    /// </summary>
    public void AddOrUpdateProgressData(ThingData data)
    {
        var indexData = progressData.FindIndex(progress => progress.itemId == data.itemId);

        if (indexData < 0) {
          progressData.Add(data);

          return;
        }

        progressData[indexData] = data;
    }

    /// <summary>
    /// Removes the first entry that List.Remove finds equal to data.
    /// </summary>
    public void RemoveProgressData(ThingData data)
    {
        progressData.Remove(data);
    }
}
