/*
 * Two-phase task that classes each reading as zero or non-zero by borders[0], then compares
 * magnitudes. The first reaction stores the reading and says speech 2 for zero or 1 otherwise. In
 * normal mode, success needs at least one non-zero reading; in reversed mode, it needs at least
 * one zero reading. When the first reading is of the kind that leads to comparing, speech 5 marks
 * magnitudes within borders[1] of each other; otherwise compareAbsPhasesResult picks speech 4 or
 * 3.
 */
using UnityEngine;

public class CompetitionTask : AbstractTwoMeasurementTask {
    private bool _firstPhaseZero;
    protected readonly int RESOURCE_COUNT = 7;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            _firstPhaseZero = IsAbsLessThen (borders[0]);
            registerFirstPhase ();
            Resume (_firstPhaseZero ? 2 : 1);
        });
        measurementReactions.Add ((exitType) => {
            _exitType = exitType;
            var currentZero = IsAbsLessThen (borders[0]);

            // Example, normal mode: zero then zero gives false and speech 6, while zero then 2.0
            // gives true and speech 4.
            isSuccessfull = reversed ? _firstPhaseZero || currentZero : (!_firstPhaseZero || !currentZero);


            if (reversed) {
                if (!_firstPhaseZero) {
                    Resume (currentZero ? 4 : 6);
                    if (!currentZero) {
                        isSuccessfull = false;
                    }
                } else {
                    if (ArePhaseResultsAbsEqual (borders[1])) {
                        Resume (5);
                    } else {
                        Resume (compareAbsPhasesResult ? 4 : 3);
                    }
                }
            } else {
                if (_firstPhaseZero) {
                    Resume (currentZero ? 6 : 4);
                    if (currentZero) {
                        isSuccessfull = false;
                    }
                } else {
                    if (ArePhaseResultsAbsEqual (borders[1])) {
                        Resume (5);
                    } else {
                        Resume (compareAbsPhasesResult ? 4 : 3);
                    }
                }
            }
        });
    }

    public override int BordersCount { get { return 2; } }
}
