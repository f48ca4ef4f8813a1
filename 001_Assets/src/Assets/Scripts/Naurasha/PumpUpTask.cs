/*
 * Service task that asks for the power sensor to be pumped to a target pressure and repeats until
 * it is reached. A fresh Start turns GetCorrectionNeeded into a target of 1 to 4 and a matching
 * opening speech 0 to 3, and passes the target to SetTuningCorrection. The reaction succeeds
 * within borders[0] of the target, or restarts with speech 4 when below and 6 when above.
 * isRestarting stops a restart from recomputing the target.
 */
using System;

namespace Assets.Scripts.Naurasha {
    public class PumpUpTask : AbstractOneMeasurementTask {
        protected readonly int RESOURCE_COUNT = 7;
        private int _startSpeechIndex = 0;
        protected bool isRestarting = false;
        protected float neededValue = 0;

        public override void Start(bool isRestart = false) {
            if (!isRestarting) {
                // Example: a needed correction of 2.7 fails the 1.5 and 2.5 checks and passes 3.5,
                // giving speech 2 and target 3.
                if (SensorsController.TypedInstance.CurrentPowerSensor.GetCorrectionNeeded() < 1.5) {
                    _startSpeechIndex = 0;
                } else if (SensorsController.TypedInstance.CurrentPowerSensor.GetCorrectionNeeded() < 2.5) {
                    _startSpeechIndex = 1;
                } else if (SensorsController.TypedInstance.CurrentPowerSensor.GetCorrectionNeeded() < 3.5) {
                    _startSpeechIndex = 2;
                } else { _startSpeechIndex = 3; }
                neededValue = _startSpeechIndex + 1;
                SensorsController.TypedInstance.CurrentPowerSensor.SetTuningCorrection(neededValue);
            }
            // Cleared after use, so only the single Start triggered by RestartAt skips
            // recomputation.
            isRestarting = false;
            base.Start(isRestart);
            MissionControl.missionControl.DisableTaskChange();
        }

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                // Signed distance from the target. With target 3 and pressure 2.2, value is -0.8;
                // if borders[0] is 0.5, the task restarts with speech 4.
                var value = SensorsController.TypedInstance.CurrentPowerSensor.GetPressureValue() - neededValue;
                if (Math.Abs(value) < borders[0])
                {
                    // On success the tuning correction goes back to 0 and the correct count is
                    // increased before stopping with response 5.
                    SensorsController.TypedInstance.CurrentPowerSensor.SetTuningCorrection(0);
                    SensorsController.TypedInstance.CurrentPowerSensor.IncreaseCorrectCount();
                    isRestarting = false;
                    ClearStartState();
                    ResumeAndStop(5);
                }
                else
                {
                    MissionControl.missionControl.SpeedUpOn();
                    isRestarting = true;
                    RestartAt(value < 0 ? 4 : 6);
                }
            });
        }

        public override int BordersCount => 1;
        protected override int resourceCount => RESOURCE_COUNT;

        protected override void InitCurrentValueGetter() {
            SetCurrentValueGetter(() => SensorsController.TypedInstance.CurrentPowerSensor.GetPressureValue());
        }

        public override bool IsServiceTask() { return true; }
        public override void EnableTaskModeButtons() { }

        public override void InitAndGoToNewTask(string taskId) {
            TaskManager.taskManager.Init(false);
        }

        protected override void OnStart() {
            // Always uses callback 0; only the speech changes between starts.
            Say(_taskData.speeches[_startSpeechIndex], sayCallbacks[0], () => {
                MissionControl.missionControl.SpeedUpOn();
            });
        }

        private void RestartAt(int speechIdx) {
            ClearActionsAndCallBacks();
            _startSpeechIndex = speechIdx;
            // _value takes the current reading before Start(true) runs again.
            _value = CurrentValue;
            Start(true);
        }

        private void ClearStartState() {
            _startSpeechIndex = 0;
        }
    }
}
