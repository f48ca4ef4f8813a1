/*
 * Replaces pulse detection with emulator data: the processed trace comes from the emulator, and
 * the first incoming value is used directly as the rate while still going through the averaging
 * list.
 */
using System.Collections.Generic;

public class NauraSimulationPulseSensor : NauraPulseSensor
{
    protected override void SetNewProcessedAndRawValues(List<float> values)
    {
        currentProcessed = SensorEmulatorController.Instance.PulseValues;
        currentValue = values[0];
        AddValueToRateList(values[0]);
        var nauraSensorData = this.SensorData.GetSpecificData<NauraSensorData>();
        SensorsController.ManagedInstance.SensorValueUpdate(new SensorOutputData(currentValue, values, nauraSensorData.id, nauraSensorData.hardwarePort, IsInPacketMode()));
    }
}
