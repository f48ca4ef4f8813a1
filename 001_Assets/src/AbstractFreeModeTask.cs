/*
 * Free-mode base that records the starting reading, starts measurement 0 at once unless the game
 * is paused, and ends with TimePassed when the result phase arrives.
 */
using System;

public abstract class AbstractFreeModeTask : AbstractOneMeasurementTask
{
    protected double _lastValue;

    protected override void OnStart()
    {
        _lastValue = CurrentValue;
        eventDatails.AddValue(_lastValue);
        if (!PauseController.instance.isPaused) Measure(0);
        if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Power)
        {
            // For power sensors the pressure maximum is reset to 0 at each start.
            SensorsController.sensorsController.CurrentPowerSensor.pressue.MaxValue = 0;
        }
    }

    protected override void Result()
    {
        _exitType = BaseTaskBreaker.ExitType.TimePassed;
        ReportTaskStop();
    }
}
