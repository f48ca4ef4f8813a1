/*
 * Feeds the emulator's sound samples into the inherited raw buffer and runs the normal sound
 * parsing, but reports the first incoming value as the current value rather than anything parsed.
 */
using System.Collections.Generic;

public class NauraSimulationSoundSensor : NauraSoundSensor
{
    protected override void SetNewProcessedAndRawValues(List<float> values)
    {
        // fake, пока нет возможности напрямую подать значения в rawData через сенсор
        foreach (var soundValue in SensorEmulatorController.Instance.SoundValues)
        {
            rawData.append(soundValue);
        }

        ParseSound();
        var nauraSensorData = this.SensorData.GetSpecificData<NauraSensorData>();
        var val = values[0];

        SetAdditionalValues(val);
        currentValue = val;
        SensorsController.ManagedInstance.SensorValueUpdate(new SensorOutputData(currentValue, values, nauraSensorData.id, nauraSensorData.hardwarePort, IsInPacketMode()));
    }
}
