/*
 * The active flight state. Enter starts flight timing and resets velocity. Each update may
 * recalibrate the sensor, moves the balloon, then switches to FinishState on finish or
 * ServiceStopState on a scene click. Exit stops timing.
 */
using UnityEngine;

public class MoveState : BaseAirBaloonState
{
    public override void Enter() {
        Time.timeScale = 1;
        AirBaloonController.instance.StartRecordingFlightTime();

        AirBaloonController.instance.ResetVelocity();
        BaloonElevetaionIndikator.Instance.Initial(true);
        BaloonGUIControl.Instance.StatePauseButton = true;
    }

    public override void OnUpdateAirBaloonController() {
        AirBaloonController.instance.DisconnectSensor?.Invoke();

        // Recalibrates when StartValue is NaN or below half the current reading. For example, a
        // start of 40 against a reading of 100 triggers Collibrate.
        if (float.IsNaN(SceneSensorConnector.instance.StartValue) || SceneSensorConnector.instance.StartValue < SceneSensorConnector.instance.FloatValue * 0.5)
            SceneSensorConnector.instance.Collibrate();

        AirBaloonController.instance.Move();

        if (AirBaloonController.instance.onFinish) {
            AirBaloonController.instance.ChangeState(new FinishState());
        }

        // Both checks run every update, so ChangeState can be called twice in the same frame when
        // both conditions hold.
        if (QuestSceneClickController.Instance.SceneClickState != QuestSceneClickController.SceneClickTypes.NONE) {
            AirBaloonController.instance.ChangeState(new ServiceStopState());
        }
    }

    public override void Exit() {
        BaloonGUIControl.Instance.StatePauseButton = false;
        AirBaloonController.instance.StopRecordingFlightTime(false);
    }
}
