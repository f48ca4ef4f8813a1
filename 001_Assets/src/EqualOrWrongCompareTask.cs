/*
 * Two-phase task that succeeds when the two readings' magnitudes lie within borders[0] of each
 * other. The second reaction says speech 2 on a match and 3 otherwise.
 */
using UnityEngine;

public class EqualOrWrongCompareTask : AbstractTwoMeasurementTask {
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
            isSuccessfull = ArePhaseResultsAbsEqual (borders[0]);
            _exitType = exitType;

            Resume (2 + (isSuccessfull ? 0 : 1));
        });
    }

    public override int BordersCount { get { return 1; } }
}
