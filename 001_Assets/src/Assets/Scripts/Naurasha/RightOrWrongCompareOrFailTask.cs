
/*
 * Two-measurement comparison whose first reading can end the task. Band 1 from GetResourceIndex
 * stops it with response 1 and FirstPhaseFail; any other band continues with response 2. The
 * second reaction sets isSuccessfull and picks response 3 or 4. Reversed affects the success test
 * only for magnet and electricity; other sensors keep comparePhasesResult.
 */
namespace Assets.Scripts.Naurasha {
    public class RightOrWrongCompareOrFailTask : AbstractTwoMeasurementTask {
        protected readonly int RESOURCE_COUNT = 5;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                var resultRes = GetResourceIndex();
                registerFirstPhase();
                if (resultRes == 1) {
                    _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                    ResumeAndStop(1);
                } else {
                    Resume(2);
                }
            });

            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                // Default result, kept only for sensors other than magnet and electricity.
                isSuccessfull = comparePhasesResult;
                _exitType = exitType;
                if (SensorsController.TypedInstance.ActualSensorType == SensorType.Magnet ||
                    SensorsController.TypedInstance.ActualSensorType == SensorType.Electricity) {
                    // Speech 3 when the second value is strictly larger, otherwise 4; magnet and
                    // electricity readings are compared by magnitude, for both speech and success.
                    isSuccessfull = reversed ? System.Math.Abs(CurrentValue) < System.Math.Abs(_firstPhaseValue) : System.Math.Abs(_firstPhaseValue) < System.Math.Abs(CurrentValue);
                    Resume(3 + (System.Math.Abs(_firstPhaseValue) < System.Math.Abs(CurrentValue) ? 0 : 1));
                } else {
                    // Other sensors compare signed values. Example: first -5 and second 2 give
                    // response 3.
                    Resume(3 + (_firstPhaseValue < CurrentValue ? 0 : 1));
                }
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;
        public override int BordersCount => 1;
    }
}
