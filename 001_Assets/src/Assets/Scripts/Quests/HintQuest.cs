namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Completes immediately once the saved stage reaches the first condition's quantity, otherwise
    /// waits as a terminator.
    /// </summary>
    public class HintQuest : Quest
    {
        protected override void PreparePriorityQuest()
        {
            // A first condition of any other type does nothing, so the quest neither completes nor
            // registers.
            if (Data.conditions[0].type == "Stage")
            {
                // For example, saved stage 3 with quantity 3 completes now; stage 2 waits.
                if (SaveController.Instance.GetGameDataFromSave.stage >= Data.conditions[0].quantity)
                {
                    QuestController.Instance.StopWaitingTerminators(this);
                    OnComplete(null, this);
                }
                else
                {
                    QuestController.Instance.AddTerminators(this);
                }
            }
        }
    }
}
