/*
 * Holds what one device entry needs: its configuration target, channel type, sub-sensor list,
 * optional header name and button conditions.
 */
namespace Assets.Scripts.CL.UI
{
    using System.Collections.Generic;
    using global::CL.UI;

    public class DeviceEntryData
    {
        /// <summary>
        /// Set only in the constructors; the other fields stay public and writable.
        /// </summary>
        public readonly GUIConditionsOfSensorButton GUIConditionsOfSensorButton;
        public IWidgetConfiguration ConfigManager;
        /// <summary>
        /// Stays empty unless the constructor that takes a header is used.
        /// </summary>
        public string HeaderName = "";
        public SensorChannelType SensorChannelType;
        public List<SubSensorData> SubSensorDatas;
        /// <summary>
        /// True for Multi and WithVirtualChannels; every other channel type counts as single.
        /// </summary>
        public bool IsMulti => SensorChannelType == SensorChannelType.Multi ||
                               SensorChannelType == SensorChannelType.WithVirtualChannels;

        public DeviceEntryData(IWidgetConfiguration configManager, SensorChannelType sensorChannelType, List<SubSensorData> subSensorDatas, GUIConditionsOfSensorButton guiConditionsOfSensorButton)
        {
            ConfigManager = configManager;
            SensorChannelType = sensorChannelType;
            SubSensorDatas = subSensorDatas;
            GUIConditionsOfSensorButton = guiConditionsOfSensorButton;
        }

        /// <summary>
        /// Runs the four-argument constructor first, then sets the header.
        /// </summary>
        public DeviceEntryData(IWidgetConfiguration configManager, SensorChannelType sensorChannelType, List<SubSensorData> subSensorDatas, string headerName, GUIConditionsOfSensorButton guiConditionsOfSensorButton) : this(configManager, sensorChannelType, subSensorDatas, guiConditionsOfSensorButton)
        {
            HeaderName = headerName;
        }
    }
}
