/*
 * Wraps one SensorDataForWidget for a sub-sensor list entry.
 */
namespace Assets.Scripts.CL.UI
{
    public class SubSensorData
    {
        public SensorDataForWidget SensorData;

        public SubSensorData(SensorDataForWidget sensorData)
        {
            SensorData = sensorData;
        }
    }
}
