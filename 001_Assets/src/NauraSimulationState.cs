/*
 * Extends the demo state into a simulation that keeps probing for real hardware through a state of
 * type T and hands control to it once the simulation API reports exit. GetConnected starts the
 * emulator value loop and a second loop that runs T's GetConnectedRespond, reports found or not
 * found, waits DELAY_GET_CONNECTED and repeats. Both loops check exitSimulation on each turn, and
 * the first to see it switch to the T instance made in GetConnected.
 */
using Assets.Scripts.Naurasha;
using System;
using System.Linq;
using System.Threading.Tasks;

public partial class NauraSimulationState<T> : NauraDemoState where T : ISensorsState, new()
{
    private readonly SimulationApi simulationApi;
    private T nextSensorState;

    protected const int DELAY_GET_CONNECTED = 300;

    public NauraSimulationState(SimulationApi simulationApi)
    {
        this.simulationApi = simulationApi;

        // Removing before adding keeps this instance's handler from being registered twice.
        MissionControl.OnContinueSimulation -= ResetSimulatedSensors;
        MissionControl.OnContinueSimulation += ResetSimulatedSensors;
    }

    public override void GetConnected()
    {
        UnityEngine.Debug.LogError("Simulated GetConnected");
        // A new T is created on every GetConnected; StopReading and FinishState call it, so they
        // expect GetConnected to have run.
        nextSensorState = new T();
        if (simulationApi.exitSimulation())
        {
            SensorsController.ManagedInstance.SwitchSensorState(nextSensorState);
            return;
        }
        base.GetConnected();
        CheckTStateConnected();
    }

    public override void GetCurrentValue()
    {
        if (simulationApi.exitSimulation())
        {
            SensorsController.ManagedInstance.SwitchSensorState(nextSensorState);
            // Disconnects the sensors with no id and hides the emulator; returning without calling
            // the base ends the value loop.
            StopReading();
            return;
        }

        base.GetCurrentValue();
    }

    private void StopReading()
    {
        SensorEmulatorController.Instance.Hide();
        var sensors = SensorsController.ManagedInstance.Sensors.Values.Where((sens) => string.IsNullOrEmpty(sens.SensorData.GetSpecificData<NauraSensorData>().id));
        foreach (var sensor in sensors)
        {
            SensorsController.ManagedInstance.DisconnectSensor(sensor.SensorData.GetSpecificData<NauraSensorData>().id, false);
        }
    }

    public override void StopReading(ISensor sensor)
    {
        StopReading();
        nextSensorState.FinishState();
    }

    public override void FinishState()
    {
        nextSensorState.FinishState();
    }

    private void ResetSimulatedSensors()
    {
        foreach (SensorType type in Enum.GetValues(typeof(SensorType)))
        {
            // Only types whose TryGetSensorOfType result has Item1 false get a new simulated
            // sensor, so gaps are filled without replacing existing sensors.
            if (!SensorsController.Instance.TryGetSensorOfType(type).Item1)
            {
                var nextSensor = CreateSensor(type)();
                SensorsController.ManagedInstance.SetConnectedSensor(nextSensor, false);
            }
        }
    }

    /// <summary>
    /// Lets the hardware state look for devices once; clk reports what it found.
    /// </summary>
    private void CheckTStateConnected()
    {
        SensorsController.ManagedInstance.SendGetConnected(new SensorRequest(nextSensorState.GetConnectedRespond, clk,
            SensorsController.TypedInstance.ActualSensorType, SensorRequest.RequestType.GetConnected, cancellationToken));
    }

    private async void clk(string answer)
    {
        if (simulationApi.exitSimulation())
        {
            return;
        }

        // Any reading registered by T's scan counts as a sensor found.
        if (SensorsController.ManagedInstance.AnySensorInReadingProcess)
        {
            UnityEngine.Debug.Log("Обнаружен датчик");
            simulationApi.foundSensor();
        }
        else
        {
            UnityEngine.Debug.Log("Датчики не обнаружены");
            simulationApi.notFoundSensor();
        }
        // This delay takes no token; the next probe is then queued, and the chain stops at the
        // exitSimulation check above.
        await System.Threading.Tasks.Task.Delay(DELAY_GET_CONNECTED);

        CheckTStateConnected();
    }
}
