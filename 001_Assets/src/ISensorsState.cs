/*
 * Contract for one sensor state. It creates sensors by type through a returned factory and
 * connects, awaiting the connection reply as a string. It reads current values, stops reading, and
 * finishes the state, and it exposes a CancellationTokenSource for its work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;


public interface ISensorsState {
	bool SensorSimulated { get; }
	CancellationTokenSource CancellationTokenSource { get; }
	Func <ISensor> CreateSensor (SensorType sensorType);
	Task<string> GetConnectedRespond ();
	void GetConnected ();
	void StartReading ();
	void GetCurrentValue ();
	void StopReading (ISensor sensor);
	void FinishState ();
	void StopGetConnected ();
	void SwitchHardwarePort (string sensorID, SensorType sensorType);
}
