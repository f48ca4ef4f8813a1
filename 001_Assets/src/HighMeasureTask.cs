/*
 * Single-measurement task that says speech GetResourceIndex()+1, skipping speech 0, and succeeds
 * only when the index is 2.
 */
using UnityEngine;

public class HighMeasureTask : AbstractOneMeasurementTask {
    protected readonly int RESOURCE_COUNT = 4;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 2; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            int res = GetResourceIndex ();
            isSuccessfull = res == 2;
            _exitType = exitType;
            Resume (res + 1);
        });
    }
}
