using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Runs a card-collection quest in one of two modes: a single card named by a "Card" condition,
    /// or a number of cards set by an "UnLock" condition and optionally filtered by tag. Progress
    /// is kept in startCardsQuantityInSave, which is persisted in save data under the quest id. The
    /// remaining count is the main condition's quantity minus that progress. Both prepare paths
    /// resolve the condition indexes, then call CardQuestComplete with an empty listen record to
    /// find out whether the quest is already done before building the GUI or collect data.
    /// Completion calls feed the listened fact into CardQuestComplete, and terminating messages are
    /// ignored.
    /// </summary>
    public class OpenCardsQuest : Quest
    {
        /// <summary>
        /// -1 means the quest has no condition of that type.
        /// </summary>
        protected int cardIdConditionIndex = -1;
        protected int unLockConditionIndex = -1;
        protected int startCardsQuantityInSave;
        /// <summary>
        /// Card ids already handled by this instance, kept in memory only, so repeated listens of
        /// the same card count once.
        /// </summary>
        public readonly List<string> CountedCards = new List<string>();
        private const string CARD_COLLECT_ICON = "CardCollectIcon";

        public override int MainCollectCondition()
        {
            // Indexes are resolved lazily when neither is set; a "Card" condition takes precedence
            // over "UnLock".
            if (cardIdConditionIndex < 0 && unLockConditionIndex < 0) SetConditionsIndexes();
            // Returns the UnLock index when there is no Card condition, which is -1 when neither
            // condition exists.
            if (cardIdConditionIndex <= -1) return unLockConditionIndex;
            return cardIdConditionIndex;
        }

        public string CardsThemeCondition => unLockConditionIndex <= -1 ? "" : Data.conditions[unLockConditionIndex].item;

        public string CardsIdCondition => cardIdConditionIndex <= -1 ? "" : Data.conditions[cardIdConditionIndex].item;

        protected override void PreparePriorityQuest()
        {
            AddOccasion(QuestOccasion.Prepare);
            SetConditionsIndexes();

            // A negative index means neither a "Card" nor an "UnLock" condition exists, so the
            // quest is left unprepared.
            if (MainCollectCondition() < 0)
            {
                Debug.LogError("Not initialization card quest. Bad condition data. Quest: " + Data._id);
                return;
            }

            // With no fact, nothing is counted; the call only recomputes the remaining count from
            // saved progress, and it returns true when that count is already zero or below.
            if (!CardQuestComplete(new FactGUI.FactListenData(false, null)))
            {
                base.PreparePriorityQuest();

                SetCollectGUI();
            }
            else
            {
                // The base method is called directly because this class's override would run
                // CardQuestComplete again.
                base.CompletePriorityQuest(null);
            }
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

            if (!CardQuestComplete(new FactGUI.FactListenData(false, null)))
            {
                base.PrepareQuest();

                AddOrUpdateCollectData();
            }
            else
            {
                base.CompleteQuest(null);
            }
        }

        protected void SetCardIdForComplete()
        {
            cardIdConditionIndex = Data.conditions.FindIndex(cond => cond.type == "Card");
        }

        protected virtual void SetStartQuantityCards()
        {
            unLockConditionIndex = Data.conditions.FindIndex(cond => cond.type == "UnLock");
            var quantityInSave = SaveController.Instance.GetGameDataFromSave.GetQuantityItemForQuest(Id);
            // -1 means no saved entry yet, so progress starts at zero and that zero is written to
            // the save.
            if (quantityInSave > -1)
            {
                startCardsQuantityInSave = quantityInSave;
                return;
            }
            startCardsQuantityInSave = 0;
            SetQuantityInSave(); //Для открытия по ID карточки
        }

        protected void SetConditionsIndexes()
        {
            SetCardIdForComplete();
            SetStartQuantityCards();
        }

        protected void SetQuantityInSave()
        {
            SaveController.Instance.GetGameDataFromSave.SetQuantityItemForQuest(Id, startCardsQuantityInSave);
            SaveController.Instance.SaveObject();
        }

        protected virtual bool CardQuestComplete(FactGUI.FactListenData factListenData)
        {
            var cardIdString = factListenData.fact?._id;

            // A card already counted, or a remaining count of exactly zero, yields false without
            // any further counting.
            if ( (CountedCards.Contains(cardIdString)) || RemainCollectQuantity == 0) return false;

            if (!string.IsNullOrEmpty(cardIdString))
            {
                CountedCards.Add(cardIdString);
                // In single-card mode, the result is true only for the target card; saved progress
                // and the remaining count are left unchanged.
                if (cardIdConditionIndex > -1) return Data.conditions[cardIdConditionIndex].item == cardIdString;
                var mainCollectCondition = MainCollectCondition();
                // An empty condition item accepts any card; otherwise the fact's tags must contain
                // the item.
                if (string.IsNullOrEmpty(Data.conditions[mainCollectCondition].item) || factListenData.fact.tags.Contains(Data.conditions[mainCollectCondition].item))
                {
                    startCardsQuantityInSave++;
                    SetQuantityInSave();
                    // The occasion logs the old remaining count minus one, since the recount below
                    // has not run yet: with quantity 5 and saved progress going from 2 to 3, it
                    // logs 2.
                    AddOccasion(QuestOccasion.ConditionProgress + ": " + (RemainCollectQuantity - 1));
                }
            }

            SetRemainingQuantity();

            if (RemainCollectQuantity <= 0) return true;

            if (!string.IsNullOrEmpty(cardIdString))
                Npc.React(RemainCollectQuantity);

            return false;
        }

        protected override void CompletePriorityQuest(object result)
        {
            // Any result that is not a FactListenData becomes an empty record, so nothing is
            // counted and only the remaining count is refreshed.
            bool completeQuest = CardQuestComplete(result is FactGUI.FactListenData listenData ? listenData : new FactGUI.FactListenData());

            SetCollectGUI();
            if (completeQuest)
            {
                // Completion waits for the NPC reaction and then calls the base method, skipping
                // this override.
                Npc.React(0, () => base.CompletePriorityQuest(result));
            }
        }

        /*      default checker   */
        protected override void CompleteQuest(object result)
        {
            bool completeQuest = CardQuestComplete(result is FactGUI.FactListenData listenData ? listenData : new FactGUI.FactListenData());

            if (completeQuest)
            {
                base.CompleteQuest(result);
            }
        }

        protected override CollectData QuestCollectData()
        {
            // The total shown is the main condition's quantity; in single-card mode that is the
            // Card condition's quantity.
            return new CollectData(GetCollectItemPath(), RemainCollectQuantity, Data.conditions[MainCollectCondition()].quantity, Id, CollectGuiType.FactsItems, true);
        }

        public override string GetCollectItemPath()
        {
            // Called only for its side effect of resolving the condition indexes before they are
            // read below.
            MainCollectCondition();
            if (cardIdConditionIndex > -1)
            {
                return "facts/" + FactsController.Instance.GetFactCardById(Data.conditions[cardIdConditionIndex].item).image;
            }
            else if (string.IsNullOrEmpty(Data.conditions[unLockConditionIndex].item))
            {
                // An UnLock condition with an empty item collects any card, so the generic collect
                // icon is shown.
                return "items/" + CARD_COLLECT_ICON + ".png";
            }
            // Otherwise the deck image named by the UnLock item is used.
            return "decks/" + Data.conditions[unLockConditionIndex].item + ".png";
        }

        protected override void SetRemainingQuantity()
        {
            // For example, quantity 5 with 2 saved gives 3; the result goes negative if saved
            // progress exceeds the quantity.
            RemainCollectQuantity = Data.conditions[MainCollectCondition()].quantity - startCardsQuantityInSave;
        }

        public override bool AttemptToTerminate(Message message)
        {
            return false;
        }
    }
}
