/*
 * Prepares a level in one pass: it clears the pause button and finish flag, restores normal time,
 * calibrates, shows the title and GUI, then switches straight to ReadyState from inside Enter.
 */
using UnityEngine;

public class InitState : BaseAirBaloonState
{
    public override void Enter() {
        BaloonGUIControl.Instance.StatePauseButton = false;
        AirBaloonController.instance.onFinish = false;

        Time.timeScale = 1;
        AirBaloonController.instance.ChangeStateRigidbody(false);
        AirBaloonController.instance.Collibrating();
        BaloonGUIControl.Instance.ShowLevelTitle();
        BaloonGUIControl.Instance.Show(false, SensorsController.sensorsController.CurrentSensor.IsConnected, true);
        AirBaloonController.instance.ChangeState(new ReadyState());
    }
}
