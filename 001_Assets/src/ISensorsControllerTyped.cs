/*
 * Typed sensor controller contract. It holds the current sensor type and sensor, exposes typed
 * power, sound and pulse sensors, and resets the maximum value alongside an event that carries a
 * bool.
 */
using System;

public interface ISensorsControllerTyped {
	event Action<bool> ResetSensorMaxValueEvent;
	SensorType ActualSensorType { get; }
	bool IsCurrentSensorConnected();
	ISensor CurrentSensor { get; }
	void SetActualSensorType(SensorType sensorType);
	void ResetSensorMaxValue(bool enableSpeedUp);
	NauraPowerSensor CurrentPowerSensor { get; }
	NauraSoundSensor CurrentSoundSensor { get; }
	NauraPulseSensor CurrentPulseSensor { get; }
	bool SensorSimulated { get; }
}
