/*
 * Counts facts that are listened to in full, rather than cards opened. Progress starts at zero
 * unless a count is already saved for this quest. Each new qualifying full listen increments that
 * count and saves it, and the base check then decides completion. The remaining amount is the
 * condition quantity minus that count.
 */
using System.Collections.Generic;

public class ListenCardsQuest : OpenCardsQuest
{
    public readonly List<string> ListenedCards = new List<string>();

    protected override void SetStartQuantityCards()
    {
        // Only the unlock index is set here. The card index comes from SetCardIdForComplete, which
        // SetConditionsIndexes calls first.
        unLockConditionIndex = Data.conditions.FindIndex(cond => cond.type == "UnLock");

        if (CheckQuantityFromSave)
            return;
        
        // A fresh quest starts from zero listens, unlike the base class, which snapshots current
        // card progress.
        startCardsQuantityInSave = 0;
        SetQuantityInSave();
    }
    
    protected override void SetRemainingQuantity()
    {
        // Example: quantity 3 with 2 saved listens gives 1 remaining.
        RemainCollectQuantity = Data.conditions[MainCollectCondition()].quantity - startCardsQuantityInSave;
    }

    protected override CollectData QuestCollectData()
    {
        return new CollectData(GetCollectItemPath(), RemainCollectQuantity, Data.conditions[MainCollectCondition()].quantity,  Id, CollectGuiType.FactsItems, cardIdConditionIndex < 0);
    }

    protected override bool CardQuestComplete(FactGUI.FactListenData factListenData)
    {
        if (factListenData.fullListen)
        {
            int mainCondition = MainCollectCondition();
            
            // A fact already counted never counts twice, so relistening does not advance progress.
            if (ListenedCards.Contains(factListenData.factId))
                return false;

            // Without a card condition, the main condition's item acts as a tag filter and an
            // empty item accepts any fact. With a card condition, only that exact fact id counts.
            if (cardIdConditionIndex < 0)
            {
                if (!string.IsNullOrEmpty(Data.conditions[mainCondition].item) &&
                    !CardsViewBase.Instance.TagsFactById(factListenData.factId).Contains(Data.conditions[mainCondition].item))
                    return false;
            }
            else if (Data.conditions[mainCondition].item != factListenData.factId)
                return false;

            if (!string.IsNullOrEmpty(factListenData.factId))
                ListenedCards.Add(factListenData.factId);
            
            // The count is raised and saved before the base check, so the base class's call to
            // SetRemainingQuantity sees the new value.
            startCardsQuantityInSave++;
            SetQuantityInSave();
            return base.CardQuestComplete(factListenData);
        }

        SetRemainingQuantity();
        return false;
    }

    protected override void AddOrUpdateCollectData()
    {
        base.AddOrUpdateCollectData();
        
        if(FactGUI.Instance.FactShowed)
            FactGUI.Instance.ShowProgressBar();
    }

    protected override void SetCollectGUI()
    {
        base.SetCollectGUI();
        
        if(FactGUI.Instance.FactShowed)
            FactGUI.Instance.ShowProgressBar();
    }
}
