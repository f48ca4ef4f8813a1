/*
 * Quest that counts taken items from terminator messages, registering itself as a terminator on
 * priority start and disabling the level objects listed in the balloon's collect data. Each
 * message from the condition's item decrements the remainder, and every sender, matching or not,
 * stops waiting and is taken. At zero, Terminate runs before OnComplete; failing runs the same
 * Terminate before failing the running quest.
 */
using System.Linq;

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
        
        if (AirBaloonController.instance.CollectQuestData == null)
        {
            return;
        }
        
        // Each entry's version field is used as the index of the level object to disable.
        foreach (var MongoDbData in AirBaloonController.instance.CollectQuestData)
        {
            LevelController.Instance.DisableObjByIndex(MongoDbData.version);
        }
    }

    public override void OnTerminate(Quest.Message message)
    {
        if (message.Sender.Id == Data.conditions[MainCollectCondition()].item)
        {
            RemainCollectQuantity--;
        }

        message.Sender.StopWaiting(this);

        message.Sender.Take();
        SetCollectGUI();

        if (RemainCollectQuantity == 0)
        {
            Terminate();
            OnComplete(null, this, Npc);
        }
    }

    private void Terminate() {
        QuestGUI.Instance.SetCurrentQuestLabel(null);
        QuestController.Instance.StopWaitingTerminators(this);
        // Removes the saved things for the collect condition's item, whether the quest completes
        // or fails.
        SaveController.Instance.GetGameDataFromSave.RemoveThings(Data.conditions[MainCollectCondition()].item);
    }

    protected override void FailPriorityQuest()
    {
        Terminate();
        QuestController.Instance.FailRunningQuest();
    }
}
