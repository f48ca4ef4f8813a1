/*
 * Two-phase pole comparison. The first reading must be non-zero and negative to go on; a zero
 * reading stops with speech 3 and a positive one with speech 2. The second reading succeeds only
 * when its sign is opposite and its magnitude lies within borders[1] of the first, giving speech
 * 7. A zero second reading gives 4, the same sign gives 5, and unequal magnitudes give 6.
 */
using UnityEngine;

public class MagnetPolesCompareTask : AbstractTwoMeasurementTask {
    protected readonly int RESOURCE_COUNT = 7;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 2; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            registerFirstPhase ();
            
            var zero = IsAbsLessThen (borders[0]);
            if (zero)
                ResumeAndStop (3);
            else if (SensorsController.sensorsController.CurrentSensor.CurrentValue < 0)
                Resume ();
            else
                ResumeAndStop (2);
        });
        measurementReactions.Add ((exitType) => {
            _exitType = exitType;

            isSuccessfull = false;

            var zero = IsAbsLessThen (borders[0]);

            if (zero) {
                Resume (4);
            } else if (CurrentValue * _firstPhaseValue > 0) {
                Resume (5);
            } else if (ArePhaseResultsAbsEqual (borders[1])) {
                isSuccessfull = true;
                Resume (7);
            } else {
                Resume (6);
            }
        });
    }
}
