/*
 * Level setup state: turns off pause and balloon collisions, clears onFinish, and shows the title
 * and GUI according to the sensor connection. It then switches to ReadyState from inside Enter.
 */
namespace Assets.Scripts.Baloon
{
    public class InitState : BaseAirBaloonState
    {
        public override void Enter()
        {
            BaloonGUIControl.Instance.StatePauseButton = false;
            AirBaloonController.instance.onFinish = false;
            AirBaloonController.instance.ChangeStateRigidbody(false);
            if (SensorsController.TypedInstance.IsCurrentSensorConnected())
                SensorIndicator.Instance.SetConnected(true);

            BaloonGUIControl.Instance.ShowLevelTitle();
            BaloonGUIControl.Instance.Show(false, SensorsController.TypedInstance.IsCurrentSensorConnected(), true);
            AirBaloonController.instance.ChangeState(new ReadyState());
        }
    }
}
