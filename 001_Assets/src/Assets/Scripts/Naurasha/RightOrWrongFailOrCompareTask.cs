
/*
 * Two-measurement comparison whose first reading can end the task. Band 0 from GetResourceIndex
 * stops it with response 1, FirstPhaseFail and a failed result; any other band continues with
 * response 2. The second reaction picks response 3 or 4 from the phase values.
 */
namespace Assets.Scripts.Naurasha {
    public class RightOrWrongFailOrCompareTask : AbstractTwoMeasurementTask {
        protected readonly int RESOURCE_COUNT = 5;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                var resultRes = GetResourceIndex();
                registerFirstPhase();
                if (resultRes == 0) {
                    _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                    isSuccessfull = false;
                    ResumeAndStop(1);
                } else {
                    Resume(2);
                }
            });

            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                isSuccessfull = comparePhasesResult;
                _exitType = exitType;
                if (SensorsController.TypedInstance.ActualSensorType == SensorType.Magnet ||
                    SensorsController.TypedInstance.ActualSensorType == SensorType.Electricity) {
                    // For magnet and electricity, compareAbsPhasesResult replaces the
                    // comparePhasesResult set above.
                    isSuccessfull = compareAbsPhasesResult;
                    // Ties go to response 3 because of <=. Example: first 4 and second -4 on a
                    // magnet sensor compare as 4 <= 4 and give 3.
                    Resume(3 + (System.Math.Abs(_firstPhaseValue) <= System.Math.Abs(CurrentValue) ? 0 : 1));
                } else {
                    Resume(3 + (_firstPhaseValue <= CurrentValue ? 0 : 1));
                }
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;
        public override int BordersCount => 1;
    }
}
