/*
 * Touch quest that completes on preparation if the current theme matches its first condition.
 */
using System.Linq;

namespace Assets.Scripts.Quests
{
    public class EntranceThemeQuest : TouchQuest
    {
        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();
            CompletePriorityQuest(null);
        }

        protected override void PrepareQuest()
        {
            base.PrepareQuest();
            CompleteQuest(null);
        }

        protected override void CompleteQuest(object result)
        {
            // The theme is the last '_'-separated part of the first condition's item. For example,
            // "theme_ocean" gives "ocean". At least one condition must exist.
            if (ThemeViewController.Instance.CurrentTheme == Data.conditions[0].item.Split('_').Last())
            {
                base.CompleteQuest(result);
            }
        }

        protected override void CompletePriorityQuest(object result)
        {
            if (ThemeViewController.Instance.CurrentTheme == Data.conditions[0].item.Split('_').Last())
            {
                base.CompletePriorityQuest(result);
            }
        }
    }
}
