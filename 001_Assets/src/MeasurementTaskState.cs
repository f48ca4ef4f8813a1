/// <summary>
/// Speeding up during a measurement shuts the task down through the breaker.
/// </summary>
public class MeasurementTaskState : BaseTaskState
{
    public override void SpeedUp()
    {
        BaseTaskBreaker.instance.ShutDownBySpeedUp();
    }
}
