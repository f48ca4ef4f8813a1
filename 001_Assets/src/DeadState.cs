/// <summary>
/// On entering, stops the flight sound and motion, runs the balloon's death handling and rewires
/// sensor events so only the indicator reacts. On exit, restores full sensor handling and refreshes
/// the GUI from the sensor's current state.
/// </summary>
public class DeadState : BaseAirBaloonState
{
    public override void Enter()
    {
        AudioManager.instance.Stop("Flying sound");
        AirBaloonController.instance.ResetVelocity();
        AirBaloonController.instance.Dead();
        AirBaloonController.instance.SubscribingOnSensorConnector(false);
        AirBaloonController.instance.SubscribeOnlySensorIndicator(true);
        AudioManager.instance.Play("Balloon death");
    }

    public override void Exit()
    {
        AirBaloonController.instance.SubscribeOnlySensorIndicator(false);
        AirBaloonController.instance.SubscribingOnSensorConnector(true);
        AirBaloonController.instance.BaloonGuiState(ArcadeSensorConnector.Instance.CheckStateSensor);
    }
}
