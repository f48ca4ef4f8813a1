
/*
 * Test quest whose preparation keeps other tests visible by clearing HideAllTests after the base
 * setup.
 */
namespace Assets.Scripts.Quests
{
    public class BackgroundTestQuest : TestQuest
    {
        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();
            HideAllTests = false;
        }

        protected override void PrepareQuest()
        {
            base.PrepareQuest();
            HideAllTests = false;
        }
    }
}
