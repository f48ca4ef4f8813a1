using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GarvoTro;
using UnityEngine;

/// <summary>
/// Entry point of the sensor layer: one controller, reached through the views Instance, TypedInstance
/// and ManagedInstance. It owns the current sensor state (the backend), the connected sensors keyed by
/// ID, the ports being read, the queue of sensors waiting to start reading, and the events about them.
/// Requests sent by the states run asynchronously; their callbacks continue on the caller's context.
/// </summary>
public class SensorsController : ISensorsController, ISensorsControllerTyped, ISensorsControllerManaged, ISensorsControllerParallel
{
    /// <summary>
    /// The answer a request gets when it throws; states compare answers against ERRORS.
    /// </summary>
    public const string ERROR = "error";
    public static readonly List<string> ERRORS = new List<string> { ERROR };

    private static readonly SensorsController controller = new SensorsController();

    public static ISensorsController Instance => controller;
    public static ISensorsControllerTyped TypedInstance => controller;
    public static ISensorsControllerManaged ManagedInstance => controller;

    private ISensorsState currentState;
    private readonly ConcurrentDictionary<string, ISensor> sensors = new ConcurrentDictionary<string, ISensor>();
    private readonly ConcurrentDictionary<string, bool> connectedAtStart = new ConcurrentDictionary<string, bool>();
    /// <summary>
    /// Ports being read, with the device type code found on each ("" until the ID answer arrives).
    /// </summary>
    private readonly ConcurrentDictionary<string, string> readingPorts = new ConcurrentDictionary<string, string>();
    private readonly ConcurrentQueue<Action> startReadingActions = new ConcurrentQueue<Action>();

    public event Action<SensorOutputData> OnSensorValueUpdated;
    public event Action<ISensor, bool> OnSensorStateChanged;
    public event Action<ISensor, int, bool> OnSensorPortSwitched;
    public event Action<bool> ResetSensorMaxValueEvent;
    public event Action OnStopReading;
    private event Action<string, bool> OnSensorIDStateChanged;
    private event Action<string, int, bool> OnSensorIDPortSwitched;

    event Action<string, bool> ISensorsControllerParallel.OnSensorStateChanged
    {
        add { OnSensorIDStateChanged += value; }
        remove { OnSensorIDStateChanged -= value; }
    }

    event Action<string, int, bool> ISensorsControllerParallel.OnSensorPortSwitched
    {
        add { OnSensorIDPortSwitched += value; }
        remove { OnSensorIDPortSwitched -= value; }
    }

    #region State

    public bool SensorSimulated => currentState != null && currentState.SensorSimulated;

    /// <summary>
    /// A running backend is stopped first, so only one state scans and reads at a time.
    /// </summary>
    public void SetStateAndRunSensors(SensorStateName stateName)
    {
        if (currentState != null)
        {
            HardStopReading();
        }
        SwitchSensorState(CreateState(stateName));
    }

    private static ISensorsState CreateState(SensorStateName stateName)
    {
        switch (stateName)
        {
            case SensorStateName.Demo:
                return new NauraDemoState();
            case SensorStateName.DrasavoWinSchoolSimulation:
                return new NauraSimulationState<NauraWinSensorState<ForSchoolSensor>>(SimulationApi.ChooseSimulationApi());
            case SensorStateName.DrasavoAndroidSchoolSimulation:
                return new NauraSimulationState<NauraAndroidSensorState<ForSchoolSensor>>(SimulationApi.ChooseSimulationApi());
            case SensorStateName.DrasavoWinHomeSimulation:
                return new NauraSimulationState<NauraWinSensorState<ForHomeSensor>>(SimulationApi.ChooseSimulationApi());
            case SensorStateName.DrasavoAndroidHomeSimulation:
                return new NauraSimulationState<NauraAndroidSensorState<ForHomeSensor>>(SimulationApi.ChooseSimulationApi());
            case SensorStateName.DrasavoWinSensor:
                return new NauraWinSensorState<ForSchoolSensor>();
            case SensorStateName.DrasavoAndroidSensor:
                return new NauraAndroidSensorState<ForSchoolSensor>();
            case SensorStateName.DrasavoHomeWinSensor:
                return new NauraWinSensorState<ForHomeSensor>();
            case SensorStateName.DrasavoHomeAndroidSensor:
                return new NauraAndroidSensorState<ForHomeSensor>();
            case SensorStateName.DrasavoLinuxSensor:
                return new NauraLinuxSensorState<ForSchoolSensor>();
            case SensorStateName.GarvoTroSensor:
                return new GarvoTroSensorState();
            case SensorStateName.DrasavoWinParallelSensorState:
                // The parallel reader names its ports the Linux way when it runs there.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    return new DrasavoLinuxParallelSensorState<ForSchoolSensor>();
                return new NauraWinParallelSensorState<ForSchoolSensor>();
            default:
                throw new ArgumentOutOfRangeException(nameof(stateName), stateName, "No sensor state of this name");
        }
    }

