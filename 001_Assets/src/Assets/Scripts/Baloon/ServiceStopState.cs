namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Stops and freezes the balloon, then on the first controller update unfreezes and returns to
    /// MoveState.
    /// </summary>
    public class ServiceStopState : BaseAirBaloonState
    {
        public override void Enter()
        {
            AirBaloonController.instance.currentSpeedHorizontal = 0;
            AirBaloonController.instance.currentSpeedVertical = 0;
            OnSensorDisconnect();
            AirBaloonController.instance.FreezeMovement(true);
        }

        public override void OnUpdateAirBaloonController()
        {
            // Unfreeze must precede the state change so MoveState starts with movement enabled.
            AirBaloonController.instance.FreezeMovement(false);
            OnSensorConnect();
            AirBaloonController.instance.ChangeState(new MoveState());
        }
    }
}
