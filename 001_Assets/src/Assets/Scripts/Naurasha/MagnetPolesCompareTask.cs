/*
 * Two-measurement pole comparison. A near-zero first reading stops with response 3 and a positive
 * one stops with 2; only a negative first reading continues. The second reading succeeds with
 * response 7 only with the opposite sign and equal magnitude within borders[1].
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class MagnetPolesCompareTask : AbstractTwoMeasurementTask {
        protected readonly int RESOURCE_COUNT = 7;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                registerFirstPhase();
                if (IsAbsLessThen(borders[0])) { ResumeAndStop(3); } else {
                    // The sign is read from the current sensor's value directly rather than
                    // through CurrentValue.
                    if (SensorsController.TypedInstance.CurrentSensor.CurrentValue < 0) {//N - S - +
                        Resume();
                    } else {
                        ResumeAndStop(2);//N + S -
                    }
                }
            });

            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                _exitType = exitType;
                // Starts false; only the equal-magnitude branch sets it to true.
                isSuccessfull = false;
                if (IsAbsLessThen(borders[0])) {
                    Resume(4);
                } else if (CurrentValue * _firstPhaseValue > 0d) {
                    Resume(5);
                } else {
                    if (ArePhaseResultsAbsEqual(borders[1])) {
                        isSuccessfull = true;
                        Resume(7);
                    } else {
                        Resume(6);
                    }
                }
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount => 2;
    }
}
