using UnityEngine;

namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Waiting state after sensor connection; flight starts from the GUI play button or Space.
    /// </summary>
    public class StandByState : BaseAirBaloonState
    {
        public override void ExecuteInBaloonGUI()
        {
            AirBaloonController.instance.ChangeStateRigidbody(true);
            AirBaloonController.instance.ChangeState(new MoveState());
            // Each start from StandBy counts as one flight attempt.
            AirBaloonController.instance.IncreaseTryFlightValue();
        }

        public override void OnUpdateAirBaloonController()
        {
            // Space only works when the play button is currently enabled.
            if (!Input.GetKeyDown(KeyCode.Space) || !BaloonGUIControl.Instance.PlayButtonStatus)
                return;

            AirBaloonController.instance.ChangeStateRigidbody(true);
            BaloonGUIControl.Instance.PressPlay();
        }
    }
}
