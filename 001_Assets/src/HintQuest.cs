/// <summary>
/// Only the first condition is checked: if it is a "Stage" condition already reached in the save,
/// the quest completes at once; otherwise it waits for terminators.
/// </summary>
public class HintQuest : Quest
{
    protected override void PreparePriorityQuest()
    {
        if (Data.conditions[0].type == "Stage")
            if (SaveController.Instance.GetGameDataFromSave.stage >= Data.conditions[0].quantity)
            {
                QuestController.Instance.StopWaitingTerminators(this);
                OnComplete(Npc);
            }
            else
                QuestController.Instance.AddTerminators(this);
    }
}
