/// <summary>
/// A base state that does nothing; subclasses override only the hooks they need.
/// </summary>
public class BaseAirBaloonState : IAirBaloonState
{
    public virtual void Enter() { }
    public virtual void ExecuteInBaloonGUI() { }
    public virtual void OnUpdateAirBaloonController() { }
    public virtual void Exit() { }
}