    /// <summary>
    /// The old state only stops scanning: its sensors stay until it or the new state removes them (the
    /// simulation hands over to the hardware state this way). A simulated state gets a sensor of the
    /// actual type at once, since no hardware announces one.
    /// </summary>
    public void SwitchSensorState(ISensorsState newState)
    {
        var oldState = currentState;
        currentState = newState;
        oldState?.StopGetConnected();

        if (newState.SensorSimulated && ActualSensorType != SensorType.Undefined && !TryGetSensorOfType(ActualSensorType).Item1)
        {
            SetConnectedSensor(newState.CreateSensor(ActualSensorType)(), true);
        }
        newState.GetConnected();
    }

    /// <summary>
    /// Stops the backend at once (scene change): scanning and reading end, ports and queues are
    /// dropped, OnStopReading is raised and the sensors are forgotten without events.
    /// </summary>
    public void HardStopReading()
    {
        var state = currentState;
        currentState = null;
        if (state != null)
        {
            state.StopGetConnected();
            state.FinishState();
        }
        ClearStartReadingQueue();
        ClearAllReadings();
        ExecuteOnStopReading();
        ClearSensors();
    }

    /// <summary>
    /// The tail of a state's StopReading: listeners hear of the stop, then the sensors are dropped.
    /// </summary>
    public void AfterStopReading()
    {
        ExecuteOnStopReading();
        ClearSensors();
    }

    public void ExecuteOnStopReading()
    {
        OnStopReading?.Invoke();
    }

    public void ReactivateMultiSensor(string sensorID, SensorType sensorType)
    {
        currentState?.SwitchHardwarePort(sensorID, sensorType);
    }

    #endregion

    #region Requests

    public void SendGetConnected(SensorRequest request)
    {
        Execute(request);
    }

    public void SendWithToken(SensorRequest sensorRequest)
    {
        Execute(sensorRequest);
    }

