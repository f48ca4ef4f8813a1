/// <summary>
/// State contract for an air balloon controller: enter, GUI and update hooks, and exit.
/// </summary>
public interface IAirBaloonState
{
    void Enter();
    void ExecuteInBaloonGUI();
    void OnUpdateAirBaloonController();
    void Exit();
}
