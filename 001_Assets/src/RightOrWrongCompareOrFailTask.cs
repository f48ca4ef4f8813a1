/*
 * Two-phase comparison whose first reading ends the task with speech 1 as a first-phase failure
 * when GetResourceIndex returns 1; otherwise speech 2 leads to the second reading. The second
 * phase says speech 3 when the reading grew and 4 otherwise. Success follows comparePhasesResult.
 */
using System;
using UnityEngine;

public class RightOrWrongCompareOrFailTask : AbstractTwoMeasurementTask {
    protected readonly int RESOURCE_COUNT = 5;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 1; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            int value = GetResourceIndex ();
            // The first reading is stored even when the task stops right after.
            registerFirstPhase ();
            if (value == 1) {
                _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                ResumeAndStop (1);
            } else {
                Resume (2);
            }
        });
        measurementReactions.Add ((exitType) => {
            isSuccessfull = comparePhasesResult;
            _exitType = exitType;

            if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Magnet ||
                SensorsController.sensorsController.CurrentSensor.Type == SensorType.Electricity) {
                // Speech 3 when strictly larger and 4 otherwise; electric and magnetic readings
                // are compared by magnitude, for both speech and success.
                isSuccessfull = reversed ? Math.Abs (CurrentValue) < Math.Abs (_firstPhaseValue) : Math.Abs (_firstPhaseValue) < Math.Abs (CurrentValue);
                Resume (3 + (Math.Abs (_firstPhaseValue) < Math.Abs (CurrentValue) ? 0 : 1));
            } else {
                // The speech ignores reversed because it reports the actual direction, while
                // success depends on the expected one.
                Resume (3 + (_firstPhaseValue < CurrentValue ? 0 : 1));
            }
        });
    }
}
