namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Entry state: stops the balloon, releases the elevate button, drops the shield and stops the
    /// flight timer.
    /// </summary>
    public class ReadyState : BaseAirBaloonState
    {
        public override void Enter()
        {
            AirBaloonController.instance.ResetVelocity();
            ElevateButton.Instance.ReleaseButton();
            AirBaloonController.instance.ActivateShield(false);
            AirBaloonController.instance.StopRecordingFlightTime();
        }
        public override void OnUpdateAirBaloonController()
        {
            // Polled every update; play stays disabled until the current sensor is connected, then
            // the state moves to StandBy.
            if (SensorsController.TypedInstance.IsCurrentSensorConnected())
                AirBaloonController.instance.ChangeState(new StandByState());
            else BaloonGUIControl.Instance.SetButtonPlay(false);
        }
    }
}
