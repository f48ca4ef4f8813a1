/*
 * Two carriers of sensor samples: a single value with its time and SensorDataForWidget, and a pool
 * holding a value list and a time list for one SensorDataForWidget.
 */
using System.Collections.Generic;

namespace Assets.Scripts.CL
{
    public struct SensorTimedValue
    {
        public SensorDataForWidget SensorData;
        public float Value;
        public long Time;

        public SensorTimedValue(SensorDataForWidget sensorData, float value, long time)
        {
            SensorData = sensorData;
            Value = value;
            Time = time;
        }

        /// <summary>
        /// Keeps the sensor data and value and replaces only the time, for example to re-stamp a
        /// held value.
        /// </summary>
        public SensorTimedValue(SensorTimedValue oldTimedValue, long newTime)
        {
            SensorData = oldTimedValue.SensorData;
            Value = oldTimedValue.Value;
            Time = newTime;
        }
    }

    /// <summary>
    /// The constructor stores both lists as given, without copying them or checking that their
    /// lengths agree.
    /// </summary>
    public struct SensorTimedValuePool
    {
        public SensorDataForWidget SensorData;
        public List<float> ValuePool;
        public List<long> TimePool;

        public SensorTimedValuePool(SensorDataForWidget sensorData, List<float> values, List<long> times)
        {
            SensorData = sensorData;
            ValuePool = values;
            TimePool = times;
        }
    }
}
