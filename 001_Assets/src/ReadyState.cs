/*
 * Waits for a sensor before flight. Enter resets velocity, the elevate button, the shield,
 * collected quest data and the flight timer. Each update moves to StandByState once the current
 * sensor is connected, and otherwise sets the play button off.
 */
using UnityEngine;

public class ReadyState : BaseAirBaloonState
{
    public override void Enter() {
        Time.timeScale = 1;
        AirBaloonController.instance.ResetVelocity();
        ElevateButton.Instance.ReleaseButton();
        AirBaloonController.instance.ActivateShield(false);
        AirBaloonController.instance.CollectQuestData.Clear();
        AirBaloonController.instance.StopRecordingFlightTime(true);
    }

    public override void OnUpdateAirBaloonController() {
        if (SensorsController.sensorsController.CurrentSensor.IsConnected) {
            AirBaloonController.instance.OnSensorConnect();
            AirBaloonController.instance.ChangeState(new StandByState());
        }
        else {
            BaloonGUIControl.Instance.SetButtonPlay(false);
        }
    }
}
