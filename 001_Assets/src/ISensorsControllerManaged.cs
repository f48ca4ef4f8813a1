/*
 * Contract of the managed sensor controller. It sets a sensor state by name, sends requests, and
 * tracks which ports are in a reading process and their names. It keeps a concurrent map of
 * sensors by string key and routes connections, disconnections, state switches and value updates.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GarvoTro;

public interface ISensorsControllerManaged {

	void SetStateAndRunSensors(SensorStateName stateName);
	void SendGetConnected(SensorRequest request);
	void SendWithToken(SensorRequest sensorRequest);
	void SendWithToken(SensorRequestSDK sensorRequest);

	event Action OnStopReading;
	bool AddNewReading (string reading);
	bool HasKeyInReadingProcess(string port);
	bool AnySensorInReadingProcess { get; }
	string GetReadingPortName(string port);
	void SetReadingPortName(string port, string name);
	/// <summary>
	/// Takes port names and returns port and name pairs for the ports it treats as disconnected.
	/// </summary>
	KeyValuePair<string, string>[] GetDisconnectedPorts(string[] ports);
	void ClearStartReadingQueue();
	void ClearAllReadings();
	void AfterStopReading();
	void HardStopReading();
	void ExecuteOnStopReading();
	/// <summary>
	/// Asynchronously tries to remove a port after the given delay; the task's bool reports the
	/// result.
	/// </summary>
	Task<bool> TryRemovePortAfterDelay(string port, int delay);
	void TryStartReadingSensors();
	void AddNewStartReadingAction(Action startReadingSensor);

	(bool, ISensor) DisconnectSensor (string serialNumber, bool withRemoval);
	/// <summary>
	/// isConnectedAtStart defaults to false, so callers can omit it.
	/// </summary>
	bool SetConnectedSensor (ISensor connectedSensor, bool isConnectedAtStart = false);
	void SetConnectedSensors (List<ISensor> sensors);
	void SwitchSensorState (ISensorsState newState);
	void InvokeSensorPortSwitched(ISensor sensor, int port, bool state);
	void AddSensorToUpdate(ISensor sensor, bool state);
	void ReactivateMultiSensor(string sensorID, SensorType sensorType);

	ConcurrentDictionary<string, ISensor> Sensors { get; }
	void ClearSensors();
	SensorData GetSensorData(string sensorID);
	void SensorValueUpdate(SensorOutputData sensorOutputData);
}
