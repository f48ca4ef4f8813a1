/*
 * Completes when enough matching items report in. It registers as a terminator and decrements the
 * remaining count for each message from the "Collect" item. It saves the collected amount and
 * stops waiting on completion or failure.
 */
namespace Assets.Scripts.Quests
{
    public class CollectQuest : TakeQuest
    {
        private const string COLLECT = "Collect";
        public override int MainCollectCondition()
        {
            if (mainCollectCondition < 0)
            {
                mainCollectCondition = Data.conditions.FindIndex(cond => cond.type == COLLECT);
            }
            return mainCollectCondition;
        }


        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();
            QuestController.Instance.AddTerminators(this);
            SetRemainingQuantity();
        }

        public override bool AttemptToTerminate(Message message)
        {
            // Messages from other senders return false and leave the item untouched.
            if (message.Sender.Id == Data.conditions[MainCollectCondition()].item)
            {
                RemainCollectQuantity--;
            }
            else
            {
                return false;
            }

            // A matched item stops waiting on this quest and is taken before the GUI shows the new
            // count.
            message.Sender.StopWaiting(this);
            message.Sender.Take();

            SetCollectGUI();

            if (RemainCollectQuantity == 0)
            {
                Terminate();
                OnComplete.Invoke(null, this);
            }
            return true;
        }

        private void Terminate()
        {
            // Reads the cached field, so MainCollectCondition must have run. With quantity 5 and 2
            // remaining, 3 items are saved.
            int collectedQuantity = Data.conditions[mainCollectCondition].quantity - RemainCollectQuantity;
            if (collectedQuantity>0)
            {
                SaveController.Instance.CollectItemOnLevel(Data.conditions[mainCollectCondition].item,collectedQuantity);
            }

            QuestGUI.Instance.SetCurrentQuestLabel(null);
            QuestController.Instance.StopWaitingTerminators(this);
            // Uses the collect condition index.
            SaveController.Instance.GetGameDataFromSave.RemoveThings(Data.conditions[mainCollectCondition].item);            
        }

        protected override void FailPriorityQuest()
        {
            // Failing still saves whatever was collected before stopping.
            Terminate();
        }
    }
}
