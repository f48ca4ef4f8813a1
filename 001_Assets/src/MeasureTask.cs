/*
 * Single-measurement task that says speech GetResourceIndex()+1 and succeeds only when the index
 * is 1, with two borders configured.
 */
using UnityEngine;

public class MeasureTask : AbstractOneMeasurementTask {
    protected readonly int RESOURCE_COUNT = 4;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 2; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            int resourceIndex = GetResourceIndex ();
            isSuccessfull = resourceIndex == 1;
            _exitType = exitType;
            Resume (resourceIndex + 1); //ответ(0 - незнаю), больше, норм, меньше
        });
    }
}
