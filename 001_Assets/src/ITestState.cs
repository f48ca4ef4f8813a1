/// <summary>
/// Tells whether a test can take input; both the default and InitTestState answer false.
/// </summary>
public interface ITestState
{
    bool ReadyToInteract => false;
}

public class InitTestState : ITestState
{
    public bool ReadyToInteract
    {
        get
        {
            return false;
        }
    }
}
