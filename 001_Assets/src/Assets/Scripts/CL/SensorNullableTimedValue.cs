/*
 * A timestamped reading for one SensorDataForWidget whose value may be null. The second
 * constructor copies another reading's data and value, but stamps it with a new time and lifts the
 * float to float?.
 */
namespace Assets.Scripts.CL
{
    public struct SensorNullableTimedValue
    {
        public SensorDataForWidget SensorDataData;
        public float? Value;
        public long Time;

        public SensorNullableTimedValue(SensorDataForWidget sensorDataData, float? value, long time)
        {
            SensorDataData = sensorDataData;
            Value = value;
            Time = time;
        }

        public SensorNullableTimedValue(SensorTimedValue oldTimedValue, long newTime)
        {
            SensorDataData = oldTimedValue.SensorData;
            Value = oldTimedValue.Value;
            Time = newTime;
        }
    }
}
