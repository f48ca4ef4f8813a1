/// <summary>
/// Result state reached after checking; ReadyToInteract is always false.
/// </summary>
public class ResultTestState : ITestState
{
    public bool ReadyToInteract => false;
}
