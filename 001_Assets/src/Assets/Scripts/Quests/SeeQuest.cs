
/*
 * Runs SayQuest's preparation, then shows every item matching the first condition's item id, so
 * conditions must not be empty.
 */
namespace Assets.Scripts.Quests
{
    public class SeeQuest : SayQuest
    {
        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();
            var suitableItems = QuestController.Instance.FindItemById(Data.conditions[0].item);
            foreach (var item in suitableItems)
            {
                item.Show(true);
            }
        }
    }
}
