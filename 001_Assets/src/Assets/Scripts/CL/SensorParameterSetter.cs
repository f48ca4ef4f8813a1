/*
 * Controls the sensor-parameter window. Opening it fills the sensor list from the sensors
 * controller, shows a placeholder panel when the list is empty, and subscribes to sensor state
 * changes. Each such change hides the parameter panel and rebuilds the list. Closing unsubscribes
 * and hides the panel. Rows reach InitParameterList through the static Instance, which hands the
 * parameter list the block ID stored by InitAndTurnOnWindow.
 */
using System.Collections.Generic;
using CL.Preferences;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class SensorParameterSetter : MonoBehaviour
    {
        [SerializeField] private SensorParameterList parameterList;
        [SerializeField] private SensorListView sensorList;
        [SerializeField] private GameObject window;
        [SerializeField] private GameObject noSensorsPanel;
        
        public static SensorParameterSetter Instance { get; private set; }
        
        private const string EVENT_LOCATION = "SensorParameterSetter";
        
        private int blockId;

        private void Awake()
        {
            // Registers this object as Instance through SingletonHelper and prepares the list view
            // before any opening fills it.
            SingletonHelper.TrySetInstance<SensorParameterSetter, SensorParameterSetter>(Instance, this, newInstance => Instance = newInstance);
            sensorList.Init();
        }
        
        public void SetStateToWindow(bool state)
        {
            if (state)
            {
                SendEvent(UserEventType.EventType.In, "Open sensor parameter window");
                FillSensorList();
                ShowNoSensorsPanelIfNeeded();
                // This subscription pairs with the removal in the closing branch.
                SensorsController.Instance.OnSensorStateChanged += UpdateWindow;
            }
            else
            {
                SendEvent(UserEventType.EventType.Out, "Close sensor parameter window");
                SensorsController.Instance.OnSensorStateChanged -= UpdateWindow;
                // Closing clears the parameter panel, so reopening starts without a selected
                // sensor's segments.
                HideParameterList();
            }
            
            window.SetActive(state);
        }

        public void InitAndTurnOnWindow(int blockId)
        {
            this.blockId = blockId;
            SetStateToWindow(true);
        }
        
        public void InitParameterList(string sensorID)
        {
            parameterList.Init(sensorID, blockId);
        }
        
        private void UpdateWindow(ISensor sensor, bool state)
        {
            // The sensor and state arguments are not used: any change clears the panel, rebuilds
            // the list and updates the placeholder.
            HideParameterList();
            FillSensorList();
            ShowNoSensorsPanelIfNeeded();
        }
        
        private void HideParameterList()
        {
            parameterList.Hide();
        }

        private void FillSensorList()
        {
            var dataElements = new List<SensorListEntryData>();
            // Builds one entry per managed sensor from its ID and name.
            foreach (var sensor in SensorsController.ManagedInstance.Sensors.Values)
            {
                var newData = new SensorListEntryData(sensor.ID, sensor.GetSensorName());
                dataElements.Add(newData);
            }

            sensorList.DataElements = dataElements;
        }

        private void ShowNoSensorsPanelIfNeeded()
        {
            if (sensorList.DataElements.Count == 0)
            {
                noSensorsPanel.SetActive(true);
            }
            else
            {
                noSensorsPanel.SetActive(false);
            }
        }
        
        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
    }
}
