/*
 * Two-phase pressure task that measures again until each reading lands in its band. The first
 * reaction accepts readings from borders[0] to borders[1] and stores them as the correct pressure.
 * Readings outside that range restart phase 0 with speech 1 or 3. The second reaction picks speech
 * 4–8 by which of borders[2..5] the reading falls under, and it succeeds only from borders[3] up
 * to borders[4]. Any second-phase miss sets badFlag, which stops the next OnStart from resetting
 * the sensor's correct parameters.
 */
using UnityEngine;

public class AtmospherePreasureTask : AbstractTwoMeasurementTask {
    public bool badFlag;

    protected readonly int RESOURCE_COUNT = 9;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    protected override void OnStart () {
        // After a failed second phase, ResetCorrectParams is skipped, so the values set by
        // SetCorrect are not reset here.
        if (!badFlag)
            SensorsController.sensorsController.CurrentPowerSensor.pressue.ResetCorrectParams ();

        SensorsController.sensorsController.CurrentPowerSensor.pressue.MaxValue = 0;
        base.OnStart ();
    }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            TaskManager.taskManager.isRunSecondPhaseAtmTask = true; 

            _showAnimOnResume = false;
            var value = CurrentValue;
            // Example with borders[0]=1 and borders[1]=3: 0.5 restarts with speech 1, 2 and 3 are
            // accepted (the upper bound is inclusive), and 3.1 restarts with speech 3.
            if (value < borders[0]) {
                RestartAt (0, 1);
                return;
            } else if (value <= borders[1]) {
                registerFirstPhase ();
                SensorsController.sensorsController.CurrentPowerSensor.pressue.SetCorrect (value);
                Resume (2);
                SensorEmulatorController.Instance.CorrectSliderInPower (value);
            } else {
                RestartAt (0, 3);
            }
            
            // The in-band branch and the too-high branch both reach this line; only the too-low
            // branch returns before it.
            SensorsController.sensorsController.CurrentPowerSensor.pressue.Set(value, true);
        });
        measurementReactions.Add ((exitType) => {
            var value = CurrentValue;
            if (value < borders[2]) {
                badFlag = true;
                RestartAt (1, 4);
            } else if (value < borders[3]) {
                badFlag = true;
                RestartAt (1, 5);
            } else if (value < borders[4]) {
                badFlag = false;
                isSuccessfull = true;
                SensorsController.sensorsController.CurrentPowerSensor.pressue.SetCorrect (value);
                ClearStartState ();
                ResumeAndStop (6);
                SensorEmulatorController.Instance.CorrectSliderInPower (value);
            } else if (value < borders[5]) {
                badFlag = true;
                RestartAt (1, 7);
            } else {
                badFlag = true;
                RestartAt (1, 8);
            }
        });
    }

    /// <summary>
    /// Two borders bound the first-phase band, and four split the second phase into five outcomes.
    /// </summary>
    public override int BordersCount { get { return 6; } }

    protected override int StartSpeechIndex {
        get { return _startSpeechIndex; }
        set { _startSpeechIndex = value; }
    }

    protected override int StartCallbackIndex {
        get { return _startCallbackIndex; }
        set { _startCallbackIndex = value; }
    }
}
