/*
 * Sensor entry that also keeps a session ID. Init runs the base Init with the sensor ID, stores
 * the session ID, and shows the sensor ID unchanged as the displayed name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    ///     Entry for loaded sensor in the group list
    /// </summary>
    public class LoadedSensorEntry : SensorEntry
    {
        [SerializeField] Text sensorNameText;
        
        public string SessionID { get; private set; }

        public void Init(string sensorID, string sessionID)
        {
            Init(sensorID);
            SessionID = sessionID;
            
            sensorNameText.text =FormatName(sensorID);
        }

        private string FormatName(string sensorID)
        {
            return sensorID;
        }
    }
}
