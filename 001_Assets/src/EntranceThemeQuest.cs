/*
 * Touch quest that completes itself right after either preparation when CardsViewBase.currentTag
 * equals the last underscore-separated part of the first condition's item; any terminator message
 * also completes it.
 */
using System.Linq;

public class EntranceThemeQuest : TouchQuest
{
    protected override void PreparePriorityQuest()
    {
        base.PreparePriorityQuest();
        CheckCompleteQuest();
    }

    protected override void PrepareQuest()
    {
        base.PrepareQuest();
        CheckCompleteQuest();
    }

    private void CheckCompleteQuest()
    {
        string themeWords = Data.conditions[0].item.Split('_').Last();
        if (CardsViewBase.currentTag == themeWords)
        {
            OnTerminate(new Message(){Event = Event.Touch});
        }
    }

    public override void OnTerminate(Message message)
    {
        Complete(null);
    }
}
