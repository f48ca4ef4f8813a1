/*
 * Two-phase comparison where each reading must stay under borders[1] in magnitude. A first reading
 * at or above it ends the task with speech 2 as a first-phase failure. A first reading under
 * borders[0] marks the first object as spoiled. The second phase succeeds only with an unspoiled
 * first reading and a second reading under borders[0] (speech 6). A spoiled first gives speech 3
 * or 5, an unspoiled first with a larger second gives 4, and a second over borders[1] gives 7.
 */
using UnityEngine;

public class ObjectCompareTask : AbstractTwoMeasurementTask {
    protected bool isFirstSpoiled;

    protected readonly int RESOURCE_COUNT = 8;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 2; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            isSuccessfull = IsAbsLessThen (borders[1]);
            if (isSuccessfull) {
                isFirstSpoiled = IsAbsLessThen (borders[0]);

                registerFirstPhase ();
                Resume (1);
            } else {
                // This overrides the exit type passed in, so the stop is reported as a first-phase
                // failure.
                _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                ResumeAndStop (2);
            }
        });
        measurementReactions.Add ((exitType) => {
            isSuccessfull = IsAbsLessThen (borders[1]);
            _exitType = exitType;

            if (isSuccessfull) {
                if (isFirstSpoiled) {
                    isSuccessfull = false;
                    Resume (IsAbsLessThen (borders[0]) ? 3 : 5);
                } else {
                    isSuccessfull = IsAbsLessThen (borders[0]);
                    bool b = isSuccessfull;
                    Resume (b ? 6 : 4);
                }
            } else {
                Resume (7);
            }
        });
    }
}
