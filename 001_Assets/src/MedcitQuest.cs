/*
 * Counts medkit pickups toward the quest's "Medcit" condition, updating the collect GUI on each
 * pickup and completing after an NPC reaction once none remain.
 */
using TMPro;
using UnityEngine;

public class MedcitQuest : Quest
{
    private const string MEDCIT = "Medcit";
    
    public override int MainCollectCondition()
    {
        // The index is found once and cached. If no "Medcit" condition exists, FindIndex keeps
        // returning -1, so the search repeats on every call.
        if(mainCollectCondition < 0)
            mainCollectCondition = Data.conditions.FindIndex(cond => cond.type == MEDCIT);
        return mainCollectCondition;
    }
    
    protected override void PreparePriorityQuest()
    {
        base.PreparePriorityQuest();
        SetRemainingQuantity();
        SetCollectGUI();
    }

    public void GetMedcit()
    {
        // Example: 2 remaining, then two calls reach 0 and trigger completion.
        RemainCollectQuantity--;
        SetCollectGUI();
        if (RemainCollectQuantity <= 0)
            Npc.React(0, () => CompletePriorityQuest());
    }
}
