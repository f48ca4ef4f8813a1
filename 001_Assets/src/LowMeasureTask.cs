/*
 * Single-measurement task that says speech GetResourceIndex()+1 and succeeds only when the index
 * is 0, using two borders.
 */
using UnityEngine;
using Debug = Debuger;

public class LowMeasureTask : AbstractOneMeasurementTask {
    protected readonly int RESOURCE_COUNT = 4;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 2; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            int res = GetResourceIndex ();
            isSuccessfull = res == 0;
            _exitType = exitType;
            Resume (res + 1);
        });
    }
}
