/*
 * Single-measurement task that says speech GetResourceIndex()+1 and succeeds on index 1, or on
 * index 0 when reversed, with one border configured.
 */
using UnityEngine;

public class RightOrWrongTask : AbstractOneMeasurementTask {
    protected readonly int RESOURCE_COUNT = 3;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 1; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            int value = GetResourceIndex ();
            isSuccessfull = reversed ? value == 0 : value == 1;
            _exitType = exitType;
            Resume (value + 1);
        });
    }
}
