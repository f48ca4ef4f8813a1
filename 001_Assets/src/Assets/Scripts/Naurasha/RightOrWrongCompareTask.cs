/*
 * Records the first measurement without checks, then succeeds when the phase comparison holds.
 * Electricity and magnet sensors use compareAbsPhasesResult and the rest use comparePhasesResult;
 * response 2 means success and 3 failure.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class RightOrWrongCompareTask : AbstractTwoMeasurementTask {
        protected readonly int RESOURCE_COUNT = 4;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                registerFirstPhase();
                Resume();
            });

            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                if (SensorsController.TypedInstance.ActualSensorType == SensorType.Electricity ||
                   SensorsController.TypedInstance.ActualSensorType == SensorType.Magnet) {
                    isSuccessfull = compareAbsPhasesResult;
                } else {
                    isSuccessfull = comparePhasesResult;
                }
                _exitType = exitType;
                Resume(isSuccessfull ? 2 : 3);
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;
    }
}
