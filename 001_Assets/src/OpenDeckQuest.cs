/*
 * Completes when a deck named by the first condition is opened. On preparation, the save's theme
 * progress is checked, and a deck that is already present completes the quest instead of preparing
 * it. The GUI shows a single-item goal with the deck's image.
 */
using System.Linq;

public class OpenDeckQuest : Quest
{
    public override int MainCollectCondition()
    {
        return 0;
    }
    
    protected override void PreparePriorityQuest()
    {
        AddOccasion(QuestOccasion.Prepare);
        if (!CheckTerminateQuest())
        {
            base.PreparePriorityQuest();
            SetCollectGUI();
        }
    }

    protected override void PrepareQuest()
    {
        AddOccasion(QuestOccasion.Prepare);
        if (!CheckTerminateQuest())
        {
            base.PrepareQuest();
            AddOrUpdateCollectData();
        }
    }

    public void DeckOpened(string tag)
    {
        // Any other opened deck's tag is passed to OnSomeItemUnlocked instead.
        if (Data.conditions[MainCollectCondition()].item == tag)
            Complete();
        else
            OnSomeItemUnlocked(tag);
    }

    private bool CheckTerminateQuest()
    {
        // A theme entry in the save whose itemId matches the condition item counts as the deck
        // being opened.
        bool isDeckFound = SaveController.Instance.GetGameDataFromSave.themsProgress.Any(theme =>
            theme.itemId == Data.conditions[MainCollectCondition()].item);

        if (isDeckFound)
            DeckOpened(Data.conditions[MainCollectCondition()].item);

        return isDeckFound;
    }

    protected override CollectData QuestCollectData()
    {
        // Progress is shown as 1 of 1 because the quest has no partial state.
        return new CollectData(GetCollectItemPath(), 1, 1,  Id, CollectGuiType.AnyItems, false);
    }

    public override string GetCollectItemPath()
    {
        return "decks/" + Data.conditions[MainCollectCondition()].item + ".png";
    }
}
