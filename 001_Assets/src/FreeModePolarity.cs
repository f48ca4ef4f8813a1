/*
 * Free-mode task that reports how the reading changed since the previous one: a sign flip, weaker
 * or stronger, or near zero. OnStart logs the previous value and measures at once with breaker 0.
 * Each reaction saves the reading into _lastValue for the next comparison.
 */
using System;
using UnityEngine;

public class FreeModePolarity : AbstractFreeModeTask {
    // north, south, wrong, equal, zero
    private const int RESOURCE_COUNT = 5;

    protected override void OnStart () {
        eventDatails.AddValue (_lastValue);
        Measure (0);
        if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Power) {
            SensorsController.sensorsController.CurrentPowerSensor.pressue.MaxValue = 0;
        }
    }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            int resource;

            if (_lastValue * CurrentValue < 0) //если полярность разная
                resource = _lastValue < 0 ? 0 : 1;
            else {
                // For the same sign, or when either value is zero, speech 3 means the magnitude
                // fell and 2 means it rose or stayed.
                resource = 2 + (Math.Abs (_lastValue) > Math.Abs (CurrentValue) ? 1 : 0);
            }

            // This near-zero override runs last, so a reading under borders[0] in magnitude gives
            // speech 4 even after a sign flip.
            if (Math.Abs (CurrentValue) < borders[0])
                resource = 4;

            _lastValue = CurrentValue;
            isSuccessfull = true;
            _exitType = exitType;
            ResumeAndStop (resource);
        });
    }

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount {
        get { return 1; }
    }
}
