/// <summary>
/// Talking quest completed by finding one card, whose id comes from the first Card condition; its
/// reward is one of that card. Both preparations register it as a terminator and set the remainder
/// to one; the priority one also shows the collect GUI and the fact, and the regular one stores
/// collect data. A message calls Complete only when its data is a string equal to the card id,
/// after stopping the sender's wait. Both completion paths hide the confirm window and decrement
/// the remainder before base completion. The collect icon path is facts/ plus the card's image.
/// </summary>
public class FindCardQuest : TalkingQuest
{
    private string cardIdForComplete;

    public override QuestData.Reward RewardFromCondition => new QuestData.Reward
    {
        item = "Card:" + cardIdForComplete, quantity = 1, score = 0
    };

    protected override void PreparePriorityQuest()
    {
        base.PreparePriorityQuest();

        QuestController.Instance.AddTerminators(this);

        GetCardIdByCondition();

        SetRemainingQuantity();

        SetCollectGUI();
        
        Rewards.Instance.FindFactShow(FactsController.Instance.GetFactById(cardIdForComplete), LanguageControl.languagecontrol.GetbyIndex(Data.name));
    }

    protected override void PrepareQuest()
    {
        base.PrepareQuest();

        QuestController.Instance.AddTerminators(this);

        GetCardIdByCondition();

        SetRemainingQuantity();

        AddOrUpdateCollectData();
    }

    public override void OnTerminate(Message message)
    {
        string messageSender = message.Data as string;

        if (messageSender == null)
        {
            return;
        }

        if (messageSender != cardIdForComplete)
        {
            return;
        }

        message.Sender.StopWaiting(this);

        Complete(null);
    }
    
    protected override void CompletePriorityQuest(object result)
    {
        ContentController.Instance.HideConfirmWindow();

        RemainCollectQuantity--;
        
        SetCollectGUI();

        QuestGUI.Instance.SetCurrentQuestLabel(null);
        
        base.CompletePriorityQuest(result);
    }

    /// <summary>
    /// Unlike the priority path, the collect GUI and quest label are not touched here; it
    /// uses the base quest completion.
    /// </summary>
    protected override void CompleteQuest(object result)
    {
        ContentController.Instance.HideConfirmWindow();

        RemainCollectQuantity--;
        

        base.CompleteQuest(result);
    }

    private void GetCardIdByCondition()
    {
        cardIdForComplete =  Data.conditions.Find(cond => cond.type == "Card").item;
    }

    protected override void SetRemainingQuantity()
    {
        RemainCollectQuantity = 1;
    }

    protected override CollectData QuestCollectData()
    {
        return new CollectData(GetCollectItemPath(), RemainCollectQuantity, 1, Id, CollectGuiType.FactsItems, false);
    }

    public override string GetCollectItemPath()
    {
        return "facts/" + FactsController.Instance.GetFactById(cardIdForComplete).image;
    }
    public override int MainCollectCondition()
    {
        return 0;
    }
}
