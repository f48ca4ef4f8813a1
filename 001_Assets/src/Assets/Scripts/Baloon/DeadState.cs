/*
 * Death state: entry stops the Rigidbody and runs the controller's death handling with its sound.
 * Sensor changes only touch the indicator, so Play stays off, and exit restores the GUI from the
 * current sensor connection.
 */
namespace Assets.Scripts.Baloon
{
    public class DeadState : BaseAirBaloonState
    {
        public override void Enter()
        {
            AirBaloonController.instance.ResetVelocity();
            AirBaloonController.instance.Dead();
            AudioManager.instance.Play("Balloon death");
        }

        public override void Exit()
        {
            AirBaloonController.instance.BaloonGuiState(SensorsController.TypedInstance.IsCurrentSensorConnected());
        }

        public override void OnSensorConnect()
        {
            SensorIndicator.Instance.SetConnected(true);
        }

        public override void OnSensorDisconnect()
        {
            SensorIndicator.Instance.SetConnected(false);
        }
    }
}
