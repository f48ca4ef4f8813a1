using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    // Defines behaviour of sensor entry when chosing from sensor list
    public class SensorEntry : MonoBehaviour
    {
        /// <summary>
        /// Public field, so it can be set in the Inspector.
        /// </summary>
        public bool RawMode = false;

        public string SensorID { get; private set; }

        public virtual void Init(string ID)
        {
            SensorID = ID;
        }
    }
}
