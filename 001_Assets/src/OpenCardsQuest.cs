/*
 * Tracks card-opening progress toward either one specific card ("Card" condition) or a number of
 * cards in a theme or overall ("UnLock" condition). The starting card count is snapshotted into
 * the save when the quest is first prepared, so progress counts only cards opened afterward.
 * Preparation runs CardQuestComplete with an empty listen to detect quests already satisfied. The
 * completion overrides re-run that check and call the base completion only on success.
 */
using UnityEngine;

public class OpenCardsQuest : Quest
{
    private const string CARD_COLLECT_ICON = "CardCollectIcon";
    
    /// <summary>
    /// Both indices use -1 for "no such condition"; they are filled by SetConditionsIndexes.
    /// </summary>
    protected int cardIdConditionIndex = -1;
    protected int unLockConditionIndex = -1;
    /// <summary>
    /// Card count at quest start, as read from or written to the save for this quest's id.
    /// </summary>
    protected int startCardsQuantityInSave;

    public override int MainCollectCondition()
    {
        // Indexes are computed lazily only when neither is set. A specific card condition takes
        // priority over an unlock condition.
        if (cardIdConditionIndex < 0 && unLockConditionIndex < 0)
            SetConditionsIndexes();
        return cardIdConditionIndex <= -1 ? unLockConditionIndex : cardIdConditionIndex;
    }

    public string CardsThemeCondition => unLockConditionIndex <= -1 ? "" : Data.conditions[unLockConditionIndex].item;
    public string CardsIdCondition => cardIdConditionIndex <= -1 ? "" : Data.conditions[cardIdConditionIndex].item;

    protected override void PreparePriorityQuest()
    {
        AddOccasion(QuestOccasion.Prepare);
        SetConditionsIndexes();
        if (MainCollectCondition() < 0)
        {
            Debug.LogError("Not initialization card quest. Bad condition data. Quest: " + Data._id);
            return;
        }

        // An empty, not-fully-listened fact lets an unlock quest that already meets its quantity
        // complete immediately.
        if (!CardQuestComplete(new FactGUI.FactListenData(false, "")))
            base.PreparePriorityQuest();
        else
            Npc.React(0, delegate { base.CompletePriorityQuest(null); });
        
        SetCollectGUI();
    }

    protected override void PrepareQuest()
    {
        AddOccasion(QuestOccasion.Prepare);
        SetConditionsIndexes();
        if (MainCollectCondition() < 0)
        {
            Debug.LogError("Not initialization card quest. Bad condition data. Quest: " + Data._id);
            return;
        }

        if (!CardQuestComplete(new FactGUI.FactListenData(false, "")))
            base.PrepareQuest();
        else
            Npc.React(0, delegate { base.CompleteQuest(null); });
        
        AddOrUpdateCollectData();
    }

    protected void SetCardIdForComplete()
    {
        cardIdConditionIndex = Data.conditions.FindIndex(cond => cond.type == "Card");
    }

    protected virtual void SetStartQuantityCards()
    {
        unLockConditionIndex = Data.conditions.FindIndex(cond => cond.type == "UnLock");
        
        if (CheckQuantityFromSave)
            return;
        
        // With a theme item, the starting point is that theme's saved progress; otherwise it is
        // the total number of cards in the save.
        startCardsQuantityInSave = unLockConditionIndex > -1 &&
                                   !string.IsNullOrEmpty(Data.conditions[unLockConditionIndex].item)
            ? SaveController.Instance.GetGameDataFromSave.GetThemeProgress(Data.conditions[unLockConditionIndex].item)
            : SaveController.Instance.GameDataContainer.Cards.Count;
        
        SetQuantityInSave();
    }

    protected void SetConditionsIndexes()
    {
        SetCardIdForComplete();
        SetStartQuantityCards();
    }

