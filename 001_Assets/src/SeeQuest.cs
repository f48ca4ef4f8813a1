/// <summary>
/// Runs the say preparation, then shows every item matching the first condition's item id.
/// </summary>
public class SeeQuest : SayQuest {
    protected override void PreparePriorityQuest() {
        base.PreparePriorityQuest();
        foreach(var item in QuestController.Instance.FindItemById(Data.conditions[0].item)) {
            item.Show(true);
        }
    }
}
