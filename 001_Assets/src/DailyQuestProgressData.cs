/*
 * Records a daily quest taken from an NPC on top of the base quest progress, keeping its own quest
 * data, a cooldown and the time the quest was received as a string.
 */
using  System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

[Serializable]
public class DailyQuestProgressData : QuestProgressData
{
    public string npcId;
    public QuestData questData;
    public int coolDown;
    public string receivedQuestTime;

    /// <summary>
    /// Used when a quest is newly received, so the receipt time is stamped here rather than passed
    /// in.
    /// </summary>
    public DailyQuestProgressData(string npcId, QuestData questData, int coolDown) : base(questData._id)
    {
        this.npcId = npcId;
        this.coolDown = coolDown;
        // Builds a new QuestData from the argument instead of holding the caller's reference.
        this.questData = new QuestData(questData);
        // Formatted with the invariant culture as month/day/year with a 12-hour clock and AM/PM,
        // so the text does not depend on the device locale.
        receivedQuestTime = TimeChecker.LastTimeFromServer.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Chosen by Json.NET when restoring saved progress; it keeps the stored receipt time and hands
    /// quantity, priority flag and progress items to the base.
    /// </summary>
    [JsonConstructor]
    public DailyQuestProgressData(string npcId, QuestData questData, int coolDown,string receivedQuestTime,
        int itemQuantity, bool priorityQuest = false, List<ThingData> progressData = null) :
        base(questData._id,  itemQuantity, priorityQuest, progressData)
    {
        this.npcId = npcId;
        this.coolDown = coolDown;
        this.questData = new QuestData(questData);
        this.receivedQuestTime = receivedQuestTime;
    }
}
