/*
 * Shows one device entry either as a single sensor or as a multi-sensor group, chosen by IsMulti.
 * SetData prepares the matching variant for non-null data. The click handlers and
 * GetSelectedSensors then read the user's choice from that variant and pass it to the entry's
 * ConfigManager.
 */
namespace Assets.Scripts.CL.UI
{
    using System.Collections.Generic;
    using UnityEngine;

    public class DeviceEntryGUI : ClickableDataHolderGUI<DeviceEntryData>
    {
        [SerializeField]
        private SingleSensor singleSensor;
        [SerializeField]
        private MultySensor multySensor;

        public override void SetData(DeviceEntryData newData)
        {
            base.SetData(newData);

            // Null data hides the model without touching the sensor widgets.
            if (newData != null)
            {
                Init();
                ShowModel(true);
            }
            else
            {
                ShowModel(false);
            }
        }

        private void Init()
        {
            TurnOnNeededSensorVariant();
            if (data.IsMulti)
            {
                multySensor.Init(this.data.SubSensorDatas, data.ConfigManager, data.SensorChannelType, data.HeaderName);

                return;
            }
            // The single path reads the first sub-sensor, so SubSensorDatas must not be empty.
            var sensorName = SensorsController.Instance.GetSensorName(data.SubSensorDatas[0].SensorData.ID);
            singleSensor.Init(sensorName, this.data.GUIConditionsOfSensorButton);
        }

        private void TurnOnNeededSensorVariant()
        {
            // Exactly one variant is active at a time.
            multySensor.gameObject.SetActive(data.IsMulti);
            singleSensor.gameObject.SetActive(!data.IsMulti);
        }

        public override void OnClick() 
        {
            Debug.LogError("DeviceEntryGUI: empty OnClick");
        } 

        public void OnSingleSensorClicked()
        {
            this.data.ConfigManager.SetChosenSensor(this.data.SubSensorDatas[0].SensorData);
        }

        public void OnMultiSensorClicked() //multi or combined
        {
            var subSensors = multySensor.GetSelectedSubSensors();
            // With nothing selected in the group, the first sub-sensor is chosen instead: zero
            // selections still set SubSensorDatas[0].
            if (subSensors.Count > 0)
            {
                data.ConfigManager.SetChosenSensors(subSensors);
            }
            else
            {
                data.ConfigManager.SetChosenSensor(this.data.SubSensorDatas[0].SensorData);
            }
        }

        public void SetToggles(bool isOn)
        {
            singleSensor.SetToggle(isOn);
            multySensor.SetToggle(isOn);
        }

        public IEnumerable<SensorDataForWidget> GetSelectedSensors()
        {
            var result = new List<SensorDataForWidget>();
            // Single entries yield zero or one sensor depending on the toggle; multi entries yield
            // whatever the group reports as selected.
            if (!data.IsMulti)
            {
                if (singleSensor.IsSelected())
                {
                    result.Add(this.data.SubSensorDatas[0].SensorData);
                }
            }
            else
            {
                result.AddRange(multySensor.GetSelectedSubSensors());
            }
            return result;
        }

        public SensorDataForWidget GetFirstSensor()
        {
            // Ignores the selection; an empty list makes the index throw.
            return data.SubSensorDatas[0].SensorData;
        }
    }
}