    /// <summary>
    /// This getter has a side effect: it loads startCardsQuantityInSave from the per-quest save,
    /// then from the daily-quest save. It returns true when either holds a non-negative count.
    /// </summary>
    protected bool CheckQuantityFromSave
    {
        get
        {
            int cardsQuantity = SaveController.Instance.GetGameDataFromSave.GetQuantityItemForQuest(Id);

            if (cardsQuantity > -1)
            {
                startCardsQuantityInSave = cardsQuantity;
                return true;
            }

            cardsQuantity = SaveController.Instance.GetGameDataFromSave.GetQuantityItemForDailyQuest(Id);

            if (cardsQuantity > -1)
            {
                startCardsQuantityInSave = cardsQuantity;
                return true;
            }
            
            return false;
        }
    }

    protected void SetQuantityInSave()
    {
        // The count is written under both quest kinds and persisted at once, so a restart resumes
        // from the same baseline.
        SaveController.Instance.GetGameDataFromSave.SetQuantityItemForQuest(Id, startCardsQuantityInSave);
        SaveController.Instance.GetGameDataFromSave.SetQuantityItemForDailyQuest(Id, startCardsQuantityInSave);
        SettingsController.Instance.SaveObject();
    }

    protected virtual bool CardQuestComplete(FactGUI.FactListenData factListenData)
    {
        SetRemainingQuantity();
        AddOccasion(QuestOccasion.ConditionProgress + ": " + RemainCollectQuantity);
        // A card condition completes only on that exact fact id, whatever the remaining count.
        if (cardIdConditionIndex > -1)
        {
            if (Data.conditions[cardIdConditionIndex].item == factListenData.factId)
                return true;
            return false;
        }

        // Example: quantity 5 with 5 cards opened since the start leaves 0, so the quest
        // completes. With 3 opened, it returns false and the NPC reacts with 2, but only when a
        // real fact id was supplied.
        if (RemainCollectQuantity <= 0)
            return true;
        if (!string.IsNullOrEmpty(factListenData.factId))
            Npc.React(RemainCollectQuantity);
        return false;
    }

    protected override void CompletePriorityQuest(object result)
    {
        // A result that is not FactListenData is replaced by the default value. The GUI is
        // refreshed either way, so progress stays visible after a failed check.
        if (CardQuestComplete(result is FactGUI.FactListenData listenData ? listenData : default))
        {
            SetCollectGUI();
            Npc.React(0, delegate { base.CompletePriorityQuest(result); });
        }
        else
            SetCollectGUI();
    }

    protected override void CompleteQuest(object result)
    {
        if(CardQuestComplete(result is FactGUI.FactListenData listenData ? listenData : default))
            base.CompleteQuest(result);
    }

    protected override CollectData QuestCollectData()
    {
        return new CollectData(GetCollectItemPath(), RemainCollectQuantity,
            Data.conditions[MainCollectCondition()].quantity,  Id, CollectGuiType.FactsItems, true);
    }

    public override string GetCollectItemPath()
    {
        MainCollectCondition();
        
        if (cardIdConditionIndex > -1)
            return "facts/" + FactsController.Instance.GetFactById(Data.conditions[cardIdConditionIndex].item).image;
        
        if(string.IsNullOrEmpty(Data.conditions[unLockConditionIndex].item))
            return "items/" + CARD_COLLECT_ICON + ".png";
        return "decks/" + Data.conditions[unLockConditionIndex].item + ".png";
    }

    protected override void SetRemainingQuantity()
    {
        int mainCondition = MainCollectCondition();

        // Opened cards come from theme progress when the main condition names an item, else from
        // the total card count.
        int openedCardsQuantity = !string.IsNullOrEmpty(Data.conditions[mainCondition].item)
            ? SaveController.Instance.GetGameDataFromSave.GetThemeProgress(Data.conditions[mainCondition].item)
            : SaveController.Instance.GameDataContainer.Cards.Count;

        // Example: quantity 5, baseline 10, and 13 now opened gives 5 - (13 - 10) = 2 remaining.
        RemainCollectQuantity = Data.conditions[mainCondition].quantity -
                                (openedCardsQuantity - startCardsQuantityInSave);
    }
}
