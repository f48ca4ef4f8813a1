/*
 * Adds two handlers to measurementReactions in order. After the first measurement, a second
 * resource index of 0 ends the task as FirstPhaseFail with speech 1; otherwise speech 2 follows.
 * After the second measurement, the task counts as successful and speech 3 or 4 follows, depending
 * on the phase comparison.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    /// <summary>
    /// Compare task in which normalization is not performed
    /// </summary>
    public class UndemandingCompareTask : AbstractTwoMeasurementTask {
        protected readonly int RESOURCE_COUNT = 5;

        protected override int resourceCount => RESOURCE_COUNT;
        public override int BordersCount => 1;

        public override void SetUp() {
            base.SetUp();

            measurementReactions.Add(reactions => {
                var secondResourceIndex = GetResourceIndex();

                // The first phase is recorded before branching, so both outcomes keep it.
                registerFirstPhase();

                if (secondResourceIndex == 0) {
                    _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                    isSuccessfull = false;

                    ResumeAndStop(1);
                } else {
                    Resume(2);
                }
            });

            measurementReactions.Add(reactions => {
                isSuccessfull = true;
                _exitType = reactions;

                // magic nubmers time!
                if (SensorsController.TypedInstance.ActualSensorType == SensorType.Electricity
                    || SensorsController.TypedInstance.ActualSensorType == SensorType.Magnet) {
                    Resume(2 + (compareAbsPhasesResult ? 1 : 2));
                } else {
                    Resume(2 + (comparePhasesResult ? 1 : 2));
                }
            });
        }
    }
}
