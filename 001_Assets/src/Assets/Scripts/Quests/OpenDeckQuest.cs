using System.Linq;

namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Completes once the saved theme progress contains the theme named by the first condition.
    /// Each prepare path checks this first and, if the theme is found, completes at once and skips
    /// setup. Otherwise it records a prepare occasion and builds the collect GUI or collect data.
    /// Both completion overrides ignore their result and repeat the same check.
    /// </summary>
    public class OpenDeckQuest : Quest
    {
        public override int MainCollectCondition()
        {
            return 0;
        }

        protected override void PreparePriorityQuest()
        {
            if (AttemptToTerminate(new Message()))
                return;

            AddOccasion(QuestOccasion.Prepare);
            base.PreparePriorityQuest();

            SetCollectGUI();
        }

        protected override void PrepareQuest()
        {
            if (AttemptToTerminate(new Message()))
                return;

            AddOccasion(QuestOccasion.Prepare);
            base.PrepareQuest();

            AddOrUpdateCollectData();
        }

        /*      default checker   */
        protected override void CompleteQuest(object result)
        {
            AttemptToTerminate(new Message());
        }

        /*      priority checker   */
        protected override void CompletePriorityQuest(object result)
        {
            AttemptToTerminate(new Message());
        }

        public override bool AttemptToTerminate(Message message)
        {
            var isThemeFound = SaveController.Instance.GetGameDataFromSave.themsProgress.Any(theme => theme.itemId == Data.conditions[MainCollectCondition()].item);

            if (isThemeFound)
            {
                // The base method is called directly, since this class's CompleteQuest override
                // would route back into this check.
                base.CompleteQuest(null);
            }

            return isThemeFound;
        }

        protected override CollectData QuestCollectData()
        {
            // A fixed 1 of 1 is shown because a deck is either opened or not.
            return new CollectData(GetCollectItemPath(), 1, 1, Id, CollectGuiType.AnyItems, false);
        }

        public override string GetCollectItemPath()
        {
            return "decks/" + Data.conditions[MainCollectCondition()].item + ".png";
        }
    }
}
