/// <summary>
/// A state for an unpurchased test that still reports itself as ready to interact.
/// </summary>
public class TestNotPurchasedState : ITestState
{
    public bool ReadyToInteract => true;
}
