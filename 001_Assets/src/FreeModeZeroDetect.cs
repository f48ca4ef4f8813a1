/*
 * Free-mode task that always succeeds. A reading under borders[0] gives speech 2; otherwise it
 * gives 0 if the reading rose above _lastValue and 1 if not.
 */
using UnityEngine;

public class FreeModeZeroDetect : AbstractFreeModeTask {
    private const int RESOURCE_COUNT = 3;

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            int resource = CurrentValue < borders[0] ? 2 : (_lastValue < CurrentValue ? 0 : 1); //нагрев, похолодание, 0

            isSuccessfull = true;
            _exitType = exitType;
            ResumeAndStop (resource);
        });
    }

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 1; } }
}
