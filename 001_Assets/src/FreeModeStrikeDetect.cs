/*
 * Free-mode task that always succeeds and maps the reading to one of four speeches through
 * GetResourceIndex. It zeroes the pressure sensor's MaxValue after each reaction.
 */
using UnityEngine;
using Debug = Debuger;

public class FreeModeStrikeDetect : AbstractFreeModeTask {
    protected const int RESOURCE_COUNT = 4;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 2; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            var value = CurrentValue;
            isSuccessfull = true;
            _exitType = exitType;
            int res = GetResourceIndex (value);

            // The middle band splits by direction: a rise over _lastValue gives speech 1,
            // otherwise 2. Band 0 stays 0, and any other band becomes 3.
            if (res == 1) {
                ResumeAndStop (_lastValue < value ? 1 : 2);
            } else {
                ResumeAndStop (res == 0 ? 0 : 3);
            }
            SensorsController.sensorsController.CurrentPowerSensor.pressue.MaxValue = 0;
        });
    }
}
