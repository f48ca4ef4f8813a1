/*
 * Keeps the device tab's group list in step with connected sensors and builds the cards shown for
 * a selected device. AddNewDeviceToList, DeleteDeviceFromList and ChangeDeviceData store a pending
 * action in buildActionData and then call the inherited UpdateGroupList. BuildGroupList applies
 * that one action to the view's existing list in place and resets it to Nothing.
 * BuildUnitsOfGroupList takes the opened group's entry and gathers the sensor's hardware and
 * virtual channels. It creates one card per channel for each tag from the tag repository, laid out
 * channel by channel in a flat array, with labels and images chosen by tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    ///     Controller that manage the view of connected/disconnected widgets in <see cref="WidgetTab" /> GUI
    /// </summary>
    public class DeviceTabController :
        TabControllerGroupAndUnitView<DeviceGroupData, DeviceGroupGUI, DeviceUnitData,
            DeviceUnitGUI, DeviceClickableGroupsListView, DeviceUnitsOfGroupClickableView>
    {
        /// <summary>
        ///     Ways in which device list will be built
        /// </summary>
        public enum DeviceUpdateType
        {
            Add,
            Delete,
            /// <summary>
            /// Nothing leaves the group list unchanged and is the state after every build.
            /// </summary>
            Nothing,
            Change,
        }

        /// <summary>
        ///     Data to control how the widget list will build
        /// </summary>
        public class BuildActionData
        {
            /// <summary>
            /// Sensor is null only in the initial Nothing action, which BuildGroupList never
            /// dereferences.
            /// </summary>
            public ISensor Sensor;
            public DeviceUpdateType UpdateType;

            public BuildActionData(DeviceUpdateType updateType, ISensor sensor)
            {
                UpdateType = updateType;
                Sensor = sensor;
            }
        }

        /// <summary>
        ///     Container with data to control how the widget list will build
        /// </summary>
        private BuildActionData buildActionData = new BuildActionData(DeviceUpdateType.Nothing, null);

        /// <summary>
        /// Set in Awake; a later copy either destroys itself or replaces this reference.
        /// </summary>
        public static DeviceTabController Instance { get; private set; }

        /// <summary>
        /// Device icons picked by GetSensorImageByType; defaultDeviceImage covers any sensor type
        /// without its own case.
        /// </summary>
        [SerializeField] private Sprite acidityDeviceImage;
        [SerializeField] private Sprite voltageDeviceImage;
        [SerializeField] private Sprite magnetDeviceImage;
        [SerializeField] private Sprite pulseDeviceImage;
        [SerializeField] private Sprite soundDeviceImage;
        [SerializeField] private Sprite pressureDeviceImage;
        [SerializeField] private Sprite lightDeviceImage;
        [SerializeField] private Sprite temperatureDeviceImage;
        [SerializeField] private Sprite defaultDeviceImage;

        /// <summary>
        /// Card images assigned per tag in SetCardDataByTagToList, one regular and one custom
        /// variant for each card kind.
        /// </summary>
        [SerializeField] private Sprite sensorCardImage;
        [SerializeField] private Sprite sensorCardCustomImage;
        [SerializeField] private Sprite graphCardImage;
        [SerializeField] private Sprite graphCardCustomImage;
        [SerializeField] private Sprite tableCardImage;
        [SerializeField] private Sprite tableCardCustomImage;

        /// <summary>
        /// Id looked up in TagRepository to get the ordered list of card tags used for every
        /// channel.
        /// </summary>
        private const string TAG_SENSOR_BLOCK = "sensorTemplateGroup_NCL";

        /// <summary>
        /// Slot of each card kind inside one channel's block of the unit array. Index plus offset
        /// must fall inside an array sized tags × channels, so each index has to be below the tag
        /// count.
        /// </summary>
        private const int INDEX_OF_SENSOR_TEMPLATE = 0;
        private const int INDEX_OF_GRAPHIC_TEMPLATE = 1;
        private const int INDEX_OF_TABLE_TEMPLATE = 2;
        private const int INDEX_OF_CUSTOM_SENSOR_TEMPLATE = 3;
        private const int INDEX_OF_CUSTOM_GRAPHIC_TEMPLATE = 4;
        private const int INDEX_OF_CUSTOM_TABLE_TEMPLATE = 5;

        /// <summary>
        /// Localisation keys resolved through LanguageControl.GetbyIndex to get the visible card
        /// label.
        /// </summary>
        private const string NAME_OF_SENSOR_TEMPLATE = "interface_label_1208";
        private const string NAME_OF_GRAPHIC_TEMPLATE = "interface_label_1209";
        private const string NAME_OF_TABLE_TEMPLATE = "interface_label_1210";

        private const string NAME_OF_CUSTOM_SENSOR_TEMPLATE = "interface_label_1211";
        private const string NAME_OF_CUSTOM_GRAPHIC_TEMPLATE = "interface_label_1212";
        private const string NAME_OF_CUSTOM_TABLE_TEMPLATE = "interface_label_1213";

        /// <summary>
        /// Tag strings matched in SetCardDataByTagToList. A tag not listed here gets an empty
        /// label, index 0 and no image.
        /// </summary>
        private const string SENSOR_CARD_TEMPLATE_TYPE = "sensorCard";
        private const string SENSOR_CARD_CUSTOM_TEMPLATE_TYPE = "sensorCardCustom";
        private const string SENSOR_GRAPHIC_TEMPLATE_TYPE = "sensorGraphic";
        private const string SENSOR_GRAPHIC_CUSTOM_TEMPLATE_TYPE = "sensorGraphicCustom";
        private const string SENSOR_TABLE_TEMPLATE_TYPE = "sensorTable";
        private const string SENSOR_TABLE_CUSTOM_TEMPLATE_TYPE = "sensorTableCustom";

        protected override void Awake()
        {
            // We need to delete this instance because its the copy of scene instance.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // A second instance is destroyed before base.Awake runs unless
                // PreloaderContent.outOfAccount is set; in that case the newer instance takes over
                // the static reference.
                if (!PreloaderContent.outOfAccount)
                {
                    Destroy(gameObject);
                    
                    return;
                }

                Instance = this;
            }

            base.Awake();
        }

        /// <summary>
        ///     Update list of group with new widget.
        /// </summary>
        /// <param name="sensor">Widget behaviour script of a new widget</param>
        public void AddNewDeviceToList(ISensor sensor)
        {
            // The action is stored before the rebuild because BuildGroupList reads it from the
            // field rather than from a parameter.
            buildActionData = new BuildActionData(DeviceUpdateType.Add, sensor);
            UpdateGroupList();
        }

        /// <summary>
        ///     Update list of group when some widget is deleted.
        /// </summary>
        /// <param name="sensor">Widget behaviour script of the deleted widget</param>
        public void DeleteDeviceFromList(ISensor sensor)
        {
            buildActionData = new BuildActionData(DeviceUpdateType.Delete, sensor);
            UpdateGroupList();
        }

        public void ChangeDeviceData(ISensor sensor)
        {
            buildActionData = new BuildActionData(DeviceUpdateType.Change, sensor);
            UpdateGroupList();
        }

        /// <summary>
        /// Looks up the group entry whose Id equals the sensor ID and returns (false, null) when
        /// there is none.
        /// </summary>
        public (bool result, DeviceGroupData Value) TryGetDataFromList(string sensorID)
        {
            var groupData = groupsActiveView.DataElements.FirstOrDefault(s=>s.Id == sensorID);

            if (groupData == null)
            {
                return (false, groupData);
            }

            return (true, groupData);
        }

        /// <summary>
        /// Power sensors map to pressureDeviceImage. Unlisted types log an error and fall back to
        /// defaultDeviceImage.
        /// </summary>
        private Sprite GetSensorImageByType(SensorType type)
        {
            switch (type)
            {
                case SensorType.Ph:
                    return acidityDeviceImage;
                case SensorType.Electricity:
                    return voltageDeviceImage;
                case SensorType.Magnet:
                    return magnetDeviceImage;
                case SensorType.Sound:
                    return soundDeviceImage;
                case SensorType.Light:
                    return lightDeviceImage;
                case SensorType.Pulse:
                    return pulseDeviceImage;
                case SensorType.Power:
                    return pressureDeviceImage;
                case SensorType.Temperature:
                    return temperatureDeviceImage;
                default:
                    Debug.LogError($"Add icon for sensor of type {type}");
                    return defaultDeviceImage;
            }
        }
        //================================GROUP SECTION===============================================

        /// <summary>
        ///     The method that build a list of <see cref="DeviceGroupData" /> to the <see cref="ListView{DeviceGroupDataGUI}" /> DataSource
        /// </summary>
        protected override List<DeviceGroupData> BuildGroupList()
        {
            // The list is created on first use, and the same instance the view holds is edited and
            // returned.
            if (groupsActiveView.DataElements == null)
            {
                groupsActiveView.DataElements = new List<DeviceGroupData>();
            }

            var deviceGroupDatas = groupsActiveView.DataElements;

            switch (buildActionData.UpdateType)
            {
                case DeviceUpdateType.Add:
                    AddDevice(deviceGroupDatas);
                    break;
                case DeviceUpdateType.Delete:
                    DeleteDevice(deviceGroupDatas);
                    break;
                case DeviceUpdateType.Change:
                    ChangeDeviceData(deviceGroupDatas);
                    break;
            }

            // Resetting means a later rebuild with no new action returns the list as it is,
            // instead of adding or deleting the same sensor again.
            buildActionData.UpdateType = DeviceUpdateType.Nothing;

            return deviceGroupDatas;
        }

        private void AddDevice(List<DeviceGroupData> deviceGroupDatas)
        {
            // The icon and name come from the sensor's current type and name at the time of the
            // add.
            var icon = GetSensorImageByType(buildActionData.Sensor.Type);
            var name = buildActionData.Sensor.GetSensorName();

            // The entry is appended without checking for an existing entry with the same ID.
            deviceGroupDatas.Add(new DeviceGroupData(icon, name, buildActionData.Sensor.ID));
        }

        private void DeleteDevice(List<DeviceGroupData> deviceGroupDatas)
        {
            // If no entry has the sensor's ID, FindIndex returns -1 and RemoveAt throws
            // ArgumentOutOfRangeException, so the sensor must already be listed.
            var index = deviceGroupDatas.FindIndex(data => data.Id == buildActionData.Sensor.ID);
            deviceGroupDatas.RemoveAt(index);
        }

        private void ChangeDeviceData(List<DeviceGroupData> deviceGroupDatas)
        {
            // As with delete, the sensor must be listed. An index of -1 makes the indexer
            // assignment throw.
            var index = deviceGroupDatas.FindIndex(data => data.Id == buildActionData.Sensor.ID);
            var icon = GetSensorImageByType(buildActionData.Sensor.Type);
            var name = buildActionData.Sensor.GetSensorName();
            
            // The old entry is replaced by a new object rather than edited, so views holding the
            // previous instance keep its old values.
            var deviceGroupData = new DeviceGroupData(icon, name, buildActionData.Sensor.ID);

            deviceGroupDatas[index] = deviceGroupData;
        }


        //==============================UNIT OF GROUP SECTION=========================================

        /// <summary>
        ///     The method that build a list of <see cref="DeviceUnitData" /> to the <see cref="ListView{DeviceUnitDataGUI}" /> DataSource
        /// </summary>
        protected override List<DeviceUnitData> BuildUnitsOfGroupList()
        {
            // We need to take data from list of devices because we need a copy of actual data, but not the
            // link on actual data, whem we change it in a group list
            var deviceGroupData = TryGetDataFromList(groupIdOfOpenedGroup).Value;
            
            // The group entry's Id is used as the sensor ID to fetch the live sensor for its
            // channel count, virtual channels and captions.
            var sensor = SensorsController.Instance.GetSensor(deviceGroupData.Id);
            var channelsOfSensor = sensor.GetVirtualChannels();

            // We need to copy this channels so we will not work with unit channel data instead of group channel data
            List<int> channelsList = new List<int>();

            // Hardware channels are numbered 0 to ChannelsCount−1. Virtual channels then add their
            // IdAsHardware. For example, 2 hardware channels and one virtual channel with
            // IdAsHardware 5 give [0, 1, 5].
            for (int i = 0; i < sensor.ChannelsCount; i++)
            {
                channelsList.Add(i);
            }
            
            // Add channel for snsors like PercentMeter
            channelsList.AddRange(channelsOfSensor.Select(ch=>ch.IdAsHardware));
            
            var cardsTags = GetCardsTags();

            // With 6 tags and 3 channels the array has 18 slots. Channel position i fills slots
            // 6·i to 6·i+5.
            var deviceUnitDatas = new DeviceUnitData[cardsTags.Count * (channelsList.Count)];

            for (var i = 0; i < channelsList.Count; i++)
            {
                foreach (var cardTag in cardsTags)
                {
                    // Channel captions are added only when the sensor has more than one channel,
                    // since a single channel needs no distinction.
                    var addCaptionForSameEntries = channelsList.Count > 1;
                    
                    // The offset is the start of channel i's block, so each tag writes to the same
                    // relative slot in every block.
                    SetCardDataByTagToList(cardTag, channelsList[i], deviceGroupData, deviceUnitDatas, addCaptionForSameEntries, cardsTags.Count * i);
                }
            }

            return deviceUnitDatas.ToList();
        }

        private List<string> GetCardsTags()
        {
            // Returns the repository's tag list for the sensor block. Its length sets the number
            // of cards per channel.
            return TagRepository.Instance.TagById(TAG_SENSOR_BLOCK).tags;
        }

        private void SetCardDataByTagToList(string tag, int channel,
            DeviceGroupData deviceGroupData,
            DeviceUnitData[] unitsList,

            bool addChannelLabels,
            int offset)
        {
            // These defaults stay in place when the tag matches none of the cases below.
            var label = "";
            var index = 0;
            Sprite cardImage = null;

            switch (tag)
            {
                case SENSOR_CARD_TEMPLATE_TYPE:
                    label = LanguageControl.languagecontrol.GetbyIndex(NAME_OF_SENSOR_TEMPLATE);
                    index = INDEX_OF_SENSOR_TEMPLATE;
                    cardImage = sensorCardImage;
                    break;
                case SENSOR_CARD_CUSTOM_TEMPLATE_TYPE:
                    label = LanguageControl.languagecontrol.GetbyIndex(NAME_OF_CUSTOM_SENSOR_TEMPLATE);
                    index = INDEX_OF_CUSTOM_SENSOR_TEMPLATE;
                    cardImage = sensorCardCustomImage;
                    break;
                case SENSOR_GRAPHIC_TEMPLATE_TYPE:
                    label = LanguageControl.languagecontrol.GetbyIndex(NAME_OF_GRAPHIC_TEMPLATE);
                    index = INDEX_OF_GRAPHIC_TEMPLATE;
                    cardImage = graphCardImage;
                    break;
                case SENSOR_GRAPHIC_CUSTOM_TEMPLATE_TYPE:
                    label = LanguageControl.languagecontrol.GetbyIndex(NAME_OF_CUSTOM_GRAPHIC_TEMPLATE);
                    index = INDEX_OF_CUSTOM_GRAPHIC_TEMPLATE;
                    cardImage = graphCardCustomImage;
                    break;
                case SENSOR_TABLE_TEMPLATE_TYPE:
                    label = LanguageControl.languagecontrol.GetbyIndex(NAME_OF_TABLE_TEMPLATE);
                    index = INDEX_OF_TABLE_TEMPLATE;
                    cardImage = tableCardImage;
                    break;
                case SENSOR_TABLE_CUSTOM_TEMPLATE_TYPE:
                    label = LanguageControl.languagecontrol.GetbyIndex(NAME_OF_CUSTOM_TABLE_TEMPLATE);
                    index = INDEX_OF_CUSTOM_TABLE_TEMPLATE;
                    cardImage = tableCardCustomImage;
                    break;
            }

            if (addChannelLabels)
            {
                // The sensor is fetched again by the group Id, and its caption for this channel is
                // appended, giving a label such as "Graph (Channel caption)".
                label += $" ({SensorsController.Instance.GetSensor(deviceGroupData.Id).GetCaption(channel)})";
            }
            
            // The slot is the card kind's fixed index plus the channel's block offset. The card
            // keeps the channel number as its id and a reference to the group entry.
            unitsList[index + offset] = new DeviceUnitData(label, channel, cardImage, deviceGroupData);
        }
    }
}
