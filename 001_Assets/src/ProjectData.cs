/*
 * Project definition with its ordered steps and the first stage from which it can be offered;
 * GetProgress turns the items held for the current step into a progress fraction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ProjectData : SerializableData
{
    public List<ProjectStep> steps;
    public int fromStage;

    /// <summary>
    /// Returns 0 before a step starts and 1 when the step needs nothing; otherwise 0.2 plus 0.75
    /// times the held share of the required items, each capped at its required count, which gives
    /// 0.2 to 0.95. Needing 4 A and 2 B while holding 5 A and 1 B gives 4+1 of 6, so 0.2 + 5*0.75/6
    /// = 0.825.
    /// </summary>
    public float GetProgress(GameData gameData)
    {
        if (gameData.project.stepIndex == -1)
            return 0;
        
        var currentStepItems = steps[gameData.project.stepIndex].items;
        var things = gameData.GetThings();

        var completedThingsCount = 0;
        var maxThingsCount = 0;
        
        foreach (var item in currentStepItems)
        {
            maxThingsCount += item.version;

            if (things.Exists(thing => thing.itemId == item._id))
            {
                if (item.version - things.Find(thing => thing.itemId == item._id).quantity <= 0)
                {
                    completedThingsCount += item.version;
                }
                else
                {
                    completedThingsCount += things.Find(thing => thing.itemId == item._id).quantity;
                }
            }
        }

        if (maxThingsCount == 0)
            return 1f;
        
        return 0.2f + completedThingsCount * 0.75f / maxThingsCount;
    }
}
