/*
 * Holds a quest together with a DateTime; the constructor sets both public fields.
 */
using System;
using Assets.Scripts.Quests;

public class DailyQuestContainer
{
    public Quest dailyQuest;
    public DateTime availableTimeQuest;

    public DailyQuestContainer(Quest dailyQuest, DateTime availableTimeQuest)
    {
        this.dailyQuest = dailyQuest;
        this.availableTimeQuest = availableTimeQuest;
    }
}