    /// <summary>
    /// Runs the request and hands its answer to the callback. A cancelled request gets no callback;
    /// a request that throws answers ERROR.
    /// </summary>
    private async void Execute(SensorRequest request)
    {
        var tokenSource = request.cancellationToken;
        if (tokenSource != null && tokenSource.IsCancellationRequested)
            return;

        string answer;
        try
        {
            answer = await request.request();
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Sensor request {request.requestType} failed: {e.Message}");
            answer = ERROR;
        }

        if (tokenSource != null && tokenSource.IsCancellationRequested)
            return;

        try
        {
            request.callback?.Invoke(answer);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public async void SendWithToken(SensorRequestSDK sensorRequest)
    {
        var token = sensorRequest.cancellationToken;
        if (token.IsCancellationRequested)
            return;

        (GarvoTroApi.GarvoTroStatus, float[][]) answer;
        try
        {
            answer = await sensorRequest.request();
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Sensor request of {sensorRequest.sensorID} failed: {e.Message}");
            answer = (GarvoTroApi.GarvoTroStatus.SE_GENERAL_ERROR, null);
        }

        if (token.IsCancellationRequested)
            return;

        try
        {
            sensorRequest.callback?.Invoke(answer);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    #endregion

    #region Reading process

    /// <summary>
    /// Refused (false) when the port is already being read.
    /// </summary>
    public bool AddNewReading(string reading)
    {
        return readingPorts.TryAdd(reading, string.Empty);
    }

    public bool HasKeyInReadingProcess(string port) => readingPorts.ContainsKey(port);

    public bool AnySensorInReadingProcess => !readingPorts.IsEmpty;

    /// <summary>
    /// Null once the port has left the reading process.
    /// </summary>
    public string GetReadingPortName(string port)
    {
        return readingPorts.TryGetValue(port, out var name) ? name : null;
    }

    /// <summary>
    /// Only a port still in the reading process is named; a removed port stays removed.
    /// </summary>
    public void SetReadingPortName(string port, string name)
    {
        if (readingPorts.ContainsKey(port))
            readingPorts[port] = name;
    }

    /// <summary>
    /// The ports being read that are no longer among the present ones.
    /// </summary>
    public KeyValuePair<string, string>[] GetDisconnectedPorts(string[] ports)
    {
        return readingPorts.Where(pair => !ports.Contains(pair.Key)).ToArray();
    }

    public void ClearAllReadings()
    {
        readingPorts.Clear();
    }

    /// <summary>
    /// The delay is in milliseconds; it lets a closed port settle before it can be probed again.
    /// </summary>
    public async Task<bool> TryRemovePortAfterDelay(string port, int delay)
    {
        if (delay > 0)
            await Task.Delay(delay);
        return readingPorts.TryRemove(port, out _);
    }

    public void AddNewStartReadingAction(Action startReadingSensor)
    {
        startReadingActions.Enqueue(startReadingSensor);
    }

    /// <summary>
    /// Starts every sensor found since the last call, in the order found.
    /// </summary>
    public void TryStartReadingSensors()
    {
        while (startReadingActions.TryDequeue(out var startReading))
        {
            startReading();
        }
    }

    public void ClearStartReadingQueue()
    {
        startReadingActions.Clear();
    }

    #endregion

    #region Sensors

    public ConcurrentDictionary<string, ISensor> Sensors => sensors;

    /// <summary>
    /// A sensor is keyed by its ID; simulated sensors have no ID and are keyed by their type.
    /// </summary>
    private static string KeyOf(ISensor sensor) => string.IsNullOrEmpty(sensor.ID) ? sensor.Type.ToString() : sensor.ID;

    /// <summary>
    /// False when a sensor with the same key is already connected; listeners hear only of a new one.
    /// </summary>
    public bool SetConnectedSensor(ISensor connectedSensor, bool isConnectedAtStart = false)
    {
        var key = KeyOf(connectedSensor);
        if (!sensors.TryAdd(key, connectedSensor))
            return false;

        if (isConnectedAtStart)
            connectedAtStart[key] = true;
        AddSensorToUpdate(connectedSensor, true);
        return true;
    }

    public void SetConnectedSensors(List<ISensor> sensorsToConnect)
    {
        foreach (var sensor in sensorsToConnect)
        {
            SetConnectedSensor(sensor);
        }
    }

    /// <summary>
    /// Removes the sensor and tells the listeners. With withRemoval its record of having been there at
    /// start goes too, so its next connection counts as a new one.
    /// </summary>
    public (bool, ISensor) DisconnectSensor(string serialNumber, bool withRemoval)
    {
        var sensor = GetSensor(serialNumber);
        if (sensor == null)
            return (false, null);

        var key = KeyOf(sensor);
        if (!sensors.TryRemove(key, out sensor))
            return (false, null);

        if (withRemoval)
            connectedAtStart.TryRemove(key, out _);
        AddSensorToUpdate(sensor, false);
        return (true, sensor);
    }

    /// <summary>
    /// Forgets every sensor without events; used when reading stops as a whole.
    /// </summary>
    public void ClearSensors()
    {
        sensors.Clear();
        connectedAtStart.Clear();
    }

    public void AddSensorToUpdate(ISensor sensor, bool state)
    {
        OnSensorStateChanged?.Invoke(sensor, state);
        OnSensorIDStateChanged?.Invoke(sensor.ID, state);
    }

    void ISensorsControllerParallel.AddSensorToUpdate(string sensorID, bool newState)
    {
        var sensor = GetSensor(sensorID);
        if (sensor != null)
            AddSensorToUpdate(sensor, newState);
        else
            OnSensorIDStateChanged?.Invoke(sensorID, newState);
    }

    public void InvokeSensorPortSwitched(ISensor sensor, int port, bool state)
    {
        OnSensorPortSwitched?.Invoke(sensor, port, state);
        OnSensorIDPortSwitched?.Invoke(sensor.ID, port, state);
    }

    void ISensorsControllerParallel.InvokeSensorPortSwitched(string id, int port, bool state)
    {
        var sensor = GetSensor(id);
        if (sensor != null)
            InvokeSensorPortSwitched(sensor, port, state);
        else
            OnSensorIDPortSwitched?.Invoke(id, port, state);
    }

    public void SensorValueUpdate(SensorOutputData sensorOutputData)
    {
        OnSensorValueUpdated?.Invoke(sensorOutputData);
    }

    public IEnumerable<KeyValuePair<string, ISensor>> GetSensors() => sensors;

    public bool AnySensorConnected() => !sensors.IsEmpty;

    public bool HasSensor(string sensorID) => GetSensor(sensorID) != null;

    /// <summary>
    /// Looks the sensor up by its key, then by its ID (null when neither is connected).
    /// </summary>
    public ISensor GetSensor(string sensorID)
    {
        if (sensorID == null)
            return null;
        if (sensors.TryGetValue(sensorID, out var sensor))
            return sensor;
        return sensors.Values.FirstOrDefault(s => s.ID == sensorID);
    }

    public bool TryGetSensor(string sensorID, out ISensor sensor)
    {
        sensor = GetSensor(sensorID);
        return sensor != null;
    }

    /// <summary>
    /// The code is the device's model code (e.g. "M501"), kept as the sensor's name.
    /// </summary>
    public bool TryGetSensorByCode(string code, out ISensor sensor)
    {
        sensor = sensors.Values.FirstOrDefault(s => s.SensorData.sensorName == code);
        return sensor != null;
    }

    public SensorData GetSensorData(string sensorID) => GetSensor(sensorID)?.SensorData;

    public SensorType GetSensorType(string sensorID) => GetSensor(sensorID)?.Type ?? SensorType.Undefined;

    public string GetSensorName(string sensorID) => GetSensor(sensorID)?.GetSensorName();

    /// <summary>
    /// -1 when the sensor is not connected.
    /// </summary>
    public int GetSensorHWPort(string sensorID) => GetSensor(sensorID)?.ActiveHardwarePort ?? -1;

    public (bool, ISensor) TryGetSensorOfType(SensorType type)
    {
        var sensor = sensors.Values.FirstOrDefault(s => s.Type == type);
        return (sensor != null, sensor);
    }

    public bool IsSensorConnectedAtStart(string sensorID)
    {
        var sensor = GetSensor(sensorID);
        return sensor != null && connectedAtStart.ContainsKey(KeyOf(sensor));
    }

    #endregion

    #region Actual sensor

    /// <summary>
    /// The type the current scene works with; Undefined until a scene sets it.
    /// </summary>
    public SensorType ActualSensorType { get; private set; } = SensorType.Undefined;

    public void SetActualSensorType(SensorType sensorType)
    {
        ActualSensorType = sensorType;
    }

    public ISensor CurrentSensor => TryGetSensorOfType(ActualSensorType).Item2;

    public bool IsCurrentSensorConnected() => CurrentSensor != null;

    public NauraPowerSensor CurrentPowerSensor => CurrentSensor as NauraPowerSensor;

    public NauraSoundSensor CurrentSoundSensor => CurrentSensor as NauraSoundSensor;

    public NauraPulseSensor CurrentPulseSensor => CurrentSensor as NauraPulseSensor;

    public void ResetSensorMaxValue(bool enableSpeedUp)
    {
        ResetSensorMaxValueEvent?.Invoke(enableSpeedUp);
    }

    #endregion
}
