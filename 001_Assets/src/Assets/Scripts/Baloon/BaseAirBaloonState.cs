/*
 * Default no-op state for the balloon state machine; subclasses override what they need. By
 * default a sensor connecting or disconnecting updates the indicator and the Play button through
 * BaloonGuiState.
 */
namespace Assets.Scripts.Baloon
{
    public class BaseAirBaloonState : IAirBaloonState
    {
        public virtual void Enter()
        {
        }

        public virtual void ExecuteInBaloonGUI()
        {
        }

        public virtual void OnUpdateAirBaloonController()
        {
        }

        public virtual void Exit()
        {
        }

        public virtual void OnSensorConnect()
        {
            AirBaloonController.instance.BaloonGuiState(true);
        }

        public virtual void OnSensorDisconnect()
        {
            AirBaloonController.instance.BaloonGuiState(false);
        }
    }
}
