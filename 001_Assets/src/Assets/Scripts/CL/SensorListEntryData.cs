/*
 * Holds a sensor's ID and display name for one list entry.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class SensorListEntryData
    {
        public string SensorID;
        public string SensorName;

        public SensorListEntryData(string sensorID, string sensorName)
        {
            SensorID = sensorID;
            SensorName = sensorName;
        }
    }
}
