namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Card quest variant that counts a card only when its fact was listened to in full; a partial
    /// listen just recomputes the remaining count and never completes. Whenever collect data or the
    /// collect GUI is refreshed while a fact is on screen, the fact's progress bar is shown as
    /// well.
    /// </summary>
    public class ListenCardsQuest : OpenCardsQuest
    {
        protected override CollectData QuestCollectData()
        {
            // The last flag is true only when the quest has no "Card" condition, meaning it counts
            // by deck rather than by a single card.
            return new CollectData(GetCollectItemPath(),  RemainCollectQuantity, Data.conditions[MainCollectCondition()].quantity, Id, CollectGuiType.FactsItems, cardIdConditionIndex < 0);
        }

        protected override bool CardQuestComplete(FactGUI.FactListenData factListenData)
        {
            if (factListenData.fullListen) return base.CardQuestComplete(factListenData);
            SetRemainingQuantity();
            return false;
        }

        protected override void AddOrUpdateCollectData()
        {
            base.AddOrUpdateCollectData();

            if (FactGUI.Instance.FactShowed)
            {
                FactGUI.Instance.ShowProgressBar();
            }
        }

        protected override void SetCollectGUI()
        {
            base.SetCollectGUI();

            if (FactGUI.Instance.FactShowed)
            {
                FactGUI.Instance.ShowProgressBar();
            }
        }
    }
}
