/// <summary>
/// Enter reports either a connect or a disconnect to the balloon controller, depending on the
/// current sensor, and shows the GUI with the matching second flag. The GUI action unfreezes the
/// game and resumes MoveState.
/// </summary>
public class SensorDisconnectState : BaseAirBaloonState
{
    public override void Enter() {
        if (SensorsController.sensorsController.CurrentSensor.IsConnected) {
            AirBaloonController.instance.OnSensorConnect();
            BaloonGUIControl.Instance.Show(true, true, true);
        }
        else {
            AirBaloonController.instance.OnSensorDisconnect();
            BaloonGUIControl.Instance.Show(true, false, true);
        }
    }

    public override void ExecuteInBaloonGUI() {
        SceneSensorConnector.instance.FreezeGame(false);
        AirBaloonController.instance.ChangeState(new MoveState());
    }
}
