namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Zeroes both speeds and freezes movement for the whole state; Exit is the only place that
    /// unfreezes.
    /// </summary>
    public class TestState : BaseAirBaloonState
    {
        public override void Enter()
        {
            AirBaloonController.instance.currentSpeedHorizontal = 0;
            AirBaloonController.instance.currentSpeedVertical = 0;
            OnSensorDisconnect();

            AirBaloonController.instance.FreezeMovement(true);
        }

        public override void Exit()
        {
            AirBaloonController.instance.FreezeMovement(false);
        }
    }
    
}
