/*
 * Starts a quest at once and, on completion, either hands the task's OnStop to OnComplete or calls
 * OnStop directly.
 */
using Assets.Scripts.Naurasha;
using UnityEngine;

namespace Assets.Scripts.Quests
{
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

            var task = result as Task;

            if (task == null)
            {
                Debug.LogError("Task null in complete quest!");
                return;
            }

            // OnStop is passed to OnComplete only for a successful task with lab rewards on. In
            // every other case it runs at once.
            if (task.isSuccessfull && VersionController.Instance.RewardInLabs)
            {
                OnComplete.Invoke(task.OnStop, this);
            }
            else
            {
                task.OnStop();
            }
            
        }
    }
}
