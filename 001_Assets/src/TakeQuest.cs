/// <summary>
/// Caches the index of the first "Take" condition as the main collect condition; when there is
/// none, FindIndex gives -1 and the search repeats on each call. Preparation runs the touch setup,
/// then sets the remaining quantity and the collect GUI. On terminate it takes the sender item,
/// runs the touch termination and resets the collect GUIs. Indicators refresh whenever an
/// "indicator" condition exists.
/// </summary>
public class TakeQuest : TouchQuest {
    
    private const string TAKE = "Take";

    public override int MainCollectCondition() {
        if (mainCollectCondition < 0) mainCollectCondition = Data.conditions.FindIndex(cond => cond.type == TAKE);
        return mainCollectCondition;
    }

    protected override void PreparePriorityQuest() {
        base.PreparePriorityQuest();
        SetRemainingQuantity();
        SetCollectGUI();
        if (Data.conditions.Find(condition => condition.type == "indicator") != null) QuestController.Instance.UpdateIndicators(Data._id);
    }
    
    public override void OnTerminate(Message message) {
        message.Sender.Take();
        base.OnTerminate(message);
        CollectGUIController.Instance.ResetCollectGUIS();
        if (Data.conditions.Find(condition => condition.type == "indicator") != null) QuestController.Instance.UpdateIndicators(Data._id);
    }
}
