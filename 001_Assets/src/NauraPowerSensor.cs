/*
 * Turns raw power-sensor readings into a corrected value: it takes the magnitude, subtracts an
 * accumulated correction, adds a tuning offset and tracks a running maximum. All correction state
 * lives in the nested Pressure struct held as a field, so the public wrappers change it in place.
 * On real hardware of type Power, a reset event clears the maximum and can turn mission speed-up
 * back on once the next value arrives.
 */
using static Assets.Scripts.Naurasha.MissionControl;
using System.Collections.Generic;

public class NauraPowerSensor : NauraSensor
{
    private Pressure pressure;

    public NauraPowerSensor() : base(SensorType.Power)
    {
        pressure.CorrectCount = 0;
        pressure.CorrectionNeeded = 0;

        // Subscribes only for real, not simulated, hardware and only when Power is the actual
        // sensor type.
        if (SensorsController.TypedInstance != null && !SensorsController.TypedInstance.SensorSimulated && SensorsController.TypedInstance.ActualSensorType == SensorType.Power)
        {
            SensorsController.TypedInstance.ResetSensorMaxValueEvent += ResetPressureMaxValue;
        }
    }

    private void ResetPressureMaxValue(bool enableSpeedUp)
    {
        pressure.MaxValue = 0;
        // missionControl is reached through the static import of MissionControl.
        missionControl.SpeedUpOff();
        if (enableSpeedUp)
        {
            // One-shot: EnableSpeedUpOnNewValue unsubscribes itself after the first value update.
            SensorsController.Instance.OnSensorValueUpdated += EnableSpeedUpOnNewValue;
        }
    }

    private void EnableSpeedUpOnNewValue(SensorOutputData sensorOutputData)
    {
        missionControl.SpeedUpOn();
        SensorsController.Instance.OnSensorValueUpdated -= EnableSpeedUpOnNewValue;
    }

    protected override void SetNewProcessedAndRawValues(List<float> values)
    {
        float rawValue = values[0];

        pressure.Value = ParsePower(rawValue);
        SetAdditionalValues(pressure.Value);

        // currentValue and SetAdditionalValues get the uncorrected magnitude, then Set rewrites
        // pressure.Value with the corrected one that is sent out. Example: raw -105, correct 100,
        // TuningCorrection 2 gives 105 locally and 7 in SensorValueUpdate.
        currentValue = pressure.Value;
        pressure.Set(pressure.Value);

        var nauraSensorData = this.SensorData.GetSpecificData<NauraSensorData>();
        SensorsController.ManagedInstance.SensorValueUpdate(new SensorOutputData(pressure.Value, values, nauraSensorData.id, nauraSensorData.hardwarePort, IsInPacketMode()));
    }

    private float ParsePower(float value)
    {
        // -3 becomes 3; values of zero or more pass through unchanged.
        return value < 0 ? -value : value;
    }

    public int GetCorrectCount()
    {
        return pressure.CorrectCount;
    }

    public float GetCorrectPressure()
    {
        return pressure.Correct;
    }

    public float GetPressureValue()
    {
        return pressure.Value;
    }

    public float GetCorrectionNeeded()
    {
        return pressure.CorrectionNeeded;
    }

    public float GetPressureMaxValue()
    {
        return pressure.MaxValue;
    }

    public void CheckAtmospherePressure(float val)
    {
        pressure.CheckAtmospherePressure(val);
    }

    public void ResetCorrect()
    {
        pressure.ResetCorrect();
    }

    public void ResetCorrectParams()
    {
        pressure.ResetCorrectParams();
    }

    public void SetCorrect(float value = -10000)
    {
        pressure.SetCorrect(value);
    }

    public void SetPressure(float val, bool checkPressure = false)
    {
        pressure.Set(val, checkPressure);
    }
    public void SetTuningCorrection(float value)
    {
        pressure.TuningCorrection = value;
    }

    public void IncreaseCorrectCount()
    {
        pressure.IncreaseCorrectCount();
    }

    /// <summary>
    /// A value type: changes stick only because callers go through the pressure field, not through
    /// a copy.
    /// </summary>
    public struct Pressure
    {
        private float value;
        private float maxValue;
        private float correct;
        private int correctCount;

        private float correctionNeeded;

        public float TuningCorrection { get; set; }

        public float Correct => correct;

        public float Value
        {
            get => value;
            set => this.value = value;
        }

        public float MaxValue
        {
            get => maxValue;
            set => maxValue = value;
        }

        public void ResetCorrect()
        {
            correct = 0;
            TuningCorrection = 0;
            ResetCorrectParams();
        }

        public void ResetCorrectParams()
        {
            correctCount = 0;
            correctionNeeded = 0;
            // Neither reset method touches maxValue; ResetPressureMaxValue is what zeroes it.
            value = 0;
        }

        public void SetCorrect(float value = -10000)
        {
            // Adds to a running sum rather than replacing it: any argument below -1000, the
            // default included, adds the current Value instead. Every call also increments
            // correctCount.
            correct += value < -1000 ? this.value : value;
            correctCount++;
        }

        public void IncreaseCorrectCount()
        {
            correctCount++;
        }


        public int CorrectCount
        {
            get => correctCount;
            set => correctCount = value;
        }

        public float CorrectionNeeded
        {
            get => correctionNeeded;
            set => correctionNeeded = value;
        }

        public void Set(float val, bool checkPressure = false)
        {
            if (SensorsController.TypedInstance.SensorSimulated)
            {
                // In simulation the argument is ignored and the emulator's value is used.
                val = SensorEmulatorController.Instance.Value;
            }

            // CorrectionNeeded is taken against the raw value, before tuning is applied.
            CorrectionNeeded = correct - val;
            if (checkPressure)
                CheckAtmospherePressure(val);

            // Clamped at zero: with correct 100 and tuning 0, a reading of 95 gives 0. maxValue
            // keeps the highest corrected value since the last reset.
            value = System.Math.Max(0, val - correct + TuningCorrection);
            if (value > maxValue)
            {
                maxValue = value;
            }
        }

        public void CheckAtmospherePressure(float val)
        {
            // Example with correct 100: val 95 sets correctCount to 0, val 98.5 sets it to 1 (99.5
            // < 100), and val 99.5 leaves it unchanged.
            if (val + 4.5 < correct)
            {
                correctCount = 0;
                return;
            }
            
            if (val + 1.0 < correct)
            {
                correctCount = 1;
                return;
            }
        }
    }
}
