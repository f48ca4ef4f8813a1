/// <summary>
/// Completion is handed unchanged to the inherited SayQuest handling.
/// </summary>
public class InitialQuest : SayQuest
{
    protected override void CompletePriorityQuest(object result)
    {
        base.CompletePriorityQuest(result);
    }
}
