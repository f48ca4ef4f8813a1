/*
 * Group data that adds a sensor sprite; its constructor takes the name before the id, the reverse
 * of the base.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class DeviceGroupData : TabGroupData
    {
        public readonly Sprite SensorImage;

        public DeviceGroupData(Sprite img, string name, string id) : base(id, name)
        {
            SensorImage = img;
        }
    }
}
