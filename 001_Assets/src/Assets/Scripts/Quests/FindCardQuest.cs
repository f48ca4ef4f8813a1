/*
 * Completes a talking quest when a message carries the card id named by the quest's "Card"
 * condition. Both prepare paths register the quest as a terminator, read that card id and set the
 * remaining count to one. The priority path also refreshes the collect GUI and opens the fact
 * window for the card, while the default path stores collect data instead. AttemptToTerminate
 * matches the message data against the stored id. Both completion paths lower the remaining count
 * by one before handing off to the base quest.
 */
namespace Assets.Scripts.Quests
{
    public class FindCardQuest : TalkingQuest
    {
        private string cardIdForComplete;
        /// <summary>
        /// The reward is one item named "Card:" plus the card id with no score; before a prepare
        /// path has read the id, the concatenation with null yields just "Card:".
        /// </summary>
        public override QuestData.Reward RewardFromCondition
        {
            get
            {
                return new QuestData.Reward
                {
                    item = "Card:" + cardIdForComplete,
                    quantity = 1,
                    score = 0
                };
            }
        }
        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();

            // Registering as a terminator is what lets AttemptToTerminate receive card messages
            // while this quest is active.
            QuestController.Instance.AddTerminators(this);

            GetCardIdByCondition();

            SetRemainingQuantity();
            SetCollectGUI();

            //показываем окно с фактом
            Rewards.Instance.FindFactShow(FactsController.Instance.GetFactCardById(cardIdForComplete), LanguageControl.languagecontrol.GetbyIndex(Data.name));
        }

        protected override void PrepareQuest()
        {
            base.PrepareQuest();

            QuestController.Instance.AddTerminators(this);

            GetCardIdByCondition();

            SetRemainingQuantity();

            AddOrUpdateCollectData();
        }

        public override bool AttemptToTerminate(Message message)
        {
            // Data that is not a string, or a different card id, leaves the quest running and
            // reports false.
            if (message.Data is string cardId && cardId == cardIdForComplete)
            {
                // The sender is released from waiting on this quest before the quest completes.
                message.Sender.StopWaiting(this);

                Complete();
                return true;
            }

            return false;
        }

        protected override void CompletePriorityQuest(object result)
        {
            RemainCollectQuantity -= 1; //Temp fix, not complete when player give card

            SetCollectGUI();
            QuestGUI.Instance.SetCurrentQuestLabel();
            base.CompletePriorityQuest(result);
        }

        /*      default checker   */
        protected override void CompleteQuest(object result)
        {
            RemainCollectQuantity -= 1; //Temp fix, not complete when player give card
            // The default path goes through the base quest completion.
            base.CompleteQuest(result);
        }

        private void GetCardIdByCondition()
        {
            // Requires a condition of type "Card"; only the first such condition's item is used.
            cardIdForComplete = Data.conditions.Find(cond => cond.type == "Card").item;
        }

        protected override void SetRemainingQuantity()
        {
            // A find-card quest always needs exactly one card, so the count is fixed rather than
            // read from conditions.
            RemainCollectQuantity = 1;
        }

        protected override CollectData QuestCollectData()
        {
            // The collect entry shows the card's fact image with a total of one and the facts GUI
            // type.
            return new CollectData(GetCollectItemPath(), RemainCollectQuantity, 1, Id, CollectGuiType.FactsItems, false);
        }

        public override string GetCollectItemPath()
        {
            return "facts/" + FactsController.Instance.GetFactCardById(cardIdForComplete).image;
        }

        public override int MainCollectCondition()
        {
            return 0;
        }
    }
}
