/*
 * Carries one reading to SensorsController: the current value, the values list it received, and a
 * tuple with the sensor id, hardware port and packet mode.
 */
using System.Collections.Generic;

public class SensorOutputData
{
    public float CurrentValue { get; private set; }
    public List<float> Values { get; private set; }
    public (string sensorID, int hardwarePort, bool packetMode) Sensor { get; private set; }

    public SensorOutputData(float currentValue, List<float> values, string sensorID, int hardwarePort, bool packetMode)
    {
        CurrentValue = currentValue;
        Values = values;
        Sensor = (sensorID, hardwarePort, packetMode);
    }
}
