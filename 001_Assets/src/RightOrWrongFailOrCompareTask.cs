/*
 * Two-phase comparison whose first reading fails and stops with speech 1 when GetResourceIndex
 * returns 0; otherwise speech 2 continues. The second phase says speech 3 when the reading is at
 * least the first one and 4 otherwise. Magnet and electricity sensors use magnitudes, and success
 * follows compareAbsPhasesResult or comparePhasesResult.
 */
using System;
using UnityEngine;

public class RightOrWrongFailOrCompareTask : AbstractTwoMeasurementTask {
    protected readonly int RESOURCE_COUNT = 5;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 1; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            int value = GetResourceIndex ();
            registerFirstPhase ();
            if (value == 0) {
                _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                isSuccessfull = false;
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
                isSuccessfull = compareAbsPhasesResult;
                // Both speech tests use <=, so equal readings say speech 3. For sensors other than
                // magnet and electricity, comparePhasesResult is strict, so equal readings still
                // fail in normal mode.
                Resume (3 + (Math.Abs (_firstPhaseValue) <= Math.Abs (CurrentValue) ? 0 : 1));
            } else {
                Resume (3 + (_firstPhaseValue <= CurrentValue ? 0 : 1));
            }
        });
    }
}
