namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Shows the GUI by connection state; the second argument enables the cards button only when
    /// the sensor is connected.
    /// </summary>
    public class SensorDisconnectState : BaseAirBaloonState
    {
        public override void Enter()
        {
            if (SensorsController.TypedInstance.IsCurrentSensorConnected())
            {
                OnSensorConnect();   
                BaloonGUIControl.Instance.Show(true, true, true);
            }
            else
            {
                OnSensorDisconnect();
                BaloonGUIControl.Instance.Show(true, false, true);
            }
        }

        public override void ExecuteInBaloonGUI()
        {
            // Pressing play returns to MoveState whether or not the sensor has reconnected.
            AirBaloonController.instance.ChangeState(new MoveState());
        }
    }
    
}
