/*
 * Ready to fly. The GUI play action enables the rigidbody, enters MoveState and counts a flight
 * try. Space triggers a play press only while the play button is active.
 */
using UnityEngine;

public class StandByState : BaseAirBaloonState
{
    public override void ExecuteInBaloonGUI() {
        AirBaloonController.instance.ChangeStateRigidbody(true);
        AirBaloonController.instance.ChangeState(new MoveState());
        AirBaloonController.instance.IncreaseTryFlightValue();
    }

    public override void OnUpdateAirBaloonController() {
        if (Input.GetKeyDown(KeyCode.Space) && BaloonGUIControl.Instance.PlayButtonStatus) {
            AirBaloonController.instance.ChangeStateRigidbody(true);
            BaloonGUIControl.Instance.PressPlay();
        }
    }
}
