/*
 * Runs a simulated session with no hardware: sensors come from factories and values from
 * SensorEmulatorController. GetConnected sets up the emulator for the actual sensor type and
 * starts a self-repeating value loop. In that loop each request waits CURRENT_VALUE_DELAY, and its
 * callback pushes the emulator's current value to the current sensor before queueing the next
 * request. The loop and StopGetConnected share one cancellation source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

public class NauraDemoState : ISensorsState
{
    protected const int CURRENT_VALUE_DELAY = 300;
    protected CancellationTokenSource cancellationToken;

    public bool SensorSimulated => true;

    public CancellationTokenSource CancellationTokenSource => cancellationToken;

    public NauraDemoState()
    {
        cancellationToken = new CancellationTokenSource();
    }

    public virtual Func<ISensor> CreateSensor(SensorType sensorType)
    {
        // Returns a factory, not a sensor: Sound and Pulse get simulation subclasses, Power the
        // regular power sensor, and any other type a plain NauraSensor.
        switch (sensorType)
        {
            case SensorType.Sound:
                return () => new NauraSimulationSoundSensor();
            case SensorType.Power:
                return () => new NauraPowerSensor();
            case SensorType.Pulse:
                return () => new NauraSimulationPulseSensor();
            default:
                return () => new NauraSensor(sensorType);
        }
    }

    public async Task<string> GetConnectedRespond()
    {
        return "Get connected";
    }

    public async Task<string> GetCurrentValueRespond()
    {
        // At 300 ms per request the loop yields about three values a second; cancellation makes
        // the delay throw.
        await Task.Delay(CURRENT_VALUE_DELAY, cancellationToken.Token).ConfigureAwait(false);
        return "Ready next value";
    }

    public async Task<string> GetStopReadingRespond()
    {
        return "Stop reading respond";
    }

    public virtual void GetConnected()
    {
        SensorEmulatorController.Instance.SetLab(SensorsController.TypedInstance.ActualSensorType);
        GetCurrentValue();
    }

    public virtual void StartReading()
    {
    }

    public virtual void GetCurrentValue()
    {
        SensorsController.ManagedInstance.SendWithToken(new SensorRequest(
            request: GetCurrentValueRespond,
            callback: (answer) =>
            {
                // An error answer ends the loop, because GetCurrentValue is not called again on
                // this path.
                if (SensorsController.ERRORS.Contains(answer))
                {
                    return;
                }

                var currentSensor = SensorsController.TypedInstance.CurrentSensor;
                currentSensor.SetNewValues(new System.Collections.Generic.List<float>() { SensorEmulatorController.Instance.Value }, currentSensor.ActiveHardwarePort);

                // Queues the next request from inside the callback, which is what forms the loop.
                GetCurrentValue();
            },
            sensorType: SensorsController.TypedInstance.ActualSensorType,
            requestType: SensorRequest.RequestType.GetCurrentValue,
            cancellationToken: cancellationToken));
    }

    public virtual void StopReading(ISensor sensor)
    {
        SensorEmulatorController.Instance.Hide();
        SensorsController.ManagedInstance.AfterStopReading();
    }

    public virtual void FinishState()
    {
    }

    public void StopGetConnected()
    {
        // Cancels the shared source, which also stops the value loop started by GetCurrentValue.
        cancellationToken?.Cancel();
    }

    public void SwitchHardwarePort(string sensorID, SensorType sensorType)
    {
    }
}
