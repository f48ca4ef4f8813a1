/*
 * Completes when a window whose id equals the quest's terminator is shown. The window is checked
 * on preparation, so an already open window completes the quest without registering for
 * terminators. Otherwise the quest waits for a terminator message from that window.
 */
using System.Linq;

public class OpenWindowQuest : TalkingQuest
{
    protected override void PreparePriorityQuest()
    {
        PrepareOpenWindowQuest();
    }

    protected override void PrepareQuest()
    {
        if (CheckShowedWindow())
            return;

        base.PrepareQuest();
        QuestController.Instance.AddTerminators(this);
    }

    private bool PrepareOpenWindowQuest()
    {
        if (CheckShowedWindow())
            return false;
        
        base.PreparePriorityQuest();
        QuestController.Instance.AddTerminators(this);
        return true;
    }

    private bool CheckShowedWindow()
    {
        // The item's model must be active itself and also in the hierarchy; an active child under
        // an inactive parent does not count.
        if (QuestController.Instance.Items.Any(item =>
            item.Id == Data.terminator && item.Model.activeSelf && item.Model.activeInHierarchy))
        {
            Complete();
            return true;
        }

        return false;
    }

    public override void OnTerminate(Message message)
    {
        // Messages with no sender, or from another sender, are ignored.
        if(message.Sender != null && message.Sender.Id == Data.terminator)
            Complete();
    }
}
