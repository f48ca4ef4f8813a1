/*
 * Parallel sensor controller contract. It has a concurrent sensor map keyed by string ID, events
 * for sensor state changes and port switches, and methods that take the same ID, port and state
 * arguments as those events.
 */
using System;
using System.Collections.Concurrent;

public interface ISensorsControllerParallel
{
    ConcurrentDictionary<string, ISensor> Sensors { get; }
    event Action<string, bool> OnSensorStateChanged;
    void AddSensorToUpdate(string sensorID, bool newState);
    void ReactivateMultiSensor(string sensorID, SensorType sensorType);
    event Action<string, int, bool> OnSensorPortSwitched;
    void InvokeSensorPortSwitched(string id, int port, bool state);
}
