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

            // The result must be a Task; any other object is logged and ignored.
            var res = result as Task;

            if (res == null)
            {
                Debug.LogError("Task null in complete quest!");
                return;
            }

            // The quest completes only when the task succeeded and lab rewards are on. Otherwise
            // the task is just stopped.
            if (res.isSuccessfull && VersionController.Instance.RewardInLabs)
            {
                OnComplete.Invoke(res.OnStop, this);
            }
            else
            {
                res.OnStop();
            }
            
        }
    }
}
