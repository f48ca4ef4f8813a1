/*
 * Shows a list of connected sensors for a widget and reports the chosen sensor channel back
 * through a callback. GetNewSensor shows the content, stores the already attached sensors and the
 * callback, subscribes to SensorsController events and builds the rows through SetData. Choosing a
 * channel either selects it at once or, when the sensor is on another hardware port, asks the
 * controller to reactivate the sensor. The port switch handlers then select the sensor's current
 * port after a fixed delay. The chosen list, the attached list and the callback are shared state
 * that both SetData and the selection paths read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL.UI;
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// A static Instance is kept, and Awake decides which object holds it when a second one
    /// appears.
    /// </summary>
    public sealed class LiveSensorsListWindow : SensorsListWindow, IWidgetConfiguration
    {
        [SerializeField] private WidgetConfigureDeviceListView deviceList;

        /// <summary>
        /// Only the first element is ever read. An empty list means nothing is chosen, which
        /// IsAnyDataChosen reports.
        /// </summary>
        private List<SensorDataForWidget> chosenSensorDatas = new List<SensorDataForWidget>();
        /// <summary>
        /// Key passed to LanguageControl.GetbyIndex to get the label of the simulated multi-channel
        /// row for pulse sensors.
        /// </summary>
        private const string PULSE_SIMULATE_MULTYSENSOR_NAME = "cardsapp_speech_58";
        private List<DeviceEntryData> deviceDatas = new List<DeviceEntryData>();

        private List<SensorDataForWidget> attachedSensorDatas = new List<SensorDataForWidget>();
        /// <summary>
        /// Starts as a no-op so that ActivateChoosingCallback needs no null check before
        /// GetNewSensor has supplied a real callback.
        /// </summary>
        private Action<SensorDataForWidget> chosenSensorCallback = a => { };
        /// <summary>
        /// Delay in seconds that ActivateNewPort waits before reading the sensor's new hardware
        /// port.
        /// </summary>
        private const float WAIT_FOR_STOP_READING_PREV_PORT = 1.1f;


        /// <summary>
        /// Precondition: chosenSensorDatas must be non-empty, or the index throws. SetData checks
        /// IsAnyDataChosen first; the selection paths rely on their callers passing a filled list.
        /// </summary>
        private SensorDataForWidget GetFirstChosenSensorDataFromArray()
        {
            return chosenSensorDatas[0];
        }

        private bool IsAnyDataChosen => chosenSensorDatas.Count > 0;

        public static LiveSensorsListWindow Instance { get; private set; }

        /// <summary>
        /// The first instance becomes Instance. A later one logs an error and destroys itself,
        /// unless PreloaderContent.outOfAccount is true, in which case it takes over Instance. The
        /// early return means a destroyed duplicate never runs base.Awake, so it never wires the
        /// exit button.
        /// </summary>
        protected override void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Debug.LogError("Second instance of LiveSensorsListWindow!");
                if (!PreloaderContent.outOfAccount)
                {
                    Destroy(gameObject);
                    return;
                } 
                else 
                    Instance = this;
            }
            
            base.Awake();
        }
        
        
        /// <summary>
        /// Each call subscribes to the controller events once, replacing any earlier subscription;
        /// OnDisable removes them.
        /// </summary>
        public void GetNewSensor(List<SensorDataForWidget> attachedSensorDatas, Action<SensorDataForWidget> chosenSensorCallback)
        {
            content.SetActive(true);
            this.chosenSensorCallback = chosenSensorCallback;
            this.attachedSensorDatas = attachedSensorDatas; 
            
            SensorsController.Instance.OnSensorStateChanged -= OnSensorChangedState;
            SensorsController.Instance.OnSensorPortSwitched -= OnSensorPortSwitched;
            SensorsController.Instance.OnSensorStateChanged += OnSensorChangedState;
            SensorsController.Instance.OnSensorPortSwitched += OnSensorPortSwitched;
            
            deviceList.Init();
            SetData();
        }

        protected override void ActivateChoosingCallback()
        {
            SensorDataForWidget chosenDataGoByChosenIndexes = GetFirstChosenSensorDataFromArray();
            chosenSensorCallback(chosenDataGoByChosenIndexes);
        }

        public void OnDisable()
        {
            SensorsController.Instance.OnSensorStateChanged -= OnSensorChangedState;
            SensorsController.Instance.OnSensorPortSwitched -= OnSensorPortSwitched;
        }
        
        /// <summary>
        /// Records the selection and rebuilds the rows so the pressed state follows it, without
        /// firing the callback or closing the window.
        /// </summary>
        public void SetChosenSensorHeader(List<SensorDataForWidget> chosenSensorDatas, string sensorName)
        {
            this.chosenSensorDatas = chosenSensorDatas;
            SetData();
        }

        /// <summary>
        /// Stores the selection, then ExitWithChosenSensor passes its first element to the callback
        /// and hides the content.
        /// </summary>
        public void SetChosenSensor(List<SensorDataForWidget> chosenSensorDatas)
        {
            this.chosenSensorDatas = chosenSensorDatas;

            ExitWithChosenSensor();
        }

        private void SetData()
        {
            deviceDatas.Clear();

            // Rows are rebuilt from scratch each call, in the order of the controller's Sensors
            // dictionary values.
            foreach (ISensor sensor in SensorsController.ManagedInstance.Sensors.Values)
            {
                var isMulti = sensor.IsMulti;
                var type = sensor.Type;
                
                // A row counts as attached only while the sensor's active hardware port matches an
                // attached entry. For example, an attached entry (ID A, channel 2) marks sensor A
                // only while its active port is 2.
                bool isCurrentSensorAttachedToLoggedSensor = attachedSensorDatas.Any(sensorData => sensorData.ID == sensor.ID && sensorData.Channel == sensor.ActiveHardwarePort);
                // The pressed state uses the same ID and active port match, against the first
                // chosen entry. The IsAnyDataChosen guard comes first, so an empty selection
                // leaves no row pressed.
                bool optionPressed = IsAnyDataChosen && GetFirstChosenSensorDataFromArray().ID == sensor.ID && GetFirstChosenSensorDataFromArray().Channel == sensor.ActiveHardwarePort;
                var condition= new GUIConditionsOfSensorButton(optionPressed, isCurrentSensorAttachedToLoggedSensor);
                // Pulse is tested before IsMulti, so a pulse sensor always gets the simulated
                // multi-channel row. Multi sensors of other types get no row at all.
                if (type == SensorType.Pulse)
                {
                    deviceDatas.Add(new DeviceEntryData(this, SensorChannelType.SimulateMulti,
                        BuildSubSensorDataForSimulateMulti(sensor), 
                        LanguageControl.languagecontrol.GetbyIndex(PULSE_SIMULATE_MULTYSENSOR_NAME), condition));
                }
                else if (!isMulti)
                {
                    deviceDatas.Add(new DeviceEntryData(this, SensorChannelType.Single, BuildSensorDataForSingleSensor(sensor),
                        condition));
                }
            }
            deviceList.DataElements = deviceDatas;
        }

        /// <summary>
        /// Numbers channels from 1 upward, one per entry in sensorTypes. For example, three types
        /// give channels 1, 2 and 3.
        /// </summary>
        private List<SubSensorData> BuildSubSensorDataForMulti(string sensorId, SensorData sensorData)
        {
            List<SubSensorData> subSensorDatas = new List<SubSensorData>();
            int i = 0;

            foreach (SensorType sensorObject in sensorData.sensorTypes)
            {
                i++;
                subSensorDatas.Add(new SubSensorData(new SensorDataForWidget(sensorId, i)));
            }

            return subSensorDatas;
        }

        /// <summary>
        /// Channel 0 for the sensor itself comes first, followed by each virtual channel's
        /// IdAsHardware. For example, virtual channels with hardware ids 5 and 6 give the channels
        /// 0, 5 and 6.
        /// </summary>
        private List<SubSensorData> BuildSubSensorDataForSimulateMulti(ISensor sensorData)
        {
            var calculatedChannels = sensorData.GetVirtualChannels();
            List<SubSensorData> subSensorDatas = new List<SubSensorData>()
            {
                new SubSensorData(new SensorDataForWidget(sensorData.ID, 0)),
            };
            foreach (var channel in calculatedChannels)
                subSensorDatas.Add(new SubSensorData(new SensorDataForWidget(sensorData.ID, channel.IdAsHardware)));

            return subSensorDatas;
        }
        private List<SubSensorData> BuildSensorDataForSingleSensor(ISensor sensorData)
        {
            List<SubSensorData> subSensorDatas = new List<SubSensorData>()
            {
                new SubSensorData(new SensorDataForWidget(sensorData.ID, sensorData.ActiveHardwarePort)),
            };

            return subSensorDatas;
        }

        /// <summary>
        /// Rebuilds only while the window content is visible; the sensor and state arguments are
        /// not used.
        /// </summary>
        private void OnSensorChangedState(ISensor sensor, bool state)
        {
            if (content.activeSelf)
            {
                SetData();
            }
        }

        /// <summary>
        /// Only a switch that reports state true starts the delayed selection of the new port.
        /// </summary>
        private void OnSensorPortSwitched(ISensor sensor, int port, bool state)
        {
            if (state)
                ActivateNewPortOfMultiSensor(sensor.ID);
        }

        #region [Port switching]
        private void ActivateNewPortOfMultiSensor(string id)
        {
            // The coroutine runs on this component, so Unity stops it if this GameObject is
            // deactivated or destroyed before the delay ends.
            StartCoroutine(ActivateNewPort(id));
        }
        private IEnumerator ActivateNewPort(string id)
        {
            yield return new WaitForSeconds(WAIT_FOR_STOP_READING_PREV_PORT);
            
            SetNewPortData(id);
        }

        /// <summary>
        /// Asks the controller for the sensor's current hardware port and selects that channel.
        /// Through SetChosenSensor this fires the callback and hides the content.
        /// </summary>
        private void SetNewPortData(string id)
        {
            var newPort = SensorsController.Instance.GetSensorHWPort(id);
            SetChosenSensor(new List<SensorDataForWidget> { new SensorDataForWidget(id, newPort) });
            
            if (content.activeSelf)
            {
                SetData();
            }
        }
        #endregion
        /// <summary>
        /// If the chosen channel is already the sensor's hardware port, it is selected at once.
        /// Otherwise the controller reactivates the sensor with its type, and this branch makes no
        /// selection and fires no callback; only OnSensorPortSwitched selects a port later. The
        /// list must be non-empty.
        /// </summary>
        public void ActivateSensor(List<SensorDataForWidget> chosenSensorDatasOfActivatedChannel)
        {
            chosenSensorDatas = chosenSensorDatasOfActivatedChannel;
            if (SensorsController.Instance.GetSensorHWPort(GetFirstChosenSensorDataFromArray().ID) == GetFirstChosenSensorDataFromArray().Channel)
            {
                SetChosenSensor(chosenSensorDatasOfActivatedChannel);
                if (content.activeSelf)
                {
                    SetData();
                }
            }
            else
            {
                chosenSensorDatas = chosenSensorDatasOfActivatedChannel;
                var activeSensorId = GetFirstChosenSensorDataFromArray().ID;
                var activeSensorType = SensorsController.Instance.GetSensorType(activeSensorId);
                SensorsController.ManagedInstance.ReactivateMultiSensor(activeSensorId, activeSensorType);
            }
        }
    }

}
