/*
 * Callers hand in the already attached sensors, an optional chosen sensor and two callbacks, one
 * for a single choice and one for a list. The overloads chain down to the two-callback one, which
 * subscribes to sensor events and rebuilds the entries from SensorsController's sensors. Every
 * sensor state change rebuilds the whole list, and OnDestroy unsubscribes. Launch passes the
 * toggled sensors to the list callback; with none toggled, it passes the first entry's first
 * sensor to the single callback.
 */
using Assets.Scripts.CL.UI;
using GarvoTro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CL.UI;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Используется, чтоб собирать список элементов для SensorList, что после передается в WidgetConfigureDeviceListView.
    /// </summary>
    public class SensorListBuilder : MonoBehaviour, IWidgetConfiguration {
        [SerializeField]
        private WidgetConfigureDeviceListView deviceList;

        /// <summary>
        /// Rebuilt from scratch on every SetData call.
        /// </summary>
        private List<DeviceEntryData> deviceDatas = new List<DeviceEntryData>();
        /// <summary>
        /// A sensor counts as attached when both its ID and its channel match an entry here. The
        /// list is kept across calls that do not pass a new one.
        /// </summary>
        private List<SensorDataForWidget> attachedSensorDatas = new List<SensorDataForWidget>();
        /// <summary>
        /// Set only by the four-argument overload; the other overloads keep the last value.
        /// </summary>
        private (bool, ChosenSensorData) chosenSensorData = (false, null);
        /// <summary>
        /// No-op defaults keep calls made before setup from hitting null delegates.
        /// </summary>
        private Action<SensorDataForWidget> chosenSensorCallback = (_) => { };
        private Action<List<SensorDataForWidget>> chosenSensorsListCallback = (_) => { };

        private const float WAIT_FOR_STOP_READING_PREV_PORT = 1.1f;

        private void Awake() {
            deviceList.Init();
        }

        public void SetCallbackOnChoosingSensorAndInitList(List<SensorDataForWidget> attachedSensorDatas,
            Action<SensorDataForWidget> chosenSensorCallback,
            Action<IEnumerable<SensorDataForWidget>> chosenSensorsListCallback,
            (bool, ChosenSensorData) chosenSensorData)
        {
            this.chosenSensorData = chosenSensorData;

            SetCallbackOnChoosingSensorAndInitList(attachedSensorDatas,
            chosenSensorCallback,
            chosenSensorsListCallback);
        }

        public void SetCallbackOnChoosingSensorAndInitList(List<SensorDataForWidget> attachedSensorDatas,
            Action<SensorDataForWidget> chosenSensorCallback,
            Action<List<SensorDataForWidget>> chosenSensorsListCallback)
        {
            this.attachedSensorDatas = attachedSensorDatas;

            SetCallbackOnChoosingSensorAndInitList(chosenSensorCallback, chosenSensorsListCallback);
        }

        public void SetCallbackOnChoosingSensorAndInitList(Action<SensorDataForWidget> chosenSensorCallback,
            Action<List<SensorDataForWidget>> chosenSensorsListCallback) {
            this.chosenSensorCallback = chosenSensorCallback;
            this.chosenSensorsListCallback = chosenSensorsListCallback;
            // Removing before adding keeps repeated setup calls from subscribing the handlers
            // twice; removing a handler that is not subscribed does nothing.
            SensorsController.Instance.OnSensorStateChanged -= OnSensorChangedState;
            SensorsController.Instance.OnSensorPortSwitched -= OnSensorPortSwitched;
            SensorsController.Instance.OnSensorStateChanged += OnSensorChangedState;
            SensorsController.Instance.OnSensorPortSwitched += OnSensorPortSwitched;
            // Init runs here as well as in Awake, so the view is reinitialized on every setup
            // before data is assigned.
            deviceList.Init();
            SetData();
        }

        
        public void SetChosenSensorHeader(SensorDataForWidget sensorData) {
        }

        /// <summary>
        /// Each DeviceEntryData is built with this builder as its IWidgetConfiguration.
        /// </summary>
        public void SetChosenSensor(SensorDataForWidget sensorData) {
            chosenSensorCallback(sensorData);
        }

        public void SetChosenSensors(List<SensorDataForWidget> sensorDatas) {
            chosenSensorsListCallback(sensorDatas);
        }

        private void SetData() {
            deviceDatas.Clear();
            // Multi sensors produce no entry, and the other sensors fall into the three cases
            // below. Both attachment and choice compare the ID and the sensor's active hardware
            // port.
            foreach (var sensor in SensorsController.ManagedInstance.Sensors.Values) {
                var isMultiSensor = sensor.IsMulti;
                var isAlreadyAdded = attachedSensorDatas.Any((SensorDataForWidget sensorData) => sensorData.ID == sensor.ID && sensorData.Channel == sensor.ActiveHardwarePort);

                bool sensorIsChosen = false;
                if(chosenSensorData.Item1) {
                    sensorIsChosen = chosenSensorData.Item2.SensorData.ID == sensor.ID && chosenSensorData.Item2.SensorData.Channel == sensor.ActiveHardwarePort;
                }
                var conditionOfSensorButton = new GUIConditionsOfSensorButton(sensorIsChosen, isAlreadyAdded);

                if (!isMultiSensor) {
                    // A sensor with several channels lists channels 0 to ChannelsCount-1 under its
                    // name; for example, 3 channels give 0, 1 and 2.
                    if (sensor.ChannelsCount > 1) {
                        deviceDatas.Add(new DeviceEntryData(this, SensorChannelType.WithVirtualChannels, BuildSubSensorDataSeveralChannels(sensor.ID, sensor.ChannelsCount), sensor.GetSensorName(), conditionOfSensorButton));
                    }
                    else {
                        GarvoTro.SDKParams.ChannelInfo[] virtualChannels = sensor.GetVirtualChannels();
                        // Without virtual channels, the entry is a single sensor on its active
                        // hardware port.
                        if (virtualChannels.Length == 0) {
                            deviceDatas.Add(new DeviceEntryData(this, SensorChannelType.Single, BuildSensorDataForSingleSensor(sensor), conditionOfSensorButton));
                        }
                        else {
                            // With virtual channels, the list starts with channel 0 and then adds
                            // each virtual channel's IdAsHardware.
                            deviceDatas.Add(new DeviceEntryData(this, SensorChannelType.WithVirtualChannels, 
                                BuildSubSensorDataForVirtualChannels(sensor, virtualChannels),
                                sensor.GetSensorName(), 
                                conditionOfSensorButton));
                        }
                    }
                }
            }
            // The same list instance is handed to the view on each rebuild.
            deviceList.DataElements = deviceDatas;
        }

        /// <summary>
        /// Channels here start at 1, one per sensor type: three types give channels 1, 2 and 3.
        /// </summary>
        private List<SubSensorData> BuildSubSensorDataForMulti(string sensorId, SensorData sensorData) {
            List<SubSensorData> subSensorDatas = new List<SubSensorData>();
            int channel = 0;
            foreach (var sensorType in sensorData.sensorTypes) {
                channel++;
                subSensorDatas.Add(new SubSensorData(new SensorDataForWidget(sensorId, channel)));
            }
            return subSensorDatas;
        }

        private List<SubSensorData> BuildSubSensorDataSeveralChannels(string sensorId, int channelsCount) {
            List<SubSensorData> subSensorDatas = new List<SubSensorData>();
            for (int i = 0; i < channelsCount; i++) {
                subSensorDatas.Add(new SubSensorData(new SensorDataForWidget(sensorId, i)));
            }
            return subSensorDatas;
        }

        private List<SubSensorData> BuildSubSensorDataForVirtualChannels(ISensor sensorData, GarvoTro.SDKParams.ChannelInfo[] virtualChannels) {
            List<SubSensorData> subSensorDatas = new List<SubSensorData>() { new SubSensorData(new SensorDataForWidget(sensorData.ID, 0)) };
            foreach(GarvoTro.SDKParams.ChannelInfo virtualChannel in virtualChannels) {
                subSensorDatas.Add(new SubSensorData(new SensorDataForWidget(sensorData.ID, virtualChannel.IdAsHardware)));
            }
            return subSensorDatas;
        }

        private List<SubSensorData> BuildSensorDataForSingleSensor(ISensor sensorData) {
            return new List<SubSensorData>() { new SubSensorData(new SensorDataForWidget(sensorData.ID, sensorData.ActiveHardwarePort)) };
        }
    
        private void OnSensorChangedState(ISensor sensor, bool state) {
            // Any state change rebuilds every entry, using the attached list and the choice stored
            // at the last setup.
            SetData();
        }

        private void OnSensorPortSwitched(ISensor sensor, int port, bool state) {
        }

        public void ActivateSensor(SensorDataForWidget sensorData) {
        }

        public void OnDestroy() {
            // Undoes the subscriptions made during setup so a destroyed builder receives no more
            // events.
            SensorsController.Instance.OnSensorStateChanged -= OnSensorChangedState;
            SensorsController.Instance.OnSensorPortSwitched -= OnSensorPortSwitched;
        }

        public void OnSelectAllSensorsToggleSwitched(bool isOn) {
            // Applies the toggle state to every view element, including inactive ones.
            deviceList.ViewElements.ForEach((DeviceEntryGUI device) => device.SetToggles(isOn));
        }

        public void OnLaunchAllSelectedClicked() {
            List<SensorDataForWidget> selectedSensors = GetSelectedSensors();
            // With nothing toggled, this falls back to the first entry's first sensor through the
            // single callback; with an empty list, no callback is called.
            if (selectedSensors.Count == 0) {
                (bool, SensorDataForWidget) chosenSensorData = TryGetFirstSensor();
                if (chosenSensorData.Item1) {
                    chosenSensorCallback(chosenSensorData.Item2);
                }
            }
            else {
                chosenSensorsListCallback(selectedSensors);
            }
        }

        private List<SensorDataForWidget> GetSelectedSensors() {
            List<SensorDataForWidget> result = new List<SensorDataForWidget>();
            foreach (DeviceEntryGUI view in deviceList.ViewElements) {
                // Only active entries count, so toggled sensors in hidden view elements are
                // skipped.
                if (view.gameObject.activeSelf) {
                    result.AddRange(view.GetSelectedSensors());
                }
            }
            return result;
        }

        private (bool, SensorDataForWidget) TryGetFirstSensor() {
            // The check is on the data list but the first view element is read, so a view must
            // exist for each data element.
            if(deviceList.DataElements.Count == 0) {
                return (false , default(SensorDataForWidget));
            }
            return (true, deviceList.ViewElements[0].GetFirstSensor());
        }
    }
}
