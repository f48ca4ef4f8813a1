/*
 * Flight state. Entry needs a connected sensor and otherwise hands straight over to
 * SensorDisconnectState; with one, it hides the GUI, resumes the flight timer and enables pause.
 * Each physics step calibrates the sensor and calls Move. Once onFinish is set it silences speech,
 * finishes the level and switches to FinishState. Exit stops the flying sound and pauses the
 * timer.
 */
namespace Assets.Scripts.Baloon
{
    public class MoveState : BaseAirBaloonState
    {
        public override void Enter()
        {
            if (!SensorsController.TypedInstance.IsCurrentSensorConnected())
            {
                // Returns right after the switch, so none of the GUI or timer setup runs.
                this.OnSensorDisconnect();
                return;
            }
            
            BaloonGUIControl.Instance.SetVisible(false);
            AirBaloonController.instance.StartRecordingFlightTime();

            AirBaloonController.instance.ResetVelocity();
            BaloonElevetaionIndikator.Instance.Initial();

            BaloonGUIControl.Instance.StatePauseButton = true;
        }

        public override void OnSensorDisconnect()
        {
            AirBaloonController.instance.ChangeState(new SensorDisconnectState());
        }

        public override void OnUpdateAirBaloonController()
        {
            ArcadeSensorConnector.Instance.Calibrate();
            AirBaloonController.instance.Move();
            if (AirBaloonController.instance.onFinish)
            {
                QuestController.ShutUpEveryoneNPC();
                SubtitlesBox.subtitlesBox.InterruptAndHideSubs();
                LevelController.Instance.FinishLevel();
                AirBaloonController.instance.ChangeState(new FinishState());
            }
        }

        public override void Exit()
        {
            AudioManager.instance.Stop("Flying sound");
            BaloonGUIControl.Instance.StatePauseButton = false;
            AirBaloonController.instance.StopRecordingFlightTime();
        }
    }
}
