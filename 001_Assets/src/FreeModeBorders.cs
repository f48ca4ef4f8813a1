/*
 * Free-mode task that always succeeds and stops after saying the speech GetResourceIndex picks for
 * the current reading, with two borders and three speeches configured.
 */
using UnityEngine;
using Debug = Debuger;

public class FreeModeBorders : AbstractFreeModeTask {
    protected readonly int RESOURCE_COUNT = 3;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 2; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            var resource = GetResourceIndex (CurrentValue);

            isSuccessfull = true;
            _exitType = exitType;
            ResumeAndStop (resource);
        });
    }
}
