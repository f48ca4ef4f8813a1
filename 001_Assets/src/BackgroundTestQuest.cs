/// <summary>
/// Test quest that sets HideAllTests to false after both the priority and the regular base
/// preparation.
/// </summary>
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
