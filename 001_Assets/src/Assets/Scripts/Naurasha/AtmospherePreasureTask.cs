
/*
 * Runs a two-step pressure calibration on the current power sensor. The first reading must land
 * between borders[0] and borders[1], and it becomes the correction. The second reading is taken
 * relative to that correction and succeeds only inside [borders[3], borders[4]). Any out-of-range
 * reading calls RestartAt, which stores a callback and speech index and calls Start(true), so the
 * next OnStart opens with that speech. _startCallbackIndex and _startSpeechIndex are shared
 * between the reactions, OnStart and ClearStartState. They are reset on a fresh start, on success,
 * on unpause and on sensor disconnect.
 */
namespace Assets.Scripts.Naurasha {
    public class AtmospherePreasureTask : AbstractTwoMeasurementTask {
        /// <summary>
        /// Set true by every failing second measurement and false by a successful one. While it is
        /// true, OnStart keeps the existing correction parameters instead of resetting them.
        /// </summary>
        public bool badFlag = false/*коряво, только для презентации*/;
        private int _startSpeechIndex = 0;
        private int _startCallbackIndex = 0;
        /// <summary>
        /// Nine resources cover the indices 0 to 8 used by OnStart, RestartAt, Resume and
        /// ResumeAndStop.
        /// </summary>
        protected readonly int RESOURCE_COUNT = 9;

        public override void Start(bool isRestart = false) {
            // Only a fresh start clears the correction and the restart indices. RestartAt passes
            // true so the indices it has just set survive into OnStart.
            if (!isRestart) {
                SensorsController.TypedInstance.CurrentPowerSensor.ResetCorrect();
                ClearStartState();
            }
            base.Start(isRestart);
        }

        protected override void OnStart() {
            if (!badFlag) {
                //изменять коррекцию только если измерение ведется в штатном режиме
                SensorsController.TypedInstance.CurrentPowerSensor.ResetCorrectParams();
            }
            // Plays the speech and callback chosen by the last RestartAt, both 0 on a fresh start,
            // and passes an action that turns speed-up on.
            Say(_taskData.speeches[_startSpeechIndex], sayCallbacks[_startCallbackIndex], () => {
                MissionControl.missionControl.SpeedUpOn();
            });
            MissionControl.missionControl.DisableTaskChange();
        }

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                // First measurement uses the raw sensor value. Example: with borders[0]=90 and
                // borders[1]=110, a reading of 100 is accepted, 80 restarts with speech 1 and 120
                // with speech 3, all on callback 0.
                var value = SensorsController.TypedInstance.CurrentPowerSensor.CurrentValue;
                if (value < borders[0]) {
                    RestartAt(0, 1);
                } else if (value <= borders[1]) {
                    registerFirstPhase();
                    SensorsController.TypedInstance.CurrentPowerSensor.SetCorrect(value);
                    Resume(2);
                    ChangeState(new InstructionTaskState());
                    MissionControl.missionControl.SpeedUpOn();
                    SensorEmulatorController.Instance.CorrectSliderInPower(value);
                } else {
                    RestartAt(0, 3);
                }
                // Runs after every branch, so the measured pressure reaches the sensor even when
                // the attempt was restarted.
                SensorsController.TypedInstance.CurrentPowerSensor.SetPressure(value, true);
            });
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                // Second measurement is judged as the difference from GetCorrectPressure, not as a
                // raw reading.
                var value = SensorsController.TypedInstance.CurrentPowerSensor.CurrentValue -
                            SensorsController.TypedInstance.CurrentPowerSensor
                                .GetCorrectPressure();
                // Five bands by the ascending borders[2..5]: below 2 gives speech 4, below 3 gives
                // 5, below 4 succeeds with 6, below 5 gives 7, anything higher gives 8. Every
                // failure restarts on callback 1.
                if (value < borders[2]) {
                    badFlag = true;
                    RestartAt(1, 4);
                } else if (value < borders[3]) {
                    badFlag = true;
                    RestartAt(1, 5);
                } else if (value < borders[4]) {
                    badFlag = false;
                    isSuccessfull = true;
                    SensorsController.TypedInstance.CurrentPowerSensor.SetCorrect(value);
                    // Success clears the restart indices so the next fresh run begins at speech 0.
                    ClearStartState();
                    ResumeAndStop(6);
                    SensorEmulatorController.Instance.CorrectSliderInPower(value);
                } else if (value < borders[5]) {
                    badFlag = true;
                    RestartAt(1, 7);
                } else {
                    badFlag = true;
                    RestartAt(1, 8);
                }
            });

            TaskManager.taskManager.ClearSensorDisconnectedEvent();
            // A sensor disconnect resets the restart indices, so the next start begins from speech
            // 0 and callback 0.
            TaskManager.taskManager.SensorDisconnected += ClearStartState;
        }

        public override int BordersCount => 6;

        protected override int resourceCount => RESOURCE_COUNT;

        protected override void InitCurrentValueGetter() {
            // CurrentValue reads the power sensor's pressure value.
            SetCurrentValueGetter(() => SensorsController.TypedInstance.CurrentPowerSensor.GetPressureValue());
        }

        //нельзя использовать этот метод если есть выбор задания
        public override void OnSettingsSavedResetActualTasks() {
            TaskManager.taskManager.SetTaskCaption();
        }
        public override bool IsServiceTask() { return true; }
        public override void EnableTaskModeButtons() { }

        public override void ResetActualTasks() {
            SensorsController.TypedInstance.CurrentPowerSensor.ResetCorrect();
            base.ResetActualTasks();
        }

        public override void InitAndGoToNewTask(string taskId) {
            TaskManager.taskManager.Init(false);
        }

        public override void Pause() {
            ChangeState(new PausedTaskState());
            MissionControl.missionControl.ResetTaskUnPause(SwitchPause);
        }

        /// <summary>
        /// Unpausing discards the correction and the restart indices before the base resumes.
        /// </summary>
        public override void OnUnPause() {
            SensorsController.TypedInstance.CurrentPowerSensor.ResetCorrect();
            ClearStartState();
            base.OnUnPause();
        }

        protected override void OnFirstMeasureComplete() {
            FreeModeBarController.instance.OnFirstPhaseStop(GetParams());
            MissionControl.missionControl.SpeedUpOff();
        }

        public override void EnterSpecialAnimation() { }

        /// <summary>
        /// Clears pending actions first, then records the indices and copies CurrentValue into
        /// _value before Start(true), so the restarted OnStart picks them up.
        /// </summary>
        private void RestartAt(int callBackIdx, int speechIdx) {
            ClearActionsAndCallBacks();
            _startCallbackIndex = callBackIdx;
            _startSpeechIndex = speechIdx;
            _value = CurrentValue;
            Start(true);
        }

        public void ClearStartState() {
            _startCallbackIndex = 0;
            _startSpeechIndex = 0;
        }
    }
}
