/*
 * Pairs a device entry with colours for its sub-sensors. The constructor stores the given list
 * reference itself, so later changes to that list show through.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class MultySensorData
    {
        public DeviceEntryData DeviceData;
        public List<Color> SubSensorsColors;

        public MultySensorData(DeviceEntryData deviceEntryData, List<Color> subSensorsColors)
        {
            DeviceData = deviceEntryData;
            SubSensorsColors = subSensorsColors;
        }
    }
}
