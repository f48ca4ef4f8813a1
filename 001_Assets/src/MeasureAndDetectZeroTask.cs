/*
 * Single-measurement task that bands the reading with three borders, says speech index+1, and
 * succeeds only on index 2. Electricity and magnet readings are reduced to their magnitude first,
 * so for those sensors -5 is banded the same as 5.
 */
using System;
using UnityEngine;

public class MeasureAndDetectZeroTask : AbstractOneMeasurementTask {
    protected readonly int RESOURCE_COUNT = 5;
    private double _currentValue;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 3; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Electricity ||
                SensorsController.sensorsController.CurrentSensor.Type == SensorType.Magnet)
                _currentValue = Math.Abs (CurrentValue);
            else
                _currentValue = CurrentValue;
            int res = GetResourceIndex (_currentValue, 0); //ноль магнетизм, ноль сила, ноль темп, слабо, сильно
            isSuccessfull = res == 2;
            _exitType = exitType;
            Resume (res + 1); //ответ(0 - незнаю), слабо, сильно
        });
    }
}
