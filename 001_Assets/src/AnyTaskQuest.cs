/*
 * Quest bound directly to its NPC on priority start. On completion the finished task is stopped,
 * passed through the completion reward flow only when the task succeeded and RewardInLabs is set.
 */
using UnityEngine;

public class AnyTaskQuest : Quest
{
    protected override void PreparePriorityQuest()
    {
        StartRecordDetails();
        Npc.SetNpcQuest(this);
        Start();
    }

    protected override void CompletePriorityQuest(object result)
    {
        Task task = result as Task;

        if (task == null)
        {
            Debug.LogError("Task null in complete quest!");
            return;
        }
        
        if (task.isSuccessfull && VersionController.Instance.RewardInLabs)
        {
            OnComplete(task.OnStop, this, Npc);
        }
        else
        {
            task.OnStop();
        }
    }
}
