/*
 * Two-phase comparison that ends early when a reading is near zero by borders[0]. A zero first
 * reading stops with speech 1, and a zero second reading fails with speech 3. Otherwise
 * compareAbsPhasesResult picks speech 5 or 4, while reversed mode succeeds either way.
 */
using UnityEngine;

public class DoubleFailCompareTask : AbstractTwoMeasurementTask {
    protected readonly int RESOURCE_COUNT = 6;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            registerFirstPhase ();
            
            if (IsAbsLessThen (borders[0])) {
                ResumeAndStop (1);
            } else {
                Resume (2);
            }
        });
        measurementReactions.Add ((exitType) => {
            if (IsAbsLessThen (borders[0])) {
                isSuccessfull = false;
                Resume (3);
            } else {
                isSuccessfull = reversed || compareAbsPhasesResult;
                _exitType = exitType;

                // Example: first -2, second 3 gives |2| <= |3|, so speech 5; first 3, second 2
                // gives speech 4.
                Resume (3 + (compareAbsPhasesResult ? 2 : 1));
            }
        });
    }

    public override int BordersCount { get { return 1; } }
}
