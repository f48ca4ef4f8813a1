/*
 * Free-mode task that always succeeds. It says speech 0 when the reading dropped below _lastValue,
 * and speech 1 when it rose or stayed equal.
 */
using UnityEngine;

public class FreeMode : AbstractFreeModeTask {
    protected readonly int RESOURCE_COUNT = 2;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            var resource = _lastValue > CurrentValue ? 0 : 1;

            isSuccessfull = true;
            _exitType = exitType;
            ResumeAndStop (resource);
        });
    }
}
