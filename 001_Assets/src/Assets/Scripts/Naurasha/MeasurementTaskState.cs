/*
 * During measurement, speed-up ends the breaker phase with UserSpeedUp and does not turn on
 * mission speed-up.
 */
namespace Assets.Scripts.Naurasha {
    public class MeasurementTaskState : BaseTaskState {

        public override void SpeedUp() {
            BaseTaskBreaker.instance.ShutDownBySpeedUp();
        }
    }
}
