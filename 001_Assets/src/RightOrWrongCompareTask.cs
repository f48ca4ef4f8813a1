/*
 * Two-phase comparison that stores the first reading and then succeeds when the second moves in
 * the expected direction. Electricity and magnet sensors are compared by magnitude, and other
 * sensors by signed value. Success says speech 2 and failure speech 3.
 */
using System;
using UnityEngine;

public class RightOrWrongCompareTask : AbstractTwoMeasurementTask {
    protected readonly int RESOURCE_COUNT = 4;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            registerFirstPhase ();
            Resume ();
        });
        measurementReactions.Add ((exitType) => {
            if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Electricity ||
                SensorsController.sensorsController.CurrentSensor.Type == SensorType.Magnet) {
                // The magnitude test accepts equal readings in normal mode, while the signed test
                // does not.
                isSuccessfull = compareAbsPhasesResult;
            } else {
                isSuccessfull = comparePhasesResult;
            }
            _exitType = exitType;
            Resume (isSuccessfull ? 2 : 3);
        });
    }
}
